/*
 * Models one entry of the wish list shown in the wishes view as a bindable item: an artist, album
 * or compilation wish, a wished track, or a track found for a wish. Parent wishes hold their
 * tracks in Tracks, and updateParentWishlistState pushes the list-wide state down that tree.
 * updateWishItemState stores per-item counts and the fulfillment state. updateStateAppearance
 * combines both states into CurrentItemState, whose setter derives the display flags. Subclasses
 * supply the type-specific parts through the virtual update hooks, and findAndUpdateItem routes a
 * server ListItem to this item or to one direct child.
 */
using ManagedInterfaces;
using System;
using System.Windows;
using SolneTor;
using jData.wishlist;
using System.Linq;
using jData;
using System.Collections.Generic;
using NewArtistBrowser;
using System.Windows.Media;
using BelsaTra.Utils;
using System.Collections.ObjectModel;
using ManagedConfig;

namespace IxroVex
{
    public abstract class WishItem : ItemDisplayData
    {
        #region member variable_fields
        /// <summary>
        /// Format for the FileName summary, loaded once by the static constructor from a string
        /// resource with "{0} filenames" as fallback; with the fallback, 3 local copies give "3
        /// filenames".
        /// </summary>
        static string fileNameFieldFormat = string.Empty;

        /// <summary>
        /// Last fulfillment state received through updateWishItemState; null means none was
        /// received, which updateStateAppearance treats separately.
        /// </summary>
        FulfillmentState currentFulfillmentState;
        double likelyhood;
        bool useActiveTextColor;
        bool showFulfillmentStateIcon;
        /// <summary>
        /// Last state pushed by updateParentWishlistState; it starts at the enum default until the
        /// first push.
        /// </summary>
        WishlistState wishlistState;
        int availableTracksCount;
        bool isExpanded;
        int locallyAvailableCount;
        bool isReviewedTrackVersionExisting;
        bool canBeRetrievedInMo;
        int currentlyRecordingCount;
        int currentlyFulfilledCount;
        bool hasAtLeastOneNewFile;
        bool showCurrentlyFulfilledCount;
        string imagePath;
        /// <summary>
        /// Starts as Idle with isCurrentStateIdle true, so the two agree before the first update.
        /// </summary>
        WishedItemState currentItemState = WishedItemState.Idle;
        bool isCurrentStateIdle = true;
        /// <summary>
        /// Child items of this wish; each child is a WishItem too and receives the same wishlist
        /// state updates.
        /// </summary>
        ObservableCollection<WishItem> tracks = new ObservableCollection<WishItem>();
        bool hasBestLocalTrackInfo;
        bool isReviewVisible;
        bool isBestVersionCutable;

        #endregion

        static WishItem() {
            fileNameFieldFormat = GUIUtils.GetStringResource("MultiSelectionItemDisplayData_Summary_nFilenames", "{0} filenames");
        }

        protected const int DUMMY_LIST_ITEM_ID = -1;

        /// <summary>
        /// Result of updateStateAppearance, grouped by list phase (Running or Completed) and
        /// outcome. The explicit numbers are what isValidWishedState accepts as numeric input, so 7
        /// is valid and 14 is not.
        /// </summary>
        public enum WishedItemState
        {
            IdleNotWished = 0,
            Idle = 1,
            Running_Unfinished_Waiting = 2,
            Running_Unfinished_Recording = 3,
            Running_Fulfilled_HasReviewedTrack = 4,
            Running_Fulfilled_LimitReached = 5,
            Running_Exhausted_PartlyFulfilled = 6,
            Running_Exhausted_NothingFound = 7,
            Completed_Unfinished_HasRecordings = 8,
            Completed_Unfinished_NoRecordings = 9,
            Completed_Fulfilled_HasReviewedTrack = 10,
            Completed_Fulfilled_LimitReached = 11,
            Completed_Exhausted_PartlyFulfilled = 12,
            Completed_Exhausted_NothingFound = 13,
        }

        #region members

        public string WishUID
        {
            get;
            protected set;
        }

        public int ServerListItemId
        {
            get;
            private set;
        }

        public WishItemType ItemType
        {
            get;
            private set;
        }

        public bool IsArtistWish
        {
            get
            {
                return ItemType == WishItemType.Artist;
            }
        }

