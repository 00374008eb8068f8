using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using BelsaTra.Utils;
using ManagedInterfaces;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// Runs the recording timers: a timer on the UI thread starts each job at its start time
    /// (through RTBusinessLogic.StartRecTimerJob, which checks the licence) and stops it at its
    /// end time; repeated jobs are then scheduled again. The list is kept in an XML file in the
    /// local app data folder.
    /// </summary>
    public class RTRecordingTimerBusinessLogic
    {
        public const string FileName = "RecordingTimers.xml";
        /// <summary>Jobs starting within this time count as coming up (critical operations wait).</summary>
        public static TimeSpan UpcomingWindow = TimeSpan.FromMinutes(5);

        private readonly IAutoRipConfig cfg;
        private readonly RTBusinessLogic rtbl;
        private readonly System.Windows.Threading.DispatcherTimer checkTimer;

        public RTRecordingTimerBusinessLogic(IAutoRipConfig cfg, RTBusinessLogic rtbl)
        {
            this.cfg = cfg;
            this.rtbl = rtbl;
            RecordingTimerDataModel = new RecordingTimerDataModel();
            checkTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Normal, UIDispatcher.Dispatcher);
            checkTimer.Interval = TimeSpan.FromSeconds(15);
            checkTimer.Tick += (s, e) => CheckJobs(DateTime.Now);
            checkTimer.Start();
        }

        public RecordingTimerDataModel RecordingTimerDataModel { get; private set; }

        public static string XmlFilePath
        {
            get { return Path.Combine(GenUtils.GetLocalAppDataFolder("AutoRip"), FileName); }
        }

        public RecordingTimerJob FindRecordingJob(string streamUID, eRecordingTimerStatus status)
        {
            return RecordingTimerDataModel.RecordingTimerList.FirstOrDefault(j => j.StreamUID == streamUID && j.RecordingStatus == status);
        }

        public void AddJob(RecordingTimerJob job)
        {
            RecordingTimerDataModel.RecordingTimerList.Add(job);
            SaveListToXML();
            CheckJobs(DateTime.Now);
        }

        public void RemoveJob(RecordingTimerJob job)
        {
            if (job.IsRunning)
            {
                rtbl.StopRecTimerJob(job);
            }
            RecordingTimerDataModel.RecordingTimerList.Remove(job);
            SaveListToXML();
        }

        /// <summary>
        /// Starts due jobs and stops ended ones.
        /// </summary>
        public void CheckJobs(DateTime now)
        {
            foreach (var job in RecordingTimerDataModel.RecordingTimerList.ToList())
            {
                if (job.ShouldStop(now))
                {
                    rtbl.StopRecTimerJob(job);
                    job.RecordingStatus = eRecordingTimerStatus.finished;
                    job.ScheduleNextOccurrence(now);
                }
                else if (job.ShouldStart(now))
                {
                    if (job.StreamItem == null)
                    {
                        job.StreamItem = new RTStreamItem(null, job.StreamUID, job.StationName);
                    }
                    job.RecordingStatus = eRecordingTimerStatus.starting;
                    rtbl.StartRecTimerJob(job);
                    if (job.RecordingStatus == eRecordingTimerStatus.failed)
                    {
                        rtbl.ShowFailedRecordingJobMessage();
                        job.ScheduleNextOccurrence(now);
                    }
                }
            }
        }

        /// <summary>
        /// The ripper of a stream stopped: a running job for it ends as finished when its time was
        /// up, otherwise as failed.
        /// </summary>
        public void RipperStopped(string streamUID, ServerStopCode stopCode)
        {
            var job = FindRecordingJob(streamUID, eRecordingTimerStatus.running) ?? FindRecordingJob(streamUID, eRecordingTimerStatus.starting);
            if (job == null)
            {
                return;
            }
            var now = DateTime.Now;
            if (now >= job.EndTime || stopCode == ServerStopCode.user_request)
            {
                job.RecordingStatus = eRecordingTimerStatus.finished;
            }
            else
            {
                Logger.qaRadioLog.Info("Recording timer job " + job + " failed: ripper stopped with " + stopCode);
                job.RecordingStatus = eRecordingTimerStatus.failed;
                rtbl.ShowFailedRecordingJobMessage();
            }
            job.ScheduleNextOccurrence(now);
        }

        /// <summary>
        /// True while a job runs or one starts within UpcomingWindow.
        /// </summary>
        public bool HasJobsWithinNextTime()
        {
            var now = DateTime.Now;
            return RecordingTimerDataModel.RecordingTimerList.Any(j => j.IsRunning || (j.IsScheduled && j.StartTime <= now + UpcomingWindow && j.EndTime > now));
        }

        public void SaveListToXML()
        {
            try
            {
                var path = XmlFilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                var serializer = new XmlSerializer(typeof(List<RecordingTimerJob>));
                using (var stream = File.Create(path))
                {
                    serializer.Serialize(stream, RecordingTimerDataModel.RecordingTimerList.ToList());
                }
            }
            catch (Exception ex)
            {
                Logger.qaRadioLog.Error("RTRecordingTimerBusinessLogic.SaveListToXML: " + ex.Message);
            }
        }

        public void LoadListFromXML()
        {
            RecordingTimerDataModel.RecordingTimerList.Clear();
            var path = XmlFilePath;
            if (!File.Exists(path))
            {
                return;
            }
            try
            {
                var serializer = new XmlSerializer(typeof(List<RecordingTimerJob>));
                using (var stream = File.OpenRead(path))
                {
                    var jobs = serializer.Deserialize(stream) as List<RecordingTimerJob>;
                    if (jobs != null)
                    {
                        jobs.ForEach(j => RecordingTimerDataModel.RecordingTimerList.Add(j));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.qaRadioLog.Error("RTRecordingTimerBusinessLogic.LoadListFromXML: " + ex.Message);
            }
        }

        /// <summary>
        /// After loading: jobs left running by the last session, and jobs whose time passed while
        /// the program was closed, are failed (repeated ones move to their next time).
        /// </summary>
        public void VerifyScheduledTasks()
        {
            var now = DateTime.Now;
            foreach (var job in RecordingTimerDataModel.RecordingTimerList)
            {
                if (job.IsRunning || (job.IsScheduled && job.EndTime <= now))
                {
                    job.RecordingStatus = eRecordingTimerStatus.failed;
                    job.ScheduleNextOccurrence(now);
                }
            }
        }

        /// <summary>
        /// Resolves the jobs' streams from the server and takes their station names; a job whose
        /// stream the server does not know keeps its name, or gets the default name.
        /// </summary>
        public async void LoadStationsName(string defaultStationName)
        {
            var uids = RecordingTimerDataModel.RecordingTimerList.Select(j => j.StreamUID).Where(u => !string.IsNullOrEmpty(u)).Distinct().ToList();
            if (uids.Count == 0)
            {
                return;
            }
            List<RTStreamItem> streams;
            try
            {
                streams = await rtbl.LoadStreamsForRecordingJobs(uids);
            }
            catch (Exception ex)
            {
                Logger.qaRadioLog.Error("RTRecordingTimerBusinessLogic.LoadStationsName: " + ex.Message);
                streams = new List<RTStreamItem>();
            }
            foreach (var job in RecordingTimerDataModel.RecordingTimerList)
            {
                var stream = streams.FirstOrDefault(s => s.StreamUID == job.StreamUID);
                if (stream != null)
                {
                    job.StreamItem = stream;
                    job.StationName = stream.StreamName;
                }
                else if (string.IsNullOrEmpty(job.StationName))
                {
                    job.StationName = defaultStationName;
                }
            }
        }
    }
}
