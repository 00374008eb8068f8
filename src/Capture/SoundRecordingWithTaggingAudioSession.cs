/*
 * An audio session for sound recording with tagging. While it runs it watches SoundRecording's
 * next player instance number and works out whether the user may start one more player instance.
 * The change handler is attached in startCaptureSession and detached in stopCaptureSession, so the
 * two calls must be paired. Each start without a matching stop attaches the handler once more.
 */
using System.ComponentModel;
using ManagedInterfaces;

namespace Capture
{
    public abstract class SoundRecordingWithTaggingAudioSession : SoundRecordingAudioSession
    {
        public SoundRecordingWithTaggingAudioSession(ICaptureDataModel dataModel)
            :
            base(dataModel, CaptureSessionMethod.SoundRecordingWithTagging, CaptureFeature.AUDIO_CAPTURE | CaptureFeature.SOUND_TAGGING)
        {}

        public override bool startCaptureSession(CaptureSessionInfo sessionInfo, bool runConfigurationWizard = false)
        {
            // Reset on every start, so a user who closed the option in an earlier session sees it
            // again.
            HasClosedStartAnotherPlayerInstance = false;
            SoundRecording.NextPlayerInstanceNumberChanged += SoundRecording_NextPlayerInstanceNumberChanged;
            return base.startCaptureSession(sessionInfo, runConfigurationWizard);
        }

        public override void stopCaptureSession()
        {
            SoundRecording.NextPlayerInstanceNumberChanged -= SoundRecording_NextPlayerInstanceNumberChanged;
            base.stopCaptureSession();
        }

        public abstract PresetTagsResponse AskSetSessionTags();

        public SoundRecordingWithTaggingAudioSessionState State
        {
            get { return this.state; }
            set { this.SetAndNotify(ref this.state, value, "State"); }
        }

        public bool HasClosedStartAnotherPlayerInstance
        {
            get { return this.hasClosedStartAnotherPlayerInstance; }
            // Also raises a change for CanStartAnotherPlayerInstance, because that getter depends
            // on this flag.
            set { this.SetAndNotify(ref this.hasClosedStartAnotherPlayerInstance, value, "HasClosedStartAnotherPlayerInstance", "CanStartAnotherPlayerInstance"); }
        }

        /// <summary>
        /// False when the user closed the option, when the session does not allow multiple
        /// instances, or when it has no player apps. Otherwise the next instance number must lie
        /// between 2 and the first player app's MaxAllowedInstances: with a limit of 3, numbers 2
        /// and 3 allow a start, while 1 and 4 do not.
        /// </summary>
        public bool CanStartAnotherPlayerInstance
        {
            get
            {
                if (this.HasClosedStartAnotherPlayerInstance)
                {
                    return false;
                }

                if (this.CurrentSessionInfo == null || !this.CurrentSessionInfo.AllowMultiplePlayersInstances)
                {
                    return false;
                }

                if (this.CurrentSessionInfo.PlayerApps == null || this.CurrentSessionInfo.PlayerApps.Count == 0)
                {
                    return false;
                }

                return SoundRecording.NextPlayerInstanceNumber > 1 &&
                       SoundRecording.NextPlayerInstanceNumber <= this.CurrentSessionInfo.PlayerApps[0].MaxAllowedInstances;
            }
        }

        /// <summary>
        /// Only forwards a change notification; the value is recomputed each time it is read.
        /// </summary>
        private void SoundRecording_NextPlayerInstanceNumberChanged(object sender, PropertyChangedEventArgs e)
        {
            Notify("CanStartAnotherPlayerInstance");
        }

        private SoundRecordingWithTaggingAudioSessionState state;
        private bool hasClosedStartAnotherPlayerInstance;
    }
}
