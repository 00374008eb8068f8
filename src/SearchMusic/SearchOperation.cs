/*
 * Runs one music search: it builds a server request from the current search proposal and view,
 * sends it on a background worker, turns the response into album, group and result rows, and adds
 * them on the dispatcher to an observable list that the view shows. Later server events, queued
 * through HandleSearchEvent, insert or replace rows in that same list. Groups that have no place
 * yet are kept in a cache, and result counts and the server-side running state are updated as
 * events arrive. Before sending its request, a new operation destroys the previous one on its own
 * worker. Cancel and destroy coordinate with the workers through two reset events, a lock on the
 * instance and an isDestroyed flag that never resets. Best-only mode folds a single-result group
 * into one combined row, while full mode shows a header, its results and a Show All row.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

using IxroVex.TormeraServerAPI;
using IxroVex.Utils;
using BelsaTra.ArtistBrowser;
using BelsaTra.Utils;
using Wishlist;
using jData;
using jData.events;
using jData.events.List;
using jData.media;
using jData.events.Entity;

namespace SearchMusic
{
    /// <summary>
    /// Holds per-search state shared by the worker threads and the GUI thread. lock(this) guards
    /// the worker references, isDestroyed and onTopHitsGroupLoaded, while list rows are changed
    /// only from dispatcher callbacks.
    /// </summary>
    class SearchOperation
    {
        /// <summary>
        /// Page size passed to additionalSearchResults when Show All is used in best-only mode; in
        /// full mode null is passed instead.
        /// </summary>
        private static int MAX_SHOWMORE_RESULTS_BESTONLY_MODE = 4;

        /// <summary>
        /// Sentinel for the revision fields before any response has been read. initialRevision
        /// still holds it when no TrackSearchResults response was read, and cancelSearch then
        /// receives it.
        /// </summary>
        private const int REVISION_NOT_SET = -9999;

        /// <summary>
        /// Upper bound in milliseconds for each wait in TimedWaitForWorkerToFinish. A wait that
        /// runs out is only logged, so cancel and destroy carry on after 5 s even if a worker never
        /// signalled.
        /// </summary>
        private const int PREV_SEARCH_WAIT_TIMEOUT = 5000; // milliseconds

        private readonly SearchResultsDataModel	 srDataModel;

		/// <summary>
		/// Signalled by the search worker when it stops before sending, or once the response to its
		/// request is back. Being a manual-reset event, it stays set, so every later wait on it
		/// returns at once.
		/// </summary>
		private readonly System.Threading.ManualResetEvent searchRequestSent = new ManualResetEvent(false);
		/// <summary>
		/// Signalled at the end of the cancel worker, whether or not a server cancel was sent.
		/// DestroySearch waits on it, so it does not return while the cancel request is in flight,
		/// up to the timeout.
		/// </summary>
		private readonly System.Threading.ManualResetEvent cancelRequestSent= new ManualResetEvent(false);

        /// <summary>
        /// The rows the list view shows, in display order: album rows, group headers, result rows
        /// and Show All rows. Methods here use positions from OfType&lt;SearchMusicItemBase&gt;()
        /// directly as positions in this collection, which only matches while every row is a
        /// SearchMusicItemBase.
        /// </summary>
        private ObservableCollection<object> visibleListBoxItems;
        private readonly SearchMusicBusinessLogic bussinesLogic;
        /// <summary>
        /// Invoked for each wishable group and each result before they are added to the list.
        /// </summary>
        private readonly Action<IWishableItem> actionUpdateWishedState; 
        /// <summary>
        /// True only for a compilation proposal; handed to each SearchTrackData that BuildGroup
        /// creates.
        /// </summary>
        private readonly bool showArtists;

        /// <summary>
        /// One-shot callback run by the top-hits timer. It is set to null on destroy and after it
        /// fires, so it runs at most once.
        /// </summary>
        private volatile Action onTopHitsGroupLoaded;
        /// <summary>
        /// Identifies this search to the server in cancelSearch and additionalSearchResults.
        /// </summary>
        private readonly string resourceId;
        /// <summary>
        /// Prefix for every log line, built from the data model's search log id.
        /// </summary>
        private readonly string mySearchLogId;

        /// <summary>
        /// Set to the response revision once the initial rows are in the list.
        /// </summary>
        private volatile int currentRevision = SearchOperation.REVISION_NOT_SET;
        /// <summary>
        /// Revision of the started search, taken from the response; onCancelRunning sends it with
        /// the server cancel.
        /// </summary>
        private volatile int initialRevision = SearchOperation.REVISION_NOT_SET;

        /// <summary>
        /// Created at most once: StartSearchWorkerAsync only starts it while it is null and the
        /// operation is not destroyed, it is never reset after it finishes, and DestroySearch nulls
        /// it only after setting isDestroyed.
        /// </summary>
        private volatile BackgroundWorker searchWorker;
        /// <summary>
        /// Like searchWorker, started at most once, by CancelSearchAsync, and only while a search
        /// worker exists.
        /// </summary>
        private volatile BackgroundWorker cancelWorker;
        /// <summary>
        /// Turns true on the first DestroySearch and never back. It is written under the lock and
        /// is volatile, so lock-free reads elsewhere see the latest value.
        /// </summary>
        private volatile bool isDestroyed;
        /// <summary>
        /// Destroyed and dropped by this operation's search worker before its own request is sent.
        /// </summary>
        private SearchOperation previousSearchOperation;
        
        /// <summary>
        /// Derived from the server's searchState in accumulation info; when true, the cancel worker
        /// does not send a server cancel.
        /// </summary>
        private volatile bool searchFinishedOnServer;
        /// <summary>
        /// Set when the search worker saw the cancel before sending its request, so the cancel
        /// worker knows there is no server search to cancel.
        /// </summary>
        private volatile bool canceledBeforeSearchrequestSent;

        private SearchProposalItem _currentProposal;
        /// <summary>
        /// Filled only for an artist proposal. Otherwise both stay empty and are passed that way to
        /// SearchCompletedData and SearchTrackData.
        /// </summary>
        private string artistNameFromProposal = string.Empty;
        private string artistUidFromProposal = string.Empty;

        /// <summary>
        /// Groups built but not in the list, either because their predecessor had no place yet or
        /// because in best-only mode they had no results. GetGroupIndexToInsertInVisibleList
        /// follows these entries' predecessors, and InsertSearchResult takes a group back out when
        /// a result for it arrives.
        /// </summary>
        private List<CacheGroupItem> _cachedGroup = new List<CacheGroupItem>();

        /// <summary>
        /// Two-line rows are allowed on the charts tab and for radio-station and compilation
        /// proposals; result rows use it only in best-only mode.
        /// </summary>
        private bool canBeDisplayedOnTwoLines;
        /// <summary>
        /// Set only in createServerRequest. The track proposals leave it unchanged, which for a
        /// fresh operation means false, i.e. full mode.
        /// </summary>
        private bool isBestOnlyMode;
        /// <summary>
        /// Can be true only in best-only mode; it turns on the disabled style for groups with no
        /// results.
        /// </summary>
        private bool canDisplayEmptyGroupInfo;

        /// <summary>
        /// Turned off in the artist album view when no album uid is selected; BuildGroup reads it
        /// for each track group.
        /// </summary>
        private bool showTrackNumbersForTracks = true;

        /// <summary>
        /// Exists only while the one-second top-hits countdown runs; null otherwise.
        /// </summary>
        private DispatcherTimer onTopHitsChangedTimer;

        /// <summary>
        /// Stores the collaborators without starting anything; the request is built and sent later
        /// by startServerRequest.
        /// </summary>
        public SearchOperation(string resourceId, ObservableCollection<object> visibleListBoxItems,
            SearchResultsDataModel srDataModel, SearchMusicBusinessLogic bussinesLogic,
            SearchProposalItem currentProposal, 
            Action<IWishableItem> actionUpdateWishedState, 
            Action onTopHitsGroupLoaded,
            SearchOperation prevSearchOp)
        {
            this.mySearchLogId = srDataModel.SearchLogId + " (search.op)";

            this.resourceId = resourceId;

            this.visibleListBoxItems   = visibleListBoxItems;
            this.srDataModel           = srDataModel;
            this.bussinesLogic         = bussinesLogic;
            this.actionUpdateWishedState = actionUpdateWishedState;
            this.onTopHitsGroupLoaded  = onTopHitsGroupLoaded;
            this.previousSearchOperation = prevSearchOp;

            this._currentProposal      = currentProposal;

            // An artist proposal supplies the artist name and uid for the groups. Every other
            // proposal sets showArtists instead, which is true only for compilations.
            if (currentProposal is ArtistProposal) {
                this.artistNameFromProposal = currentProposal.ArtistName;
                this.artistUidFromProposal  = currentProposal.ArtistUid;
            } else {
                this.showArtists = (currentProposal is CompilationProposal);
            }

            this.canBeDisplayedOnTwoLines = srDataModel.CommonSW.IsChartsTabSelected ||
                (currentProposal is RadioStationProposal) || (currentProposal is CompilationProposal);

        }

        /// <summary>
        /// canDisplayEmptyGroupInfo is forced off outside best-only mode: for example (false, true)
        /// gives false and (true, true) gives true.
        /// </summary>
        private void setOperationFlags(bool isBestOnly, bool canDisplayEmptyGroupInfoIfBestOnly)
        {
            this.isBestOnlyMode = isBestOnly;
            this.canDisplayEmptyGroupInfo = isBestOnly && canDisplayEmptyGroupInfoIfBestOnly;
        }

        /// <summary>
        /// Chooses the server call from the data model's current proposal and, for artists, from
        /// the selected view, setting the mode flags along the way, so it must run before any rows
        /// are built. Returns null for a proposal type or artist view it does not handle, and the
        /// caller then sends nothing.
        /// </summary>
        private TormeraServerBaseAPI createServerRequest(SearchRequestData srData, bool isNewSearch)
        {
            TormeraServerBaseAPI apiOperation = null;

            // The proposal is read from the data model at call time, not taken from the one passed
            // to the constructor.
            SearchProposalItem csp = this.srDataModel.CommonSW.CurrentSearchProposal;
            ProposalType spType = csp.SearchProposalType;

            switch (spType)
            {
                case ProposalType.Artist:
                    SearchViewType svType = this.srDataModel.CommonSW.SelectedSearchView;

                    switch (svType)
                    {
                        // The artist list view is always best-only with empty-group info, and the
                        // request data is adjusted for list view before the call is built.
                        case SearchViewType.List:
                            setOperationFlags(true, true);
                            srData.updateDataForListViewRequest();
                            apiOperation = SearchResultsAPI.searchByArtist_getAllTracks(csp.ArtistUid, srData);
                            break;

                        case SearchViewType.Albums:
                            // An empty album uid hides track numbers and turns off empty-group
                            // info. A non-empty one shows them and allows the disabled style when
                            // best-only.
                            String albumCFCURIs = this.srDataModel.SafeGetAlbumUID();
                            this.showTrackNumbersForTracks = !string.IsNullOrEmpty(albumCFCURIs);

                            setOperationFlags(this.srDataModel.IsBest_or_All, !string.IsNullOrEmpty(albumCFCURIs));
                            apiOperation = SearchResultsAPI.searchByArtist(csp.ArtistUid, albumCFCURIs, srData);
                            break;
                    }

                    break;

                // Track searches do not call setOperationFlags, so the mode flags keep their
                // current values.
                case ProposalType.Track:
                    apiOperation = SearchResultsAPI.searchByTrack(null, csp.TrackUid, srData);
                    break;

                case ProposalType.ArtistTrack:
                    apiOperation = SearchResultsAPI.searchByTrack(csp.ArtistUid, csp.TrackUid, srData);
                    break;

                case ProposalType.Compilation:
                    // Compilations, like radio stations below, take best-only from IsBest_or_All
                    // and always allow empty-group info in that mode.
                    setOperationFlags(this.srDataModel.IsBest_or_All, true);

                    CompilationProposal compSp = csp as CompilationProposal;
                    switch (compSp.getSpecialItemType())
                    {
                        case CompilationProposal.eSpecialItemType.special_similarTo:
                            apiOperation = SearchResultsAPI.searchBySimilarTracks(srData, compSp.getUid(),
                                   this.srDataModel.CommonSW.getCurrentTimePeriodOrRecentness());
                            break;
                        case CompilationProposal.eSpecialItemType.special_genre:
                            apiOperation = SearchResultsAPI.searchByGenre(compSp.getUid(), srData,
                                   this.srDataModel.CommonSW.getCurrentTimePeriodOrRecentness());
                            break;

                        // Radio history is fetched through the station-uid call with the
                        // compilation's uid, ordered by recentness, like a radio-station proposal.
                        case CompilationProposal.eSpecialItemType.special_radioHistory:
                            apiOperation = SearchResultsAPI.searchByStationUID(compSp.getUid(), 
                                srData, IxroVex.TormeraServerAPI.TracksOrder.Recentness);
                            break;

                        default:
                            apiOperation = SearchResultsAPI.searchByCompilation(compSp.getUid(), srData);
                            break;
                    }

                    break;

                case ProposalType.RadioStation:
                    setOperationFlags(this.srDataModel.IsBest_or_All, true);

                    RadioStationProposal radioStationSp = csp as RadioStationProposal;
                    apiOperation = SearchResultsAPI.searchByStationUID(radioStationSp.StationUId, 
                        srData, IxroVex.TormeraServerAPI.TracksOrder.Recentness);
                    break;
            }

            return apiOperation;
        }

        /// <summary>
        /// Returns whether a request could be built. A worker is started for it only if none has
        /// run yet and the operation is not destroyed, which the return value does not show.
        /// </summary>
        public bool startServerRequest(SearchRequestData srData, bool isNewSearch)
        {
            TormeraServerBaseAPI apiOperation = this.createServerRequest(srData, isNewSearch);

            if (apiOperation != null)
            {
                StartSearchWorkerAsync(apiOperation);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Creating and starting the worker inside the lock makes the null check and the assignment
        /// one step, so two callers cannot both start a worker. Logging waits until the lock is
        /// released.
        /// </summary>
        private void StartSearchWorkerAsync(TormeraServerBaseAPI apiOperation)
        {
            bool startedWorker = false;
            lock (this)
            {
                startedWorker = !this.isDestroyed && this.searchWorker == null;
                if (startedWorker)
                {
                    this.searchWorker = new BackgroundWorker();
                    this.searchWorker.WorkerSupportsCancellation = true;
                    this.searchWorker.WorkerReportsProgress = false;

                    this.searchWorker.DoWork += new DoWorkEventHandler(onSearchRunning);
                    this.searchWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(onSearchFinished);

                    // The API operation travels to onSearchRunning as e.Argument.
                    this.searchWorker.RunWorkerAsync(apiOperation);
                }
            }

            if (startedWorker) {
                Logger.Instance().WriteLog(LogLevels.logINFO, this.mySearchLogId + " Started Search Worker");
            }
        }

        /// <summary>
        /// Does nothing unless a search worker exists, no cancel worker has started and the
        /// operation is not destroyed. Otherwise it flags the search worker, whose own checks then
        /// return early, and starts a worker that sends the server cancel once it is known what
        /// there is to cancel.
        /// </summary>
        public void CancelSearchAsync()
        {
            bool startedWorker = false;
            lock (this)
            {
                startedWorker = !this.isDestroyed && this.searchWorker != null && this.cancelWorker == null;
                if (startedWorker)
                {
                    this.searchWorker.CancelAsync();

                    this.cancelWorker = new BackgroundWorker();
                    this.cancelWorker.WorkerSupportsCancellation = false;
                    this.cancelWorker.WorkerReportsProgress = false;

                    this.cancelWorker.DoWork += new DoWorkEventHandler(onCancelRunning);
                    this.cancelWorker.RunWorkerAsync();
                }
            }

            if (startedWorker) {
                Logger.Instance().WriteLog(LogLevels.logINFO, this.mySearchLogId + " Started Cancel Worker");
            }
        }

        /// <summary>
        /// Waits up to 5 s for searchRequestSent, so that initialRevision and
        /// canceledBeforeSearchrequestSent are settled. It then sends the server cancel unless the
        /// search already finished on the server or never reached it. cancelRequestSent is set on
        /// every path that returns normally, including after a timed-out wait.
        /// </summary>
        private void onCancelRunning(object sender, DoWorkEventArgs e)
        {
			Logger.Instance().WriteLog(LogLevels.logDEBUG, this.mySearchLogId + " Cancel Worker STARTED ...");

            this.TimedWaitForWorkerToFinish("Search Worker (from Cancel BW)", this.searchRequestSent);

            if (!this.searchFinishedOnServer && !this.canceledBeforeSearchrequestSent)
            {
                // After a timed-out wait this sends whatever initialRevision holds at that moment.
                SearchResultsAPI.cancelSearch(this.resourceId, this.initialRevision);
            }

            this.cancelRequestSent.Set();

			Logger.Instance().WriteLog(LogLevels.logDEBUG, this.mySearchLogId + " Cancel Worker FINISHED ...");
        }

        /// <summary>
        /// Only the first call does anything. Under the lock it marks the operation destroyed and
        /// detaches both workers and the top-hits callback, so no later call can start or reuse
        /// them. It then requests cancellation, stops the timer and waits on each detached worker's
        /// event, blocking the caller up to 5 s per worker. It can run on the next operation's
        /// search worker thread.
        /// </summary>
        public void DestroySearch()
        {

            BackgroundWorker searchWorkerToCancel = null;
            BackgroundWorker cancelWorkerToWait   = null;

            bool firstDestroy = false;
            lock (this)
            {
                if (!this.isDestroyed)
                {
                    firstDestroy = true;

                    this.isDestroyed = true;

                    searchWorkerToCancel = this.searchWorker;
                    cancelWorkerToWait = this.cancelWorker;

                    this.searchWorker = null;
                    this.cancelWorker = null;
                    this.onTopHitsGroupLoaded = null;
                }
            }

            // CancelAsync only sets the pending flag, which onSearchRunning checks before and
            // after the request.
            if (searchWorkerToCancel != null)
            {
                searchWorkerToCancel.CancelAsync();
            }

            if (firstDestroy) {
                Logger.Instance().WriteLog(LogLevels.logINFO, this.mySearchLogId + " Search operation DESTROY - Started");

                this.StopTopHitsTimer();

                if (searchWorkerToCancel != null) {
                    // If the worker is still inside Request(), this is where the caller blocks
                    // until the response is back or the timeout passes.
                    this.TimedWaitForWorkerToFinish("Search Worker (from Destroy)", this.searchRequestSent);
                }

                if (cancelWorkerToWait != null) {
                    this.TimedWaitForWorkerToFinish("Cancel Worker (from Destroy)", this.cancelRequestSent);
                }

                Logger.Instance().WriteLog(LogLevels.logINFO, this.mySearchLogId + " Search operation DESTROY - Finished");
            }
        }

		/// <summary>
		/// Waits on a worker's event for at most PREV_SEARCH_WAIT_TIMEOUT and logs whether it was
		/// signalled and how long it took; callers go on either way. TickCount counts milliseconds,
		/// so waitDuration does too.
		/// </summary>
		private void TimedWaitForWorkerToFinish(string workerName, ManualResetEvent workerEvent)
		{
			int tickStart = System.Environment.TickCount;
			bool signaled = workerEvent.WaitOne(PREV_SEARCH_WAIT_TIMEOUT);
			int waitDuration = System.Environment.TickCount - tickStart;

			Logger.Instance().WriteLog(LogLevels.logDEBUG, (string.Format(
							"{0}  DONE Waiting for {1} - finished={2}, duration={3} ms",
							this.mySearchLogId, workerName, signaled, waitDuration)));
		}

        /// <summary>
        /// Logs why a response is unusable, checking in order for an error object, then a null
        /// response, then a response of another type, whose full type name and text are logged.
        /// </summary>
        private void logResponseError(SearchResultsAPI searchResultsAPI)
        {
            if ( searchResultsAPI.Error != null ) {
                Logger.Instance().WriteLog(LogLevels.logERROR, this.mySearchLogId + 
                    " tracksearchresults error response: " + searchResultsAPI.Error.Description);
                return;
            }

            if ( searchResultsAPI.Response == null ) {
                Logger.Instance().WriteLog(LogLevels.logERROR, this.mySearchLogId + 
                    " tracksearchresults response IS NULL (but no error response is set)");
                return;
            }
            
            Logger.Instance().WriteLog(LogLevels.logERROR, this.mySearchLogId + 
                " tracksearchresults response IS NOT TrackSearchResults: " + searchResultsAPI.Response.GetType().FullName);
            Logger.Instance().WriteLog(LogLevels.logDEBUG, this.mySearchLogId + 
                " tracksearchresults response IS: " + searchResultsAPI.Response);
        }

        /**************************************************************************
         *                                                                        *
         * After search results arrive - loop through them and build initial data * 
         * this will then be cached for later use in getting Further-Tracks       *
         *                                                                        * 
         **************************************************************************/

        private void onSearchRunning(Object sender, DoWorkEventArgs e)
        {
            // Runs on the search worker thread. On failure it leaves e.Result null, and on
            // cancellation it sets e.Cancel; onSearchFinished uses these to tell the outcomes
            // apart. On success the result is a SearchCompletedData built off the GUI thread.
            BackgroundWorker worker = sender as BackgroundWorker;

            e.Result = null;

            // Clear previous results ...
            if (this.previousSearchOperation != null)
            {
                Logger.Instance().WriteLog(LogLevels.logDEBUG, this.mySearchLogId + " Destroying previous search operation ...");

                // Because this runs here, the waits of up to 5 s per old worker block this worker
                // rather than the GUI thread, and they happen before this request is sent.
                this.previousSearchOperation.DestroySearch();
                this.previousSearchOperation = null;
            }

            // If the cancel was requested prior to server request submission ... return
            if (worker.CancellationPending)
            {
                // Nothing was sent, so the flag tells the cancel worker to skip the server cancel.
                // The event is set so that the cancel worker and DestroySearch do not wait the
                // full timeout.
                Logger.Instance().WriteLog(LogLevels.logINFO, this.mySearchLogId + " Search was cancelled BEFORE performing the request");

                e.Cancel = true;

                this.canceledBeforeSearchrequestSent = true;
                this.searchRequestSent.Set();
                return;
            }

            Logger.Instance().WriteLog(LogLevels.logDEBUG, this.mySearchLogId + " Performing search API request ...");

            // The argument is the request built by createServerRequest and is used here as a
            // SearchResultsAPI. Request() blocks this thread until the server answers.
            SearchResultsAPI searchResultsAPI = e.Argument as SearchResultsAPI;
            searchResultsAPI.Request();

            // If the cancel was requested while we were waiting for response ... return
            if (worker.CancellationPending) {
                // The response is dropped and no rows are built; e.Cancel makes onSearchFinished
                // only log.
                Logger.Instance().WriteLog(LogLevels.logINFO, this.mySearchLogId + " Search was cancelled BEFORE results arrived");
                e.Cancel = true;
                // The server cancel needs the revision of the search that was started.
                if (searchResultsAPI.Response is TrackSearchResults cancelledResults)
                    this.initialRevision = cancelledResults.revision;
                this.searchRequestSent.Set();
                return;
            }

            TrackSearchResults srOrNull = searchResultsAPI.Response as TrackSearchResults;

            // Signalled only after the response arrived, so a waiting cancel worker sees the
            // revision from this response (on a cancel while it was pending, above).
            this.searchRequestSent.Set();

            Logger.Instance().WriteLog(LogLevels.logDEBUG, string.Format(
                "{0} Performed search API request: results.ok={1}, error={2}, revision={3}", 
                this.mySearchLogId, srOrNull != null, searchResultsAPI.Error != null, this.initialRevision));

            // Without a TrackSearchResults response, e.Result stays null and onSearchFinished logs
            // a failure; the cause is logged here first.
            if (srOrNull == null) {
                this.logResponseError(searchResultsAPI);
                return;
            }
            
            // Applied before the groups, albums and search results are read below.
            srOrNull.FixNullProperties();

            // Set the initial revision ...
            this.initialRevision   = srOrNull.revision;

            // BuildSearchResult is handed over as a delegate, so any result created through it
            // uses this operation's mode flags.
            SearchCompletedData scData = new SearchCompletedData(srOrNull, this.artistNameFromProposal, 
                this.artistUidFromProposal, this.BuildSearchResult);

            List<ListItem> listItems = srOrNull.groups;

            Logger.Instance().WriteLog(LogLevels.logINFO, this.mySearchLogId + String.Format(
                " Received tracksearchresults response: revision={0}, {1} groups, {2} search results, {3}", 
                srOrNull.revision, listItems.Count, srOrNull.searchresults.Count, srOrNull.accumulationInformation));

            // When the response has albums, each album is followed only by the groups whose
            // groupID is that album's itemID, and groups matching no album are not added. For
            // example, albums 10 and 20 take the groups with groupID 10 and 20, and a group with
            // groupID 30 is left out. Without albums, every group is added in order.
            if ( srOrNull.albums.OfType<Album>().ToList().Count > 0 ) {

                foreach (Album album in srOrNull.albums.OfType<Album>()) {
                    scData.addAlbumItem(album);

                    int albumItemId = album.itemID;

                    this.addAlbumTracksToResults(
                        listItems.Where(item => (item.groupID == albumItemId)), 
                        scData);
                }
            } else {
                this.addAlbumTracksToResults(listItems, scData);
            }

            // Set only on full success; onSearchFinished receives it in RunWorkerCompleted.
            e.Result = scData;
        }

        /// <summary>
        /// Offers each group for the artist cover, then keeps it only if BuildGroup recognised its
        /// type.
        /// </summary>
        private void addAlbumTracksToResults(IEnumerable<ListItem> listOfGroups, SearchCompletedData scData)
        {
            foreach (ListItem listItem in listOfGroups)
            {
                scData.TryToSetArtistCoverFromGroup(listItem);

                SearchMusicGroupBase grpItem = this.BuildGroup(listItem);
                if (grpItem != null) {
                    scData.addGroupItemToResults(grpItem);
                }
            }
        }

        /// <summary>
        /// Full mode adds the header, each result unindented, and a Show All row when more results
        /// exist and the group is not expanded; for example, 3 results with more available give 5
        /// rows. Best-only mode adds one row per group: the combined first result, or the bare
        /// header when there are no results.
        /// </summary>
        private void addTrackGroupToGUI(SearchMusicGroupBase grp)
        {
            if (this.isBestOnlyMode)
            {
                if (grp.SearchResults.Count > 0) {
                    this.visibleListBoxItems.Add(this.GetCombinedItem(grp));
                } else {
                    this.visibleListBoxItems.Add(grp);
                }
            }
            else
            {
                this.visibleListBoxItems.Add(grp);
                foreach (SearchResultData srData in grp.SearchResults)
                {
                    srData.IsIndentedToLeft = false;
                    this.visibleListBoxItems.Add(srData);
                }

                if (grp.HasMoreAvailable && !grp.WasExpanded)
                {
                    this.visibleListBoxItems.Add(BuildShowALLItemList(grp.ListItemData));
                }
            }
        }

        /// <summary>
        /// The Show All row carries the group's own list-item data, so it shares the group's itemID
        /// and groupID, and its click goes to MyShowAllHandler.
        /// </summary>
        private ShowAllResultsOfGroupItem BuildShowALLItemList(ListItem itemData)
        {
            return new ShowAllResultsOfGroupItem(itemData, this.MyShowAllHandler);
        }

        /// <summary>
        /// Turns the group's first result into the group's only row. It copies the title, the
        /// more-available state and, in best-only mode, the track number onto that result, and
        /// marks it mixed so GetGroupIndexToInsertInVisibleList can find it by groupID. The result
        /// object is changed in place and returned; every caller ensures the group has at least one
        /// result.
        /// </summary>
        private SearchResultData GetCombinedItem(SearchMusicGroupBase grp)
        {
            SearchResultData combinedSearchItem = grp.SearchResults[0];

            combinedSearchItem.ShowMoreBtnOnSameListItem = grp.HasMoreAvailable;
            combinedSearchItem.Title = grp.Title;

            if (this.isBestOnlyMode && !string.IsNullOrEmpty(grp.TrackNumber))
            {
                combinedSearchItem.IsTrackNumberVisible = true;
                combinedSearchItem.TrackNumber = grp.TrackNumber;
            }

            combinedSearchItem.showAllHandler = this.MyShowAllHandler;
            combinedSearchItem.IsMixedItem = true;

            return combinedSearchItem;
        }

        /// <summary>
        /// Runs when the worker ends. Cancelled and failed searches only log, and a good result is
        /// handed to the GUI thread with BeginInvoke because it changes the bound list.
        /// </summary>
        private void onSearchFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled) {
                Logger.Instance().WriteLog(LogLevels.logDEBUG, 
                    this.mySearchLogId + " API search was Canceled");
                return;
            }

            if (e.Result == null) {
                Logger.Instance().WriteLog(LogLevels.logWARN, 
                    this.mySearchLogId + " API search has FAILED (null result from BgWorker)");
                return;
            }

            if (e.Result is SearchCompletedData)
            {
                Logger.Instance().WriteLog(LogLevels.logDEBUG, this.mySearchLogId + 
                    " API search has finished OK");

                UIDispatcher.BeginInvoke(() => this.AddInitialSearchResultsToGui(e.Result as SearchCompletedData));
                return;
            }

            Logger.Instance().WriteLog(LogLevels.logWARN, this.mySearchLogId + 
                " unexpected result type from API search: " + e.Result.GetType().ToString());
        }

        /// <summary>
        /// Asks the data model to clear, empties the group cache, then adds album rows and groups
        /// in response order, updating wished state first. It records the revision and counts and,
        /// in best-only mode, queues the top-hits timer. Finally it sets the artist cover and marks
        /// the GUI search as finished.
        /// </summary>
        private void AddInitialSearchResultsToGui(SearchCompletedData scd)
        {
            Logger.Instance().WriteLog(LogLevels.logDEBUG, this.mySearchLogId + 
                " Begin AddInitialSearchResultsToGui");

            // The cache is emptied so that predecessor lookups only see groups from this result
            // set.
            this.srDataModel.clearSearchDataModel(false);
            this._cachedGroup.Clear();

            foreach (SearchMusicItemBase itemAndGroup in scd.getListViewResults())
            {
                if (itemAndGroup is IWishableItem) {
                    this.actionUpdateWishedState.Invoke(itemAndGroup as IWishableItem);
                }

                if (itemAndGroup is ListView_AlbumBase)
                {
                    visibleListBoxItems.Add(itemAndGroup);
                } 
                else if (itemAndGroup is SearchMusicGroupBase)
                {
                    SearchMusicGroupBase groupItem = itemAndGroup as SearchMusicGroupBase;

                    // Each result's wished state is updated before addTrackGroupToGUI can fold the
                    // first result into a combined row.
                    foreach (SearchResultData item in groupItem.SearchResults) {
                        if (item != null) {
                            this.actionUpdateWishedState.Invoke(item);
                        }
                    }

                    this.addTrackGroupToGUI(groupItem);
                }
            }

            // Counts and server state from the response go through the same path as later
            // accumulation events.
            this.currentRevision = scd.trackSearchResults.revision;
            this.SetAccumulationInformationData(scd.trackSearchResults.accumulationInformation);

            if (this.isBestOnlyMode) {
                // Queued rather than started now, so the timer starts after this dispatcher call
                // returns.
                UIDispatcher.BeginInvoke(this.StartTopHitsTimer);
            }

            if (!string.IsNullOrEmpty(scd.ArtistCoverUrl)) {
                this.srDataModel.FirstArtistCover = new CachedImage(scd.ArtistCoverUrl, false);
            }

            this.srDataModel.SetGuiSearchRunning(false, this.mySearchLogId);

            Logger.Instance().WriteLog(LogLevels.logDEBUG, this.mySearchLogId +
                string.Format(" END AddInitialSearchResultsToGui, count={0}", this.visibleListBoxItems.Count));
        }

        /// <summary>
        /// Wraps a Track or Artist list item in its group row, with no results yet, and sets the
        /// disabled style, which a new group gets whenever empty-group info is allowed. A null item
        /// or any other type is logged and gives null.
        /// </summary>
        private SearchMusicGroupBase BuildGroup(ListItem groupItem)
        {
            SearchMusicGroupBase groupOrNull = null;

            if (groupItem is Track) {
                groupOrNull = new SearchTrackData(groupItem as Track, this.artistNameFromProposal, 
                    this.showTrackNumbersForTracks, this.showArtists, this.canBeDisplayedOnTwoLines);
            } else if (groupItem is Artist) {
                groupOrNull = new ArtistDataForTrackSearch(groupItem as Artist);
            }

            // An is-check on null is false, so a null item reaches this branch instead of failing
            // above.
            if (groupItem == null)
            {
                Logger.Instance().WriteLog(LogLevels.logERROR,
                    this.mySearchLogId + " NULL group item");
            }
            else if (groupOrNull == null) {
                Logger.Instance().WriteLog(LogLevels.logERROR, 
                    this.mySearchLogId + " Unexpected group type: " +
                        groupItem.GetType().FullName);
            } else {
                NotifyIfGroupIsEmpty(groupOrNull);
            }

            return groupOrNull;
        }

        /// <summary>
        /// Creates the row for a server result, looking up its plugin by source, or for a local
        /// track. It appends the row to parentGroup's results and updates the group's empty style.
        /// For null or other types it logs and returns null without touching the group. parentGroup
        /// must not be null.
        /// </summary>
        private SearchResultData BuildSearchResult(ListItem searchResultOrLocalTrack, SearchMusicGroupBase parentGroup)
        {
            SearchResultData srDataOrNull = null;

            if (searchResultOrLocalTrack is TrackSearchResult) {
                TrackSearchResult trs = searchResultOrLocalTrack as TrackSearchResult;

                SearchPluginInfo plugin = this.bussinesLogic.PluginsStore.FindSearchPlugin(trs.source);

                // Two-line rows are used only when best-only mode and two-line display both hold;
                // likewise only best-only rows can show a wish icon.
                srDataOrNull = new SearchResultData(trs, parentGroup, plugin,
                    (this.isBestOnlyMode && this.canBeDisplayedOnTwoLines), this.isBestOnlyMode);

            } else if (searchResultOrLocalTrack is LocalTrack) {
                srDataOrNull = new SearchResultData(searchResultOrLocalTrack as LocalTrack, 
                    parentGroup, (this.isBestOnlyMode && this.canBeDisplayedOnTwoLines));
            } else {

                if (searchResultOrLocalTrack == null)
                {
                    Logger.Instance().WriteLog(LogLevels.logERROR,
                        this.mySearchLogId + " NULL search result item");
                }
                else
                {
                    Logger.Instance().WriteLog(LogLevels.logERROR,
                        this.mySearchLogId + " Unexpected search result type: " +
                            searchResultOrLocalTrack.GetType().FullName);
                }

                return null;

            }

            srDataOrNull.CanHaveWishIcon = this.isBestOnlyMode;

            parentGroup.SearchResults.Add(srDataOrNull);

			// group might turn now into an empty group - notify
			NotifyIfGroupIsEmpty(parentGroup);

            return srDataOrNull;
        }

		/// <summary>
		/// The disabled style applies only while the group has no results and empty-group info is
		/// allowed. For example, an empty group gets it and loses it once BuildSearchResult adds
		/// its first result.
		/// </summary>
		private void NotifyIfGroupIsEmpty(SearchMusicGroupBase grp)
		{ 
			grp.UseDisabledEmptyGroupStyle = 
				this.canDisplayEmptyGroupInfo && (grp.SearchResults.Count == 0);
		}

        /// <summary>
        /// Applies a server replace of one group. Full mode only adds or removes the group's Show
        /// All row. Best-only mode rebuilds a visible header that still has no results, or, when
        /// the group is shown as a combined row, rebuilds the group around that row and lays it out
        /// again. Returns a row for the caller to select, or null.
        /// </summary>
        private Object ReplaceGroupItem(ListItem groupItem, bool hasMoreAvailable)
        {
            if (groupItem == null) {
                Logger.Instance().WriteLog(LogLevels.logERROR,
                    this.mySearchLogId + " UNEXPECTED error: ReplaceGroupItem: NULL Track");
                return null;
            }

            SearchMusicGroupBase groupItemInList = this.GetGroupFromVisibleList(groupItem.itemID);

            if (this.isBestOnlyMode) {

                // ReplaceGroupItem can only remove data from list
                if (groupItemInList != null) {

                    // A visible header that already has results is left as it is.
                    if (groupItemInList.SearchResults.Count == 0)
                    {
                        // group is still empty, replace it with empty group
                        int idx1 = this.visibleListBoxItems.OfType<SearchMusicItemBase>().ToList()
                            .FindIndex(itm => itm.ListItemData.itemID == groupItem.itemID);

                        // The header's position; the freshly built group replaces the old object
                        // there.
                        if (idx1 >= 0) {
                            
                            SearchMusicGroupBase replacingGrpItem = this.BuildGroup(groupItem);

                            this.visibleListBoxItems[idx1] = replacingGrpItem;
                        }
                    }

                } else {  // group not found with item id

                    // not found with item id, try with groupId (in case of combine item because of showmore)

                    SearchMusicItemBase combinedSearchItem = this.visibleListBoxItems.OfType<SearchMusicItemBase>().ToList()
                        .FirstOrDefault(itm => itm.ListItemData.groupID == groupItem.itemID);

                    // Only a result row found by groupID is handled; if the first row with that
                    // groupID is of another type, nothing changes.
                    if (combinedSearchItem != null && combinedSearchItem is SearchResultData)
                    {
                        // CASE: combine item is arrived - and second "show-all" button arrived 

                        SearchResultData searchItem = combinedSearchItem as SearchResultData;

                            SearchMusicGroupBase newGrpPart = this.BuildGroup(groupItem);

                            // The combined row keeps its Show More button only while more results
                            // exist and the group is collapsed; the group shows Show Less once
                            // expanded.
                            searchItem.ShowMoreBtnOnSameListItem = hasMoreAvailable && !newGrpPart.WasExpanded;
                            newGrpPart.ShowLessBtnOnSameListItem = newGrpPart.WasExpanded;

                            // NOTE: we must add the search result item to group, otherwise when
                            //       track groups comes from service, they will not contain it
                            newGrpPart.SearchResults.Add(searchItem);

                            // IWishable infection to group to update state when search results are added ...
                            newGrpPart.IsWished = searchItem.IsWished;

                            searchItem.ParentGroup_WasExtendedChanged(newGrpPart.WasExpanded);
                            this.NotifyIfGroupIsEmpty(newGrpPart);

                            // The combined row's own position, looked up by its itemID.
                            int insertIndex = this.visibleListBoxItems.OfType<SearchMusicItemBase>().ToList()
                                .FindIndex(itm => itm.ListItemData.itemID == searchItem.ListItemData.itemID);

                            // Expanded: the header goes in at the combined row's position, pushing
                            // that row below it as an indented child, and the header is returned
                            // for selection. For example, the row at 4 becomes a header at 4 with
                            // the result at 5.
                            if (newGrpPart.WasExpanded) {

                                searchItem.IsIndentedToLeft = true;
                                searchItem.IsTrackNumberVisible = false;

                                if (insertIndex >= 0) {
                                    this.InsertData(newGrpPart, insertIndex);
                                    return newGrpPart;
                                }

                            } else if (newGrpPart.HasMoreAvailable) {

                                // CASE: After this step there are still more items in the group - restore combined item

                                if (insertIndex >= 0) {
                                    
                                    // Still more to show: if the row itself reports more, the
                                    // header takes its place and is returned. Otherwise the row is
                                    // re-combined with the rebuilt group and put back.
                                    if (searchItem.HasMoreAvailable)
                                    {
                                        this.visibleListBoxItems[insertIndex] = newGrpPart;
                                        return newGrpPart;
                                    }
                                    else
                                    {
                                        this.visibleListBoxItems[insertIndex] = this.GetCombinedItem(newGrpPart);
                                    }
                                }
                            }
                    }
                }
            } else {
                // In full mode the Show All row follows the server's moreAvailable flag for the
                // group.
                if (hasMoreAvailable) {
                    this.AddShowAll(groupItem);
                } else {
                    this.RemoveShowAll(groupItem);
                }
            }

            return null;
        }

        /// <summary>
        /// Builds all groups first, then attaches each result to the group whose itemID equals its
        /// groupID, so a result may come before or after its group in the event. Both passes walk
        /// backwards, and each group is inserted at the same position after the predecessor, so the
        /// group inserted last ends up first and the final order matches the event. In best-only
        /// mode a group with no results is cached instead of shown.
        /// </summary>
        private void BuildGroupToInsert(List<ListItem> data, int? predecessorItemID)
        {
            List<SearchMusicGroupBase> visibleGroupList = new List<SearchMusicGroupBase>();

            for (int i = data.Count - 1; i >= 0; i--)
            {
                ListItem listItem = data[i];
                if (listItem is Track || listItem is Artist) {

                    SearchMusicGroupBase grp = this.BuildGroup(listItem);
                    visibleGroupList.Add(grp);
                }
            }

            for (int i = data.Count - 1; i >= 0; i--)
            {
                ListItem listItem = data[i];

                if (listItem is TrackSearchResult || listItem is LocalTrack) {

                    SearchMusicGroupBase grp = visibleGroupList.FirstOrDefault(itm => itm.ListItemData.itemID == listItem.groupID);
                    // When no group matches, grp is null here; such a result has no row to go to.
                    if (grp != null)
                        this.BuildSearchResult(listItem, grp);
                }
            }

            foreach (SearchMusicGroupBase searchMusicGrp in visibleGroupList)
            {
                this.InsertGroupItem(searchMusicGrp, predecessorItemID);
            }
        }

        /// <summary>
        /// First cached entry whose group itemID matches, or null.
        /// </summary>
        private CacheGroupItem GetCacheGroupFromCacheList(int groupID)
        {
            return this._cachedGroup.FirstOrDefault(itm => itm.GetItemId() == groupID);
        }

        /// <summary>
        /// First row whose itemID matches. A Show All row shares its group's itemID but comes after
        /// the header, so a visible header is found first.
        /// </summary>
        private SearchMusicItemBase GetItemFromVisibleList(int itemID)
        {
            return this.visibleListBoxItems.OfType<SearchMusicItemBase>()
                .FirstOrDefault(itm => itm.ListItemData.itemID == itemID);
        }

        /// <summary>
        /// Null when no header with this itemID is in the list, which is the case for a group shown
        /// only as a combined row.
        /// </summary>
        private SearchMusicGroupBase GetGroupFromVisibleList(int groupID)
        {
            SearchMusicItemBase grpItem = this.GetItemFromVisibleList(groupID);
            if (grpItem is SearchMusicGroupBase)
            {
                return grpItem as SearchMusicGroupBase;
            }

            return null;
        }
		
		/// <summary>
		/// Returns where a group following predecessorItemID goes. With no predecessor it is 0. A
		/// visible predecessor (or a combined row whose groupID matches) gives the row after it and
		/// after any consecutive rows whose groupID equals it. A cached predecessor gives its own
		/// predecessor's position, and an id found nowhere gives -1. For example, rows [G5, R(5),
		/// R(5), G9] with predecessor 5 give 3.
		/// </summary>
		private int GetGroupIndexToInsertInVisibleList(int? predecessorItemID)
        {
            int insertIndex = 0;
            if (predecessorItemID != null && predecessorItemID.HasValue)
            {
                int predecessorIndex = visibleListBoxItems.OfType<SearchMusicItemBase>().ToList()
                    .FindIndex(itm => (itm.ListItemData.itemID == predecessorItemID.Value) || 
                        (itm is SearchResultData && (itm as SearchResultData).IsMixedItem && itm.ListItemData.groupID == predecessorItemID.Value));
     
                if (predecessorIndex >= 0)
                {
                    insertIndex = predecessorIndex;

                    // Now find the appropriate index for search result ... can not insert between search result and associated TRACK group
                    // because the group after the search result item is supposed to be NEW track

                    insertIndex++; // not if found, just in case TRACK with search result is last one - continue after that

                    // Starts at the row after the predecessor and stops at the first row of
                    // another group, or at Count when the predecessor's rows reach the end.
                    for (; insertIndex < visibleListBoxItems.Count; insertIndex++)
                    {
                        if ((visibleListBoxItems[insertIndex] as SearchMusicItemBase).ListItemData.groupID != predecessorItemID.Value)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    CacheGroupItem cacheItem = this.GetCacheGroupFromCacheList(predecessorItemID.Value);
                    if (cacheItem != null)
                    {
                        // Walks back through cached predecessors until one is visible; a chain
                        // that ends in an unknown id still gives -1.
                        return this.GetGroupIndexToInsertInVisibleList(cacheItem.predecessorID);
                    }
                    else
                    {
                        return -1;
                    }
                }
            }

            return insertIndex;
        }
		
        private void InsertData(SearchMusicItemBase itm, int index)
        {
            visibleListBoxItems.Insert(index, itm);
        }

        /// <summary>
        /// Puts a group and its rows at the position worked out from its predecessor, or caches it
        /// while there is none (-1). Full mode inserts the header, the results and the Show All row
        /// one after another; for example, at 3 with 2 results and more available it fills 3 to 6.
        /// Best-only mode caches empty groups, shows a single result as a combined row, and
        /// otherwise inserts a header followed by indented results.
        /// </summary>
        private void InsertGroupItem(SearchMusicGroupBase groupItem, int? predecessorItemID)
        {
            if (groupItem == null)
            {
                Logger.Instance().WriteLog(LogLevels.logERROR,
                    this.mySearchLogId + " UNEXPECTED error: InsertGroupItem: NULL Group Item");
                return;
            }

            int insertIndex = this.GetGroupIndexToInsertInVisibleList(predecessorItemID);

            Logger.Instance().WriteLog(LogLevels.logDEBUG, this.mySearchLogId +
                   String.Format(" InsertGroupItem: Item ID: {0}, predecessorItemID= {1}, insertIndex ={2}",
                   groupItem.ListItemData.itemID, (predecessorItemID != null && predecessorItemID.HasValue) ? predecessorItemID.Value : -1, insertIndex));

            if (insertIndex < 0)
            {
                this._cachedGroup.Add(new CacheGroupItem(groupItem, predecessorItemID));

                return;
            }

            // Wished state is set only for groups shown now, after the cache check.
            if (groupItem is IWishableItem) {
                this.actionUpdateWishedState.Invoke(groupItem as IWishableItem);
            }

            if (!isBestOnlyMode)
            {
                this.InsertData(groupItem, insertIndex); 

                foreach (SearchResultData subItem in groupItem.SearchResults)
                {
                    insertIndex++;
                    this.InsertData(subItem, insertIndex); 
                }

                if (groupItem.HasMoreAvailable && !groupItem.WasExpanded)
                {
                    insertIndex++;

                    this.InsertData(this.BuildShowALLItemList(groupItem.ListItemData), insertIndex);
                }
            }
            else
            {
                if (groupItem.SearchResults.Count == 0)
                {
                    // NOT inserting group which is empty - since it should be together with the image, so until
                    // we get the image - we will not show Group item (for instance, for InP)

                    this._cachedGroup.Add(new CacheGroupItem(groupItem, predecessorItemID));
                }
                else if (groupItem.SearchResults.Count == 1)
                {
                    this.InsertData(this.GetCombinedItem(groupItem), insertIndex);
                }
                else
                {
                    this.InsertData(groupItem, insertIndex);

                    foreach (SearchResultData subItem in groupItem.SearchResults) {

                        insertIndex++;
                        subItem.IsIndentedToLeft = true;

                        this.InsertData(subItem, insertIndex);
                    }
                }
            }

        }

        /// <summary>
        /// Adds one result to its group's rows. In best-only mode a visible header with no results
        /// becomes a combined row. A group that is only cached gets the result and is offered to
        /// InsertGroupItem again, and a group found nowhere is logged. Otherwise the new row goes
        /// right after the predecessor if it is in the same group, else right after the group
        /// header. With no predecessor it goes after the header in full mode and at the end in
        /// best-only mode.
        /// </summary>
        private void InsertSearchResult(ListItem searchResultOrLocalTrack, int? predecessorItemID, bool refreshExistingItem)
        {
            if (searchResultOrLocalTrack == null)
            {
                Logger.Instance().WriteLog(LogLevels.logERROR, this.mySearchLogId +
                    " UNEXPECTED error: InsertSearchResult: NULL Search Result");
                return;
            }

            SearchResultData srGroupOrNull = null;
            SearchMusicGroupBase groupItem = this.GetGroupFromVisibleList(searchResultOrLocalTrack.groupID);
            int insertIndex;
            int groupIndex;  

            if (groupItem != null)
            {
                if (this.isBestOnlyMode && groupItem.SearchResults.Count == 0) {
                    // there is a group but it's got empty - must remove, and insert find combined grp in its place

                    srGroupOrNull = this.BuildSearchResult(searchResultOrLocalTrack, groupItem);
                    // After BuildSearchResult the group holds exactly this one result, so the
                    // combined row is that result.
                    SearchResultData combinedGroupItem = this.GetCombinedItem(groupItem);

                    int idx = this.visibleListBoxItems.OfType<SearchMusicItemBase>().ToList()
                            .FindIndex(itm => itm.ListItemData.itemID == searchResultOrLocalTrack.groupID);

                    if (idx != -1)
                    {
                        this.visibleListBoxItems[idx] = combinedGroupItem;
                    }

                    return;
                }
            } 
            else
            {
                // group item not found in list - possibly window of Query<->QueryResult (see bug# 1827)
                    
                CacheGroupItem cacheItem = this.GetCacheGroupFromCacheList(searchResultOrLocalTrack.groupID);
                groupItem = cacheItem != null ? cacheItem.GetGroup() : null;

                if (groupItem != null)
                {
                    this.BuildSearchResult(searchResultOrLocalTrack, groupItem);
                    // Shown now (InsertGroupItem holds it back again if it still has no place).
                    this._cachedGroup.Remove(cacheItem);
                    InsertGroupItem(groupItem, cacheItem.predecessorID);
                    return;
                }
            }

            if (groupItem == null)
            {
                Logger.Instance().WriteLog(LogLevels.logERROR, this.mySearchLogId + 
                    " InsertSearchResult: SR group NOT FOUND: itemID=" +
                    searchResultOrLocalTrack.groupID);
                return;
            }

            srGroupOrNull = this.BuildSearchResult(searchResultOrLocalTrack, groupItem);
            // In best-only mode rows are indented once the group has more than one result; for
            // example, the second result added to a group is indented and the first is not.
            srGroupOrNull.IsIndentedToLeft = (this.isBestOnlyMode && (groupItem.SearchResults.Count > 1));

            insertIndex = -1;
            groupIndex = -1;

            SearchMusicItemBase predecessor = null;
            // The predecessor is a row id from the event; if it is not visible, the no-predecessor
            // rules below apply.
            if (predecessorItemID != null && predecessorItemID.HasValue) {
                predecessor = GetItemFromVisibleList(predecessorItemID.Value);
            }

            if (predecessor != null) {
                if (predecessor.ListItemData.groupID == searchResultOrLocalTrack.groupID) {

                    groupIndex = this.visibleListBoxItems.OfType<SearchMusicItemBase>().ToList()
                        .FindIndex(itm => itm.ListItemData.itemID == predecessor.ListItemData.itemID);
                } else {

                    groupIndex = this.visibleListBoxItems.OfType<SearchMusicItemBase>().ToList()
                        .FindIndex(itm => itm.ListItemData.itemID == groupItem.ListItemData.itemID);
                }

                if (groupIndex >= 0) {
                    insertIndex = groupIndex + 1;
                }

            } else {

                // If we don't have predecessor - don't insert in the middle - this might damage the order in the list view,
                // and BestOnly logic will then be hell
                if (!this.isBestOnlyMode) {
                    groupIndex = this.visibleListBoxItems.OfType<SearchMusicItemBase>().ToList()
                        .FindIndex(itm => itm.ListItemData.itemID == groupItem.ListItemData.itemID);

                    if (groupIndex >= 0) {
                        insertIndex = groupIndex + 1;
                    }
                } else {

                    // the item is already in the list - no need to find it
                    
                    insertIndex = this.visibleListBoxItems.Count;
                }
            }

            if (insertIndex >= 0) {

                // For the first result of an event, the row at groupIndex is removed and
                // predecessor is inserted there. When the predecessor is in the result's group,
                // that row is the predecessor itself, so the list reports it as changed before the
                // new row goes in.
                if ((predecessor != null) && refreshExistingItem) {
                    visibleListBoxItems.RemoveAt(groupIndex);
                    visibleListBoxItems.Insert(groupIndex, predecessor);
                }

                this.InsertData(srGroupOrNull, insertIndex); 
            }
        }

        /// <summary>
        /// Returns the first group header after startIndex, or null when none follows; rows of
        /// other kinds are passed over.
        /// </summary>
        private SearchMusicGroupBase FindNextGroup(int startIndex)
        {
            for (int i = startIndex + 1; i < visibleListBoxItems.Count; i++)
            {
                SearchMusicItemBase grp = visibleListBoxItems[i] as SearchMusicItemBase;
                if (grp is SearchMusicGroupBase)
                {
                    return grp as SearchMusicGroupBase;
                }
            }

            return null;
        }

        /// <summary>
        /// Server events arrive on the events thread; they are handled on the GUI thread.
        /// </summary>
        public void HandleSearchEvent(TormeraAPIEventBase searchEvent)
        {
            // The handler runs later on the dispatcher, where the list is changed; this method
            // returns at once.
            UIDispatcher.BeginInvoke(() => HandleSearchEventFromGuiThread(searchEvent));
        }

        /// <summary>
        /// Ignores events once the operation is destroyed. Inserts update the scroll position
        /// afterwards, a replace may yield a row that is then selected, and entity events change
        /// only counts and state. isDestroyed is read again at the end because DestroySearch can
        /// run on another thread in the meantime.
        /// </summary>
        private void HandleSearchEventFromGuiThread(TormeraAPIEventBase searchEvent)
        {
            bool destroyed = false;
            lock (this)
            {
                destroyed = this.isDestroyed;
            }

            if (destroyed) {
                return;
            }

            Object displayOrNull = null;
            bool refreshScrollPosition = false;

            if (searchEvent is ReplaceItems) {

                displayOrNull = this.HandleReplaceEvent(searchEvent as ReplaceItems);
                refreshScrollPosition = false;

            } else if (searchEvent is InsertItems) {

                this.HandleInsertEvent(searchEvent as InsertItems);
                refreshScrollPosition = true;

            } else if (searchEvent is EntityAPIEventBase) {
                
                this.HandleEntityEvent(searchEvent as EntityAPIEventBase);

            }

            if (refreshScrollPosition && !this.isDestroyed) {
                this.bussinesLogic.updateScrollPosition();
            }

            if (displayOrNull != null && !this.isDestroyed) {
                this.bussinesLogic.SelectItemInList(displayOrNull);
            }
        }

        /// <summary>
        /// Only the last item's outcome is kept, because each call overwrites displayOrNull, even
        /// with null. For example, replacing two tracks where the first returns a header and the
        /// second returns null selects nothing.
        /// </summary>
        private Object HandleReplaceEvent(ReplaceItems replaceEvent)
        {
            Object displayOrNull = null;

            foreach (ListItem replacingItem in replaceEvent.data)
            {
                // NOTE: we have grouped display here

                if (replacingItem is Track) {
                    displayOrNull = this.ReplaceGroupItem(replacingItem, (replacingItem as Track).moreAvailable);
                }
                else if (replacingItem is Artist) {
                    displayOrNull = this.ReplaceGroupItem(replacingItem, (replacingItem as Artist).moreAvailable);
                }
                else if (replacingItem != null) {
                    Logger.Instance().WriteLog(LogLevels.logWARN, this.mySearchLogId + " HandleReplaceEvent: unexpected type: " + 
                        replacingItem.GetType().FullName);
                }
            }

            return displayOrNull;
        }

        /// <summary>
        /// An event holding any Track or Artist is handled as a whole by BuildGroupToInsert,
        /// results included. Otherwise its results are inserted from last to first against the same
        /// predecessor, so the ones placed right after the predecessor end up in event order.
        /// </summary>
        private void HandleInsertEvent(InsertItems insertEvent)
        {
            // if any track is in the list - build new track group

            if (insertEvent.data.Find(itm => (itm is Track) || (itm is Artist)) != null) {
                this.BuildGroupToInsert(insertEvent.data, insertEvent.predecessorItemID);

                // NOTE: no need to "reset" any data like in Replace above,
                //       because this is a new group, not updated group
                //
                return;
            }

            // True only for the first result handled, which is the last one in the event; only
            // that result asks InsertSearchResult to refresh the predecessor row.
            bool isFirstSearchResultInserted = true;

            for (int i = insertEvent.data.Count - 1; i >= 0; i--)
            {
                ListItem listItem = insertEvent.data[i];

                if (listItem is TrackSearchResult || listItem is LocalTrack) {
                    this.InsertSearchResult(listItem, insertEvent.predecessorItemID, isFirstSearchResultInserted);

                    // so that the first search result of the insert gets to refresh the
                    // group item - in order to resize the single-track box
                    isFirstSearchResultInserted = false;
                } else if (listItem != null) {
                    Logger.Instance().WriteLog(LogLevels.logWARN, this.mySearchLogId + " HandleInsertEvent: unexpected type: " +
                        listItem.GetType().FullName);
                }
            }
        }

        /// <summary>
        /// Only accumulation-information events with the expected payload type are used; other
        /// entity events are ignored.
        /// </summary>
        private void HandleEntityEvent(EntityAPIEventBase entityEvent)
        {
            if ("accumulationInformation".Equals(entityEvent.livingobject) &&
                (entityEvent.data is TrackSearchResultsAccumulationInformationEntityItem))
            {
                TrackSearchResultsAccumulationInformationEntityItem acInfo = entityEvent.data as TrackSearchResultsAccumulationInformationEntityItem;

                Logger.Instance().WriteLog(LogLevels.logDEBUG, this.mySearchLogId + 
                    " Accumulation Info event: " + acInfo.ToString());

                this.SetAccumulationInformationData(acInfo);
            }
        }

        /// <summary>
        /// Copies the displayed and available counts to the model. The server search counts as
        /// finished for any non-empty searchState other than "ongoing", which also clears the
        /// background-search flag; an empty or null state leaves both unchanged. Nothing happens
        /// once the operation is destroyed.
        /// </summary>
        private void SetAccumulationInformationData(TrackSearchResultsAccumulationInformationEntityItem accInfo)
        {
            if (accInfo != null && !this.isDestroyed) {
                
                this.srDataModel.VisibleResultsCount = accInfo.resultsDisplayed;
                this.srDataModel.TotalResultsCount = accInfo.resultsAvailable;

                if (!String.IsNullOrEmpty(accInfo.searchState)) {
                    this.searchFinishedOnServer = ! accInfo.searchState.Equals("ongoing");
                    this.srDataModel.SetBackgroundSearchRunning(! this.searchFinishedOnServer, this.mySearchLogId);
                }
            }
        }

        /// <summary>
        /// Called with a group's itemID by Show All rows and combined rows. In best-only mode it
        /// asks for at most 4 more results, otherwise it passes null. The request runs on a new
        /// worker that nothing waits on, and its response is not read here.
        /// </summary>
        private void MyShowAllHandler(int groupItemId)
        {
            int? showMoreLimitUsedInCase = null; // for default
            if (this.isBestOnlyMode) {
                showMoreLimitUsedInCase = SearchOperation.MAX_SHOWMORE_RESULTS_BESTONLY_MODE;
            }

            SearchResultsAPI apiCall = SearchResultsAPI.additionalSearchResults(
                groupItemId, this.resourceId, showMoreLimitUsedInCase, null);

            Logger.Instance().WriteLog(LogLevels.logINFO, this.mySearchLogId +  " Show all clicked groupID: " + groupItemId);

            // Request is attached as the DoWork handler, so it runs on that worker's thread.
            BackgroundWorker objBW = new BackgroundWorker() { WorkerSupportsCancellation = false };
            objBW.DoWork += new DoWorkEventHandler(apiCall.Request);
            objBW.RunWorkerAsync();
        }

        /// <summary>
        /// Adds the full-mode Show All row for a group. It does nothing if one for this group
        /// already exists or if the group header is missing. The row goes just before the next
        /// group header, or at the end when the group is last, so it follows the group's results.
        /// </summary>
        private void AddShowAll(ListItem groupItem)
        {
            ShowAllResultsOfGroupItem foundItem = visibleListBoxItems.OfType<ShowAllResultsOfGroupItem>()
                .FirstOrDefault(itm => (itm.ListItemData.itemID == groupItem.itemID) && (itm.ListItemData.groupID == groupItem.groupID));

            if (foundItem != null) {
                return;
            }

            SearchMusicItemBase trackGroup = visibleListBoxItems.OfType<SearchMusicItemBase>()
                .FirstOrDefault(itm => itm.ListItemData.itemID == groupItem.itemID);

            if (trackGroup == null)
            {
                Logger.Instance().WriteLog(LogLevels.logERROR, this.mySearchLogId + 
                    " AddShowAll: group not found: " + groupItem);
                return;
            }

            int trackGroupIndex = visibleListBoxItems.OfType<SearchMusicItemBase>().ToList()
                .FindIndex(itm => itm.ListItemData.itemID == trackGroup.ListItemData.itemID);

            if (trackGroupIndex < 0)
            {
                Logger.Instance().WriteLog(LogLevels.logERROR, this.mySearchLogId + 
                    " AddShowAll: group index not found: " + groupItem);
                return;
            }

            int showALLIndex = -1;

            SearchMusicItemBase nextGroup = this.FindNextGroup(trackGroupIndex);
            if (nextGroup == null)
            {
                // If not found it means this is a last group
                showALLIndex = visibleListBoxItems.Count;
            }
            else
            {
                showALLIndex = visibleListBoxItems.OfType<SearchMusicItemBase>().ToList()
                    .FindIndex(itm => itm.ListItemData.itemID == nextGroup.ListItemData.itemID);
            }

            if (showALLIndex >= 0)
            {
                foundItem = this.BuildShowALLItemList(groupItem);

                visibleListBoxItems.Insert(showALLIndex, foundItem);
            }
        }

        /// <summary>
        /// Removes the group's Show All row, matched by both itemID and groupID. It first requires
        /// some row whose groupID is the group's itemID, i.e. one of its results, and otherwise
        /// logs and stops.
        /// </summary>
        private void RemoveShowAll(ListItem groupItem)
        {
            if (this.isBestOnlyMode)
            {
                SearchResultData firstGrpItem = visibleListBoxItems.OfType<SearchResultData>().ToList()
                    .FirstOrDefault(i => i.ListItemData.groupID == groupItem.itemID);
                if (firstGrpItem != null) {
                    firstGrpItem.IsTrackNumberVisible = false;
                    firstGrpItem.ShowMoreBtnOnSameListItem = false;
                }
            }

            SearchMusicItemBase foundItem = visibleListBoxItems.OfType<SearchMusicItemBase>()
                .FirstOrDefault(itm => itm.ListItemData.groupID == groupItem.itemID);

            if (foundItem == null)
            {
                Logger.Instance().WriteLog(LogLevels.logERROR, this.mySearchLogId + " RemoveShowAll: group not found: " + groupItem);
                return;
            }

            int searchResultIndex = visibleListBoxItems.OfType<SearchMusicItemBase>().ToList()
                .FindIndex(itm => itm.ListItemData.itemID == groupItem.itemID && itm.ListItemData.groupID == groupItem.groupID
                    && itm is ShowAllResultsOfGroupItem);

            if (searchResultIndex >= 0)
            {
                visibleListBoxItems.RemoveAt(searchResultIndex);
            }
            else
            {
                Logger.Instance().WriteLog(LogLevels.logERROR, this.mySearchLogId + 
                    " RemoveShowAll: button not found for group: " + groupItem); 
            }
        }

        /// <summary>
        /// Restarts the countdown: any running timer is stopped, and a new dispatcher timer starts
        /// only while the callback is still set and the operation is not destroyed.
        /// </summary>
        private void StartTopHitsTimer()
        {
            this.StopTopHitsTimer();

            bool startTheTimer = false;
            lock (this)
            {
                startTheTimer = (this.onTopHitsGroupLoaded != null) && !this.isDestroyed;
            }

            if (startTheTimer)
            {
                this.onTopHitsChangedTimer = new DispatcherTimer();
                // One second.
                this.onTopHitsChangedTimer.Interval = new TimeSpan(0, 0, 1);
                this.onTopHitsChangedTimer.Tick += new EventHandler(this.OnTopHitsChangedTimerFired);
                this.onTopHitsChangedTimer.Start();
            }
        }

        private void StopTopHitsTimer()
        {
            if (this.onTopHitsChangedTimer != null)
            {
                this.onTopHitsChangedTimer.Stop();
                this.onTopHitsChangedTimer = null;
            }
        }

        /// <summary>
        /// Fires once because the timer is stopped first. The callback is taken and cleared under
        /// the lock, so it runs at most once and never after destroy; it is queued on the
        /// dispatcher rather than run inside the tick.
        /// </summary>
        private void OnTopHitsChangedTimerFired(object sender, EventArgs e)
        {
            // Stop the timer
            this.StopTopHitsTimer();

            Action actionToCall = null;
            lock (this) {
                if (!this.isDestroyed) {
                    actionToCall = this.onTopHitsGroupLoaded;
                }

                this.onTopHitsGroupLoaded = null;
            }

            if (actionToCall != null) {
                UIDispatcher.BeginInvoke(actionToCall);
            }
        }

    }
}
