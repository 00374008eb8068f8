/*
 * Browses TV programs: each user action turns the data model's current state into request
 * parameters and runs a server request on a background worker. When the request finishes, the
 * response is applied to the data model on the UI thread, chosen by response type: a browse list,
 * a single program, a single episode or an episode list. A single program or episode response
 * starts a follow-up episode-list request that fills the list. Refresh requests are merged through
 * two flags so that at most one more refresh is queued while one is pending. Static helpers build
 * list items and attach the current display and play data to items whose episode broadcast UID
 * matches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using IxroVex;
using IxroVex.TormeraServerAPI;
using Dialog_API;
using jData;
using SolneTor;
using jData.broadcast;
using jData.broadcast.tv;
using ManagedInterfaces;
using BelsaTra.Utils;
using BelsaTra.RSControls;
using ManagedConfig;

namespace TVPrograms
{
    /// <summary>
    /// The instance setItemDisplay and setItemPlay members apply display and play data to whatever
    /// list the data model currently holds.
    /// </summary>
    public class TVProgramsBusinessLogic : ItemDisplaySetterInterface
    {
        /// <summary>
        /// Replaced by every startNewWorkerAsync call; onNavigateDone compares the sender against
        /// this field, so only the latest request's result reaches updateData.
        /// </summary>
        private BackgroundWorker _worker = new BackgroundWorker();

        private TVProgramsDataModel dataModel;
        private IBroadcastTabView tabView;

        /// <summary>
        /// Set by UpdateSingleView and read later by updateEpisodeListView to choose which episode
        /// to preselect; it is null for a single program view.
        /// </summary>
        private ProgramEpisode singleEpisode;

        /// <summary>
        /// Cleared on every updateData call, whatever the result. A refresh whose worker was
        /// replaced never reaches updateData, so the flag stays set until the replacing request
        /// completes.
        /// </summary>
        private bool isRefreshRequestInProgress;
        /// <summary>
        /// Set when a refresh is asked for while another is pending; updateData clears it and
        /// queues exactly one more refresh, however many calls arrived meanwhile.
        /// </summary>
        private bool launchNewRefreshRequestAfterPreviousRequestIsAnswered;

        /// <summary>
        /// Loaded from config at construction and saved back by setMinimalDurationValues; sent to
        /// the server only while useMinimalDurationFilter is true.
        /// </summary>
        private int minimalDuration;
        private bool useMinimalDurationFilter;

        public TVProgramsBusinessLogic(ITormeraInterfaces tormeraInterfaces)
        {
            dataModel = new TVProgramsDataModel();

            minimalDuration = TVProgramsConfig.Instance.MinimalDuration;
            useMinimalDurationFilter = TVProgramsConfig.Instance.UseMinimalDurationFilter;

            _worker.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// May never be called; tabView is only used through null-conditional calls.
        /// </summary>
        public void setTabView(IBroadcastTabView tabView) {
            this.tabView = tabView;
        }

        public TVProgramsDataModel DataModel { get { return dataModel; } }

        public void startNewWorkerAsync(DoWorkEventHandler eventHandler)
        {
            // The old worker is only asked to cancel and is replaced at once; its completion can
            // still arrive later, and onNavigateDone drops it.
            if (_worker.IsBusy) {
                _worker.CancelAsync();
            }
            _worker = new BackgroundWorker();
            _worker.WorkerSupportsCancellation = true;
            _worker.DoWork += eventHandler;
            // Every finished request goes through onNavigateDone, which sends the current
            // worker's result to updateData on the UI thread.
            _worker.RunWorkerCompleted += onNavigateDone;
            _worker.RunWorkerAsync();
        }

        private void onNavigateDone(object sender, RunWorkerCompletedEventArgs e)
        {
            // The result arrives off the UI thread, so the model is updated through the
            // dispatcher. A request that a newer one replaced is dropped, so it cannot overwrite
            // the newer view.
            UIDispatcher.BeginInvoke(() => { if (sender == _worker) updateData(e.Error == null && !e.Cancelled ? e.Result : null); });
        }

        #region SingleProgramView / SingleEpisodeView

        /// <summary>
        /// Switches the model to the single-column details view and empties the list, which stays
        /// empty until the follow-up episode-list response fills it. With no program the headline
        /// is blank and the item id is 0. Otherwise it reads "name - channel", e.g. "News -
        /// Channel1".
        /// </summary>
        private void UpdateSingleView(jData.broadcast.ListView listView, ListItem listItem, Program program, ProgramEpisode episode)
        {
            dataModel.IsProgramDetailsView = true;

            dataModel.updateCommonViewData(listView);
            dataModel.IsTwoColumnsViewOn = false;

            singleEpisode = episode;
            if (program == null)
            {
                dataModel.ProgramDetailsView_Headline = string.Empty;
                dataModel.ProgramDetailsView_IsFavorite = false;
                dataModel.ProgramDetailsView_ItemId = 0;
            }
            else
            {
                dataModel.ProgramDetailsView_Headline = program.programName + " - " + program.channelName;
                // isFavorite is an int, and only the value 1 counts as favorite.
                dataModel.ProgramDetailsView_IsFavorite = 1 == listItem.isFavorite;
                dataModel.ProgramDetailsView_ItemId = listItem.itemID;
            }
            dataModel.CurrentListData = new List<object>();
        }

        private void UpdateSingleProgramView(SingleProgramView singleProgramView)
        {
            // Passes no episode, so updateEpisodeListView preselects nothing for a program view.
            UpdateSingleView(singleProgramView, singleProgramView.data, singleProgramView.data.program, null);
        }

        private void UpdateSingleEpisodeView(SingleEpisodeView singleEpisodeView)
        {
            UpdateSingleView(singleEpisodeView, singleEpisodeView.data, singleEpisodeView.data.program,
                singleEpisodeView.data.episode);
        }

        #endregion

        /// <summary>
        /// Starts a new worker, which replaces the one whose completion is being handled, so the
        /// episode list arrives as a separate result.
        /// </summary>
        private void RequestTVProgramEpisodeList(string programUID)
        {
            startNewWorkerAsync(TVProgramsAPI.programEpisodeList(programUID, getCurrentParametersData()).Request);
        }

        /// <summary>
        /// negateTwoColumnsFlag builds parameters for the column mode opposite to the current one.
        /// For example, with IsTwoColumnsViewOn true and the flag true, the single-column branch is
        /// taken: no left filter data, and the tile count includes the left side.
        /// </summary>
        public TVProgramsAPI_ParametersData getCurrentParametersData(bool negateTwoColumnsFlag = false)
        {
            TVProgramsAPI_ParametersData parametersData = new TVProgramsAPI_ParametersData();

            parametersData.basePath = dataModel.CurrentBasePath;

            if (negateTwoColumnsFlag ? !dataModel.IsTwoColumnsViewOn : dataModel.IsTwoColumnsViewOn) {
                parametersData.useLeftFilterData = true;
                parametersData.leftFilterType = dataModel.CurrentLeftViewFilter;
                if (dataModel.LeftViewItems != null) {
                    // Only the items the user has selected are sent, each as its server value;
                    // when LeftViewItems is null, leftSelection is left untouched.
                    parametersData.leftSelection = dataModel.LeftViewItems.Where(item => item.IsSelected).Select(item => item.ValueForServer).ToList();
                }
                parametersData.tilesColumnCount = dataModel.TilesInfo.RowTilesCount_WithoutLeftSide;
            }
            else {
                parametersData.tilesColumnCount = dataModel.TilesInfo.RowTilesCount_IncludingLeftSide;
            }

            parametersData.itemsOrderType = dataModel.CurrentItemOrderType;
            // With the filter off the server gets 0, whatever minimalDuration holds.
            parametersData.minDuration = useMinimalDurationFilter ? minimalDuration : 0;
            parametersData.query = dataModel.SearchText;

            return parametersData;
        }

        /// <summary>
        /// requestObject is null when the worker failed or was cancelled; the model is then left as
        /// it is, but the refresh bookkeeping below still runs.
        /// </summary>
        private void updateData(object requestObject)
        {
            TVProgramsAPI api = requestObject as TVProgramsAPI;

            if (api != null)
            {
                bool isRefreshRequest = api.RequestType == BroadcastAPI.eRequestType.refreshRequest;

                // During a refresh, autoscroll is switched off while the list is rebuilt and the
                // previous setting is put back afterwards.
                BelsaTra.RSControls.ListBoxBehaviors.Autoscroll lastAutoscrollType = dataModel.ListBoxAutoscrollType;
                if (isRefreshRequest) {
                    dataModel.ListBoxAutoscrollType = BelsaTra.RSControls.ListBoxBehaviors.Autoscroll.functionDisabled;
                }

                if (api.Response is jData.broadcast.tv.BrowseListView)
                {
                    updateBrowseListView(api.Response as jData.broadcast.tv.BrowseListView);
                }
                else if (api.Response is SingleProgramView)
                {
                    SingleProgramView singleProgramView = api.Response as SingleProgramView;

                    UpdateSingleProgramView(singleProgramView);

                    // The programUID comes from the response just applied, so the episode list
                    // matches the headline shown.
                    RequestTVProgramEpisodeList(singleProgramView.data.program.programUID);
                }
                else if (api.Response is SingleEpisodeView)
                {
                    SingleEpisodeView singleEpisodeView = api.Response as SingleEpisodeView;

                    UpdateSingleEpisodeView(singleEpisodeView);

                    RequestTVProgramEpisodeList(singleEpisodeView.data.program.programUID);
                }
                else if (api.Response is EpisodeListView)
                {
                    updateEpisodeListView(api.Response as EpisodeListView);
                }

                if (isRefreshRequest) {
                    dataModel.ListBoxAutoscrollType = lastAutoscrollType;
                }
            }

            // Runs on every completion, so a failed refresh also frees the way for the next one.
            isRefreshRequestInProgress = false;
            if (launchNewRefreshRequestAfterPreviousRequestIsAnswered)
            {
                launchNewRefreshRequestAfterPreviousRequestIsAnswered = false;
                // Queued on the dispatcher rather than called directly, so the new refresh starts
                // after this completion handler has finished.
                UIDispatcher.BeginInvoke(() => refreshCurrentView());
            }
        }

        /// <summary>
        /// Two-column mode is turned on only when leftSideMode converts to a known filter type and
        /// at least one left item exists; otherwise the left list is reset to empty.
        /// Selection-change handling is switched off before LeftViewItems is replaced, and this
        /// method does not switch it back on.
        /// </summary>
        private void updateLeftSide(jData.broadcast.BrowseListView response)
        {
            dataModel.IsLeftViewSelectionChangeHandlingAllowed = false;

            LeftViewFilterType? leftViewFilterType = TVProgramsAPI_ParametersData.convertFilterStringToType(response.leftSideMode);
            if (leftViewFilterType != null && response.leftSideItems != null && response.leftSideItems.Count > 0)
            {
                dataModel.IsTwoColumnsViewOn = true;
                dataModel.CurrentLeftViewFilter = (LeftViewFilterType)leftViewFilterType;

                // A set gives one lookup per item; duplicate selected ids collapse into one entry.
                HashSet<int> selectedIds = new HashSet<int>();
                if (response.leftSideSelectedItems != null)
                {
                    foreach (int id in response.leftSideSelectedItems)
                    {
                        selectedIds.Add(id);
                    }
                }
                // Null entries from the server are dropped; each remaining item is marked selected
                // when its itemID appears in leftSideSelectedItems.
                dataModel.LeftViewItems = response.leftSideItems.Where(item => item != null)
                    .Select(item => new TVProgramsLeftViewItem(item, selectedIds.Contains(item.itemID))).ToList();
            }
            else
            {
                dataModel.IsTwoColumnsViewOn = false;
                dataModel.LeftViewItems = new List<TVProgramsLeftViewItem>();
            }
        }

        /// <summary>
        /// A Label counts as a TV item only when its navigation target area is TV; the three
        /// episode and program list item types always count.
        /// </summary>
        public static bool isTVListItem(object listItem)
        {
            return (listItem is ProgramListItem || listItem is EpisodeListItem || listItem is EpisodeDetailListItem
                     || (listItem is Label && ((ListItem)(listItem as Label)).isNavigationTargetAreaTV()));
        }

        public static bool isTVItem(object item)
        {
            return (item is TVProgramItem || (item is BroadcastLabelItem && (item as BroadcastLabelItem).isTVLabel()));
        }

        /// <summary>
        /// Builds a tile from the program and its latest episode. Display or play data is attached
        /// only when its broadcast UID equals that episode's.
        /// </summary>
        private static TVProgramItem createProgramItem(ProgramListItem listItem, TVProgram_LivingItemDisplayData displayItem, TVProgram_LivingItemDisplayData playItem, 
                string basePath, string resource)
        {
            TVProgramItem item = new TVProgramItem(listItem, listItem.program, listItem.latestEpisode, false, basePath, resource);

            if (displayItem != null && item.EpisodeBroadcastUID == displayItem.LivingItemBroadcastUID) {
                item.setLivingItemDisplayData(displayItem);
            }
            if ((playItem != null) && (item.EpisodeBroadcastUID == playItem.LivingItemBroadcastUID))
            {
                item.setPlayItemDisplayData(playItem);
            }
            return item;
        }

        private static TVProgramItem createEpisodeItem(
            EpisodeListItem listItem, TVProgram_LivingItemDisplayData displayItem, TVProgram_LivingItemDisplayData playItem,
            string basePath, string resource)
        {
            // Takes program and episode from the list item; display and play data are matched on
            // the episode's broadcast UID, as in createProgramItem.
            TVProgramItem item = new TVProgramItem(listItem, listItem.program, listItem.episode, true, basePath, resource);

            if (displayItem != null && item.EpisodeBroadcastUID == displayItem.LivingItemBroadcastUID) {
                item.setLivingItemDisplayData(displayItem);
            }
            if ((playItem != null) && (item.EpisodeBroadcastUID == playItem.LivingItemBroadcastUID))
            {
                item.setPlayItemDisplayData(playItem);
            }

            return item;
        }

        private static TVProgramItem createEpisodeItem(
            EpisodeDetailListItem listItem, TVProgram_LivingItemDisplayData displayItem, TVProgram_LivingItemDisplayData playItem, 
            string basePath, string resource)
        {
            // The detail list item alone is passed to the constructor, with no separate program or
            // episode.
            TVProgramItem item = new TVProgramItem(listItem, basePath, resource);

            if (displayItem != null && item.EpisodeBroadcastUID == displayItem.LivingItemBroadcastUID) {
                item.setLivingItemDisplayData(displayItem);
            }
            if ((playItem != null) && (item.EpisodeBroadcastUID == playItem.LivingItemBroadcastUID))
            {
                item.setPlayItemDisplayData(playItem);
            }

            return item;
        }

        /// <summary>
        /// Reads the current play and display items once per call, so every item built from one
        /// response is matched against the same state. Returns null for a program item without
        /// program or latest episode, and for an episode item without episode or program; any other
        /// object goes to the label factory.
        /// </summary>
        public static ListItemBase createTVItem(object listItem, string basePath, string resource)
        {
            TVProgram_LivingItemDisplayData playItem = 
                ItemDisplayAndPlayerBusinessLogic.Instance.getCurrentPlayItem<TVProgram_LivingItemDisplayData>();
            TVProgram_LivingItemDisplayData displayItem = 
                ItemDisplayAndPlayerBusinessLogic.Instance.getCurrentDisplayItem<TVProgram_LivingItemDisplayData>();

            ListItemBase item = null;
            if (listItem is ProgramListItem) {
                ProgramListItem programListItem = listItem as ProgramListItem;
                if (programListItem.latestEpisode != null && programListItem.program != null) {
                    item = createProgramItem(programListItem, displayItem, playItem, basePath, resource);
                }
            }
            else if (listItem is EpisodeListItem) {
                EpisodeListItem episodeListItem = listItem as EpisodeListItem;
                if (episodeListItem.episode != null && episodeListItem.program != null) {
                    item = createEpisodeItem(episodeListItem, displayItem, playItem, basePath, resource);
                }
            }
            else if (listItem is EpisodeDetailListItem) {
                item = createEpisodeItem(listItem as EpisodeDetailListItem, displayItem, playItem, basePath, resource);
            }
            else {
                item = BroadcastLabelItem.tryCreateBroadcastLabelItem(listItem);
            }

            return item;
        }

        /// <summary>
        /// Keeps only EpisodeDetailListItem entries and ignores everything else in the response.
        /// Each entry passes through createTVItem's detail branch, which has no null checks.
        /// </summary>
        private void updateEpisodeListView(EpisodeListView response)
        {
            dataModel.IsProgramDetailsView = true;

            List<object> episodeItemsData = new List<object>();

            TVProgramItem selectedItem = null;

            foreach (object item in response.data)
            {
                if (item is EpisodeDetailListItem) {
                    object newItem = createTVItem(item, response.basePath, response.resource);
                    episodeItemsData.Add(newItem);

                    if (singleEpisode != null && newItem is TVProgramItem) {
                        TVProgramItem tvProgramItem = newItem as TVProgramItem;
                        // If several episodes share the UID, the last one wins.
                        if (tvProgramItem.EpisodeBroadcastUID.Equals(singleEpisode.programEpisodeUID)) {
                            selectedItem = tvProgramItem;
                        }
                    }
                }
            }

            dataModel.SelectedTVItem = selectedItem;
            dataModel.CurrentListData = episodeItemsData;

            // The tab view gets a selection and focus only when the requested episode is in the
            // list.
            if (selectedItem != null) {
                tabView?.setSelectedItem(selectedItem);
                tabView?.focus();
            }
        }

        /// <summary>
        /// Unlike the details view, this path also updates the left side and the breadcrumbs.
        /// </summary>
        private void updateBrowseListView(jData.broadcast.tv.BrowseListView response)
        {
            dataModel.IsProgramDetailsView = false;

            dataModel.updateCommonViewData(response);
            updateLeftSide(response);

            List<object> programItemsData = new List<object>();

            TVProgramItem selectedItem = null;

            foreach (ListItem item in response.data)
            {
                object newItem = createTVItem(item, response.basePath, response.resource);
                // Null results are skipped, so tiles with missing data never reach the list.
                if (newItem != null)
                {
                    programItemsData.Add(newItem);

                    // Restores the user's earlier selection by Equals; a match that is not a
                    // TVProgramItem becomes null through the as cast.
                    if (newItem.Equals(dataModel.LastProgramSelectedByUser)) {
                        selectedItem = newItem as TVProgramItem;
                    }
                }
            }

            dataModel.CurrentListData = programItemsData;

            dataModel.SelectedTVItem = selectedItem;

            // Each breadcrumb click is wired to breadcrumbClicked, which starts a navigate
            // request.
            dataModel.setBreadcrumbs(response.breadcrumbs, breadcrumbClicked);
        }

        private void breadcrumbClicked(BreadcrumbItem breadcrumbItem)
        {
            doServerRequest(ServerRequestType.navigate, breadcrumbItem);
            // Reset after the request has been started.
            TormeraConcept.resetCurrentTormeraConcept();
        }

        public void navigateInSameView(bool negateTwoColumnsFlag)
        {
            // An empty URL navigates within the current location, using parameters that may be
            // built for the other column mode.
            startNewWorkerAsync(TVProgramsAPI.navigate(string.Empty, getCurrentParametersData(negateTwoColumnsFlag)).Request);
        }

        /// <summary>
        /// For example, calls A, B and C while A's refresh is pending send A, then exactly one more
        /// refresh after A is answered.
        /// </summary>
        public void refreshCurrentView()
        {
            if (isRefreshRequestInProgress)
            {
                launchNewRefreshRequestAfterPreviousRequestIsAnswered = true;
            }
            else
            {
                isRefreshRequestInProgress = true;

                startNewWorkerAsync(TVProgramsAPI.refresh(getCurrentParametersData()).Request);
            }
        }

        /// <summary>
        /// Navigates with the current filter type but with the left-side selection emptied.
        /// </summary>
        public void changeFilterType()
        {
            TVProgramsAPI_ParametersData parametersData = getCurrentParametersData();
            parametersData.leftSelection.Clear();

            startNewWorkerAsync(TVProgramsAPI.navigate(string.Empty, parametersData).Request);
        }

        public void navigateBack()
        {
            startNewWorkerAsync(TVProgramsAPI.navigateBack(getCurrentParametersData()).Request);
        }

        public void doServerRequest(ServerRequestType requestType, object parameter = null)
        {
            switch (requestType)
            {
                case ServerRequestType.refresh:
                    refreshCurrentView();
                    break;
                case ServerRequestType.home:
                {
                    // Cleared first so that the parameters built next carry an empty query.
                    dataModel.resetSearchTextTo(string.Empty);
                    startNewWorkerAsync(TVProgramsAPI.navigateHome(getCurrentParametersData()).Request);
                    break;
                }
                case ServerRequestType.search:
                    // The search text is sent both as the search argument and as the query
                    // parameter.
                    startNewWorkerAsync(TVProgramsAPI.search(dataModel.SearchText, getCurrentParametersData()).Request);
                    break;
                case ServerRequestType.navigate:
                    // The URL is taken from any of four item types; any other parameter, or an
                    // empty URL, sends no request.
                    string navigationUrl = null;
                    if (parameter is TVProgramItem) {
                        navigationUrl = (parameter as TVProgramItem).NavigationURL;
                    }
                    else if (parameter is BreadcrumbItem) {
                        navigationUrl = (parameter as BreadcrumbItem).NavigationUrl;
                    }
                    else if (parameter is BroadcastLabelItem)
                    {
                        navigationUrl = (parameter as BroadcastLabelItem).NavigationURL;
                    }
                    else if (parameter is BroadcastNavigation)
                    {
                        navigationUrl = (parameter as BroadcastNavigation).NavigationURL;
                    }
                    if (!string.IsNullOrEmpty(navigationUrl))
                    {
                        startNewWorkerAsync(TVProgramsAPI.navigate(navigationUrl, getCurrentParametersData()).Request);
                    }
                    break;
            }
        }

        #region Minimal duration

        public int getMinimalDuration()
        {
            return minimalDuration;
        }

        public bool getUseMinimalDurationFilter()
        {
            return useMinimalDurationFilter;
        }

        /// <summary>
        /// Fields and config are updated, and a refresh is started, only when at least one of the
        /// two values changed. For example, calling it with the stored values does nothing.
        /// </summary>
        public void setMinimalDurationValues(int newMinimalDuration, bool newUseMinimalDurationFilter)
        {
            if (newMinimalDuration != minimalDuration || newUseMinimalDurationFilter != useMinimalDurationFilter)
            {
                minimalDuration = newMinimalDuration;
                TVProgramsConfig.Instance.MinimalDuration = newMinimalDuration;

                useMinimalDurationFilter = newUseMinimalDurationFilter;
                TVProgramsConfig.Instance.UseMinimalDurationFilter = newUseMinimalDurationFilter;

                refreshCurrentView();
            }
        }

        #endregion

        #region Favorite button

        /// <summary>
        /// The item comes from the details view, or else from the selected program tile; a selected
        /// single-episode item is ignored. -1 means no item.
        /// </summary>
        public void applyFavoriteButtonState()
        {
            int itemId = -1;
            bool isFavorite = false;

            if (dataModel.IsProgramDetailsView)
            {
                itemId = dataModel.ProgramDetailsView_ItemId;
                isFavorite = dataModel.ProgramDetailsView_IsFavorite;
            }
            else
            {
                TVProgramItem selectedTVItem = dataModel.SelectedTVItem as TVProgramItem;
                if (selectedTVItem != null && !selectedTVItem.IsSingleEpisode)
                {
                    itemId = selectedTVItem.ItemId;
                    isFavorite = selectedTVItem.IsFavorite;
                }
            }

            if (itemId >= 0)
            {
                // The wanted state comes from the button: Favor means it should become a favorite.
                // The server is called only when this differs from the item's current state, and a
                // refresh then reloads the view.
                bool newIsFavorite = dataModel.FavoritesButtonState == TVProgramsDataModel.FavoritesButtonStateType.Favor;
                if (isFavorite != newIsFavorite)
                {
                    List<int> itemIds = new List<int>();
                    itemIds.Add(itemId);
                    BroadcastAPI.setFavoriteStatus(TormeraServerBaseAPI.ResourceType.TV, itemIds, newIsFavorite);

                    refreshCurrentView();
                }
            }
        }
        #endregion

        #region ItemDisplaySetterInterface Members

        /// <summary>
        /// Returns null when either argument is null and a possibly empty list otherwise. Every
        /// item with a matching episode broadcast UID is returned, so more than one tile can be
        /// linked.
        /// </summary>
        public static List<TVProgramItem> getLinkedItems(TVProgram_LivingItemDisplayData livingItem, IEnumerable<object> items)
        {
            List<TVProgramItem> linkedItems = null;
            if (items != null && livingItem != null)
            {
                linkedItems = items.OfType<TVProgramItem>().Where(item => item.EpisodeBroadcastUID == livingItem.LivingItemBroadcastUID).ToList();
            }
            return linkedItems;
        }

        public static void setItemDisplay(TVProgram_LivingItemDisplayData livingItem, IEnumerable<object> items)
        {
            List<TVProgramItem> linkedItems = getLinkedItems(livingItem, items);
            if (linkedItems != null)
            {
                foreach (TVProgramItem item in linkedItems)
                {
                    item.setLivingItemDisplayData(livingItem);
                }
            }
        }

        public static void setItemPlay(TVProgram_LivingItemDisplayData livingItem, IEnumerable<object> items)
        {
            List<TVProgramItem> linkedItems = getLinkedItems(livingItem, items);
            if (linkedItems != null)
            {
                foreach (TVProgramItem item in linkedItems)
                {
                    item.setPlayItemDisplayData(livingItem);
                }
            }
        }
        public void setItemDisplay(object o)
        {
            // An argument of any other type becomes null through the as cast, and nothing is
            // changed.
            setItemDisplay(o as TVProgram_LivingItemDisplayData, dataModel.CurrentListData);
        }

        public void setItemPlay(object o)
        {
            // Same as setItemDisplay, but the data is applied as play data.
            setItemPlay(o as TVProgram_LivingItemDisplayData, dataModel.CurrentListData);
        }

        #endregion
    }
}
