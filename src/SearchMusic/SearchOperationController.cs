/*
 * Runs one search operation at a time for the business logic. Each new search or refresh builds a
 * fresh SearchOperation, hands it the previous one and makes it the current operation. Media
 * events for the search resource id, registered in the constructor, are routed to whichever
 * operation is current when they arrive. The current operation is swapped and read under a lock on
 * this instance, while cancelling and event handling work outside the lock on a local copy.
 * Delayed refreshes use a one-second dispatcher timer, and the first top-hits group of each new
 * search starts autoplay.
 */
using IxroVex;
using IxroVex.TormeraEvents;
using IxroVex.TormeraServerAPI;
using jData.events;
using BelsaTra.Utils;
using System;
using System.Windows.Threading;
using Wishlist;

namespace SearchMusic
{
    internal sealed class SearchOperationController
    {
        /// <summary>
        /// The same id registers the event listener and tags every operation and request, which
        /// ties incoming events to this controller's searches.
        /// </summary>
        private const string SEARCH_RESOURCE_ID = "SEARCH_RESOURCE_ID";
        private readonly SearchMusicBusinessLogic businessLogic;
        private readonly SearchResultsDataModel srDataModel;
        private readonly Action<IWishableItem> actionUpdateWishedState;

        private SearchOperation currentSearchOperation;
        private DispatcherTimer refreshTimer;
        private bool topHitsWasAdded;

        public SearchOperationController(SearchMusicBusinessLogic businessLogic, SearchResultsDataModel srDataModel, Action<IWishableItem> actionUpdateWishedState)
        {
            this.businessLogic = businessLogic;
            this.srDataModel = srDataModel;
            this.actionUpdateWishedState = actionUpdateWishedState;
            TormeraEventsFacade.Instance.AddMessageListener("media", SEARCH_RESOURCE_ID, OnSearchEvent);
        }

        /// <summary>
        /// Each timed call stops any pending timer before arming a new one, so a burst of calls
        /// yields one search a second after the last call. The tick calls PerformSearchOrRefresh,
        /// which stops the timer, so the timer fires only once.
        /// </summary>
        public void RefreshSearch(bool useTimerToAvoidSuccesiveRequests = false)
        {
            if (useTimerToAvoidSuccesiveRequests)
            {
                StopRefreshTimer();
                refreshTimer = new DispatcherTimer();
                refreshTimer.Interval = new TimeSpan(0, 0, 0, 1);
                refreshTimer.Tick += (sender, args) =>
                {
                    PerformSearchOrRefresh(isNewSearch: true);
                };
                refreshTimer.Start();
            }
            else
            {
                PerformSearchOrRefresh(isNewSearch: true);
            }
        }

        public void CancelCurrentSearch()
        {
            CancelSearch(isShuttingDown: false);
        }

        public void CancelSearchAtShutdown()
        {
            CancelSearch(isShuttingDown: true);
        }

        /// <summary>
        /// The operation is copied under the lock and cancelled outside it. Only shutdown clears
        /// the current operation and destroys it; a normal cancel keeps it as current. With no
        /// operation, the model flags are left unchanged.
        /// </summary>
        private void CancelSearch(bool isShuttingDown)
        {
            StopRefreshTimer();

            SearchOperation localCurrentSearchOperation = null;
            lock (this)
            {
                localCurrentSearchOperation = currentSearchOperation;
                if (isShuttingDown)
                {
                    currentSearchOperation = null;
                }
            }
            if (localCurrentSearchOperation != null)
            {
                localCurrentSearchOperation.CancelSearchAsync();
                if (isShuttingDown)
                {
                    localCurrentSearchOperation.DestroySearch(); 
                }
                // Marks the current log id as cancelled and as no longer running.
                srDataModel.SetSearchCancelledByTheUser(true, srDataModel.SearchLogId);
                srDataModel.SetGuiSearchRunning(false, srDataModel.SearchLogId);
            }
        }

        private void StopRefreshTimer()
        {
            if (refreshTimer != null)
            {
                refreshTimer.Stop();
                refreshTimer = null;
            }
        }

        /// <summary>
        /// With no valid proposal nothing happens. A new search resets the running and cancelled
        /// flags, while a search that isn't new needs an existing operation or returns early.
        /// </summary>
        public void PerformSearchOrRefresh(bool isNewSearch)
        {
            StopRefreshTimer();

            if (!srDataModel.CommonSW.hasValidSearchProposal())
                return;

            Logger.Instance().WriteLog(LogLevels.DEBUG, srDataModel.SearchLogId + (isNewSearch ? " NEW " : " SAME ") + "Search is starting ...");

            if (isNewSearch)
            {
                srDataModel.SetGuiSearchRunning(true, srDataModel.SearchLogId);
                srDataModel.SetBackgroundSearchRunning(false, srDataModel.SearchLogId);
                srDataModel.SetSearchCancelledByTheUser(false, srDataModel.SearchLogId);
            }
            else
            {
                if (currentSearchOperation == null)
                    return;
            }

            SearchRequestData searchData;
            lock (this)
            {
                if (isNewSearch)
                {
                    // Cleared for each new search, so OnTopHitsGroupAdded can start autoplay again
                    // for that search.
                    topHitsWasAdded = false;
                }
                SearchOperation oldSearchOperation = currentSearchOperation;
                // The old operation is passed to the new one rather than cancelled here.
                currentSearchOperation = new SearchOperation(SEARCH_RESOURCE_ID, 
                                            srDataModel.TracksAndSearchResults, srDataModel, businessLogic, srDataModel.CommonSW.CurrentSearchProposal,
                                            actionUpdateWishedState, OnTopHitsGroupAdded, oldSearchOperation);
            }
            // Results are cleared before the request is built, while albums are kept.
            srDataModel.clearSearchDataModel(alsoClearAlbums:false);

            searchData = SearchOperationFilterData.BuildSearchRequestData(srDataModel, businessLogic.PluginsStore, SEARCH_RESOURCE_ID, isNewSearch);
            bool invalidSearchProposal = !currentSearchOperation.startServerRequest(searchData, isNewSearch);
            // When the operation refuses the request, the proposal's type name (or "NULL
            // proposal") is logged and the GUI running flag is cleared.
            if (invalidSearchProposal)
            {
                string proposal = srDataModel.CommonSW.CurrentSearchProposal == null ? "NULL proposal" : srDataModel.CommonSW.CurrentSearchProposal.GetType().FullName;
                Logger.Instance().WriteLog(LogLevels.ERROR, srDataModel.SearchLogId + " PerformSearch: Invalid search proposal (search will STOP): " + proposal);
                srDataModel.SetGuiSearchRunning(false, srDataModel.SearchLogId);
            }
        }

        /// <summary>
        /// Takes a copy of the current operation under the lock. Null events, and events that
        /// arrive while there is no current operation, are dropped.
        /// </summary>
        private void OnSearchEvent(TormeraAPIEventBase tormeraEvent)
        {
            SearchOperation localCurrentSearchOperation = null;
            lock (this)
            {
                localCurrentSearchOperation = currentSearchOperation;
            }

            if (localCurrentSearchOperation != null && tormeraEvent != null)
            {
                localCurrentSearchOperation.HandleSearchEvent(tormeraEvent);
            }
        }

        /// <summary>
        /// Only the first top-hits group after a new search starts autoplay. Later groups are
        /// ignored until PerformSearchOrRefresh resets the flag for the next new search.
        /// </summary>
        private void OnTopHitsGroupAdded()
        {
			if (!topHitsWasAdded)
			{
				topHitsWasAdded = true;
				businessLogic.StartAutoplay();
			}
		}
    }
}
