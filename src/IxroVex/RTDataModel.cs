/*
 * Keeps the view-model state for a radio ripping screen: button and layout flags, the list data
 * context it creates, and a dictionary of running ripping items keyed by stream UID. Server items
 * arriving through LoadNormalView, the single-view loaders, ReplaceListHandler or the
 * ExternalServerItems setter are first matched against running ripping items by stream UID and
 * given a song-history flag. Only then are they handed to RTListDataContext for display. Adding or
 * removing running items recomputes whether the recording hint dialog is shown. The remaining
 * types are list rows: favourite-list labels with a numeric ID taken from a path, history rows
 * built from server track history, date separators, artist labels and a plain separator.
 */
using IxroVex.AutoRipContext;
using SolneTor;
using jData.broadcast;
using jData.broadcast.radio;
using ManagedInterfaces;
using BelsaTra.Utils;
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GlobalPlayer;
using IxroVex;

namespace IxroVex
{
    /// <summary>
    /// Bindable model shared with RTListDataContext, which receives this instance in its
    /// constructor and can read back the running items and flags.
    /// </summary>
    public class RTDataModel : BindableObject
    {
       
        /// <summary>
        /// Answers whether a stream UID has song history; every server item passing through the
        /// load and replace paths gets its HasSongHistory flag from it.
        /// </summary>
        SongHistoryHelper _songHistoryHelper;


        /// <summary>
        /// The data context must be created before IsLeftViewVisible is set on it. IsMainInit
        /// starts false, so UpdateFavoriteSection does nothing until a caller sets it to true.
        /// </summary>
        public RTDataModel(IAutoRipConfig cfg, SongHistoryHelper songHistoryHelper)
        {
            rippingButtonState = EnumRippingButtonState.Start;
            isRippingButtonEnabled = true;
            RipDataContext = new RTListDataContext(this, cfg);
            _runnnigServers = new Dictionary<string, Object>();
            IsMainInit = false;
            RipDataContext.IsLeftViewVisible = false;
            _columnViewButtonState = eColumnLayoutView.layout_1_column;
            IsLeftSideColumnTabChanged = false;
            JobLimitDataModel = new JobLimitDataModel(this);
            ServerSideFilters = new List<ServerSide_Filter>();
            _songHistoryHelper = songHistoryHelper;
        }

        #region View-State flags
        /// <summary>
        /// Cleared again at the end of every LoadNormalView call.
        /// </summary>
        public bool IsLeftSideColumnTabChanged { get; set; }

        #endregion

        // this parameter is to be set from nativeapp with the genre which has been selected to start rippling at programm start
        public string RippingGenre { get; set; }
        /// <summary>
        /// Gate checked by UpdateFavoriteSection; nothing in this class sets it to true.
        /// </summary>
        public bool IsMainInit { get; set; }
        /// <summary>
        /// Searched by name, ignoring case, in GetServerSide_FilterByName; starts as an empty list.
        /// </summary>
        public List<ServerSide_Filter> ServerSideFilters { get; set; }

        #region UI-Selectors-State / 1 column or 2 collumns
        eColumnLayoutView _columnViewButtonState;
        /// <summary>
        /// Notifies bindings only on an actual change, so assigning the current layout again raises
        /// no event.
        /// </summary>
        public eColumnLayoutView ColumnViewButtonState
        {
            get
            {
                return _columnViewButtonState;
            }
            set
            {
                if (value != _columnViewButtonState)
                {
                    _columnViewButtonState = value;
                    Notify("ColumnViewButtonState");
                }
            }
        }
        #endregion

        #region Start/Stop Button Text bound to PartialReplaceList
        string _partialStartStopBtnText;
        public string PartialStartStopBtnText
        {
            get
            {
                return _partialStartStopBtnText;
            }
            set
            {
                if (value != _partialStartStopBtnText)
                {
                    _partialStartStopBtnText = value;
                    Notify("PartialStartStopBtnText");
                }
            }
        }
        #endregion

        #region IsCurrentFavlistActive flag
        bool isCurrentFavlistActive;
        /// <summary>
        /// Only code in the same assembly can change this flag; SetAndNotify raises the change
        /// notification.
        /// </summary>
        public bool IsCurrentFavlistActive
        {
            get
            {
                return isCurrentFavlistActive;
            }
            internal set
            {
                SetAndNotify(ref isCurrentFavlistActive, value, "IsCurrentFavlistActive");
            }
        }
        #endregion

