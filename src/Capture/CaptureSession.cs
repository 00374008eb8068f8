using System;
using BelsaTra.Utils;

namespace Capture
{
    /// <summary>
    /// Base of every capture session (audio and video). A session asks the capture data model to
    /// start or stop the engine for its method and features; the data model reports back the
    /// session's start and end and the streams the engine records (On* methods).
    /// </summary>
    public abstract class CaptureSession : ManagedInterfaces.BindableObject
    {
        protected ICaptureDataModel _dataModel;

        private bool isStarted;
        private CaptureSessionInfo currentSessionInfo;
        private bool activeTagPollingBroken;

        protected CaptureSession(ICaptureDataModel dataModel, CaptureSessionMethod sessionType, CaptureFeature captureFeature)
        {
            _dataModel = dataModel;
            Type = sessionType;
            CaptureFeature = captureFeature;
            Id = string.Empty;
            SessionStartedTime = DateTime.MinValue;
        }

        public ICaptureDataModel DataModel
        {
            get { return _dataModel; }
        }

        /// <summary>
        /// The session's method.
        /// </summary>
        public CaptureSessionMethod Type { get; private set; }

        /// <summary>
        /// The engine features the session switches on.
        /// </summary>
        public CaptureFeature CaptureFeature { get; private set; }

        /// <summary>
        /// Id of the current (or last) run, new for each start.
        /// </summary>
        public string Id { get; private set; }

        public DateTime SessionStartedTime { get; private set; }

        public CaptureSessionInfo CurrentSessionInfo
        {
            get { return currentSessionInfo; }
            protected set { SetAndNotify(ref currentSessionInfo, value, "CurrentSessionInfo"); }
        }

        /// <summary>
        /// True from the engine's start report until the session finished.
        /// </summary>
        public bool IsStarted
        {
            get { return isStarted; }
            private set { SetAndNotify(ref isStarted, value, "IsStarted"); }
        }

        /// <summary>
        /// Set when the engine reports that reading the tags from the player stopped working.
        /// </summary>
        public bool ActiveTagPollingBroken
        {
            get { return activeTagPollingBroken; }
            set { SetAndNotify(ref activeTagPollingBroken, value, "ActiveTagPollingBroken"); }
        }

        public abstract double DefaultWidth { get; }

        #region session flow

        /// <summary>
        /// Asks the data model to start the engine for this session. Returns false when the
        /// engine refuses.
        /// </summary>
        public virtual bool startCaptureSession(CaptureSessionInfo sessionInfo, bool runConfigurationWizard = false)
        {
            CurrentSessionInfo = sessionInfo;
            Id = Guid.NewGuid().ToString("N");

            Logger.Instance().WriteLog(LogLevels.logINFO, string.Format("CaptureSession.startCaptureSession(): {0}, id: {1}, info: {2}", Type, Id, sessionInfo));

            var started = _dataModel.StartCaptureSession(this, sessionInfo, runConfigurationWizard);
            if (!started)
            {
                Logger.Instance().WriteLog(LogLevels.logWARN, string.Format("CaptureSession.startCaptureSession(): {0} was not started", Type));
            }

            return started;
        }

        public virtual void stopCaptureSession()
        {
            Logger.Instance().WriteLog(LogLevels.logINFO, string.Format("CaptureSession.stopCaptureSession(): {0}, id: {1}", Type, Id));
            _dataModel.StopCaptureSession(this);
        }

        /// <summary>
        /// Called by the data model when the engine reports the session running.
        /// </summary>
        public virtual void sessionStarted()
        {
            SessionStartedTime = DateTime.Now;
            IsStarted = true;
        }

        /// <summary>
        /// Called by the data model when the engine reports the session ended.
        /// </summary>
        public virtual void sessionFinished()
        {
            IsStarted = false;
        }

        #endregion

        #region stream events

        public virtual void OnStreamCreated(CapturedItem item)
        {
        }

        public virtual void OnStreamStarted(CapturedItem item)
        {
        }

        public virtual void OnStreamFinished(CapturedItem item)
        {
        }

        public virtual void OnStreamStopped(CapturedItem item)
        {
        }

        public virtual void OnStreamDestroyed(CapturedItem item)
        {
        }

        public virtual void OnStreamRemoved(CapturedItem item)
        {
        }

        public virtual void OnStreamingProcessCreated(StreamingProcessInfo processInfo)
        {
        }

        public virtual void OnStreamingProcessDestroyed(StreamingProcessInfo processInfo)
        {
        }

        #endregion
    }
}
