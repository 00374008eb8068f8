using CaptureCore;

namespace Capture
{
    /// <summary>
    /// Save-all video session: every video the engine detects is downloaded. It can also be
    /// started from the TV tab, with the programme's tags put on the recorded items.
    /// </summary>
    public class SaveAllVideoSession : ISaveAllVideoSession
    {
        private bool startingFromTvTab;
        private bool isFromTvTab;
        private bool isRecordingInPlayer;

        public SaveAllVideoSession(ICaptureDataModel dataModel)
            : base(dataModel)
        {
        }

        public override double DefaultWidth
        {
            get { return 400; }
        }

        /// <summary>
        /// True when the running session was started from the TV tab.
        /// </summary>
        public bool IsFromTvTab
        {
            get { return isFromTvTab; }
            private set { SetAndNotify(ref isFromTvTab, value, "IsFromTvTab"); }
        }

        /// <summary>
        /// True when the TV programme plays in the program's own player, false for the browser.
        /// </summary>
        public bool IsRecordingInPlayer
        {
            get { return isRecordingInPlayer; }
            private set { SetAndNotify(ref isRecordingInPlayer, value, "IsRecordingInPlayer"); }
        }

        public TvSessionTags TvTags { get; private set; }

        /// <summary>
        /// Starts the session for a TV programme. The tags go to every item recorded in the
        /// session; deleteCurrentSessionMedia drops the items of the previous run first.
        /// </summary>
        public bool startCaptureSessionFromTvTab(CaptureSessionInfo sessionInfo, bool inPlayer, TvSessionTags tags, bool deleteCurrentSessionMedia)
        {
            if (deleteCurrentSessionMedia)
            {
                resetSession();
            }

            startingFromTvTab = true;
            try
            {
                IsRecordingInPlayer = inPlayer;
                TvTags = tags;
                IsFromTvTab = true;
                return startCaptureSession(sessionInfo, false);
            }
            finally
            {
                startingFromTvTab = false;
            }
        }

        public override bool startCaptureSession(CaptureSessionInfo sessionInfo, bool runConfigurationWizard = false)
        {
            if (!startingFromTvTab)
            {
                IsFromTvTab = false;
                IsRecordingInPlayer = false;
                TvTags = null;
            }

            var started = base.startCaptureSession(sessionInfo, runConfigurationWizard);
            if (!started)
            {
                IsFromTvTab = false;
            }

            return started;
        }

        public override void sessionFinished()
        {
            base.sessionFinished();
            IsFromTvTab = false;
            IsRecordingInPlayer = false;
        }

        public override void OnStreamCreated(CapturedItem item)
        {
            if (IsFromTvTab && TvTags != null)
            {
                applyTvTags(item.CoreItem, TvTags);
            }

            base.OnStreamCreated(item);
        }

        public override void OnStreamFinished(CapturedItem item)
        {
            base.OnStreamFinished(item);
            DelayedRemoveItem(item);
        }

        public override void OnStreamDestroyed(CapturedItem item)
        {
            base.OnStreamDestroyed(item);
            DelayedRemoveItem(item);
        }

        private static void applyTvTags(ICaptureCoreItem coreItem, TvSessionTags tags)
        {
            coreItem.Tags.Title = tags.Title;
            coreItem.Tags.Artist = tags.TvNetworkName;
            coreItem.Tags.Album = tags.TvShow;
            int year;
            if (int.TryParse(tags.Year, out year))
            {
                coreItem.Tags.Year = year;
            }

            coreItem.Tags.set(MovieType.TvShow, tags.TvShow, tags.Title, 0, 0);

            if (!string.IsNullOrEmpty(tags.Title))
            {
                coreItem.Description = tags.Title;
            }

            coreItem.HasAppliedSessionTags = true;
        }
    }
}