        #region CurrentNavigationType
        public eRadioViewNavigationType CurrentNavigationType
        { get; set; }
        #endregion
        #region StartStop/Pause/Stop-Button
        EnumRippingButtonState rippingButtonState;
        /// <summary>
        /// Also read by UpdateStartMassRippingButtonState, where the Stop state forces the button
        /// to stay enabled.
        /// </summary>
        public EnumRippingButtonState RippingButtonState
        {
            get
            {
                return rippingButtonState;
            }
            set
            {
                if (value != rippingButtonState)
                {
                    rippingButtonState = value;
                    Notify("RippingButtonState");
                }
            }
        }
        /// <summary>
        /// Set to true in the constructor and recomputed by UpdateStartMassRippingButtonState.
        /// </summary>
        bool isRippingButtonEnabled;
        public bool IsRippingButtonEnabled
        {
            get
            {
                return isRippingButtonEnabled;
            }
            set
            {
                if (value != isRippingButtonEnabled)
                {
                    isRippingButtonEnabled = value;
                    Notify("IsRippingButtonEnabled");
                }
            }
        }
        #endregion

        #region RunningServers various data
        /// <summary>
        /// Keyed by StreamUID. Values are typed as Object, so every reader here casts or filters to
        /// RTRippingItem and skips any other value.
        /// </summary>
        protected Dictionary<string, Object> _runnnigServers;
        /// <summary>
        /// Returns the same dictionary instance rather than a copy, so callers that change it
        /// change the model's running items.
        /// </summary>
        public Dictionary<string, Object> RunningItems
        {
            get
            {
                return _runnnigServers;
            }
        }
        #endregion
        #region Mass-Ripping visualization
        /// <summary>
        /// Raises a notification only when the title text actually changes.
        /// </summary>
        string massRippingTitle;
        public string MassRippingTitle
        {
            get
            {
                return massRippingTitle;
            }
            set
            {
                if (value != massRippingTitle)
                {
                    massRippingTitle = value;
                    Notify("MassRippingTitle");
                }
            }
        }
        #endregion

        #region Automatic-Stations Counter
        /// <summary>
        /// Raises a notification only when the count actually changes.
        /// </summary>
        int automaticStationsCounter;
        public int AutomaticStationsCounter
        {
            get
            {
                return automaticStationsCounter;
            }
            set
            {
                if (value != automaticStationsCounter)
                {
                    automaticStationsCounter = value;
                    Notify("AutomaticStationsCounter");
                }
            }
        }
        #endregion

        #region RipDataContext
        public RTListDataContext RipDataContext { get; private set; }
        #endregion

        #region ExternalServerItems
        private List<RTListServerItem> externalServerItems;
        /// <summary>
        /// A non-null list is stored and then at once attached to any running ripping items with
        /// the same stream UID. Assigning null clears the list without touching the running items.
        /// </summary>
        public List<RTListServerItem> ExternalServerItems
        {
            get
            {
                return externalServerItems;
            }
            set
            {
                externalServerItems = value;
                if (externalServerItems != null)
                {
                    ApplyNewServerListToRippingItem(externalServerItems);
                }
            }
        }
        #endregion

        /// <summary>
        /// Event-handler signature so it can be wired to a timer. The list is read once into a
        /// local, so a concurrent reassignment of ExternalServerItems cannot swap it between the
        /// null check and the loop.
        /// </summary>
        public void updateStreamAge(Object sender, EventArgs e)
        {
            // Update Age of visible list items
            RipDataContext.UpdateStreamAgeForCurrentView();

            // Update Age of recorded items
            var exitems = ExternalServerItems;
            if (exitems != null)
            {
                exitems.ForEach(itm => itm.IncreaseAge());
            }
        }

        #region FavList Section
        /// <summary>
        /// Only navType affects the result. Sorting is hidden for favorite, favoritelist_manager
        /// and banned; view options are hidden only for banned. For example, favorite hides sort
        /// but keeps view options visible. Nothing changes before IsMainInit is true.
        /// </summary>
        public void UpdateFavoriteSection(string activeFavList, string currentFavList, bool isDeleteFavListEnabled, eRadioViewNavigationType navType)
        {
            if (!IsMainInit)
                return;
            RipDataContext.IsSortButtonVisible = ((navType != eRadioViewNavigationType.favorite) &&
                (navType != eRadioViewNavigationType.favoritelist_manager) && (navType != eRadioViewNavigationType.banned));
            RipDataContext.IsViewOptionsButtonVisible = !(navType == eRadioViewNavigationType.banned);
        }
        #endregion

