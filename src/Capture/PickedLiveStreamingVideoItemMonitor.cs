/*
 * Tracks one picked live-stream item and whether it is being recorded. LiveStreamingCreated sets
 * the picked item. The recording start and stop calls update IsLiveStemingRecording and raise
 * OnLiveStreamingRecordingStateChanged with true or false. StopMonitoring clears both flags and
 * raises OnLiveStreamingMonitoringStopped.
 */
using ManagedInterfaces;

namespace Capture
{
    public class PickedLiveStreamingVideoItemMonitor : BindableObject
    {
        #region Properties

        public CapturedItem PickedItem { get; private set; }

        public bool HasPickedLiveSteming
        {
            get => hasPickedLiveSteming;
            private set => SetAndNotify(ref hasPickedLiveSteming, value, nameof(HasPickedLiveSteming));
        }
    
        public bool IsLiveStemingRecording
        {
            get => isLiveStemingRecording;
            private set => SetAndNotify(ref isLiveStemingRecording, value, nameof(IsLiveStemingRecording));
        }

        private bool hasPickedLiveSteming;
        private bool isLiveStemingRecording;

        #endregion

        #region Events

        public delegate void LiveStreamingRecordingStateChanged(bool detectionStarted);
        public event LiveStreamingRecordingStateChanged OnLiveStreamingRecordingStateChanged;

        public delegate void LiveStreamingMonitoringStopped();
        public event LiveStreamingMonitoringStopped OnLiveStreamingMonitoringStopped;

        #endregion

        #region Init

        public PickedLiveStreamingVideoItemMonitor()
        {
        }
        
        #endregion
        
        #region Handle

        public void StopMonitoring()
        {
            // PickedItem itself is kept, so HasPickedLiveSteming can be false while PickedItem
            // still holds the last item.
            HasPickedLiveSteming = false;
            IsLiveStemingRecording = false;
            OnLiveStreamingMonitoringStopped?.Invoke();
        }

        public void LiveStreamingCreated(CapturedItem capturedItem)
        {           
            PickedItem = capturedItem;
            // Passing null clears the picked state.
            HasPickedLiveSteming = PickedItem != null;
        }
        
        public void LiveStreamingRecordingStarted(CapturedItem capturedItem)
        {
            // The flag depends on the picked item's TormeraItem.IsDownloading, not on the
            // argument. The event fires with true even when the flag ends up false, for example
            // with no item picked.
            IsLiveStemingRecording = PickedItem != null && PickedItem.TormeraItem.IsDownloading;
            OnLiveStreamingRecordingStateChanged?.Invoke(true);
        }

        public void LiveStreamingRecordingStopped(CapturedItem capturedItem)
        {
            IsLiveStemingRecording = false;
            OnLiveStreamingRecordingStateChanged?.Invoke(false);
        }

        #endregion        
    }
}
