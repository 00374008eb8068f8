/*
 * Base class for audio capture sessions. At start it copies the high-speed-hooking and audiobook
 * flags from the session info onto the shared sound-recording model, and at stop it resets both
 * flags to false. It also adds a SiteInfo property that notifies on change and a fixed default
 * width.
 */
using System;

namespace Capture
{
    public class AudioSession : CaptureSession
    {
        private string _siteInfo;

        protected AudioSession(ICaptureDataModel dataModel, CaptureSessionMethod sessionType, CaptureFeature captureFeature)
            : base (dataModel, sessionType, captureFeature)
        {
        }

        public override Boolean startCaptureSession(CaptureSessionInfo sessionInfo, bool runConfigurationWizard = false)
        {
            // With null session info the two flags are left as they are, and the base start still
            // runs.
            if (sessionInfo != null)
            {
                _dataModel.AudioDataModel.SoundRecording.CanHaveHighSpeedHooking = sessionInfo.EnableHighSpeedHooking;
                _dataModel.AudioDataModel.SoundRecording.CanHaveOptimizationsForAudiobooks = sessionInfo.AudiobooksAvailable;
            }
            return base.startCaptureSession(sessionInfo, runConfigurationWizard);
        }

        public override void stopCaptureSession()
        {
            // The flags are cleared only after the base stop has run.
            base.stopCaptureSession();

            _dataModel.AudioDataModel.SoundRecording.CanHaveHighSpeedHooking = false;
            _dataModel.AudioDataModel.SoundRecording.CanHaveOptimizationsForAudiobooks = false;
        }

        public override double DefaultWidth
        {
            get { return 350; }
        }

        public String SiteInfo
        {
            get { return _siteInfo; }
            set
            {
                // Notify is raised only when the value actually changes.
                if (value != _siteInfo)
                {
                    _siteInfo = value;
                    Notify("SiteInfo");
                }
            }
        }

    }
}