        #region Part. View Options
        /// <summary>
        /// Forwards to the job-limit model so its job button visibility binding is re-evaluated.
        /// </summary>
        public void UpdateJobButtonVisibility()
        {
            JobLimitDataModel.Notify_IsJobBtnVisible();
        }
        #endregion

        #region List Client Code
        /// <summary>
        /// If the stream is currently being ripped, the running item takes the new row as its GUI
        /// item. The history flag is refreshed either way, even when nothing is running.
        /// </summary>
        private void ReplaceGUIItemForRippingItem(RTListServerItem newSrvItem)
        {
            var ripitem = GetRunningItem(newSrvItem.StreamItem.StreamUID);
            if (ripitem != null)
            {
                ripitem.ReplaceGUIItem(newSrvItem);
            }

            newSrvItem.HasSongHistory = _songHistoryHelper.HasStreamHistory(newSrvItem.StreamItem.StreamUID);
        }

        /// <summary>
        /// Resource names are compared exactly and case-sensitively. For any other name, items get
        /// only the ripping and history update and no visible list is touched. For "radio", a
        /// non-server item reaches ReplaceSingleStation as null because of the as-cast.
        /// </summary>
        public void ReplaceListHandler(List<RTListItem> changedList, String resource)
        {
            changedList.ForEach(newItem =>
            {
                if (newItem is RTListServerItem)
                {
                    RTListServerItem newSrvItem = newItem as RTListServerItem;
                    ReplaceGUIItemForRippingItem(newSrvItem);
                }
                // Add/Replace item in visible list
                if (resource.Equals("radio"))
                {
                    RipDataContext.ReplaceNormalViewListElement(newItem);
                    // Part.V. Handle reactivation of jobs if the job limit was too much
                    RipDataContext.ReplaceSingleStation(newItem as RTListServerItem);
                }
                else if (resource.Equals("suggestion"))
                {
                    RipDataContext.ReplaceSuggestionsListElement(newItem);
                }
                else if (resource.Equals("showsAndPodcats"))
                {
                    RipDataContext.ReplaceShowListElement(newItem);
                }
            });
        }

        
        /// <summary>
        /// Running-item links and history flags are applied before the list is loaded, so the rows
        /// already carry that state when the view shows them. Items that are not RTListServerItem
        /// are skipped by OfType but still passed to the view.
        /// </summary>
        public void LoadNormalView(List<RTListItem> serverList,
                                    List<RTListItem> leftList,
                                    List<RTListItem> leftSideOwnItems,
                                    List<RTListItem> breadcrumbs,
                                    bool isRefresh)
        {

            List<RTListServerItem> itmsForUpdate = serverList.OfType<RTListServerItem>().ToList();
            ApplyNewServerListToRippingItem(itmsForUpdate);
            ApplyHistoryFlagToServerItems(itmsForUpdate);

            RipDataContext.LoadNormalListView(serverList, leftList, leftSideOwnItems, breadcrumbs, isRefresh);
            IsLeftSideColumnTabChanged = false;
        }

        #region Server Stream RippingItem
        /// <summary>
        /// Returns null when the UID is absent or when the stored value is not an RTRippingItem. A
        /// null UID throws from Dictionary.ContainsKey.
        /// </summary>
        public RTRippingItem GetRunningItem(String streamUID)
        {
            if (RunningItems.ContainsKey(streamUID))
            {
                return RunningItems[streamUID] as RTRippingItem;
            }
            return null;
        }

        /// <summary>
        /// SetStopped runs before removal, so the item is stopped while it is still registered. The
        /// hint dialog is recomputed even when nothing was removed.
        /// </summary>
        public void RemoveRunningItems(String streamUID)
        {
            var stream = GetRunningItem(streamUID);
            if (stream != null)
            {
                // unlock recorded file
                stream.SetStopped();

                // delete item from dictionary
                RunningItems.Remove(streamUID);
            }
            UpdateHintDlgVisibility();
        }

        /// <summary>
        /// The hint is shown if at least one non-continuous ripping item is downloading; the loop
        /// stops at the first match. Unlike AddRunningItems, it does not look at HasValidTrack.
        /// </summary>
        private void UpdateHintDlgVisibility()
        {
            // Part. I
            bool isRipping = false;
            foreach (var itm in RunningItems.Values)
            {
                if (itm is RTRippingItem)
                {
                    var ripitm = itm as RTRippingItem;
                    if (!ripitm.IsContinous && ripitm.IsDownloading)
                    {
                        isRipping = true;
                        break;
                    }
                }
            }
            RipDataContext.IsRecordingHintDlgVisible = isRipping;
        }