        public bool IsAlbumWish
        {
            get
            {
                return ItemType == WishItemType.ArtistAlbum || ItemType == WishItemType.Compilation;
            }
        }

        public bool IsResultingTrack
        {
            get
            {
                return ItemType == WishItemType.ResultTrack;
            }
        }

        public bool IsTrack
        {
            get
            {
                return ItemType == WishItemType.WishedTrack || ItemType == WishItemType.ResultTrack;
            }
        }

        public bool IsCompilationAlbum
        {
            get { return ItemType == WishItemType.Compilation; }
        }



        /// <summary>
        /// True once at least one child was added through AddWishItemChild.
        /// </summary>
        public bool hasChildren()
        {
            return this.Tracks.Count > 0;
        }
        /// <summary>
        /// the display name now used for all wishes: Title - [Artist] - [Album](1/12)
        /// </summary>
        public string WishesListBoxDisplayName
        {
            get;
            protected set;
        }

        /// <summary>
        /// Short label per wish type: an ArtistAlbum wish reads "Artist - Album", a compilation
        /// only its album, and any other unlisted type an empty string.
        /// </summary>
        public string Name4MenuItems
        {
            get
            {
                switch (ItemType)
                {
                    case WishItemType.Artist:
                        return Artist;
                    case WishItemType.ArtistAlbum:
                        return string.Format("{0} - {1}", Artist, Album);
                    case WishItemType.Compilation:
                        return Album;
                    case WishItemType.WishedTrack:
                    case WishItemType.ResultTrack:
                        //we usually don't retrieve entire albums so it's much better to show the album tracks' artist - track instead (e.g. in editor window)
                        return string.Format("{0} - {1}", Artist, Title);
                    default:
                        return string.Empty;
                }
            }
        }

        #endregion members

        #region constructor

        /// <summary>
        /// Only stores identity; no state update runs here, so the item stays Idle until
        /// updateWishItemState or updateParentWishlistState is called.
        /// </summary>
        public WishItem(WishItemType itemType, string wishUID, int serverListItemId)
        {
            this.ItemType = itemType;
            this.WishUID = wishUID;
            this.ServerListItemId = serverListItemId;

        }

        #endregion constructor

        /// <summary>
        /// Only track items give a display item; artist, album and compilation wishes return null.
        /// </summary>
        public override ItemDisplayData getDisplayItem()
        {
            if (!IsTrack)
            {
                return null;
            }
            return this;
        }

