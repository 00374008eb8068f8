/*
 * Tracks the single active recording mode together with its session and that session's source key.
 * Starting a mode replaces this state only when the mode differs from the current one. Stopping
 * resets it only when the given mode is the current one. Both raise OnRecordingModeChanged after
 * all three properties are updated, so handlers see consistent values.
 */
using ManagedInterfaces;

namespace Capture
{
    public class CaptureRecordingModeSelector : BindableObject
    {
        #region Properties

        public CaptureRecordingMode RecordingMode
        {
            get => recordingMode;
            protected set => SetAndNotify(ref recordingMode, value, nameof(RecordingMode));
        }

        public CaptureSessionInfo CaptureInfo
        {
            get => captureInfo;
            protected set => SetAndNotify(ref captureInfo, value, nameof(CaptureInfo));
        }

        public string RecordingSourceName
        {
            get => recordingSourceName;
            protected set => SetAndNotify(ref recordingSourceName, value, nameof(RecordingSourceName));
        }

        #endregion

        #region Events

        public delegate void RecordingModeChanged(CaptureRecordingMode newRecordingMode);
        public event RecordingModeChanged OnRecordingModeChanged;

        #endregion

        #region Init

        public CaptureRecordingModeSelector() { }

        #endregion

        #region Handle

        public void StartRecordingMode(CaptureRecordingMode modeToStart, CaptureSessionInfo captureInfo = null)
        {
            // Starting the mode that is already active is ignored, including its captureInfo, so
            // switching sessions within the same mode leaves CaptureInfo unchanged.
            if (RecordingMode != modeToStart)
            {
                CaptureInfo = captureInfo;
                RecordingMode = modeToStart;
                SetRecordingSourceName(CaptureInfo);
                OnRecordingModeChanged?.Invoke(RecordingMode);
            }
        }

        public void StopRecordingMode(CaptureRecordingMode modeToStop)
        {
            // A stop for a mode that is not active is ignored, so a late stop cannot clear a newer
            // mode.
            if (RecordingMode == modeToStop)
            {
                RecordingMode = CaptureRecordingMode.None;
                CaptureInfo = null;
                SetRecordingSourceName(CaptureInfo);
                OnRecordingModeChanged?.Invoke(RecordingMode);
            }
        }

        private void SetRecordingSourceName(CaptureSessionInfo captureInfo)
        {
            // With no session the name is empty rather than null.
            RecordingSourceName = captureInfo != null ? captureInfo.SiteSourceKey : string.Empty;
        }

        #endregion

        #region Fields

        private CaptureRecordingMode recordingMode;
        private CaptureSessionInfo captureInfo = null;
        private string recordingSourceName = string.Empty;

        #endregion
    }
}
