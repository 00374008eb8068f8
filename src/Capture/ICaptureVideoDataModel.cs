using System;
using System.Collections.Generic;
using ManagedInterfaces;

namespace Capture
{
    /// <summary>
    /// Base class for VideoDataModel: the video sessions (save all, pick video, screen recording
    /// auto/manual), the video recording options, the download queue and the scripts the browser
    /// runs on TV and video pages.
    /// </summary>
    public abstract class ICaptureVideoDataModel : CommonAudioVideoDataModel
    {
        protected SaveAllVideoSession _saveAllVideoSession;
        protected PickVideoSession _pickVideoSession;
        protected RecordScreenVideoSession _recordScreenVideoAutoSession;
        protected RecordScreenVideoSession _recordScreenVideoManualSession;

        private bool isAutoDownloadVideo;
        private bool isTVRecordingStarted;

        /// <summary>
        /// Creates the four video sessions; Config and VideoRecording are set by the derived
        /// class.
        /// </summary>
        public ICaptureVideoDataModel(ICaptureDataModel captureDataModel) : base(captureDataModel)
        {
            this.SaveAllVideoSession = _saveAllVideoSession = new SaveAllVideoSession(captureDataModel);
            this.PickVideoSession = _pickVideoSession = new PickVideoSession(captureDataModel);
            this.RecordScreenVideoAutoSession = _recordScreenVideoAutoSession = new RecordScreenVideoSession(captureDataModel, true);
            this.RecordScreenVideoManualSession = _recordScreenVideoManualSession = new RecordScreenVideoSession(captureDataModel, false);
        }

        #region Sessions

        public SaveAllVideoSession SaveAllVideoSession { get; private set; }
        public PickVideoSession PickVideoSession { get; private set; }
        public RecordScreenVideoSession RecordScreenVideoAutoSession { get; private set; }
        public RecordScreenVideoSession RecordScreenVideoManualSession { get; private set; }

        /// <summary>
        /// Maps a session method to its session object; null for the audio methods.
        /// </summary>
        public override CaptureSession GetCaptureSession(CaptureSessionMethod method)
        {
            switch (method)
            {
                case CaptureSessionMethod.SaveAll: return _saveAllVideoSession;
                case CaptureSessionMethod.PickVideo: return _pickVideoSession;
                case CaptureSessionMethod.RecordScreenVideo_Auto: return _recordScreenVideoAutoSession;
                case CaptureSessionMethod.RecordScreenVideo_Manual: return _recordScreenVideoManualSession;
            }

            return null;
        }

        #endregion

        #region Config

        public ICaptureVideoConfig Config { get; protected set; }

        /// <summary>
        /// Recording options of the browser-based video recording.
        /// </summary>
        public VideoRecordingBase VideoRecording { get; protected set; }

        /// <summary>
        /// Whether detected videos are downloaded at once (save all) or only when picked.
        /// </summary>
        public bool IsAutoDownloadVideo
        {
            get { return isAutoDownloadVideo; }
            private set { SetAndNotify(ref isAutoDownloadVideo, value, "IsAutoDownloadVideo"); }
        }

        public virtual void setAutoDownloadVideo(bool autoDownload)
        {
            IsAutoDownloadVideo = autoDownload;
        }

        #endregion

        #region Queue

        /// <summary>
        /// The download queue; null while the queue is not in use.
        /// </summary>
        public QueuedRecordingMode QueuedMode { get; protected set; }

        #endregion

        #region TV

        /// <summary>
        /// True while a save-all session started from the TV tab records.
        /// </summary>
        public bool IsTVRecordingStarted
        {
            get { return isTVRecordingStarted; }
            protected set { SetAndNotify(ref isTVRecordingStarted, value, "IsTVRecordingStarted"); }
        }

        /// <summary>
        /// Script the TV browser runs on a programme's page.
        /// </summary>
        public abstract string GetTVBrowserScripts();

        /// <summary>
        /// Script the login dialog runs on a video page to see whether the user is logged in.
        /// </summary>
        public abstract string GetCheckVideoPageScripts();

        /// <summary>
        /// True when no video session records now and the pre-start checks pass.
        /// </summary>
        public abstract bool CanStartRecording();

        #endregion

        #region session events

        /// <summary>
        /// Same order as the audio model: ActiveSession first, then the session, then the event.
        /// </summary>
        public virtual void OnSessionStarted(CaptureSessionMethod sessionType)
        {
            ActiveSession = GetCaptureSession(sessionType);
            if (ActiveSession == null)
            {
                return;
            }

            ActiveSession.sessionStarted();
            IsFeatureStarted = true;
            FeatureState = FeatureState.Started;
            IsTVRecordingStarted = sessionType == CaptureSessionMethod.SaveAll && _saveAllVideoSession.IsFromTvTab;

            BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.logINFO, "VideoDataModel: session started: " + sessionType + ", id: " + ActiveSession.Id);
        }

        public virtual void OnSessionFinished()
        {
            CaptureSession session = ActiveSession;
            if (session != null)
            {
                session.sessionFinished();

                BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.logINFO, "VideoDataModel: session finished: " + session.Type + ", id: " + session.Id);

                IsTVRecordingStarted = false;
                IsFeatureStarted = false;
                FeatureState = FeatureState.Stopped;
                ActiveSession = null;
            }
        }

        #endregion
    }
}
