using System.Collections.ObjectModel;
using System.Linq;
using BelsaTra.Utils;
using ManagedInterfaces;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// The list of recording timers as the views show it.
    /// </summary>
    public class RecordingTimerDataModel : BindableObject
    {
        public ObservableCollection<RecordingTimerJob> RecordingTimerList { get; } = new ObservableCollection<RecordingTimerJob>();

        /// <summary>
        /// Text naming the failed jobs not yet reported (one line each), or empty; the jobs then
        /// count as reported.
        /// </summary>
        public string FailedJobsMessage()
        {
            var failed = RecordingTimerList.Where(j => j.RecordingStatus == eRecordingTimerStatus.failed && !j.FailureReported).ToList();
            if (failed.Count == 0)
            {
                return string.Empty;
            }
            failed.ForEach(j => j.FailureReported = true);
            return GUIUtils.GetStringResource("Message_RecordingJobFailed", "These recording timers could not record:") + "\n" + string.Join("\n", failed.Select(j => j.ToString()));
        }
    }
}