        /// <summary>
        /// Refreshes the item's own GUI flags first, so the hint check below sees its current
        /// downloading state.
        /// </summary>
        public void UpdateRunningItem(RTRippingItem itm)
        {
            itm.UpdateGUIFlags();
            UpdateHintDlgVisibility();
        }

        /// <summary>
        /// Attaches every visible row and every external row with the same stream UID to the
        /// ripping item, then stores it. Storing uses the indexer, so an existing entry for that
        /// UID is replaced rather than throwing. This method can only turn the hint on, never off.
        /// </summary>
        public void AddRunningItems(RTRippingItem itm)
        {
            // Add ripping item to all visible list items
            var guiItems = RipDataContext.getAllVisibleServerItemsMatchingUid(itm.StreamItem.StreamUID);
            foreach (var item in guiItems)
            {
                itm.AddGUIItem(item);
            }
            var ownExternal = ExternalServerItems;
            if(ownExternal!=null){
                // Compares with Equals on the ripping item's UID, so a null UID on the ripping
                // item would throw here.
                var ownItems = ownExternal.Where(serverItem => itm.StreamItem.StreamUID.Equals(serverItem.StreamItem.StreamUID)).ToList();
                foreach (var item in ownItems)
                {
                    itm.AddGUIItem(item);
                }
            }

            // Add to dictionary
            RunningItems[itm.StreamItem.StreamUID] = itm;

            // Update Hint dlg
            if (!itm.IsContinous && !itm.HasValidTrack && itm.IsDownloading)
            {
                RipDataContext.IsRecordingHintDlgVisible = true;
            }
        }
        #endregion

        /// <summary>
        /// In the Stop state the button stays enabled so ripping can always be stopped. Otherwise
        /// it is enabled only when a recording URL exists: Start with a null URL gives a disabled
        /// button.
        /// </summary>
        public void UpdateStartMassRippingButtonState(string recordingUrl)
        {
            if (RippingButtonState == EnumRippingButtonState.Stop)
            {
                this.IsRippingButtonEnabled = true;
            }
            else
            {
                this.IsRippingButtonEnabled = recordingUrl != null;
            }
        }
        #region Part Simplify UI - Part 1 - Hide Stations
        /// <summary>
        /// Sets both navigation buttons directly on the data context with no further checks.
        /// </summary>
        public void UpdateHomeAndBackButtonState(bool isBackEnable, bool isHomeEnable)
        {
            RipDataContext.IsBackBtnEnabled = isBackEnable;
            RipDataContext.IsHomeBtnEnabled = isHomeEnable;
        }
        #endregion
        #region parameterization of GUI views

        /// <summary>
        /// Runs only while a single-station view is open and data is non-null. The whole mixed list
        /// goes to LoadArtists, but only its server items are updated first.
        /// </summary>
        public void LoadFrequentlyPlayingArtistsOnSingleView(List<object> data)
        {
            if (RipDataContext.CurrentSingleStation != null && RipDataContext.IsSingleStationViewVisible && data != null)
            {
                List<RTListServerItem> itmsForUpdate = data.OfType<RTListServerItem>().ToList();
                ApplyHistoryFlagToServerItems(itmsForUpdate);
                ApplyNewServerListToRippingItem(itmsForUpdate);

                RipDataContext.CurrentSingleStation.LoadArtists(data);
            }
        }

        /// <summary>
        /// Unlike the other single-view loaders, this one has no visibility or null guard here and
        /// delegates directly.
        /// </summary>
        public void LoadHistorySingleView(List<object> data, bool isRefresh)
        {
            RipDataContext.LoadHistorySingleView(data, isRefresh);
        }

