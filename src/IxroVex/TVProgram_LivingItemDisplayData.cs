using GlobalPlayer;

namespace IxroVex
{
    /// <summary>
    /// Display and play data of a TV programme or episode. The browser player asks the server for
    /// the playable URL of PlayableEpisodeUID.
    /// </summary>
    public class TVProgram_LivingItemDisplayData : LivingItemDisplayData
    {
        private string playableUrl = string.Empty;

        public TVProgram_LivingItemDisplayData(string episodeBroadcastUID, string resource, string path, string navigationUrl)
            : base(episodeBroadcastUID, resource, path, navigationUrl)
        {
            IsTV = true;
            IsVideo = true;
            ChannelName = string.Empty;
            Description = string.Empty;
        }

        /// <summary>
        /// The episode that is played; the UID the item is known by.
        /// </summary>
        public string PlayableEpisodeUID
        {
            get { return LivingItemBroadcastUID; }
        }

        /// <summary>
        /// The URL the server gave for the episode, kept once it was played.
        /// </summary>
        public string PlayableUrl
        {
            get { return playableUrl; }
            set
            {
                if (playableUrl != value)
                {
                    playableUrl = value;
                    Notify("PlayableUrl");
                }
            }
        }

        public string ChannelName { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// A live channel (no position to seek to).
        /// </summary>
        public bool IsLive { get; set; }

        /// <summary>
        /// The name shown for the video while it plays.
        /// </summary>
        public string PlayableDisplayName
        {
            get { return string.IsNullOrEmpty(PlayerDisplayName) ? Headline : PlayerDisplayName; }
        }

        /// <summary>
        /// Takes the channel, texts and date from the TV row it is shown for.
        /// </summary>
        public override void setAttachedTabPlayingItem(PlayableItem item)
        {
            base.setAttachedTabPlayingItem(item);
            var tvItem = item as TVPrograms.TVProgramItem;
            if (tvItem != null)
            {
                if (!string.IsNullOrEmpty(tvItem.ChannelName))
                    ChannelName = tvItem.ChannelName;
                if (string.IsNullOrEmpty(Headline))
                    Headline = tvItem.ListViewFirstLine;
                if (string.IsNullOrEmpty(PlayerDisplayName))
                    PlayerDisplayName = Headline;
                if (string.IsNullOrEmpty(Title))
                    Title = tvItem.IsSingleEpisode ? tvItem.ListViewFirstLine : tvItem.ListViewSecondLine;
                if (string.IsNullOrEmpty(Description))
                    Description = tvItem.IsSingleEpisode ? tvItem.ListViewSecondLine : tvItem.ListViewThirdLine;
                int year;
                if (Year == 0 && !string.IsNullOrEmpty(tvItem.DisplayDate) && tvItem.DisplayDate.Length >= 4
                    && int.TryParse(tvItem.DisplayDate.Substring(tvItem.DisplayDate.Length - 4), out year))
                    Year = year;
            }
        }
    }
}