        /// <summary>
        /// A track counts as playable only with at least one local copy; LocallyAvailableCount
        /// notifies this property when it changes.
        /// </summary>
        public override bool IsPlayable
        {
            get
            {
                return IsTrack && LocallyAvailableCount > 0;
            }
        }
        /// <summary>
        /// Artist-level wishes filter by artist and track items by title; any other type gives an
        /// empty string.
        /// </summary>
        public string PlaylistFilteringValue
        {
            get
            {
                switch (ItemType)
                {
                    case WishItemType.Artist:
                    case WishItemType.ArtistAlbum:
                    case WishItemType.Compilation:
                        return Artist;
                    case WishItemType.WishedTrack:
                    case WishItemType.ResultTrack:
                        return Title;
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// A null clientState or fulfillmentState yields zero counts. The reviewed-version hook and
        /// the stored fulfillment state must be set before updateStateAppearance, because that
        /// method reads both.
        /// </summary>
        protected void updateWishItemState(ClientState clientState, FulfillmentState fulfillmentState)
        { //valido pentru atribute specifice oricarui tip de wish
            LocallyAvailableCount = clientState == null ? 0 : clientState.numLocallyAvailable;
            updateIsReviewedTrackVersionExisting(clientState);

            currentFulfillmentState = fulfillmentState;

            CurrentlyRecordingCount = (fulfillmentState == null) ? 0 : fulfillmentState.numCurrentlyRecordingInJob;
            CurrentlyFulfilledCount = fulfillmentState == null ? 0 : fulfillmentState.numFulfilledInJob;

            updateStateAppearance();
        }

        #region property_grouping
        public double Likelyhood
        {
            get
            {
                return this.likelyhood;
            }
            set
            {
                SetAndNotify(ref this.likelyhood, value, "Likelyhood");
            }
        }

        public bool UseActiveTextColor
        {
            get
            {
                return this.useActiveTextColor;
            }
            private set
            {
                SetAndNotify(ref this.useActiveTextColor, value, "UseActiveTextColor");
            }
        }

        public bool ShowFulfillmentStateIcon
        {
            get
            {
                return this.showFulfillmentStateIcon;
            }
            private set
            {
                SetAndNotify(ref this.showFulfillmentStateIcon, value, "ShowFulfillmentStateIcon");
            }
        }

        /// <summary>
        /// Enum.IsDefined accepts an Int32 value or a member name string; null or a value of
        /// another numeric type makes it throw, and the catch turns that into false, so 1 and
        /// "Idle" pass while 1L does not.
        /// </summary>
        public static bool isValidWishedState(object value)
        {
            try
            {
                return Enum.IsDefined(typeof(WishedItemState), value);
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// The dependent flags are recomputed only when SetAndNotify returns true for a new value.
        /// </summary>
        public WishedItemState CurrentItemState
        {
            get
            {
                return this.currentItemState;
            }
            set
            {
                if (SetAndNotify(ref this.currentItemState, value, "CurrentItemState"))
                {
                    IsCurrentStateIdle = value == WishedItemState.Idle || value == WishedItemState.IdleNotWished;
                    // No icon for the idle states or for plain waiting; for example
                    // Running_Unfinished_Recording shows the icon while Running_Unfinished_Waiting
                    // does not.
                    ShowFulfillmentStateIcon = value != WishedItemState.Idle
                    && value != WishedItemState.IdleNotWished
                    && value != WishedItemState.Running_Unfinished_Waiting;

                    // The fulfilled count is hidden while idle and for the two NothingFound
                    // outcomes, where it would be zero.
                    ShowCurrentlyFulfilledCount = value != WishedItemState.Idle
                        && value != WishedItemState.IdleNotWished
                        && value != WishedItemState.Running_Exhausted_NothingFound
                        && value != WishedItemState.Completed_Exhausted_NothingFound;
                }
            }
        }

        public bool IsCurrentStateIdle
        {
            get
            {
                return this.isCurrentStateIdle;
            }
            set
            {
                SetAndNotify(ref this.isCurrentStateIdle, value, "IsCurrentStateIdle");
            }
        }

        /// <summary>
        /// Maps the wishlist phase and the item's fulfillment state to one WishedItemState. For
        /// example, wishlist Exhausted with Unfinished_Downloading and numFulfilledInJob 2 gives
        /// Completed_Exhausted_PartlyFulfilled, and 0 gives Completed_Exhausted_NothingFound.
        /// </summary>
        protected virtual void updateStateAppearance()
        {
            WishedItemState newState = WishedItemState.Idle;

            if (currentFulfillmentState != null)
            {
                // Any wishlist state not listed below leaves newState at Idle.
                switch (wishlistState)
                {
                    case WishlistState.Fulfilling:
                    case WishlistState.AwaitingNewWishes:
                    case WishlistState.Stopping:
                        {
                            switch (currentFulfillmentState.state)
                            {
                                case FulfillmentState.State.LimitReached:
                                    {
                                        newState = WishedItemState.Running_Fulfilled_LimitReached;
                                        break;
                                    }
                                case FulfillmentState.State.Unfinished_Downloading:
                                    {
                                        newState = currentFulfillmentState.numFulfilledInJob >= 1
                                            ? WishedItemState.Running_Exhausted_PartlyFulfilled
                                            : WishedItemState.Running_Exhausted_NothingFound;
                                        break;
                                    }
                                case FulfillmentState.State.Unfinished_Waiting:
                                    {
                                        // In the running phase the split depends on active
                                        // recordings, while the completed phase below splits on
                                        // fulfilled items instead.
                                        newState = currentFulfillmentState.numCurrentlyRecordingInJob >= 1
                                            ? WishedItemState.Running_Unfinished_Recording
                                            : WishedItemState.Running_Unfinished_Waiting;
                                        break;
                                    }
                                case FulfillmentState.State.NA:
                                    {
                                        newState = WishedItemState.IdleNotWished;
                                        break;
                                    }
                                case FulfillmentState.State.Idle:
                                default:
                                    {
                                        newState = WishedItemState.Idle;
                                        break;
                                    }
                            }
                            break;
                        }
                    case WishlistState.Fulfilled:
                    case WishlistState.Exhausted:
                    case WishlistState.Stopped:
                        {
                            switch (currentFulfillmentState.state)
                            {
                                case FulfillmentState.State.LimitReached:
                                    {
                                        newState = WishedItemState.Completed_Fulfilled_LimitReached;
                                        break;
                                    }
                                case FulfillmentState.State.Unfinished_Downloading:
                                    {
                                        newState = currentFulfillmentState.numFulfilledInJob >= 1
                                            ? WishedItemState.Completed_Exhausted_PartlyFulfilled
                                            : WishedItemState.Completed_Exhausted_NothingFound;
                                        break;
                                    }
                                case FulfillmentState.State.Unfinished_Waiting:
                                    {
                                        newState = currentFulfillmentState.numFulfilledInJob >= 1
                                            ? WishedItemState.Completed_Unfinished_HasRecordings
                                            : WishedItemState.Completed_Unfinished_NoRecordings;
                                        break;
                                    }
                                case FulfillmentState.State.NA:
                                    {
                                        newState = WishedItemState.IdleNotWished;
                                        break;
                                    }
                                case FulfillmentState.State.Idle:
                                default:
                                    {
                                        newState = WishedItemState.Idle;
                                        break;
                                    }
                            }
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
            else
            {
                // Without a fulfillment state, a result track is shown as not wished and any other
                // item as plain idle.
                newState = IsResultingTrack ? WishedItemState.IdleNotWished : WishedItemState.Idle;
            }

            // An existing reviewed version overrides every state above, including the null
            // fulfillment case, when the config filters new copies of reviewed tracks; the phase
            // still picks Running or Completed.
            if (isReviewedTrackVersionExisting && PostProcessingConfig.Instance.FilterTheNewCopiesOfReviewed)
            {
                if (wishlistState == WishlistState.Fulfilling
                    || wishlistState == WishlistState.AwaitingNewWishes
                    || wishlistState == WishlistState.Stopping)
                {
                    newState = WishedItemState.Running_Fulfilled_HasReviewedTrack;
                }
                else
                {
                    newState = WishedItemState.Completed_Fulfilled_HasReviewedTrack;
                }
            }

            // Active text color marks only items whose fulfillment state is Unfinished_Waiting,
            // independent of the final state.
            UseActiveTextColor = currentFulfillmentState != null
                && currentFulfillmentState.state == FulfillmentState.State.Unfinished_Waiting;

            // Assigned last so the setter derives the icon, idle and count flags from the final
            // value.
            CurrentItemState = newState;
        }
        #endregion

        #region level 0,1,2

        /// <summary>
        /// Stores the state, refreshes this item and recurses through Tracks, so every descendant
        /// ends up with the same wishlist state.
        /// </summary>
        public void updateParentWishlistState(WishlistState newState)
        {
            wishlistState = newState;
            updateStateAppearance();

            //call for children
            foreach (WishItem child in Tracks)
            {
                child.updateParentWishlistState(newState);
            }
        }

        /// <summary>
        /// Hook called by findAndUpdateItem with the matching ListItem; this base version does
        /// nothing.
        /// </summary>
        public virtual void updateWishItem(object serverData)
        {
            //OVERRIDE AND SAVE THE UPDATED STATE SPECIFIC TO EACH WISH TYPE
        }

        /// <summary>
        /// Hook called after a direct child was updated from server data, so a parent can recompute
        /// aggregates; empty here.
        /// </summary>
        public virtual void onChildWasUpdated()
        { //when child wish changes, also update the parent's whish
            //OVERRIDE AND SAVE THE UPDATED STATE SPECIFIC TO EACH WISH TYPE
        }

        /// <summary>
        /// Matches the ListItem against this item's id first, then, when the item's groupID equals
        /// this id, against direct children only. It returns false when nothing matches, including
        /// when the group matches but no child has the item id.
        /// </summary>
        public bool findAndUpdateItem(ListItem item)
        {
            if (this.ServerListItemId == item.itemID)
            {
                updateWishItem(item);
                return true;
            }
            else if (this.ServerListItemId == item.groupID)
            {
                foreach (WishItem subTrack in this.tracks)
                {
                    if (subTrack.ServerListItemId == item.itemID)
                    {
                        subTrack.updateWishItem(item); //updates the child track
                        onChildWasUpdated(); //updates the parent artist
                        return true;
                    }
                }
            }

            return false;
        }
        #endregion

        #region level 0

        public ObservableCollection<WishItem> Tracks
        {
            get
            {
                return this.tracks;
            }
        }

        /// <summary>
        /// The new child gets the parent's current wishlist state at once, so its appearance
        /// matches before the next list-wide update.
        /// </summary>
        public void AddWishItemChild(WishItem item)
        {
            tracks.Add(item);
            item.updateParentWishlistState(wishlistState);
        }

        public int AvailableTracksCount
        {
            get
            {
                return this.availableTracksCount;
            }
            protected set
            {
                SetAndNotify(ref this.availableTracksCount, value, "AvailableTracksCount");
            }
        }

        public bool IsExpanded
        {
            get
            {
                return this.isExpanded;
            }
            set
            {
                SetAndNotify(ref this.isExpanded, value, "IsExpanded");
            }
        }

        /// <summary>
        /// Also notifies IsPlayable and IsTrackWithDuplicateFiles, both derived from this count.
        /// </summary>
        public int LocallyAvailableCount
        {
            get
            {
                return this.locallyAvailableCount;
            }
            set
            {
                if (SetAndNotify(ref this.locallyAvailableCount, value, "LocallyAvailableCount", "IsPlayable", "IsTrackWithDuplicateFiles"))
                {
                    // Compilation wishes never allow retrieval, whatever their local count.
                    CanBeRetrievedInMo = value > 0 && !IsCompilationAlbum;
                    if (value > 0)
                    {
                        // FileName holds a count summary, for example 2 gives "2 filenames" with
                        // the fallback format, and is cleared at zero.
                        FileName = string.Format(fileNameFieldFormat, value);
                    }
                    else
                    {
                        FileName = string.Empty;
                    }
                }
            }
        }

        public bool IsReviewedTrackVersionExisting
        {
            get
            {
                return this.isReviewedTrackVersionExisting;
            }
            set
            {
                SetAndNotify(ref this.isReviewedTrackVersionExisting, value, "IsReviewedTrackVersionExisting");
            }
        }

        /// <summary>
        /// Hook run by updateWishItemState before the appearance update; overrides are expected to
        /// set IsReviewedTrackVersionExisting from clientState, which may be null.
        /// </summary>
        protected virtual void updateIsReviewedTrackVersionExisting(ClientState clientState)
        {
            //OVERRIDE AND SAVE THE UPDATED STATE SPECIFIC TO EACH WISH TYPE
        }

        public bool CanBeRetrievedInMo
        {
            get
            {
                return this.canBeRetrievedInMo;
            }
            set
            {
                SetAndNotify(ref this.canBeRetrievedInMo, value, "CanBeRetrievedInMo");
            }
        }

        #endregion

        #region level 1,2

        /// <summary>
        /// True only for tracks with two or more local copies.
        /// </summary>
        public bool IsTrackWithDuplicateFiles
        {
            get { return IsTrack && LocallyAvailableCount > 1; }
        }

        public virtual int CurrentlyRecordingCount
        {
            get
            {
                return this.currentlyRecordingCount;
            }
            set
            {
                SetAndNotify(ref this.currentlyRecordingCount, value, "CurrentlyRecordingCount");
            }
        }

        public virtual int CurrentlyFulfilledCount
        {
            get
            {
                return this.currentlyFulfilledCount;
            }
            set
            {
                // HasAtLeastOneNewFile follows this count and is only reset when the count
                // actually changes.
                if (SetAndNotify(ref this.currentlyFulfilledCount, value, "CurrentlyFulfilledCount"))
                {
                    HasAtLeastOneNewFile = value > 0;
                }
            }
        }

        public bool HasAtLeastOneNewFile
        {
            get
            {
                return this.hasAtLeastOneNewFile;
            }
            set
            {
                SetAndNotify(ref this.hasAtLeastOneNewFile, value, "HasAtLeastOneNewFile");
            }
        }

        public bool ShowCurrentlyFulfilledCount
        {
            get
            {
                return this.showCurrentlyFulfilledCount;
            }
            set
            {
                SetAndNotify(ref this.showCurrentlyFulfilledCount, value, "ShowCurrentlyFulfilledCount");
            }
        }
        #endregion

        #region level 2

        /// <summary>
        /// Base items have no BaseWish form and return null; subclasses override.
        /// </summary>
        public virtual Wishlist.BaseWish convert2BaseWish()
        {
            return null;
        }
        #endregion

        #region level ANY

        /// <summary>
        /// Null or empty paths are ignored, so an earlier path is kept.
        /// </summary>
        protected void setCoverPath(string coverPath)
        {
            if (!string.IsNullOrEmpty(coverPath))
            {
                imagePath = coverPath;
            }
        }

        /// <summary>
        /// Loads the picture lazily: the first read with a pending path and no picture starts a
        /// request with onPrimaryPictureDownloaded as callback, then clears the path so later reads
        /// do not request again. Until the callback runs, the base picture may still be null.
        /// </summary>
        public override System.Windows.Media.ImageSource PrimaryPicture
        {
            get
            {
                if (imagePath != null && base.PrimaryPicture == null)
                {
                    ArtistsImagesProvider.Instance.getBitmapImage(imagePath, this.onPrimaryPictureDownloaded);
                    imagePath = null;
                }

                return base.PrimaryPicture;
            }
        }

        /// <summary>
        /// Iterates over a ToList copy because removing from Tracks while enumerating it directly
        /// would throw. Matching children are appended to the caller's foundItems list and removed
        /// from this item.
        /// </summary>
        public void removeChildItemsByListItemId(List<WishItem> foundItems, List<int> itemIdsList)
        {
            foreach (WishItem wish in this.Tracks.ToList<WishItem>())
            {
                if (itemIdsList.Contains(wish.ServerListItemId))
                {
                    foundItems.Add(wish);
                    this.Tracks.Remove(wish);
                }
            }
        }

        /// <summary>
        /// Result tracks and empty-artist dummy tracks count as children; canDragItem uses this to
        /// block dragging them.
        /// </summary>
        public bool isChildItem()
        {
            return this.ItemType == WishItemType.ResultTrack || this.ItemType == WishItemType.EmptyArtistDummyTrack;
        }

        public bool canDragItem()
        {
            return !isChildItem();
        }

        /// <summary>
        /// Debug text with left-aligned padding: WishUID takes at least 4 characters and the track
        /// number 2, so uid "12" and track 3 print as "wishUid=12   #3 .".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} wishUid={1,-4} #{2,-2}. {3} - {4} - {5}"
                , this.GetType().Name
                , WishUID
                , this.trackNumber
                , title
                , artist
                , album);

        }

        public bool HasBestLocalTrackInfo
        {
            get
            { return hasBestLocalTrackInfo; }
            set
            {
                this.SetAndNotify(ref hasBestLocalTrackInfo, value, "HasBestLocalTrackInfo");
            }
        }

        public bool IsReviewVisible
        {
            get
            { return isReviewVisible; }
            set
            {
                this.SetAndNotify(ref isReviewVisible, value, "IsReviewVisible");
            }
        }

        public string BestLocalTrackPath
        {
            get; private set;
        }

        public bool IsBestVersionCutable
        {
            get { return isBestVersionCutable; }
            set { SetAndNotify(ref isBestVersionCutable, value, "IsBestVersionCutable"); }
        }

        /// <summary>
        /// Queries the best duplicate only when at least one local copy exists, passing artist,
        /// title and whether video is the current media type. A found file fills the best-track
        /// fields and returns true; otherwise every field is reset and false returned.
        /// IsReviewVisible follows the same config flag in both cases.
        /// </summary>
        public bool updateBestLocalTrackInfo()
        {
            if (this.LocallyAvailableCount > 0)
            {
                ManagedInterfaces.MoFileInfo track = MOP.MoTabHolder.MusicOrganizerManaged.getBestDuplicate(this.Artist, this.Title, WishesTabDataModel.isCurrentMediaTypeVideo());
                if (track != null)
                {
                    HasBestLocalTrackInfo = true;
                    IsReviewVisible = PostProcessingConfig.Instance.FilterTheNewCopiesOfReviewed;
                    IsReviewed = track.IsReviewed;
                    BestLocalTrackPath = track.Path;
                    IsBestVersionCutable = track.CutEnabled;
                    return true;
                }
            }

            HasBestLocalTrackInfo = false;
            IsReviewVisible = PostProcessingConfig.Instance.FilterTheNewCopiesOfReviewed;
            IsReviewed = false;
            BestLocalTrackPath = string.Empty;
            IsBestVersionCutable = false;
            return false;
        }
        #endregion
    }
}
