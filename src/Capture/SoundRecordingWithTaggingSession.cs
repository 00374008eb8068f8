using System;
using BelsaTra.Utils;

namespace Capture
{
    /// <summary>
    /// Sound-card session with tagging: before it starts it asks the user for the session's tags
    /// (unless the site hides that dialog), which then go to every item recorded.
    /// </summary>
    public class SoundRecordingWithTaggingSession : SoundRecordingWithTaggingAudioSession
    {
        /// <summary>
        /// Set by the GUI: shows the session-tags dialog for the given session, filling in the
        /// tags passed; returns the user's answer.
        /// </summary>
        public static Func<CaptureSessionInfo, SessionTags, PresetTagsResponse> Func_AskSessionTags;

        public SoundRecordingWithTaggingSession(ICaptureDataModel dataModel)
            : base(dataModel)
        {
        }

        public override double DefaultWidth
        {
            get { return 350; }
        }

        public SessionTags AskedTags { get; private set; }

        public override bool startCaptureSession(CaptureSessionInfo sessionInfo, bool runConfigurationWizard = false)
        {
            State = SoundRecordingWithTaggingAudioSessionState.Init;
            CurrentSessionInfo = sessionInfo;

            var response = AskSetSessionTags();
            if (response == PresetTagsResponse.Cancel)
            {
                State = SoundRecordingWithTaggingAudioSessionState.Init;
                return false;
            }

            var audioDataModel = _dataModel.AudioDataModel;
            if (audioDataModel != null)
            {
                audioDataModel.setCurrentSessionTags(response == PresetTagsResponse.SetTags ? AskedTags : null);
            }

            var started = base.startCaptureSession(sessionInfo, runConfigurationWizard);
            State = started ? SoundRecordingWithTaggingAudioSessionState.WaitingForData : SoundRecordingWithTaggingAudioSessionState.Init;
            return started;
        }

        public override void sessionFinished()
        {
            base.sessionFinished();
            State = SoundRecordingWithTaggingAudioSessionState.Init;
        }

        /// <summary>
        /// No dialog (site hides it, or no GUI) means recording without preset tags.
        /// </summary>
        public override PresetTagsResponse AskSetSessionTags()
        {
            AskedTags = new SessionTags();
            if (CurrentSessionInfo != null && CurrentSessionInfo.HideInitialTagsDialog)
            {
                return PresetTagsResponse.NoTags;
            }

            var ask = Func_AskSessionTags;
            if (ask == null)
            {
                Logger.Instance().WriteLog(LogLevels.logINFO, "SoundRecordingWithTaggingSession.AskSetSessionTags(): no dialog, recording without preset tags");
                return PresetTagsResponse.NoTags;
            }

            State = SoundRecordingWithTaggingAudioSessionState.AskingSessionTags;
            var response = ask(CurrentSessionInfo, AskedTags);
            if (response == PresetTagsResponse.SetTags && AskedTags.IsEmpty)
            {
                response = PresetTagsResponse.NoTags;
            }

            return response;
        }

        public override void OnStreamStarted(CapturedItem item)
        {
            base.OnStreamStarted(item);
            State = SoundRecordingWithTaggingAudioSessionState.Recording;
        }
    }
}
