/*
 * Holds the display and interaction state for one broadcast or podcast entry in a list. The
 * parameterless constructor sets neutral defaults. updateFromListItem later copies the id,
 * favorite flag, navigation URL and drag/drop data from a server list entry. Several setters also
 * raise notifications for derived properties, so bindings to PodcastIconState and ShowFolgenButton
 * refresh when their inputs change. Subclasses fill the protected setters and may override the
 * favorite flag, the episode count text and getTormeraConcept.
 */
using IxroVex.Utils;
using SolneTor;
using jData.broadcast;
using BelsaTra.Utils;
using System;
using System.Collections.Generic;

namespace IxroVex
{
    //basic meta information on a single radio/tv station/video, or a single podcast (single podcast here: the outer layer of Podcasts can also be a podcast!)    
    public class BroadcastItem : ListItemBase
    {                        
        public BroadcastItem()
        {
            this.ItemId = 0;
            this.Is_TVProgram = false;
            this.DisplayDate = string.Empty;
            this.TilesLowerBandText_FirstLine_Big = null;
            this.TilesLowerBandText_FirstLine_Small = null;
            this.TilesLowerBandText_SecondLine_Big = null;
            this.TilesLowerBandText_SecondLine_Small = null;
            this.IsDragable = false;
            this.DragTargetType = string.Empty;
            this.BroadcastItemLogo = null;
        }

        public void updateFromListItem(jData.ListItem listItem)
        {
            // A null entry leaves every field as it was.
            if (listItem != null)
            {                
                this.ItemId = listItem.itemID;
                // Only the value 1 counts as a favorite; 0 or any other number gives false.
                this.IsFavorite = 1 == listItem.isFavorite;
                this.NavigationURL = listItem.navigationURL;
                this.IsDragable = listItem.isDragSource;
                // Stores the runtime type name of the entry, not a value read from it.
                this.DragTargetType = listItem.GetType().ToString();
                // An empty or missing list from the server keeps whatever drop types were stored
                // before, so this method only ever replaces the drop targets and never clears
                // them.
                if (listItem.dropTargetForTypes != null && listItem.dropTargetForTypes.Count > 0) { this.dropTargetForTypes = listItem.dropTargetForTypes; }
            }
        }        

        /// <summary>
        /// is this a video/tv broadcast, or a radio/audio-only broadcast
        /// </summary>        
        public bool Is_TVProgram { get; protected set; }

        /// <summary>
        /// will be displayed next to the title of the item, normally in List- and BigView mode
        /// </summary>        
        public string DisplayDate { get; protected set; }

        /// <summary>
        /// the duration of the item, not always knwon
        /// </summary>        
        public int DurationMins { get; protected set; }

        /// <summary>
        /// ist das erste Wort bzw der erste Teil in der ersten LowerBand Zeile
        /// </summary>        
        public string TilesLowerBandText_FirstLine_Big { get; protected set; }

        public string TilesLowerBandText_FirstLine_Small { get; protected set; }

        public string TilesLowerBandText_SecondLine_Big { get; protected set; }
        public string TilesLowerBandText_SecondLine_Small { get; protected set; }

        public int ItemId { get; protected set; }

        public bool IsDragable { get; protected set; }
        public string DragTargetType
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns false until updateFromListItem has stored a non-empty list; after that it is a
        /// plain membership test on the type string.
        /// </summary>
        public bool isDropTargetForType( string type )
        {
            if (null != dropTargetForTypes)
            {
                return dropTargetForTypes.Contains( type );
            }
            else
            {
                return false;
            }
        }
        private List<string> dropTargetForTypes;

        private bool isFavorite;
        public virtual bool IsFavorite
        {
            get { return isFavorite; }
            set
            {
                SetAndNotify(ref isFavorite, value, "IsFavorite", "PodcastIconState");
            }
        }

        private bool isSubscribed;
        public bool IsSubscribed
        {
            get { return isSubscribed; }
            protected set
            {
                SetAndNotify(ref isSubscribed, value, "IsSubscribed", "PodcastIconState");
            }
        }
     
        /// <summary>
        /// Builds a number from the favorite, subscription and video state. A favorite alone gives
        /// 3, a subscribed favorite gives 7, and a subscription without favorite gives 0. A video
        /// that is not a TV program adds 16, so a subscribed favorite video podcast yields 23.
        /// IsVideo comes from the base class.
        /// </summary>
        public int PodcastIconState
        {
            get
            {
                int podcastIconState = 0; // nothing
                if (IsFavorite)
                {
                    podcastIconState = 3;
                    if (IsSubscribed)
                    {
                        podcastIconState = 7;
                    }
                }

                if (this.IsVideo && !this.Is_TVProgram)
                {
                    podcastIconState += 16;
                }
                return podcastIconState;
            }
        }

        /// <summary>
        /// 16 matches the video offset added in PodcastIconState; any other item gives 0.
        /// </summary>
        public int VideoIconState
        {
            get
            {
                if (this.IsVideo)
                {
                    return 16;
                }
                else
                {
                    return 0;
                }
            }
        }
        
        public CachedImageBase BroadcastItemLogo { get; protected set; }
        private string navigationURL = string.Empty;
        public string NavigationURL 
        { 
            get { return navigationURL; }
            protected set 
            {
                // Also notifies ShowFolgenButton, which depends on this URL.
                SetAndNotify(ref navigationURL, value, "NavigationURL", "ShowFolgenButton");
            }
        }

        //Note: Don´t show the "Folgen" Button if the NavigationURL is empty, button press would not work anyway
        public bool ShowFolgenButton
        {
            get
            {
                // Example: 5 episodes and a non-empty URL show the button; 1 episode or an empty
                // URL hide it.
                return EpisodesCount > 1 && !string.IsNullOrEmpty(NavigationURL);
            }
        }

        private int episodesCount = 0;
        public int EpisodesCount 
        {
            get { return episodesCount; }
            protected set
            {
                // Raises only EpisodesCountDisplayText, the value bound for the count text.
                SetAndNotify(ref episodesCount, value, "EpisodesCountDisplayText");
            }
        }

        // overriden by Podcasts
        public virtual string EpisodesCountDisplayText
        {
            get { return episodesCount.ToString(); }
        }        

        /// <summary>
        /// Base items have no concept and return null; subclasses may override this.
        /// </summary>
        public virtual TormeraConcept getTormeraConcept()
        {
            return null;
        }        
    }
}