        /// <summary>
        /// Same guard and update steps as the artists loader, but the data goes to the data
        /// context's show-and-podcast loader.
        /// </summary>
        public void LoadShowsAndPodcastsOnSingleView(List<object> data, bool isRefresh)
        {
            if (RipDataContext.CurrentSingleStation != null && RipDataContext.IsSingleStationViewVisible && data != null)
            {
                List<RTListServerItem> itmsForUpdate = data.OfType<RTListServerItem>().ToList();
                ApplyHistoryFlagToServerItems(itmsForUpdate);
                ApplyNewServerListToRippingItem(itmsForUpdate);

                RipDataContext.LoadShowsAndPodcastsForSingleView(data, isRefresh);
            }
        }
        /// <summary>
        /// Same guard and update steps as the artists loader, but the data goes to the suggestion
        /// loader.
        /// </summary>
        public void LoadSimilarStationsOnSingleView(List<object> data, bool isRefresh)
        {
            if (RipDataContext.CurrentSingleStation != null && RipDataContext.IsSingleStationViewVisible && data != null)
            {
                List<RTListServerItem> itmsForUpdate = data.OfType<RTListServerItem>().ToList();
                ApplyHistoryFlagToServerItems(itmsForUpdate);
                ApplyNewServerListToRippingItem(itmsForUpdate);

                RipDataContext.LoadSuggestionForSingleView(data, isRefresh);
            }    
        }
        #endregion

        #region Data updating from server

        /// <summary>
        /// Searches a snapshot of the running values in linear time. Removing all GUI items with
        /// the same resource name before adding keeps repeated loads of one resource from piling up
        /// duplicate rows on the running item.
        /// </summary>
        protected void ApplyNewServerToRippingItem(RTListServerItem srvItem)
        {
            var ripItem = RunningItems.Values.OfType<RTRippingItem>().ToList().Find(itm => itm.StreamItem.StreamUID == srvItem.StreamItem.StreamUID);
            if (ripItem != null)
            {
                ripItem.RemoveAllGUIItemsByResourceName(srvItem.ResourceName);
                ripItem.AddGUIItem(srvItem);
            }
        }

        /// <summary>
        /// Applies the single-item update to each element in list order.
        /// </summary>
        protected void ApplyNewServerListToRippingItem(List<RTListServerItem> listSrvItem)
        {
            listSrvItem.ForEach(srvItem => {
                ApplyNewServerToRippingItem(srvItem);
            });
        }
        /// <summary>
        /// Asks the history helper by stream UID and overwrites any earlier flag.
        /// </summary>
        protected void ApplyHistoryFlagToServerItem(RTListServerItem srvItem)
        {
            srvItem.HasSongHistory = _songHistoryHelper.HasStreamHistory(srvItem.StreamItem.StreamUID);
        }

        protected void ApplyHistoryFlagToServerItems(List<RTListServerItem> listSrvItem)
        {
            foreach (RTListServerItem srvItem in listSrvItem) {
                ApplyHistoryFlagToServerItem(srvItem);
            }


        }

        #endregion

        #region Single View
        /// <summary>
        /// Applies the history flag and ripping link to the station before the data context loads
        /// it, matching the order used for list loads.
        /// </summary>
        public void LoadSingleStationView(RTListServerItem stationDetails, eRadioViewNavigationType navType, String currentFavList, bool isRefresh)
        {
            ApplyHistoryFlagToServerItem(stationDetails);
            ApplyNewServerToRippingItem(stationDetails);
            RipDataContext.LoadSingleStation(stationDetails, isRefresh);
        }
        #endregion
        #endregion

