/*
 * Turns one server list entry (a program with its latest episode, a single episode, or an episode
 * detail row) into a displayable broadcast item. Each constructor first resets inherited data
 * through initDefaultData, then fills the list-view lines, tile texts, thumbnail and duration from
 * the episode. Identity depends on IsSingleEpisode: program entries compare by program UID,
 * episode entries by episode UID, and Equals, GetHashCode and BroadcastUID all follow that choice.
 * The item can be attached to shared living display data, either created lazily in getDisplayItem
 * or handed in through the two setters.
 */
using System;
using IxroVex;
using IxroVex.TormeraServerAPI;
using SolneTor;
using jData;
using jData.broadcast.tv;
using GlobalPlayer;
using IxroVex.Utils;

namespace TVPrograms
{
    public class TVProgramItem : BroadcastItem, IEquatable<TVProgramItem>
    {
        #region Members

        /// <summary>
        /// Empty for single-episode items, so for them identity and hashing fall back to
        /// EpisodeBroadcastUID.
        /// </summary>
        private string programBroadcastUID = string.Empty;

        private TVProgram_LivingItemDisplayData livingItemDisplayData;
        private TVProgram_LivingItemDisplayData _playItem;
        #endregion

        /// <summary>
        /// Used for both program rows (isEpisode false, episode is the program's latest episode)
        /// and episode rows (isEpisode true); both program and episode must be non-null because
        /// both are dereferenced.
        /// </summary>
        public TVProgramItem(ListItem listItem, Program program, ProgramEpisode episode, bool isEpisode, 
            string basePath, string resource)
        {
            Is_TVProgram = true;
            IsSingleEpisode = isEpisode;

            // Must run before the text lines are assigned, because it clears all three list-view
            // lines.
            initDefaultData(listItem);

            ResourceName = resource;
            BasePath = basePath;

            EpisodeBroadcastUID = episode.programEpisodeUID;
            // A single episode gets no program UID, so two episode rows of one program still count
            // as different items.
            programBroadcastUID = isEpisode ? string.Empty : program.programUID;
            BroadcastItemLogo = getThumbnailImage(episode.thumbnailUrl);

            ListViewFirstLine = program.programName + " - " + program.channelName;
            ListViewSecondLine = episode.episodeName;
            ListViewThirdLine = formatEpisodeDateAndTime(episode);

            DisplayDate = episode.displayDate;
            DurationMins = episode.durationMins;

            // Emphasis flips by kind: episode tiles show the episode name big under a small
            // program line, while program tiles show the program line big over a small episode
            // name.
            if (isEpisode) {
                TilesLowerBandText_FirstLine_Small = ListViewFirstLine;
                TilesLowerBandText_SecondLine_Big = episode.episodeName;
            }
            else {
                TilesLowerBandText_FirstLine_Big = ListViewFirstLine;
                TilesLowerBandText_SecondLine_Small = episode.episodeName;
            }

            // 0 < EpisodesCount
            EpisodesCount = program.episodeCount > 0 ? program.episodeCount : 0;
            NavigationURL = listItem.navigationURL;
            ChannelName = program.channelName;
        }

        /// <summary>
        /// Builds an episode item from a detail row; when listItem.episode is null only the
        /// defaults are set and EpisodeBroadcastUID stays null.
        /// </summary>
        public TVProgramItem(EpisodeDetailListItem listItem, string basePath, string resource)
        {
            Is_TVProgram = true;
            IsSingleEpisode = true;

            initDefaultData(listItem);

            ResourceName = resource;
            BasePath = basePath;

            if (listItem.episode != null)
            {
                EpisodeBroadcastUID = listItem.episode.programEpisodeUID;
                BroadcastItemLogo = getThumbnailImage(listItem.episode.thumbnailUrl);

                ListViewFirstLine = listItem.episode.episodeName;
                ListViewSecondLine = formatEpisodeDateAndTime(listItem.episode);
                ListViewThirdLine = null;

                DisplayDate = listItem.episode.displayDate;
                DurationMins = listItem.episode.durationMins;

                // Unlike the list view, the tile puts the air time next to the name and shows the
                // description below.
                TilesLowerBandText_FirstLine_Big = formatEpisodeNameAndTime(listItem.episode);
                TilesLowerBandText_SecondLine_Small = listItem.episode.description;
            }
        }

        private void initDefaultData(ListItem listItem)
        {
            // Copies the inherited fields from the list entry; the display lines are cleared after
            // it so each constructor supplies its own text.
            updateFromListItem(listItem);

            NavigationUrl = listItem.navigationURL;

            // clear
            ListViewFirstLine = null;
            ListViewSecondLine = null;
            ListViewThirdLine = null;

            PlayableUrl = string.Empty;
        }

