/*
 * Holds the shared state behind the search, top-artists, own-artists and charts tabs, exposed
 * through one static Instance that views bind to through change notifications. Tab changes go
 * through SelectedTab or setIsInWishesTab into onTabChanged, which re-raises every derived flag
 * and then calls each registered ISearchDataModel owner. A chart choice updates
 * MusicTasteOptionAndRecentnessOptionDM. refreshChartsData then records the previous state in the
 * history list and starts a BackgroundWorker. Its result is applied on the UI dispatcher only if
 * that worker is still the newest one. Search proposals, top and own artist lists, and per-tab
 * concepts are kept here so switching tabs can restore them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SearchMusic
{
    public class CommonSearchAndWishesDataModel : ManagedInterfaces.BindableObject
    {
        /// <summary>
        /// Set once by the static constructor, and callers reach the shared model through it. The
        /// public constructor below can still create separate instances.
        /// </summary>
        public static CommonSearchAndWishesDataModel Instance { get; private set; }

        static CommonSearchAndWishesDataModel()
        {
            Instance = new CommonSearchAndWishesDataModel();
        }

        //
        // EXPAND ALL TREE NODES / COMPILATIONS
        //

        private List<ISearchDataModel> owners = new List<ISearchDataModel>();
        /// <summary>
        /// Registered models are told about every tab change in onTabChanged and are cleared by
        /// updateCompilations when a chart fetch yields no items. Duplicates are not checked, so an
        /// owner added twice is called twice.
        /// </summary>
        public void addOwner(ISearchDataModel owner)
        {
            owners.Add(owner);
        }

        private bool isInWishesTab = false;
        /// <summary>
        /// Entering or leaving the wishes tab never changes selectedTab. It only flips the flag
        /// that the SelectedTab getter reads, so the notifications are raised here by hand rather
        /// than through SetAndNotify.
        /// </summary>
        public void setIsInWishesTab(bool value)
        {
            isInWishesTab = value;
            Notify("SelectedTab");
            onTabChanged();
        }

        public CommonSearchAndWishesDataModel()
        {
            // The callback lets the options model report recentness menu choices back to
            // onRecentnessOptionChanged.
            MusicTasteOptionAndRecentnessOptionDM = new MusicTasteOptionAndRecentnessOptionDataModel(onRecentnessOptionChanged);
            TopCollections = new ArtistAndChartCollections(withDataSetter: true);
        }

        private SearchTabType previousSelectedTab = SearchTabType.Search;
        private SearchTabType selectedTab = SearchTabType.Search;
        public SearchTabType SelectedTab
        {
            // In the online build, while the wishes tab is open, the getter reports Charts
            // whatever selectedTab holds. Every Is...TabSelected flag and every history item built
            // from the tab then follows Charts too.
            get { return IxroVex.TormeraInfo.Instance.IsCOBI_2018_OnlineVersion && isInWishesTab ? SearchTabType.Charts : selectedTab; }
            set
            {
                // Wishes is never stored as selectedTab; that tab is tracked only by isInWishesTab
                // through setIsInWishesTab.
                if (value == SearchTabType.Wishes)
                    return;

                // previousSelectedTab is overwritten even when the value is unchanged and
                // SetAndNotify returns false.
                previousSelectedTab = selectedTab;
                // onTabChanged runs only when the stored tab actually changed, so setting the same
                // tab again raises no owner callbacks.
                if (SetAndNotify(ref selectedTab, value, "SelectedTab"))
                    onTabChanged();
            }
        }

        private void onTabChanged()
        {
            Notify("IsNoTabSelected");
            Notify("IsSearchTabSelected");
            Notify("IsTopArtistsTabSelected");
            Notify("IsOwnArtistsTabSelected");
            Notify("IsChartsTabSelected");

            //1) artists views
            Notify("IsVisualArtistBrowserAllowed");
            // The artist view flags depend on IsChartsTabSelected, so they must be re-raised after
            // a tab change even when the stored artist-search flag itself did not change.
            notifyArtistsViewsFlags();

            //2) announce to owners
            foreach (ISearchDataModel owner in owners)
                owner.onSelectedTabChanged();
        }

        public bool IsNoTabSelected { get { return SelectedTab == SearchTabType.NoSelection; } }

        //
        // ARTISTS / CHARTS
        //

        public ArtistAndChartCollections TopCollections { get; private set; }

        /// <summary>
        /// Returns the genre name for TopArtists, which is null while no genre is chosen. Returns
        /// the music-taste text for Charts, and an empty string for every other tab.
        /// </summary>
        public String getTextForProposalControl(SearchTabType tabType)
        {
            if (tabType == SearchTabType.TopArtists)
                return (CurrentTopArtistsGenre == null) ? null : CurrentTopArtistsGenre.GenreDisplayName;

            if (tabType == SearchTabType.Charts)
                return MusicTasteOptionAndRecentnessOptionDM.getMusicTasteDisplayText();

            return String.Empty;
        }

        //
        //
        // CHARTS
        //

        public bool IsSearchTabSelected { get { return SelectedTab == SearchTabType.Search; } set { SelectedTab = SearchTabType.Search; } }
        public bool IsChartsTabSelected { get { return SelectedTab == SearchTabType.Charts; } set { SelectedTab = SearchTabType.Charts; } }

        private List<CompilationGuiItemData> currentCompilations = new List<CompilationGuiItemData>();
        /// <summary>
        /// Null assignments are ignored, so the getter never returns null and
        /// getCurrentSelectedCompilation can query it without a check.
        /// </summary>
        public List<CompilationGuiItemData> CurrentCompilations
        {
            get { return currentCompilations; }
            set
            {
                if (value != null)
                    SetAndNotify(ref currentCompilations, value, "CurrentCompilations");
            }
        }

        /// <summary>
        /// Called by the options model given in the constructor. UpdateRecentnessOption reports
        /// whether the option differed, and only then are the charts reloaded.
        /// </summary>
        public void onRecentnessOptionChanged(RecentnessOptionMenuItem menuItem)
        {
            bool somethingChanged = MusicTasteOptionAndRecentnessOptionDM.UpdateRecentnessOption(menuItem);
            if (somethingChanged)
                refreshChartsData();
        }

        /// <summary>
        /// Restores a charts history entry. The option and recentness are written first so the
        /// selection handler below rebuilds the same request. A music-taste option other than the
        /// three listed sets the options but starts no refresh.
        /// </summary>
        public void onChartsHistoryItem(IxroVex.SearchHistoryItem_TopSongs item)
        {
            MusicTasteOptionAndRecentnessOptionDM.MusicTasteOption = item.ChartsOption;
            MusicTasteOptionAndRecentnessOptionDM.UpdateRecentnessOption(item.RecentnessOption);

            switch (item.ChartsOption)
            {
                case eMusicTasteOption.topCharts:
                    onChartsProposal_TopChartsSelected();
                    break;

                case eMusicTasteOption.genre:
                    onChartsProposal_GenreSelected(item.ChartsGenre);
                    break;

                case eMusicTasteOption.similarTo:
                    onSelectionDoneInSearchProposals_Charts(item.ProposalItem);
                    break;
            }
        }

        public void onChartsProposal_TopChartsSelected()
        {
            MusicTasteOptionAndRecentnessOptionDM.MusicTasteOption = eMusicTasteOption.topCharts;

            //related for SearchHistory
            refreshChartsData();
        }

        /// <summary>
        /// Publishes the genre as the new concept, stores it as the chart filter and reloads.
        /// GenreProposal selections are routed here too.
        /// </summary>
        public void onChartsProposal_GenreSelected(BelsaTra.ArtistBrowser.GenreItem genreItem)
        {
            IxroVex.TormeraConcept.setNewTormeraConcept(new IxroVex.TormeraConcept_Genre(genreItem.GenreDisplayName, genreItem.GenreUID));

            MusicTasteOptionAndRecentnessOptionDM.MusicTasteOption = eMusicTasteOption.genre;
            MusicTasteOptionAndRecentnessOptionDM.GenreItemOption = genreItem;
            refreshChartsData();
        }

        /// <summary>
        /// Dispatches on the proposal's runtime type. Artist and artist-track proposals become
        /// similarTo charts, and radio stations become radioStation charts. Genres are turned into
        /// a GenreItem and handled as a genre choice. Any other proposal type leaves the charts as
        /// they are.
        /// </summary>
        public void onSelectionDoneInSearchProposals_Charts(BelsaTra.ArtistBrowser.SearchProposalItem proposalItem)
        {
            if (proposalItem is BelsaTra.ArtistBrowser.ArtistProposal ||
                proposalItem is BelsaTra.ArtistBrowser.ArtistTrackProposal)
            {
                MusicTasteOptionAndRecentnessOptionDM.MusicTasteOption = eMusicTasteOption.similarTo;
                MusicTasteOptionAndRecentnessOptionDM.SimilarProposalItem = proposalItem;

                IxroVex.TormeraConcept.setNewTormeraConcept(proposalItem.getTormeraConcept());

                //related for SearchHistory
                refreshChartsData();
            }
            else if (proposalItem is BelsaTra.ArtistBrowser.RadioStationProposal)
            {
                MusicTasteOptionAndRecentnessOptionDM.MusicTasteOption = eMusicTasteOption.radioStation;
                MusicTasteOptionAndRecentnessOptionDM.SimilarProposalItem = proposalItem;

                IxroVex.TormeraConcept.setNewTormeraConcept(proposalItem.getTormeraConcept());

                //related for SearchHistory
                refreshChartsData();
            }
            else if (proposalItem is BelsaTra.ArtistBrowser.GenreProposal)
            {
                // The proposal's display text and UId form a GenreItem, so the genre path runs
                // just as when a genre is picked from the genre list.
                onChartsProposal_GenreSelected(new BelsaTra.ArtistBrowser.GenreItem(proposalItem.SearchProposal_DisplayText, (proposalItem as BelsaTra.ArtistBrowser.GenreProposal).UId));
            }
        }

        /// <summary>
        /// Passing null makes updateCurrentHistoryItem build an item from the options just set,
        /// push the previous item into the history and make the new one current. This must run
        /// before the fetch so the outgoing chart is recorded first.
        /// </summary>
        public void refreshChartsData()
        {
            //important: first store current item to history, then reset it!
            updateCurrentHistoryItem(null);

            refreshCurrentCompilationsAsync();
        }

        // after changing the chart definition, initialize results view
        private List<Action> actionsOnChartsSelectionChanged = new List<Action>();
        /// <summary>
        /// Registered actions are never removed. Each one runs on the calling thread at the start
        /// of every refresh, before the worker starts.
        /// </summary>
        public void addActionOnChartsSelectionChanged(Action action)
        {
            actionsOnChartsSelectionChanged.Add(action);
        }

        private void refreshCurrentCompilationsAsync()
        {
            foreach (var item in actionsOnChartsSelectionChanged)
                item();

            // CancelAsync only sets the old worker's CancellationPending flag, and
            // fetchCompilationsAsync does not read it. The old fetch therefore finishes, and its
            // result is dropped by the sender check on the dispatcher.
            if (workerCompilations != null)
                workerCompilations.CancelAsync();

            // create the worker...
            workerCompilations = new BackgroundWorker();
            workerCompilations.DoWork += fetchCompilationsAsync;
            workerCompilations.WorkerSupportsCancellation = true;
            // ... and start it!
            workerCompilations.RunWorkerAsync();
        }

        private BackgroundWorker workerCompilations = null;
        /// <summary>
        /// Runs on a worker thread. It picks the server call matching the current music-taste
        /// option and posts the result to the UI dispatcher. For radioStation no server call is
        /// made and the result stays null, so updateCompilations builds only the leading radio
        /// item.
        /// </summary>
        private void fetchCompilationsAsync(object sender, DoWorkEventArgs e)
        {
            jData.media.CompilationResultSet compilationsResult = null;

            // The options model is captured once and the same instance is handed to
            // updateCompilations.
            var dm = MusicTasteOptionAndRecentnessOptionDM;
            switch (dm.MusicTasteOption)
            {
                case eMusicTasteOption.topCharts:
                    compilationsResult = IxroVex.TormeraServerAPI.ArtistBrowserAPI.getTopChartsCompilations(getCurrentTimePeriodOrRecentness());
                    break;

                case eMusicTasteOption.genre:
                    compilationsResult = IxroVex.TormeraServerAPI.ArtistBrowserAPI.getGenreCompilations(dm.GenreItemOption.GenreUID, getCurrentTimePeriodOrRecentness());
                    break;

                case eMusicTasteOption.similarTo:
                    {
                        // uid stays null when the similar proposal is neither an artist nor an
                        // artist track. Up to 100 compilations are requested.
                        String uid = null;
                        if (dm.SimilarProposalItem.SearchProposalType == BelsaTra.ArtistBrowser.ProposalType.Artist)
                            uid = dm.SimilarProposalItem.ArtistUid;
                        else if (dm.SimilarProposalItem.SearchProposalType == BelsaTra.ArtistBrowser.ProposalType.ArtistTrack)
                            uid = dm.SimilarProposalItem.TrackUid;

                        compilationsResult = IxroVex.TormeraServerAPI.ArtistBrowserAPI.getSimilarCompilations(uid, getCurrentTimePeriodOrRecentness(), limit: 100);
                    }
                    break;
            }

            // Results are applied on the UI dispatcher because updateCompilations raises property
            // changes and clears owners that are bound to the UI.
            BelsaTra.Utils.UIDispatcher.BeginInvoke(new Action(() =>
            {
                // An older fetch that was replaced by a newer one does not overwrite its results.
                if (sender == workerCompilations)
                    updateCompilations(dm, compilationsResult);
            }));
        }

        /// <summary>
        /// Builds the list shown in the charts view: one special leading item for similarTo, genre
        /// or radio-station charts, then the server compilations. For example, a genre chart with
        /// three returned compilations yields four items, with the special_genre item first. Top
        /// charts get no leading item.
        /// </summary>
        private void updateCompilations(MusicTasteOptionAndRecentnessOptionDataModel dm, jData.media.CompilationResultSet compilationsResult)
        {
            List<CompilationGuiItemData> listOfCompilations = new List<CompilationGuiItemData>();
            switch (dm.MusicTasteOption)
            {
                case eMusicTasteOption.similarTo:
                    if (dm.SimilarProposalItem.SearchProposalType == BelsaTra.ArtistBrowser.ProposalType.Artist)
                        listOfCompilations.Add(new CompilationGuiItemData(BelsaTra.ArtistBrowser.CompilationProposal.eSpecialItemType.special_similarTo, dm.SimilarProposalItem.ArtistUid, null));
                    else if (dm.SimilarProposalItem.SearchProposalType == BelsaTra.ArtistBrowser.ProposalType.ArtistTrack)
                        listOfCompilations.Add(new CompilationGuiItemData(BelsaTra.ArtistBrowser.CompilationProposal.eSpecialItemType.special_similarTo, dm.SimilarProposalItem.TrackUid, null));
                    break;

                case eMusicTasteOption.genre:
                    listOfCompilations.Add(new CompilationGuiItemData(BelsaTra.ArtistBrowser.CompilationProposal.eSpecialItemType.special_genre, dm.GenreItemOption.GenreUID, null));
                    break;

                case eMusicTasteOption.radioStation:
                    if (dm.SimilarProposalItem is BelsaTra.ArtistBrowser.RadioStationProposal)
                    {
                        BelsaTra.ArtistBrowser.RadioStationProposal radioStationProposal = dm.SimilarProposalItem as BelsaTra.ArtistBrowser.RadioStationProposal;
                        listOfCompilations.Add(new CompilationGuiItemData(BelsaTra.ArtistBrowser.CompilationProposal.eSpecialItemType.special_radioHistory, radioStationProposal.StationUId, textParam: radioStationProposal.StationName));
                    }
                    break;
            }

            // if return values "", no CompilationResultSet is given!
            if (compilationsResult?.data != null)
                listOfCompilations.AddRange(compilationsResult.data.Select(item => new CompilationGuiItemData(item)));

            // When there is nothing to show, each owner is cleared but keeps its albums. Otherwise
            // every item's wished state is set from the currently wished artists and albums before
            // the list is published.
            if (listOfCompilations.Count == 0)
            {
                foreach (var item in owners)
                    item.clearSearchDataModel(alsoClearAlbums: false);
            }
            else
                IxroVex.SearchBusinessLogicBase.updateAddedItemsWishedState(listOfCompilations, IxroVex.WishInformation.Instance.RetrieveWishedArtists_and_Albums());

            // The list is replaced, so CurrentSelectedCompilationUid may no longer match any item,
            // and getCurrentSelectedCompilation then returns null.
            CurrentCompilations = listOfCompilations;
        }


        //
        //
        // ARTISTS
        //

        //Music Universe visibility
        private bool _isMusicUniverseVisible = false;
        public bool IsMusicUniverseVisible
        {
            get
            {
                return _isMusicUniverseVisible;
            }
            set
            {
                SetAndNotify(ref _isMusicUniverseVisible, value, "IsMusicUniverseVisible");
            }
        }

        //Top Artists
        public bool IsTopArtistsTabSelected { get { return SelectedTab == SearchTabType.TopArtists; } set { SelectedTab = SearchTabType.TopArtists; } }

        private BelsaTra.ArtistBrowser.GenreItem currentTopArtistsGenre = null;
        private List<Action> actionsOnTopArtistsGenreChanged = new List<Action>();

        public void addActionOnTopArtistsGenreChanged(Action action)
        {
            actionsOnTopArtistsGenreChanged.Add(action);
        }

        /// <summary>
        /// Registered actions run only when SetAndNotify reports a change, so setting the same
        /// genre again triggers nothing.
        /// </summary>
        public BelsaTra.ArtistBrowser.GenreItem CurrentTopArtistsGenre
        {
            get { return currentTopArtistsGenre; }
            set
            {
                bool somethingChanged = SetAndNotify(ref currentTopArtistsGenre, value, "CurrentTopArtistsGenre");
                if (somethingChanged)
                    foreach (var item in actionsOnTopArtistsGenreChanged)
                        item();
            }
        }

        private SearchArtistGUIData selectedTopArtist = null;
        public SearchArtistGUIData SelectedTopArtist
        {
            get { return selectedTopArtist; }
            set
            {
                SetAndNotify(ref selectedTopArtist, value, "SelectedTopArtist");
            }
        }

        /// <summary>
        /// Rebuilds the top artist list and reselects an artist. An explicit uid wins, otherwise
        /// the uid of the current selection is kept. For example, with no uid passed and artist X
        /// selected, X is reselected in the new list if present; if not, SelectedTopArtist becomes
        /// null.
        /// </summary>
        public void updateTopCollectionsArtists(List<NewArtistBrowser.ArtistData> artistsData, String artistUIdToBeSelected)
        {
            if (String.IsNullOrEmpty(artistUIdToBeSelected) && SelectedTopArtist != null)
                artistUIdToBeSelected = SelectedTopArtist.ArtistUID;

            TopCollections.Top_Artists = artistsData.Select(item => new SearchArtistGUIData(item)).ToList();

            if (!String.IsNullOrEmpty(artistUIdToBeSelected))
                selectTopArtist(artistUIdToBeSelected);
        }

        public void selectTopArtist(String artistUid)
        {
            // FirstOrDefault returns null when no artist has the uid, which clears the selection.
            SelectedTopArtist = TopCollections.Top_Artists.FirstOrDefault(item => artistUid == item.ArtistUID);
        }

        //Own Artists
        public bool IsOwnArtistsTabSelected { get { return SelectedTab == SearchTabType.OwnArtists; } set { SelectedTab = SearchTabType.OwnArtists; } }

        private SearchArtistGUIData selectedOwnArtist = null;
        public SearchArtistGUIData SelectedOwnArtist
        {
            get { return selectedOwnArtist; }
            set
            {
                SetAndNotify(ref selectedOwnArtist, value, "SelectedOwnArtist");
            }
        }

        /// <summary>
        /// Replaces the own artist list and reselects the previous artist by uid from the new list.
        /// When nothing was selected, or its uid was empty, SelectedOwnArtist is left untouched.
        /// </summary>
        public void updateOwnCollectionsArtists(List<String> artistsData)
        {
            String previousSelectedArtistUID = null;
            if (SelectedOwnArtist != null)
                previousSelectedArtistUID = SelectedOwnArtist.ArtistUID;

            TopCollections.Own_Artists = artistsData.Select(item => new SearchArtistGUIData(item)).ToList();
            if (!String.IsNullOrEmpty(previousSelectedArtistUID))
                SelectedOwnArtist = TopCollections.Own_Artists.FirstOrDefault(item => previousSelectedArtistUID == item.ArtistUID);
        }

        //Filling
        private bool isCurrentSearchRunForAnArtist = false;
        /// <summary>
        /// Reads false on the charts tab whatever the stored flag holds, which keeps every artist
        /// view mode off there.
        /// </summary>
        public bool IsCurrentSearchRunForAnArtist
        {
            get { return isCurrentSearchRunForAnArtist && !IsChartsTabSelected; }
            private set
            {
                // IsVisualArtistBrowserAllowed is raised together with this flag because it is
                // derived from it.
                bool somethingChanged = SetAndNotify(ref isCurrentSearchRunForAnArtist, value, "IsCurrentSearchRunForAnArtist", "IsVisualArtistBrowserAllowed");
                if (somethingChanged)
                    notifyArtistsViewsFlags();
            }
        }

        //in case of a current search for an artist display the artist tracks the following way
        private SearchViewType selectedSearchView = SearchViewType.List;
        /// <summary>
        /// A changed view mode re-raises the three mode flags and the offset flag, because all of
        /// them are derived from it.
        /// </summary>
        public SearchViewType SelectedSearchView
        {
            get { return selectedSearchView; }
            set
            {
                bool somethingChanged = SetAndNotify(ref selectedSearchView, value, "SelectedSearchView");
                if (somethingChanged)
                    notifyArtistsViewsFlags();
            }
        }

        // POTENTIALLY Flags the views - it is allowed to set all flags - the view will be chosen in SearchGUIData regarding the current search!!!
        private void notifyArtistsViewsFlags()
        {
            Notify("IsCurrentSearchRunForAnArtist");
            Notify("IsArtistTracksViewMode_List");
            Notify("IsArtistTracksViewMode_Albums");
            Notify("IsArtistTracksViewMode_News");
            Notify("UseHorizontalOffsetForTracks");
        }

        /// <summary>
        /// True only during an artist search outside charts with list view chosen. Writing false is
        /// ignored, so a mode is left only by setting another mode to true.
        /// </summary>
        public bool IsArtistTracksViewMode_List
        {
            get { return IsCurrentSearchRunForAnArtist && selectedSearchView == SearchViewType.List; }
            set
            {
                if (value == true)
                    SelectedSearchView = SearchViewType.List;
            }
        }

        /// <summary>
        /// Same rule as the list mode, for the albums view.
        /// </summary>
        public bool IsArtistTracksViewMode_Albums
        {
            get { return IsCurrentSearchRunForAnArtist && selectedSearchView == SearchViewType.Albums; }
            set
            {
                if (value == true)
                    SelectedSearchView = SearchViewType.Albums;
            }
        }

        /// <summary>
        /// Same rule as the list mode, for the news view.
        /// </summary>
        public bool IsArtistTracksViewMode_News
        {
            get { return IsCurrentSearchRunForAnArtist && selectedSearchView == SearchViewType.News; }
            set
            {
                if (value == true)
                    SelectedSearchView = SearchViewType.News;
            }
        }

        /// <summary>
        /// The offset applies only to the list mode outside the charts tab.
        /// </summary>
        public bool UseHorizontalOffsetForTracks { get { return IsArtistTracksViewMode_List && !IsChartsTabSelected; } }

        //
        //
        // HISTORY
        //

        public MusicTasteOptionAndRecentnessOptionDataModel MusicTasteOptionAndRecentnessOptionDM { get; private set; }

        /// <summary>
        /// Builds the server time filter from the recentness menu item currently chosen in the
        /// options model. Every chart fetch uses it.
        /// </summary>
        public IxroVex.TormeraServerAPI.TimePeriodOrRecentness getCurrentTimePeriodOrRecentness()
        {
            RecentnessOptionMenuItem item = MusicTasteOptionAndRecentnessOptionDM.getCurrentRecentnessOption();
            return new IxroVex.TormeraServerAPI.TimePeriodOrRecentness(item.IsTimeperiod, item.RequestParam);
        }

        /// <summary>
        /// The history keeps at most this many earlier entries. The current item is held apart in
        /// currentHistoryItem until it is replaced.
        /// </summary>
        private const int MAX_HISTORY_ITEMS = 25;
        private bool isSearchHistoryAvailable = false;
        private IxroVex.SearchHistoryItem currentHistoryItem = null;

        private List<IxroVex.SearchHistoryItem> searchProposalsHistory = new List<IxroVex.SearchHistoryItem>();
        /// <summary>
        /// Returns the live list, most recent entry first, so callers see later inserts and
        /// removals.
        /// </summary>
        public IList<IxroVex.SearchHistoryItem> getSearchHistoryItems()
        {
            return searchProposalsHistory;
        }

        // The attribute is needed to define if Items in the History Dropdown are available for being selected (constrained by minimum 1 item).
        // Neccessary: items are added to the history item list whenever the view is left (switching tabitems, new search selection. 
        public bool IsSearchHistoryAvailable
        {
            get { return isSearchHistoryAvailable; }
            set { SetAndNotify(ref isSearchHistoryAvailable, value, "IsSearchHistoryAvailable"); }
        }

        /// <summary>
        /// Clears only the current item, so the next updateCurrentHistoryItem records nothing into
        /// the history.
        /// </summary>
        public void resetCurrentHistoryItem()
        {
            currentHistoryItem = null;
        }

        /// <summary>
        /// Replaces the current item with newItem, or with one built from the present tab state
        /// when newItem is null; if none can be built, the current item stays. The old item goes to
        /// the head only if it differs from both the new item and the head. When the list is full,
        /// the oldest entry is dropped first. Example: with 25 entries, current A and new B, entry
        /// 24 is removed, A is inserted at 0, the count stays 25 and B becomes current.
        /// </summary>
        public void updateCurrentHistoryItem(IxroVex.SearchHistoryItem newItem)
        {
            if (newItem == null)
                newItem = createNewCurrentHistoryItem();

            if (newItem == null)
                return;

            if (currentHistoryItem != null && !currentHistoryItem.isSameHistoryItem(newItem)) 
            {
                // only add the currentHIstoryItem if different the historyList item head (no duplicate consecutive items in item list)
                if ((searchProposalsHistory.Count <= 0) || (searchProposalsHistory.Count > 0 && !searchProposalsHistory[0].isSameHistoryItem(currentHistoryItem)))
                {
                    //insert current item if there are < 25 items (else: remove the last item $ insert at head)
                    if (searchProposalsHistory.Count >= MAX_HISTORY_ITEMS)
                        searchProposalsHistory.RemoveAt(searchProposalsHistory.Count - 1);

                    searchProposalsHistory.Insert(0, currentHistoryItem);
                    IsSearchHistoryAvailable = true;
                }
            }

            // Runs even when the two items match, so the newer object always becomes current.
            currentHistoryItem = newItem;
        }

        private IxroVex.SearchHistoryItem createNewCurrentHistoryItem()
        {
            // The TopArtists and Charts tabs always yield an item. Other tabs yield one only with
            // a real search proposal, and null otherwise.
            SearchTabType currentTab = SelectedTab;
            if (currentTab == SearchTabType.TopArtists)
            {
                return new IxroVex.SearchHistoryItem_TopArtists(CurrentTopArtistsGenre, CurrentSearchProposal);
            }
            else if (currentTab == SearchTabType.Charts)
            {
                var dm = MusicTasteOptionAndRecentnessOptionDM;
                return new IxroVex.SearchHistoryItem_TopSongs(dm.MusicTasteOption, dm.GenreItemOption, dm.SimilarProposalItem, dm.getCurrentRecentnessOption());
            }
            else if (hasValidSearchProposal())
            {
                return new IxroVex.SearchHistoryItem(CurrentSearchProposal, SelectedTab);
            }
            return null;
        }

        /// <summary>
        /// Removing an item that is not in the list changes nothing, but the availability flag is
        /// still recomputed.
        /// </summary>
        public void removeFromItemHistory(IxroVex.SearchHistoryItem item)
        {
            searchProposalsHistory.Remove(item);

            IsSearchHistoryAvailable = (searchProposalsHistory.Count > 0);
        }

        /// <summary>
        /// Returns and removes the most recent entry, or returns null when the history is empty.
        /// The current item is not touched.
        /// </summary>
        public IxroVex.SearchHistoryItem popFromItemHistory()
        {
            IxroVex.SearchHistoryItem item = null;

            if (searchProposalsHistory.Count > 0)
            {
                item = searchProposalsHistory[0];
                searchProposalsHistory.RemoveAt(0);

                IsSearchHistoryAvailable = (searchProposalsHistory.Count > 0);
            }
            return item;
        }

        //
        // RETAIN THE LAST CONCEPTS WHICH WERE SET IN THE INDIVIDUAL TABS
        // THIS ALLOWS THE TAB SWITCHING BEHAVIOR REGARDING THE IDENTIFIER
        //
        private Dictionary<SearchTabType, IxroVex.TormeraConcept> lastSetConcepts = new Dictionary<SearchTabType, IxroVex.TormeraConcept>();
        /// <summary>
        /// Returns null for a tab that never had a concept set.
        /// </summary>
        public IxroVex.TormeraConcept getLastSetConcept(SearchTabType tabType)
        {
            if (!lastSetConcepts.ContainsKey(tabType))
                return null;
            return lastSetConcepts[tabType];
        }

        public void setLastSetConcept(SearchTabType tabType, IxroVex.TormeraConcept concept)
        {
            lastSetConcepts[tabType] = concept;
        }

        /// <summary>
        /// Starts as the shared EmptyProposal, which hasValidSearchProposal treats as no proposal.
        /// </summary>
        private BelsaTra.ArtistBrowser.SearchProposalItem currentSearchProposal = BelsaTra.ArtistBrowser.ArtistProposal.EmptyProposal;
        public BelsaTra.ArtistBrowser.SearchProposalItem CurrentSearchProposal
        {
            get { return currentSearchProposal; }
            private set { SetAndNotify(ref currentSearchProposal, value, "CurrentSearchProposal"); }
        }

        /// <summary>
        /// Works only for a proposal that differs by Equals. It raises the four type flags,
        /// recomputes the artist-search flag, and publishes the proposal's concept while
        /// remembering it for the current tab. The history update runs in every case, even when the
        /// proposal is unchanged.
        /// </summary>
        public void setCurrentSearchProposal(BelsaTra.ArtistBrowser.SearchProposalItem newProposal, bool isInWishlist)
        {
            if (!currentSearchProposal.Equals(newProposal))
            {
                CurrentSearchProposal = newProposal;

                Notify("IsCurrentSearchProposal_Artist");
                Notify("IsCurrentSearchProposal_ArtistTrack");
                Notify("IsCurrentSearchProposal_RadioStation");
                Notify("IsCurrentSearchProposal_Compilation");

                // An artist-track proposal counts as an artist search only when isInWishlist is
                // true. An artist proposal always counts, given a valid proposal.
                IsCurrentSearchRunForAnArtist = hasValidSearchProposal() && (newProposal is BelsaTra.ArtistBrowser.ArtistProposal ||
                    (isInWishlist && newProposal is BelsaTra.ArtistBrowser.ArtistTrackProposal));

                IxroVex.TormeraConcept concept = newProposal.getTormeraConcept();
                if (concept != null)
                {
                    IxroVex.TormeraConcept.setNewTormeraConcept(concept);
                    setLastSetConcept(SelectedTab, concept);
                }
            }

            //important: first store current item to history, then reset it!
            updateCurrentHistoryItem(null);
        }

        /// <summary>
        /// Null and the shared EmptyProposal instance both count as no proposal.
        /// </summary>
        public bool hasValidSearchProposal()
        {
            return currentSearchProposal != null && currentSearchProposal != BelsaTra.ArtistBrowser.ArtistProposal.EmptyProposal;
        }

        //
        // VISIBILITY FOR VISUAL ARTIST BROWSER
        //

        // attribute defines if the Current Proposal is artist related or others
        // provides TriggerBinding to filter Views in Dataset of current search!
        public bool IsVisualArtistBrowserAllowed { get { return IsSearchTabSelected && IsCurrentSearchRunForAnArtist; } }
        public bool IsCurrentSearchProposal_Artist { get { return CurrentSearchProposal is BelsaTra.ArtistBrowser.ArtistProposal; } }
        public bool IsCurrentSearchProposal_ArtistTrack { get { return CurrentSearchProposal is BelsaTra.ArtistBrowser.ArtistTrackProposal; } }
        public bool IsCurrentSearchProposal_RadioStation { get { return CurrentSearchProposal is BelsaTra.ArtistBrowser.RadioStationProposal; } }
        public bool IsCurrentSearchProposal_Compilation { get { return CurrentSearchProposal is BelsaTra.ArtistBrowser.CompilationProposal; } }

        public void SelectCompilationInTopCharts(BelsaTra.ArtistBrowser.CompilationProposal compilationProposal)
        {
            // The tab is switched before the refresh so that the history item built by
            // refreshChartsData is a charts item. The uid is stored before the reload so
            // getCurrentSelectedCompilation can match it in the new list.
            SelectedTab = SearchTabType.Charts;
            CurrentSelectedCompilationUid = compilationProposal?.getUid();
            onChartsProposal_TopChartsSelected();
        }

        //
        // DOWNLOADABLE CONTENT ON SELECTION OF TABITEMS
        //

        // called by "Record" Button in Search & Top Artists - to check if AlbumTree Content are recordable

        private SearchAlbumData currentSelectedArtistAlbum = null;
        /// <summary>
        /// Only the first selected album is kept, and only if it is not the all-albums entry. An
        /// empty selection clears it.
        /// </summary>
        public void onArtistAlbumsSelectionChanged(List<SearchAlbumData> selectedAlbums)
        {
            this.currentSelectedArtistAlbum = null;
            if (selectedAlbums.Count > 0 && !selectedAlbums[0].IsAllAlbum)
                this.currentSelectedArtistAlbum = selectedAlbums[0];
        }

        public bool isCurrentSelectedArtistAlbumRecordable()
        {
            return this.currentSelectedArtistAlbum != null && !this.currentSelectedArtistAlbum.IsAllAlbum;
        }

        public SearchAlbumData getCurrentSelectedArtistAlbum()
        {
            return this.currentSelectedArtistAlbum;
        }

        // called by "Record" Button in Charts - to check if chart data are recordable
        public String CurrentSelectedCompilationUid { get; set; }
        public void onCompilationsSelectionChanged(List<CompilationGuiItemData> selectedCompilations)
        {
            // Stores the first selected compilation's uid, or null for an empty selection.
            CurrentSelectedCompilationUid = selectedCompilations.FirstOrDefault()?.ItemUid;
        }

        public bool isCurrentSelectedCompilationRecordable()
        {
            return CurrentSelectedCompilationUid != null;
        }

        public CompilationGuiItemData getCurrentSelectedCompilation()
        {
            // Returns null when the stored uid is null or matches no item in the current list.
            return CurrentCompilations.FirstOrDefault(c => c.ItemUid == CurrentSelectedCompilationUid);
        }
    }
}