        /// <summary>
        /// "data" reads TheList, while both left-side names read the same LeftListAll. A negative
        /// index, an index at or past the count, or an unknown name gives null. For example, index
        /// 3 with a count of 3 returns null.
        /// </summary>
        public RTListItem GetItemFromSubResource(int index, String subresource)
        {
            RTListItem item = null;
            if (index >= 0)
            {
                if (subresource == "data")
                {
                    if (RipDataContext.TheList != null &&
                        RipDataContext.TheList.Count > index)
                    {
                        item = RipDataContext.TheList[index];
                    }
                }
                else if (subresource == "leftSideItems" || subresource == "leftSideOwnItems")
                {
                    if (RipDataContext.LeftListAll.Count > index)
                    {
                        item = RipDataContext.LeftListAll[index] as RTListItem;
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// Helper that sets the button state and notifies only if the state was not already Stop.
        /// </summary>
        public void SetStartStopButtonState_to_Stop()
        {
            RippingButtonState = EnumRippingButtonState.Stop;
        }
       
        #region Part V. Desktop clients should be able to limit the amount of simultaneous stream captures. page 33
        /// <summary>
        /// Created in the constructor with this model as its owner; its IsMassRippingActive flag
        /// chooses which filter GetMassRipping_GenreTrackFilter returns.
        /// </summary>
        public JobLimitDataModel JobLimitDataModel { get; set; }
        #endregion
        #region Load ServerSide Filter
        /// <summary>
        /// Returns the first filter whose name matches regardless of case, or null for a null or
        /// empty list or when no name matches.
        /// </summary>
        public ServerSide_Filter GetServerSide_FilterByName(string name)
        {
            if (ServerSideFilters != null && ServerSideFilters.Count > 0)
            {
                return ServerSideFilters.FirstOrDefault(itm => String.Compare(itm.Name, name, true) == 0);
            }
            return null;
        }
        #endregion

        public ServerSide_Filter GenreTrackFilter { get; set; }

        /// <summary>
        /// While mass ripping is active this returns GenreTrackFilter as set, which may be null.
        /// Otherwise it looks up the filter named "massrippingTrackFilter".
        /// </summary>
        public ServerSide_Filter GetMassRipping_GenreTrackFilter()
        {
            if (JobLimitDataModel.IsMassRippingActive)
            {
                return GenreTrackFilter;
            }

            return GetServerSide_FilterByName("massrippingTrackFilter");
        }
    }

    #region RTFavListItem
    /// <summary>
    /// Favourite-list label row that always navigates as favorite and carries a numeric ID for
    /// quick comparisons.
    /// </summary>
    public class RTFavListItem : RTListLabelItem
    {
        /// <summary>
        /// The ID comes from the list's UID, so it matches the UID's last digit run.
        /// </summary>
        public RTFavListItem(FavList favList)
            : base(favList)
        {
            FavListUID = favList.favListUID;
            NavType = eRadioViewNavigationType.favorite;
            FavListID = ExtractFavIdFromPath(FavListUID);
        }
        /// <summary>
        /// Builds the row without a FavList object; FavListUID stays unset and the ID comes from
        /// basePath.
        /// </summary>
        public RTFavListItem(string name, string basePath)
        {
            Name = name;
            NavType = eRadioViewNavigationType.favorite;
            FavListID = ExtractFavIdFromPath(basePath);
        }
        public string FavListUID { get; set; }
        public long FavListID { get; set; } // for faster comparing

        /// <summary>
        /// Matches the last run of digits: the lookahead rejects any run that has a digit after it.
        /// For example, "list12/sub7" gives 7.
        /// </summary>
        static Regex extractLastNumber = new Regex(@"(\d+)(?!.*\d)", RegexOptions.IgnoreCase);
        /// <summary>
        /// When there are no digits, the match is empty, TryParse fails and the result is -1; a
        /// digit run too large for long also gives -1. A null path throws from Regex.Match.
        /// </summary>
        public static long ExtractFavIdFromPath(string path)
        {
            long favID = -1;
            if (!Int64.TryParse(extractLastNumber.Match(path).Value, out favID)) favID = -1;
            return favID;
        }
    }
    #endregion

    #region RTEditStylesItem
    /// <summary>
    /// Label row whose name is read from the "EditStyles" string resource.
    /// </summary>
    public class RTEditStylesItem : RTListLabelItem
    {
        public RTEditStylesItem()
        {
            Name = GUIUtils.GetStringResource("EditStyles");
        }
    }
    #endregion

    #region RTHistoryItem
    /// <summary>
    /// Display data for a history row with a local file; adds the path that getDisplayItem copies
    /// from the track.
    /// </summary>
    public class RTHistory_LocalItem_For_ItemDisplayData : ItemDisplayData
    {
        public string FilePath { get; set; }
    }

    #region RTHistory_DateSeparator
    /// <summary>
    /// The pattern is the current culture's short date format, read once when the type is first
    /// used, so later culture changes do not affect new separators.
    /// </summary>
    public class RTHistoryItem_DateSeparator : BindableObject
    {
        static string HistoryMonthDayPattern = GetHistoryMonthDayPattern();
        private static string GetHistoryMonthDayPattern()
        {
            return System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
        }

        public RTHistoryItem_DateSeparator(DateTime date)
        {
            DateText = date.ToString(HistoryMonthDayPattern);
        }

        private string _date;
        public string DateText
        {
            get
            {
                return _date;
            }
            set
            {
                SetAndNotify(ref _date, value, "DateText");
            }
        }
    }
    #endregion

    #region RTHistoryItem
    /// <summary>
    /// History row for one track occurrence. Its recorded, buffered and server-only flags are
    /// computed from the attached HistoryTrack.
    /// </summary>
    public class RTHistoryItem : ListItemBase
    {
        DateTime _localTime;
        HistoryTrack _track;
        string albumCover;
        RTHistory_LocalItem_For_ItemDisplayData _itemDisplayData;

        #region c'tor
        /// <summary>
        /// A row with no server data: not playable and without a track, so IsServerHistoryOnly
        /// reports true.
        /// </summary>
        public RTHistoryItem()
            : base(null)
        {
            IsPlayable = false;

            Track = null;
        }

        /// <summary>
        /// Shallow copy: the clone shares the same Track and display-data objects as the original.
        /// </summary>
        public RTHistoryItem Clone()
        { 
            return base.MemberwiseClone() as RTHistoryItem;
        }

        /// <summary>
        /// Only the occurrence UID is set when h.track is null. A trailing Z is removed from h.time
        /// in the caller's object before exact parsing. The parsed value has unspecified kind, so
        /// ToLocalTime treats it as UTC. A failed parse leaves LocalTime at its default.
        /// </summary>
        public RTHistoryItem(TrackHistoryListItem h)
            : base(h)
        {
            TrackOccurenceUID = h.trackOccurrenceUID;
            if (h.track != null)
            {
                Title = h.track.title;
                Artist = h.track.artist;
                Length = TimeSpan.FromSeconds(h.track.duration);
                if (h.time.EndsWith("Z"))
                {
                    h.time = h.time.TrimEnd('Z');
                }
                DateTime localTime;
                if (DateTime.TryParseExact(h.time,
                                             "yyyy-MM-dd HH:mm:ss.fff",
                                                 System.Globalization.CultureInfo.InvariantCulture,
                                                 System.Globalization.DateTimeStyles.None,
                                                 out localTime)
                    )
                {
                    LocalTime = localTime.ToLocalTime();
                }
                AlbumCover = h.track.coverURL;
            }
        }
        public string TrackOccurenceUID { get; set; }
        #endregion // #region c'tor

        #region Recorded Tracks
        /// <summary>
        /// Always false for history rows.
        /// </summary>
        public bool IsDownloading
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// True only for a track that is both completed and realigned.
        /// </summary>
        public bool IsTrackRecorded
        {
            get
            {
                if (Track != null)
                {
                    if (Track.IsCompleted && Track.HasRealignment)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// True without a track, for a play-only track not realigned, and for a non-play-only track
        /// not completed. A completed recording or a realigned play-only track gives false.
        /// </summary>
        public bool IsServerHistoryOnly
        {
            get
            {
                if (Track != null)
                {
                    if (Track.PlayOnly)
                    {
                        if (!Track.HasRealignment)
                            return true;
                    }
                    else
                    {
                        if (!Track.IsCompleted)
                            return true;
                    }
                }
                else
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// A play-only track that has been realigned; such a track is not server-history-only.
        /// </summary>
        public bool IsTrackBuffered
        {
            get
            {
                if (Track != null)
                {
                    if (Track.PlayOnly && Track.HasRealignment)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// False when no track is attached.
        /// </summary>
        public bool IsContinuousRecording
        {
            get
            {
                if (Track != null)
                {
                    if (Track.IsContinousRecording)
                        return true;
                }
                return false;
            }
        }
        #endregion

        #region Part I. Artist/Title
        public string Artist { get; set; }
        public string Title { get; set; }
        #endregion

        #region Part II. Time
        public DateTime LocalTime
        {
            get
            {
                return _localTime;
            }
            set
            {
                SetAndNotify(ref _localTime, value, "LocalTime");
            }
        }
        public string LocalDate { get; set; }
        public TimeSpan Length { get; set; }
        #endregion

        #region Part III. Belongs to track

        /// <summary>
        /// Only Track, IsServerHistoryOnly and IsTrackRecorded are notified here; IsTrackBuffered
        /// changes are raised through UpdateState. A non-null track supplies the playing state and
        /// its shared display data, which is re-attached to this row. Setting null keeps the old
        /// display data.
        /// </summary>
        public HistoryTrack Track
        {
            get
            {
                return _track;
            }
            set
            {
                SetAndNotify(ref _track, value, "Track", "IsServerHistoryOnly", "IsTrackRecorded");
                if (_track != null)
                {
                    IsPlaying = _track.IsPlaying;
                    _itemDisplayData = _track.CopyOfHistoryItemDisplay;

                    if (_itemDisplayData != null)
                    {
                        _itemDisplayData.setAttachedTabPlayingItem(this);
                    }
                }
            }
        }
        #endregion

        #region AlbumCover
        public string AlbumCover
        {
            get
            {
                return albumCover;
            }
            set
            {
                SetAndNotify(ref albumCover, value, "AlbumCover");
            }
        }
        #endregion
        #region UpdateState
        /// <summary>
        /// The recorded, buffered and server-only flags are computed, so the UI sees track changes
        /// only when this is called.
        /// </summary>
        public void UpdateState()
        {
            Notify("IsTrackRecorded");
            Notify("IsTrackBuffered");
            Notify("IsServerHistoryOnly");

        }
        #endregion

        #region onPlayingStateChanged
        /// <summary>
        /// Pushes the row's playing state to the track so other rows showing the same track can
        /// read it.
        /// </summary>
        protected override void onPlayingStateChanged()
        {
            if (Track != null)
            {
                Track.IsPlaying = IsPlaying;
            }
        }
        #endregion

        #region Part X: Access Playable Item from other listitems

        /// <summary>
        /// Prefers display data shared through the track. Otherwise it builds it once and stores it
        /// on the track so other rows reuse it. Continuous-recording info replaces artist and title
        /// with category and name and scales the bitrate by 1000 (128 becomes 128000). A year that
        /// does not parse becomes 0.
        /// </summary>
        public override ItemDisplayData getDisplayItem()
        {
            if ((Track != null) && (Track.CopyOfHistoryItemDisplay != null))
            {
                _itemDisplayData = Track.CopyOfHistoryItemDisplay;
            }
            if (_itemDisplayData == null)
            {
                _itemDisplayData = new RTHistory_LocalItem_For_ItemDisplayData();
                _itemDisplayData.Artist = Artist;
                _itemDisplayData.Title = Title;
                if (null != Track)
                {
                    _itemDisplayData.FilePath = Track.FilePath;
                    _itemDisplayData.IsPlaying = Track.IsPlaying;
                    Track.CopyOfHistoryItemDisplay = _itemDisplayData;

                    if (Track.ContinuousInfo != null)
                    {
                        int year = 0;
                        Int32.TryParse(Track.ContinuousInfo.year, out year);
                        _itemDisplayData.Year = year;
                        _itemDisplayData.Artist = Track.ContinuousInfo.category;
                        _itemDisplayData.Title = Track.ContinuousInfo.name;
                        _itemDisplayData.SourceURL = Track.ContinuousInfo.source;
                        _itemDisplayData.Bitrate = Track.ContinuousInfo.bitrate * 1000;
                        _itemDisplayData.FileName = System.IO.Path.GetFileName(_itemDisplayData.FilePath);
                        // Both FileName and MediaType come from FilePath, which was copied from
                        // the track a few steps earlier.
                        _itemDisplayData.MediaType = GenUtils.FileExtensionWithoutDot(_itemDisplayData.FilePath).ToUpper();
                    }
                }
                if (AlbumCover != null)
                {
                    _itemDisplayData.PrimaryPicturePath = AlbumCover;
                }
            }
            // Runs on every call, even for cached data, so the shared object always points at the
            // row that asked last and has its playable flag.
            _itemDisplayData.setAttachedTabPlayingItem(this);
            _itemDisplayData.IsPlayable = IsPlayable;

            return _itemDisplayData;
        }
        /// <summary>
        /// Keeps an already built display object in step; if none exists yet, getDisplayItem copies
        /// the flag when it builds one.
        /// </summary>
        public void SetItemPlayable(bool playable)
        {
            this.IsPlayable = playable;
            if (_itemDisplayData != null)
            {
                _itemDisplayData.IsPlayable = playable;
            }
        }
        #endregion

    }
    #endregion
    #endregion

    #region RTListArtistItem

    #region RTListArtistItem_WithoutNavigation
    /// <summary>
    /// Adds no behaviour beyond the base artist row; only the type differs.
    /// </summary>
    public class RTListArtistItem_WithoutNavigation : RTListArtistItem
    {
        public RTListArtistItem_WithoutNavigation(Artist art)
            : base(art)
        {

        }
    }
    #endregion
    #region RTListArtistItem
    /// <summary>
    /// Artist label row that can be dragged and keeps the artist's UID.
    /// </summary>
    public class RTListArtistItem : RTListLabelItem
    {
        public RTListArtistItem(Artist art)
            : base(art)
        {
            ArtistUID = art.artistUID;
            IsDragSource = true;
        }
        public string ArtistUID { get; set; }
    }
    #endregion
    #endregion

    #region RTSeparatorItem
    /// <summary>
    /// Adds no members of its own.
    /// </summary>
    public class RTSeparatorItem : RTListItem
    {
    }
    #endregion
}