        /// <summary>
        /// A value starting with "/" is treated as a server-relative path and wrapped in
        /// CachedServerImage; anything else is a full address for CachedImage, and null or empty
        /// gives no image.
        /// </summary>
        public static CachedImageBase getThumbnailImage(string uri)
        {
            if (string.IsNullOrEmpty(uri))
                return null;
            if (uri.StartsWith("/"))
                return new CachedServerImage(uri);
            return new CachedImage(uri);
        }

        #region Props

        public string ResourceName { get; set; }
        public string BasePath { get; set; }
        public string NavigationUrl { get; set; }
        public string ChannelName { get; set; }
        public bool IsSingleEpisode { get; private set; }
        public string PlayableUrl { get; set; }
        public string EpisodeBroadcastUID { get; private set; }
        /// <summary>
        /// Returns the same UID that Equals and GetHashCode use for this item's kind.
        /// </summary>
        public string BroadcastUID {
            get {
                return IsSingleEpisode ? EpisodeBroadcastUID : programBroadcastUID;
            }
        }
        public string ListViewFirstLine { get; private set; }
        public string ListViewSecondLine { get; private set; }
        public string ListViewThirdLine { get; private set; }

        #endregion

        #region IEquatable<TVProgramItem>

        public bool Equals(TVProgramItem other)
        {
            // Items of different kinds are never equal, even when a program's UID happens to equal
            // an episode's UID.
            if (other != null && IsSingleEpisode == other.IsSingleEpisode) {
                if (!IsSingleEpisode) {
                    return programBroadcastUID == other.programBroadcastUID;
                }
                return EpisodeBroadcastUID == other.EpisodeBroadcastUID;
            }

            return false;
        }

        public override bool Equals(object other)
        {
            return (other is TVProgramItem) && Equals(other as TVProgramItem);
        }

        public override int GetHashCode()
        {
            // Hashes the same UID that Equals compares, so equal items hash alike; a null or empty
            // UID hashes to 0.
            string str = IsSingleEpisode ? EpisodeBroadcastUID : programBroadcastUID;
            if (!string.IsNullOrEmpty(str))
                return str.GetHashCode();
            return 0;
        }

        public override ItemDisplayData getDisplayItem()
        {
            // Created once per item, keyed by the episode UID; the headline is set only at
            // creation, while the fields below are refreshed on every call.
            if (livingItemDisplayData == null)
            {
                livingItemDisplayData = new TVProgram_LivingItemDisplayData(EpisodeBroadcastUID, ResourceName, BasePath, NavigationUrl);
                livingItemDisplayData.Headline = ListViewFirstLine;
            }
            if (livingItemDisplayData != null)
            {
                livingItemDisplayData.setAttachedTabPlayingItem(this);
                livingItemDisplayData.Path = BasePath; //must always be set
                livingItemDisplayData.LivingItemNavigationUrl = NavigationUrl;
                livingItemDisplayData.IsPlaying = IsPlaying;
            }
            return livingItemDisplayData;
        }

        /// <summary>
        /// The argument must be non-null since it is dereferenced right away; it replaces any
        /// display data built earlier by getDisplayItem.
        /// </summary>
        public void setLivingItemDisplayData(TVProgram_LivingItemDisplayData itemDisplayData)
        {
            livingItemDisplayData = itemDisplayData;
            livingItemDisplayData.setAttachedTabPlayingItem(this);
        }

        public void setPlayItemDisplayData(TVProgram_LivingItemDisplayData playItem)
        {
            _playItem = playItem;
            _playItem.setAttachedTabPlayingItem(this);
        }

        #endregion

        #region Private

        private string formatEpisodeNameAndTime(ProgramEpisode episode) {
            return string.IsNullOrEmpty(episode.time) ? episode.episodeName :
                string.Format("{0} ({1})", episode.episodeName, episode.time);
        }

        /// <summary>
        /// With displayDate "D" and time "T" the result is "D (T)"; with no time it is just "D".
        /// </summary>
        private string formatEpisodeDateAndTime(ProgramEpisode episode) {
            return string.IsNullOrEmpty(episode.time) ? episode.displayDate :
                string.Format("{0} ({1})", episode.displayDate, episode.time);
        }

        #endregion

        /// <summary>
        /// TV items are never downloaded, so this always reports false.
        /// </summary>
        public bool IsDownloading { get { return false; } }

    }
}
