using System;
using ManagedInterfaces;

namespace Capture
{
    /// <summary>
    /// The video data model the capture manager creates: the video sessions, the recorded videos,
    /// the download queue and the scripts from the server's capture-session data.
    /// </summary>
    public class VideoDataModel : ICaptureVideoDataModel
    {
        /// <summary>
        /// Less RAM than this asks the user before a video recording starts.
        /// </summary>
        public const long MinRAMLimitInBytes = 2L * 1024 * 1024 * 1024;

        private readonly CaptureDataModel owner;
        private string tvBrowserScripts = string.Empty;
        private string checkVideoPageScripts = string.Empty;

        public VideoDataModel(CaptureDataModel captureDataModel, ICaptureVideoConfig config)
            : base(captureDataModel)
        {
            owner = captureDataModel;
            Config = config;
            VideoRecording = new VideoRecordingBase();
            SiteHints = new SiteHintHelper(this);
            QueuedMode = new QueuedRecordingMode(SiteHints, queued => owner.RecordQueuedItem(queued));
            IsFeatureEnabled = true;
        }

        public SiteHintHelper SiteHints { get; private set; }

        #region scripts and checks

        public override string GetTVBrowserScripts()
        {
            return tvBrowserScripts;
        }

        public override string GetCheckVideoPageScripts()
        {
            return checkVideoPageScripts;
        }

        /// <summary>
        /// True when no video session records now. The checks of the computer (battery, RAM,
        /// incompatible applications) run when the session starts.
        /// </summary>
        public override bool CanStartRecording()
        {
            return ActiveSession == null || !ActiveSession.IsStarted;
        }

        #endregion

        #region operations

        public override void StartOperations()
        {
            owner.OpenedSourceInfo.Activate();
        }

        public override void StopOperations()
        {
            if (QueuedMode != null)
            {
                QueuedMode.Stop();
            }

            StopAll();
        }

        public override void Cleanup()
        {
            StopOperations();
            items.Clear();
            ApplyCurrentFilters();
        }

        public override void StopAll()
        {
            StopCaptureSession();
        }

        public override string getReportProblemUrl()
        {
            return owner.GetReportProblemUrl(ActiveSession != null ? ActiveSession.CurrentSessionInfo : LastCaptureSession);
        }

        /// <summary>
        /// Takes the video methods and sites of the server's capture-session data, and the
        /// scripts for the TV browser and the login check.
        /// </summary>
        public void ApplyServerData(Server_CaptureSessionsData data, string tvBrowserScripts, string checkVideoPageScripts)
        {
            this.tvBrowserScripts = tvBrowserScripts ?? string.Empty;
            this.checkVideoPageScripts = checkVideoPageScripts ?? string.Empty;
            setSessionInformations(data);
            setLastSelectedSession();
        }

        #endregion
    }
}
