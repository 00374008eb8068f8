/*
 * Holds the bindable state of the radio tab and keeps each collection as a single live instance:
 * loads clear and refill them, and replace events swap single rows in place. The two player
 * playlists sit on TheList and SingleStationPlayItems, so every reload and replacement reaches the
 * player without handing it new lists. SingleStationPlayItems is derived, always the current
 * station followed by its suggestions, and is rebuilt whenever either of them changes. Display
 * data from the player is pushed down to every station row playing the same stream.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxroVex.AutoRipContext;
using ManagedInterfaces;

namespace IxroVex
{
    /// <summary>
    /// What the radio tab shows: the station list (TheList), the left side, the breadcrumbs,
    /// the single station view, the button states and counts, and the two playlists the global
    /// player walks (normal list and single station).
    /// </summary>
    public class RTListDataContext : BindableObject
    {
        private readonly RTDataModel owner;
        private readonly IAutoRipConfig cfg;

        private bool isLeftViewVisible, isSingleStationViewVisible, isFavoritesView, isBackBtnEnabled, isHomeBtnEnabled;
        private bool isSortButtonVisible = true, isViewOptionsButtonVisible = true;
        private bool isRecordingHintDlgVisible, isRecordingHintDlgCloseByUserAction;
        private int totalStations, filteredStations;
        private string searchText;
        private ePinButtonState pinButtonState = ePinButtonState.pin;
        private bool isPinButtonVisible;
        private object displayItem;

        public RTListDataContext(RTDataModel owner, IAutoRipConfig cfg)
        {
            this.owner = owner;
            this.cfg = cfg;
            // Created once here; the single-view loads change its contents but never replace the
            // instance.
            CurrentSingleStation = new RTSingleStationDataModel();
        }

        public ObservableCollection<RTListItem> TheList { get; } = new ObservableCollection<RTListItem>();
        public ObservableCollection<object> LeftListAll { get; } = new ObservableCollection<object>();
        public ObservableCollection<RTListItem> Breadcrumbs { get; } = new ObservableCollection<RTListItem>();
        /// <summary>The station itself and its similar stations, in the single view's play order.</summary>
        public ObservableCollection<object> SingleStationPlayItems { get; } = new ObservableCollection<object>();

        public RTSingleStationDataModel CurrentSingleStation { get; private set; }
        public BroadcastViewsTilesInfo TilesInfo { get; } = new BroadcastViewsTilesInfo();

        private readonly GlobalPlayer.PlayList normalViewPlaylist = new GlobalPlayer.PlayList();
        private readonly GlobalPlayer.PlayList singleStationViewPlaylist = new GlobalPlayer.PlayList();

        /// <summary>
        /// The player's list of the station list. Its rows are TheList itself (the same collection
        /// for the whole session), attached when the player first asks for the list.
        /// </summary>
        public GlobalPlayer.PlayList RadioTabNormalViewPlaylist
        {
            get
            {
                // Attached only once; later reads return the same playlist over the same
                // collection.
                if (normalViewPlaylist.Items == null)
                {
                    normalViewPlaylist.Items = TheList;
                }
                return normalViewPlaylist;
            }
        }

        /// <summary>The player's list of the single station view (the station, then its similar stations).</summary>
        public GlobalPlayer.PlayList RadioTabSingleStationViewPlaylist
        {
            get
            {
                if (singleStationViewPlaylist.Items == null)
                {
                    singleStationViewPlaylist.Items = SingleStationPlayItems;
                }
                return singleStationViewPlaylist;
            }
        }

        #region view state
        public bool IsLeftViewVisible { get { return isLeftViewVisible; } set { SetAndNotify(ref isLeftViewVisible, value, "IsLeftViewVisible"); } }
        public bool IsSingleStationViewVisible
        {
            get { return isSingleStationViewVisible; }
            set
            {
                SetAndNotify(ref isSingleStationViewVisible, value, "IsSingleStationViewVisible");
                // Forwarded on every set, even when the value didn't change.
                CurrentSingleStation.IsViewVisible = value;
            }
        }
        public bool IsFavoritesView { get { return isFavoritesView; } set { SetAndNotify(ref isFavoritesView, value, "IsFavoritesView"); } }
        public bool IsBackBtnEnabled { get { return isBackBtnEnabled; } set { SetAndNotify(ref isBackBtnEnabled, value, "IsBackBtnEnabled"); } }
        public bool IsHomeBtnEnabled { get { return isHomeBtnEnabled; } set { SetAndNotify(ref isHomeBtnEnabled, value, "IsHomeBtnEnabled"); } }
        public bool IsSortButtonVisible { get { return isSortButtonVisible; } set { SetAndNotify(ref isSortButtonVisible, value, "IsSortButtonVisible"); } }
        public bool IsViewOptionsButtonVisible { get { return isViewOptionsButtonVisible; } set { SetAndNotify(ref isViewOptionsButtonVisible, value, "IsViewOptionsButtonVisible"); } }
        /// <summary>Once the user closed the recording hint it stays closed.</summary>
        public bool IsRecordingHintDlgVisible
        {
            // For example, shown true and closed-by-user true gives false, whatever later sets the
            // shown flag to.
            get { return isRecordingHintDlgVisible && !isRecordingHintDlgCloseByUserAction; }
            set { SetAndNotify(ref isRecordingHintDlgVisible, value, "IsRecordingHintDlgVisible"); }
        }
        public bool IsRecordingHintDlgCloseByUserAction
        {
            get { return isRecordingHintDlgCloseByUserAction; }
            // Visibility reads this flag, so both names are raised.
            set { SetAndNotify(ref isRecordingHintDlgCloseByUserAction, value, "IsRecordingHintDlgCloseByUserAction", "IsRecordingHintDlgVisible"); }
        }
        public int TotatlStations { get { return totalStations; } set { SetAndNotify(ref totalStations, value, "TotatlStations"); } }
        public int FilteredStations { get { return filteredStations; } set { SetAndNotify(ref filteredStations, value, "FilteredStations"); } }
        public string SearchText { get { return searchText; } set { SetAndNotify(ref searchText, value, "SearchText"); } }
        public ePinButtonState PinButtonState { get { return pinButtonState; } set { SetAndNotify(ref pinButtonState, value, "PinButtonState"); } }
        public bool IsPinButtonVisible { get { return isPinButtonVisible; } set { SetAndNotify(ref isPinButtonVisible, value, "IsPinButtonVisible"); } }
        public object DisplayItem { get { return displayItem; } private set { SetAndNotify(ref displayItem, value, "DisplayItem"); } }
        #endregion

        public void resetSearchTextTo(string text)
        {
            SearchText = text;
        }

        /// <summary>
        /// Null: the server sent no pin state, the button hides.
        /// </summary>
        public void UpdatePinButton_API30(bool? isPinned)
        {
            // A pinned item shows the unpin state and an unpinned one the pin state.
            IsPinButtonVisible = isPinned.HasValue;
            if (isPinned.HasValue)
            {
                PinButtonState = isPinned.Value ? ePinButtonState.unpin : ePinButtonState.pin;
            }
        }

        public void LoadNormalListView(List<RTListItem> serverList, List<RTListItem> leftList, List<RTListItem> leftSideOwnItems, List<RTListItem> breadcrumbs, bool isRefresh)
        {
            // The list and breadcrumbs are always cleared, so null means empty. The left side is
            // replaced only when one of its lists is given; when both are null, the previous left
            // side stays.
            TheList.Clear();
            if (serverList != null)
            {
                serverList.ForEach(TheList.Add);
            }
            Breadcrumbs.Clear();
            if (breadcrumbs != null)
            {
                breadcrumbs.ForEach(Breadcrumbs.Add);
            }
            if (leftList != null || leftSideOwnItems != null)
            {
                setLeftSide(leftList, leftSideOwnItems);
            }
        }

        public void UpdateLeftSide(LeftSideRestrictions restrictions, List<RTListItem> leftList, List<RTListItem> leftOwnList)
        {
            // The left column shows only for the two-column layout. Null restrictions hide it and
            // leave the new items' selection flags as the items carry them.
            IsLeftViewVisible = restrictions != null && restrictions.LayoutView == eColumnLayoutView.layout_2_columns;
            setLeftSide(leftList, leftOwnList);
            if (restrictions == null)
            {
                return;
            }
            foreach (var item in LeftListAll.OfType<RTListLeftSideItem>())
            {
                // Own items match by the string form of their ItemID in SelectedOwnValues; other
                // left items ask the restrictions directly.
                item.IsSelected = item is RTListLeftSideOwnItem
                    ? restrictions.SelectedOwnValues.Contains(item.ItemID.ToString())
                    : restrictions.IsSelected(item.ItemID);
            }
        }

        private void setLeftSide(List<RTListItem> leftList, List<RTListItem> leftOwnList)
        {
            LeftListAll.Clear();
            if (leftList != null)
            {
                // Server-side items come first, and the user's own items follow them.
                leftList.ForEach(i => LeftListAll.Add(i));
            }
            if (leftOwnList != null)
            {
                leftOwnList.ForEach(i => LeftListAll.Add(i));
            }
        }

        #region single station
        public void LoadSingleStation(RTListServerItem station, bool isRefresh)
        {
            CurrentSingleStation.Station = station;
            // A null station hides the view. The play items are still rebuilt and then hold only
            // the suggestions.
            IsSingleStationViewVisible = station != null;
            rebuildSingleStationPlayItems();
        }

        public void LoadSuggestionForSingleView(List<object> data, bool isRefresh)
        {
            RTSingleStationDataModel.fill(CurrentSingleStation.Suggestions, data);
            rebuildSingleStationPlayItems();
        }

        public void LoadShowsAndPodcastsForSingleView(List<object> data, bool isRefresh)
        {
            // Shows, podcasts and history aren't part of the play order, so these loads leave
            // SingleStationPlayItems alone.
            RTSingleStationDataModel.fill(CurrentSingleStation.ShowsAndPodcasts, data);
        }

        public void LoadHistorySingleView(List<object> data, bool isRefresh)
        {
            RTSingleStationDataModel.fill(CurrentSingleStation.History, data);
        }

        private void rebuildSingleStationPlayItems()
        {
            SingleStationPlayItems.Clear();
            if (CurrentSingleStation.Station != null)
            {
                SingleStationPlayItems.Add(CurrentSingleStation.Station);
            }
            foreach (var o in CurrentSingleStation.Suggestions)
            {
                SingleStationPlayItems.Add(o);
            }
        }
        #endregion

        #region replace events
        /// <summary>
        /// Replaces every row with the same ItemID and the same runtime type, not just the first,
        /// and returns whether any row was replaced. A new item without a ViewPath takes the old
        /// row's ViewPath. A new item that isn't a T is never put in.
        /// </summary>
        private static bool replaceIn<T>(IList<T> list, RTListItem newItem) where T : class
        {
            bool replaced = false;
            for (int i = 0; i < list.Count; i++)
            {
                var old = list[i] as RTListItem;
                // Requiring the exact same type keeps a row of one item class from being swapped
                // for an item of another class that happens to share the ID.
                if (old != null && old.ItemID == newItem.ItemID && old.GetType() == newItem.GetType() && newItem is T)
                {
                    newItem.ViewPath = newItem.ViewPath ?? old.ViewPath;
                    // Assigning by index keeps the row's position, and an ObservableCollection
                    // reports it as a replace rather than a reset.
                    list[i] = newItem as T;
                    replaced = true;
                }
            }
            return replaced;
        }

        public void ReplaceNormalViewListElement(RTListItem newItem)
        {
            if (newItem != null)
            {
                replaceIn(TheList, newItem);
            }
        }

        public void ReplaceSingleStation(RTListServerItem newItem)
        {
            // Only the station on display is replaced, matched by Equals. The new item takes the
            // current ViewPath outright, and the play items are rebuilt because the station heads
            // them.
            if (newItem != null && CurrentSingleStation.Station != null && CurrentSingleStation.Station.Equals(newItem))
            {
                newItem.ViewPath = CurrentSingleStation.Station.ViewPath;
                CurrentSingleStation.Station = newItem;
                rebuildSingleStationPlayItems();
            }
        }

        public void ReplaceSuggestionsListElement(RTListItem newItem)
        {
            // The play items are rebuilt only when a suggestion was actually replaced.
            if (newItem != null && replaceIn(CurrentSingleStation.Suggestions, newItem))
            {
                rebuildSingleStationPlayItems();
            }
        }

        public void ReplaceShowListElement(RTListItem newItem)
        {
            if (newItem != null)
            {
                replaceIn(CurrentSingleStation.ShowsAndPodcasts, newItem);
            }
        }
        #endregion

        /// <summary>
        /// All station rows on display (list, single station, suggestions) for the stream.
        /// </summary>
        public List<RTListServerItem> getAllVisibleServerItemsMatchingUid(string streamUID)
        {
            // Duplicates are dropped by the items' own equality, so a station shown both in the
            // list and in the single view comes back once.
            var all = TheList.OfType<RTListServerItem>()
                .Concat(CurrentSingleStation.Station != null ? new[] { CurrentSingleStation.Station } : new RTListServerItem[0])
                .Concat(CurrentSingleStation.Suggestions.OfType<RTListServerItem>());
            return all.Where(i => i.StreamItem != null && i.StreamItem.StreamUID == streamUID).Distinct().ToList();
        }

        /// <summary>
        /// Ticks the play age of the rows on display.
        /// </summary>
        public void UpdateStreamAgeForCurrentView()
        {
            // Distinct by reference: each object ages once even if it appears in two places, while
            // separate objects that compare equal each age.
            var rows = TheList.OfType<RTListServerItem>()
                .Concat(CurrentSingleStation.Station != null ? new[] { CurrentSingleStation.Station } : new RTListServerItem[0])
                .Concat(CurrentSingleStation.Suggestions.OfType<RTListServerItem>())
                .Distinct(new ReferenceComparer()).ToList();
            rows.ForEach(r => r.IncreaseAge());
        }

        private class ReferenceComparer : IEqualityComparer<RTListServerItem>
        {
            public bool Equals(RTListServerItem x, RTListServerItem y) { return ReferenceEquals(x, y); }
            /// <summary>
            /// Uses the identity hash code, matching the reference equality above even where the
            /// item overrides GetHashCode.
            /// </summary>
            public int GetHashCode(RTListServerItem obj) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj); }
        }

        /// <summary>
        /// The player shows an item: station rows of the radio tab share its display data.
        /// </summary>
        public void SetDisplayItem(object o)
        {
            // DisplayItem always takes the new item; only radio display data is pushed down to the
            // rows.
            DisplayItem = o;
            var radioItem = o as Radio_LivingItemDisplayData;
            if (radioItem != null)
            {
                SetDisplayItem(radioItem, TheList);
                // Suggestions in the single view get it too, through the play items.
                SetDisplayItem(radioItem, SingleStationPlayItems);
            }
        }

        /// <summary>
        /// Attaches the display data to every station row of the list that plays its stream.
        /// </summary>
        public static void SetDisplayItem(Radio_LivingItemDisplayData item, IEnumerable items)
        {
            // Without the item, its stream or a list, nothing changes.
            if (item == null || item.RadioStreamItem == null || items == null)
            {
                return;
            }
            // Non-station entries are skipped. The matches are copied to a list first, so the loop
            // doesn't walk the live collection while rows are updated.
            foreach (var row in items.OfType<RTListServerItem>().ToList())
            {
                if (row.StreamItem != null && row.StreamItem.StreamUID == item.RadioStreamItem.StreamUID)
                {
                    row.setLivingItemDisplayData(item);
                }
            }
        }
    }
}
