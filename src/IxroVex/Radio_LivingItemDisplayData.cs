namespace IxroVex
{
    /// <summary>
    /// Display and play data of a radio station; the radio player plays its stream item.
    /// </summary>
    public class Radio_LivingItemDisplayData : LivingItemDisplayData
    {
        private bool showPlayTime;
        private long playTimeInSeconds;
        private bool isRecording;
        private bool isBuffering;

        public Radio_LivingItemDisplayData(string streamUID, RTStreamItem streamItem, string resource, string path, string navigationUrl)
            : base(streamUID, resource, path, navigationUrl)
        {
            RadioStreamItem = streamItem;
        }

        public RTStreamItem RadioStreamItem { get; private set; }

        /// <summary>
        /// The server knows exactly when the current track began.
        /// </summary>
        public bool PreciseAge { get; set; }

        public bool ShowPlayTime
        {
            get { return showPlayTime; }
            set
            {
                if (showPlayTime != value)
                {
                    showPlayTime = value;
                    Notify("ShowPlayTime");
                }
            }
        }

        /// <summary>
        /// How long the current track has been playing.
        /// </summary>
        public long PlayTimeInSeconds
        {
            get { return playTimeInSeconds; }
            set
            {
                if (playTimeInSeconds != value)
                {
                    playTimeInSeconds = value;
                    Notify("PlayTimeInSeconds");
                }
            }
        }

        /// <summary>
        /// A track of the station is being recorded.
        /// </summary>
        public bool IsRecording
        {
            get { return isRecording; }
            set
            {
                if (isRecording != value)
                {
                    isRecording = value;
                    Notify("IsRecording");
                }
            }
        }

        /// <summary>
        /// The station is recorded, but no valid track has begun yet.
        /// </summary>
        public bool IsBuffering
        {
            get { return isBuffering; }
            set
            {
                if (isBuffering != value)
                {
                    isBuffering = value;
                    Notify("IsBuffering");
                }
            }
        }
    }
}
