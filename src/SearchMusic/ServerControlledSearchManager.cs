using System;
using System.Collections.Generic;
using System.Linq;
using BelsaTra.Utils;
using IxroVex.TormeraEvents;
using jData.events;
using jData.events.Search;

namespace SearchMusic
{
    /// <summary>
    /// Runs the searches the server asks this client to do in the background (DoSearch events of
    /// the "media" functionality). Each event becomes a ServerControlledSearchOperation working
    /// with its own background searcher from the factory given to Initialize; a second DoSearch
    /// with the same search id replaces (cancels) the running one. Shutdown cancels all and stops
    /// listening.
    /// </summary>
    public sealed class ServerControlledSearchManager
    {
        public const string EVENTS_FUNCTIONALITY = "media";
        /// <summary>
        /// DoSearch may also come under the functionality its results go back to.
        /// </summary>
        public const string EVENTS_FUNCTIONALITY_SEARCH = "search";

        public static ServerControlledSearchManager Instance { get; } = new ServerControlledSearchManager();

        private readonly Dictionary<string, ServerControlledSearchOperation> runningSearches = new Dictionary<string, ServerControlledSearchOperation>();
        private Func<IBackgroundSearcher> backgroundSearcherFactory;
        private bool isListening;

        private ServerControlledSearchManager()
        {
        }

        public bool IsInitialized { get { return backgroundSearcherFactory != null; } }

        public int RunningSearchesCount
        {
            get { lock (runningSearches) { return runningSearches.Count; } }
        }

        public void Initialize(Func<IBackgroundSearcher> backgroundSearcherFactory)
        {
            this.backgroundSearcherFactory = backgroundSearcherFactory;
            if (!isListening)
            {
                TormeraEventsFacade.Instance.AddMessageListener(EVENTS_FUNCTIONALITY, null, onTormeraEvent);
                TormeraEventsFacade.Instance.AddMessageListener(EVENTS_FUNCTIONALITY_SEARCH, null, onTormeraEvent);
                isListening = true;
            }
        }

        private void onTormeraEvent(TormeraAPIEventBase tormeraEvent)
        {
            DoSearch doSearch = tormeraEvent as DoSearch;
            if (doSearch != null)
                startSearch(doSearch);
        }

        /// <summary>
        /// Starts the search of the event; returns false when no searcher can be built (not
        /// initialised, or shut down).
        /// </summary>
        public bool startSearch(DoSearch doSearch)
        {
            var factory = backgroundSearcherFactory;
            if (factory == null || doSearch == null || string.IsNullOrEmpty(doSearch.searchId))
                return false;

            IBackgroundSearcher searcher = factory();
            if (searcher == null)
                return false;

            ServerControlledSearchOperation operation = null;
            operation = new ServerControlledSearchOperation(doSearch, id => onSearchFinished(id, operation), searcher);
            ServerControlledSearchOperation previous = null;
            lock (runningSearches)
            {
                runningSearches.TryGetValue(doSearch.searchId, out previous);
                runningSearches[doSearch.searchId] = operation;
            }
            if (previous != null)
            {
                Logger.Instance().WriteLog(LogLevels.Warning, "ServerControlledSearchManager: search " + doSearch.searchId + " restarted by the server");
                previous.CancelSearchAsync(stopSendingReports: true);
            }

            operation.StartSearchAsync();
            return true;
        }

        /// <summary>
        /// Only the operation registered under the id is removed, not a newer one that replaced it.
        /// </summary>
        private void onSearchFinished(string searchId, ServerControlledSearchOperation finished)
        {
            lock (runningSearches)
            {
                ServerControlledSearchOperation operation;
                if (runningSearches.TryGetValue(searchId, out operation) && ReferenceEquals(operation, finished))
                    runningSearches.Remove(searchId);
            }
        }

        public void Shutdown()
        {
            if (isListening)
            {
                TormeraEventsFacade.Instance.RemoveMessageListener(EVENTS_FUNCTIONALITY, null, onTormeraEvent);
                TormeraEventsFacade.Instance.RemoveMessageListener(EVENTS_FUNCTIONALITY_SEARCH, null, onTormeraEvent);
                isListening = false;
            }
            backgroundSearcherFactory = null;

            List<ServerControlledSearchOperation> operations;
            lock (runningSearches)
            {
                operations = runningSearches.Values.ToList();
                runningSearches.Clear();
            }
            foreach (var operation in operations)
                operation.CancelSearchAsync(stopSendingReports: true);
        }
    }
}
