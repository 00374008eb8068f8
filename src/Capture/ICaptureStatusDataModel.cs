using System.ComponentModel;

namespace Capture
{
    /// <summary>
    /// Counters and state of the captured items, for the status line of the capture views.
    /// </summary>
    public interface ICaptureStatusDataModel : INotifyPropertyChanged
    {
        int RecordingItemsCount { get; }
        int RecordedItemsCount { get; }
        int FailedItemsCount { get; }
        bool IsRecording { get; }
    }
}
