/*
 * Runs one search requested by the server. A BackgroundWorker starts the native search through
 * IBackgroundSearcher, then polls for results and plugin states, and forwards them to SearchAPI
 * until every plugin is done, the search is canceled or a time limit passes. At the end it calls
 * onFinishedAction with the search id. Results are buffered and sent in batches. Plugin states are
 * reported only once the buffer is empty, so a plugin's results go out before its finished state.
 * Cancellation runs on a separate worker. The lock on this guards the cancel and report flags, and
 * the lock on runningPlugins spans status sends.
 */
namespace SearchMusic
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Threading;

    using IxroVex.TormeraServerAPI;

    using PluginPlaylists;

    using jData.events.Search;

    using BelsaTra.Utils;

    internal class ServerControlledSearchOperation
    {
        /// <summary>
        /// A batch is sent once 5000 ms have passed since the last send or 200 results are
        /// buffered. A normal send carries at most 1000 results.
        /// </summary>
        private const int MIN_DURATION_FOR_SEND_RESULTS = 5000; // 5 sec.
        private const int MIN_COUNT_FOR_SEND_RESULTS = 200; // 200 results
        private const int MAX_COUNT_FOR_SEND_RESULTS = 1000; // 1000 results

        /// <summary>
        /// Status values reported to the server for every plugin still running at start, cancel and
        /// forced end.
        /// </summary>
        private const string PLUGIN_SEARCH_STATUS_STARTED = "started";
        private const string PLUGIN_SEARCH_STATUS_CANCELING = "canceling";
        private const string PLUGIN_SEARCH_STATUS_CANCELED = "canceled";

        private readonly DoSearch doSearchEvent;
        public string SearchID { get { return doSearchEvent.searchId; } }

        private readonly string myToString;
        private readonly Action<string> onFinishedAction;
        private readonly IBackgroundSearcher backgroundSearcher;
        private BackgroundWorker searchWorkerThread = null;

        /// <summary>
        /// Written under the lock on this and read from both the search worker and the cancel
        /// worker.
        /// </summary>
        private volatile bool isCanceled = false;
        private volatile bool stopSendingReports = false;

        /// <summary>
        /// Both counters use Environment.TickCount, the time elapsed since the last batch and the
        /// running total of results sent.
        /// </summary>
        private int tickCountSinceLastSend = 0;
        private int cntTotalResultsSent = 0;

        private HashSet<string> runningPlugins = new HashSet<string>();
        private List<SearchResultToSend> resultsToSend = new List<SearchResultToSend>();
        private Dictionary<string, List<string>> expectedResolvingInformation = new Dictionary<string, List<string>>();


        /// <summary>
        /// Starts nothing; StartSearchAsync must be called to begin work.
        /// </summary>
        public ServerControlledSearchOperation(DoSearch doSearchEvent, Action<string> onFinishedAction, IBackgroundSearcher backgroundSearcher)
        {
            this.doSearchEvent = doSearchEvent;
            this.myToString = "ServerSearchOp[" + doSearchEvent.searchId + "/" + doSearchEvent.searchString + "]";
            this.onFinishedAction = onFinishedAction;

            this.backgroundSearcher = backgroundSearcher;
        }

        public void StartSearchAsync()
        {
            searchWorkerThread = new BackgroundWorker();
            // Cancellation support lets onCancelingBackgroundWorker set CancellationPending, which
            // the polling loop checks on every pass.
            searchWorkerThread.WorkerSupportsCancellation = true;
            searchWorkerThread.DoWork += this.onSearchRunning;
            searchWorkerThread.RunWorkerAsync();
        }

        /// <summary>
        /// The flag is set before the cancel worker is queued. With true, the "canceling" status
        /// and every later result or status send are suppressed. The cancel work runs on its own
        /// worker, so the caller does not wait for the native search to stop.
        /// </summary>
        public void CancelSearchAsync(bool stopSendingReports)
        {
            lock (this)
            {
                this.stopSendingReports = stopSendingReports;
            }
            var bw = new BackgroundWorker() { WorkerSupportsCancellation = false };
            bw.DoWork += this.onCancelingBackgroundWorker;
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Only the first call does the work; later calls just log. The native search is canceled
        /// first, then "canceling" is reported for the plugins still running, and last the search
        /// worker is asked to stop, so its loop exits and reports "canceled".
        /// </summary>
        private void onCancelingBackgroundWorker(object sender, DoWorkEventArgs e)
        {
            bool wasAlreadyCanceled = false;
            lock (this)
            {
                wasAlreadyCanceled = isCanceled;
                isCanceled = true;
            }
            if (wasAlreadyCanceled)
            {
                Logger.Instance().WriteLog(LogLevels.DEBUG, this.myToString + " Already canceled native search worker");
                return;
            }
            Logger.Instance().WriteLog(LogLevels.INFO, this.myToString + " Canceling native search worker ...");
            backgroundSearcher.CancelSearchAsync();
            SendFixedPluginStates(PLUGIN_SEARCH_STATUS_CANCELING);

            this.searchWorkerThread.CancelAsync();
        }

        /// <summary>
        /// Returns without sending once reports were stopped. The flag is checked under the lock,
        /// but the send itself happens outside it.
        /// </summary>
        private void sendSearchResultsToServer(List<SearchResultToSend> results, Dictionary<string, List<string>> expectedResolvingInformation)
        {
            lock (this)
            {
                if (stopSendingReports)
                {
                    return;
                }
            }
            SearchAPI.sendSearchResults(SearchID, results, expectedResolvingInformation);
        }

        private void sendStatusToServer(Dictionary<string, string> status)
        {
            lock (this)
            {
                if (stopSendingReports)
                {
                    return;
                }
            }
            SearchAPI.sendSearchStatus(SearchID, status);
        }

        public override string ToString()
        {
            return this.myToString;
        }


        //// BW: search running on background thread
        private void onSearchRunning(object sender, DoWorkEventArgs e)
        {
            // Runs the whole search on the worker thread: it starts the native search, polls in a
            // loop, flushes leftovers, reports unfinished plugins and cleans up before calling
            // back.
            Logger.Instance().WriteLog(LogLevels.DEBUG, string.Format("{0} -  Search worker STARTED: maxDuration={1}, maxPages={2}",
                this.myToString, doSearchEvent.maximumSearchDuration, doSearchEvent.maximumNumberOfResultPagesToVisit));

            int startTicks = System.Environment.TickCount;
            BackgroundWorker myWorker = sender as BackgroundWorker;

            // Every requested plugin counts as running from the start, so the "started" state is
            // sent for all of them.
            runningPlugins.UnionWith(doSearchEvent.plugins);
            backgroundSearcher.StartSearch(doSearchEvent.searchString, doSearchEvent.plugins, doSearchEvent.maximumSearchDuration, doSearchEvent.maximumNumberOfResultPagesToVisit);
            SendFixedPluginStates(PLUGIN_SEARCH_STATUS_STARTED);

            tickCountSinceLastSend = System.Environment.TickCount;
            bool finished = false;
            // The limit is maximumSearchDuration multiplied by MAX_COUNT_FOR_SEND_RESULTS (1000),
            // plus 3000 ms. For example, a value of 10 gives 13,000 ms.
            int approxMaxSearchDurationInMs = (MAX_COUNT_FOR_SEND_RESULTS * doSearchEvent.maximumSearchDuration + 3 * 1000);
            int tmpElapsedMS = 0;
            // The loop ends when the work is finished, when cancellation is pending, or when the
            // elapsed time passes the limit. An idle pass sleeps 100 ms inside
            // PeriodicSendResultsToSearchAPI.
            while (!finished && !myWorker.CancellationPending && tmpElapsedMS <= approxMaxSearchDurationInMs)
            {
                PeriodicSendResultsToSearchAPI(myWorker, false);

                // Finished means nothing is left buffered and every plugin has had its final state
                // reported.
                finished = (resultsToSend.Count == 0) && (runningPlugins.Count == 0);
                tmpElapsedMS = System.Environment.TickCount - startTicks;
            }

            if(resultsToSend.Count > 0)
            {
                Logger.Instance().WriteLog(LogLevels.INFO, string.Format("{0} Search worker - sending {1} leftover results", this.myToString, resultsToSend.Count));
                // A forced send delivers all buffered results in one batch, without the 1000 cap,
                // and also after cancellation unless reports were stopped.
                PeriodicSendResultsToSearchAPI(myWorker, true);
            }

            // The native search is canceled here only on timeout; a normal cancel already did this
            // in onCancelingBackgroundWorker.
            if(tmpElapsedMS >= approxMaxSearchDurationInMs)
            {
                Logger.Instance().WriteLog(LogLevels.INFO, string.Format("{0} Search worker - EXCEEDED duration: {1} >= {2} ms)", this.myToString, tmpElapsedMS, approxMaxSearchDurationInMs));
                CheckAndLogPluginsWhichAreNotFinished();
                backgroundSearcher.CancelSearchAsync();
            }

            // Logs how far the run went past the nominal duration: an elapsed time of 12,500 ms
            // with a duration of 10 gives a delta of 2,500 ms.
            int tmpDeltaMS = tmpElapsedMS - (doSearchEvent.maximumSearchDuration * MAX_COUNT_FOR_SEND_RESULTS);
            Logger.Instance().WriteLog(LogLevels.INFO, string.Format("{0} Search worker - finished loop: duration={1} ms (delta={2} ms)", this.myToString, tmpElapsedMS, tmpDeltaMS));

            // After a cancel or a timeout, plugins that never reported a final state are sent
            // "canceled", and those still RUNNING are logged.
            if (!finished)
            {
                Logger.Instance().WriteLog(LogLevels.INFO, string.Format("{0} Search worker - cancel leftovers: {1} results still buffered, {2} plugins still running",
                    this.myToString, resultsToSend.Count, runningPlugins.Count));
                SendFixedPluginStates(PLUGIN_SEARCH_STATUS_CANCELED);
                CheckAndLogPluginsWhichAreNotFinished();
            }
            // Cleared only after the logging above, which reads runningPlugins.
            runningPlugins.Clear();
            resultsToSend.Clear();

            // The native search is cleaned up before onFinishedAction runs, so the owner is told
            // only after cleanup.
            backgroundSearcher.CleanUpSearch();

            if (this.onFinishedAction != null)
            {
                this.onFinishedAction(SearchID);
            }

            Logger.Instance().WriteLog(LogLevels.INFO, string.Format("{0} Search worker FINISHED: sent {1} results", this.myToString, this.cntTotalResultsSent));
        }


        private void SendFixedPluginStates(string pluginStateForAllPlugins)
        {
            int cntRunning = 0;
            // The status is sent while the lock is held, so the reported set cannot change between
            // reading it and sending it. PeriodicSendResultsToSearchAPI sends and removes finished
            // plugins under the same lock.
            lock (runningPlugins)
            {
                cntRunning = runningPlugins.Count;
                if (cntRunning > 0)
                {
                    var pluginsAndStates = new Dictionary<string, string>();
                    foreach (string p in runningPlugins)
                    {
                        pluginsAndStates[p] = pluginStateForAllPlugins;
                    }
                    sendStatusToServer(pluginsAndStates);
                }
            }
            if (cntRunning > 0)
            {
                Logger.Instance().WriteLog(LogLevels.DEBUG, string.Format("{0} Sent fixed plugin states: {1}, cnt.running.plugins={2}",
                    this.myToString, pluginStateForAllPlugins.ToUpper(), cntRunning));
            }
        }

        /// <summary>
        /// One polling step: it fetches new results, decides whether to send a batch, then reports
        /// finished plugins once the buffer is empty. If nothing was done, it sleeps briefly.
        /// </summary>
        private void PeriodicSendResultsToSearchAPI(BackgroundWorker myWorker, bool forceSendAllResults)
        {
            bool workDone = false;

            backgroundSearcher.FetchResults(resultsToSend, expectedResolvingInformation);

            var pluginsFinishedStates = new Dictionary<string, string>();
            collectFinishedPlugins(pluginsFinishedStates);

            bool enoughResults = resultsToSend.Count >= MIN_COUNT_FOR_SEND_RESULTS;
            bool enoughTime = ((System.Environment.TickCount - tickCountSinceLastSend) >= MIN_DURATION_FOR_SEND_RESULTS);
            // Any finished plugin also triggers a send, so its buffered results leave before its
            // finished state can be reported below.
            bool doSendResults = forceSendAllResults || enoughResults || enoughTime || pluginsFinishedStates.Count > 0;

            if (doSendResults && resultsToSend.Count > 0)
            {
                var bunchOfResultsToSend = new List<SearchResultToSend>();
                // When 2,500 results are buffered and the send is not forced, 1,000 are sent now
                // and 1,500 stay buffered for the next pass.
                if (forceSendAllResults || resultsToSend.Count <= MAX_COUNT_FOR_SEND_RESULTS)
                {
                    bunchOfResultsToSend.AddRange(resultsToSend);
                    resultsToSend.Clear();
                }
                else // take max count results: cuts off large result lists
                {
                    bunchOfResultsToSend.AddRange(resultsToSend.GetRange(0, MAX_COUNT_FOR_SEND_RESULTS));
                    resultsToSend.RemoveRange(0, MAX_COUNT_FOR_SEND_RESULTS);
                }

                int tickCountBeforeSend = System.Environment.TickCount;
                sendSearchResultsToServer(bunchOfResultsToSend, expectedResolvingInformation);
                int tickCountAfterSend = System.Environment.TickCount - tickCountBeforeSend;
                workDone = true;

                cntTotalResultsSent += bunchOfResultsToSend.Count;
                tickCountSinceLastSend = System.Environment.TickCount;
                Logger.Instance().WriteLog(LogLevels.DEBUG_PLUS, string.Format("{0} Sent results: duration={1} ms, cnt.sent={2}, total.sent={3}, cnt.buffered={4}, cnt.running.plugins={5}",
                    this.myToString, tickCountAfterSend, bunchOfResultsToSend.Count, this.cntTotalResultsSent, resultsToSend.Count, runningPlugins.Count));
            }

            // While results remain buffered, finished states are held back. States are collected
            // and results fetched a second time. If that fetch is empty, the newer set of finished
            // plugins is reported. Otherwise the first set is kept, and the new results wait for
            // the next pass.
            if (resultsToSend.Count == 0 && pluginsFinishedStates.Count > 0)
            {
                var pluginsFinishedStates2 = new Dictionary<string, string>();
                collectFinishedPlugins(pluginsFinishedStates2);
                backgroundSearcher.FetchResults(resultsToSend, expectedResolvingInformation);
                if (resultsToSend.Count == 0)
                {
                    pluginsFinishedStates = pluginsFinishedStates2;
                }

                int runningPluginsCntBefore, runningPluginsCntAfter;
                lock (runningPlugins)
                {
                    runningPluginsCntBefore = runningPlugins.Count;

                    sendStatusToServer(pluginsFinishedStates);

                    // Reported plugins leave the running set even when stopSendingReports
                    // suppressed the send, so the loop can still finish.
                    runningPlugins.ExceptWith(pluginsFinishedStates.Keys);
                    runningPluginsCntAfter = runningPlugins.Count;
                }
                workDone = true;
                Logger.Instance().WriteLog(LogLevels.DEBUG, string.Format("{0} Sent {1} finished plugin states: running.BEFORE={2}, running.AFTER={3}, sent.results={4}",
                    this.myToString, pluginsFinishedStates.Count, runningPluginsCntBefore, runningPluginsCntAfter, this.cntTotalResultsSent));
            }

            // The short sleep keeps an idle loop from spinning. It is skipped when cancellation is
            // pending, so the loop exits promptly.
            if (!workDone && !myWorker.CancellationPending)
            {
                Thread.Sleep(100); //msec
            }
        }

        private void collectFinishedPlugins(Dictionary<string, string> pluginsFinishedStates)
        {
            foreach (string plugin in runningPlugins)
            {
                // Any status other than RUNNING counts as finished and is reported as the enum
                // member's name in lower case.
                EPluginStatus status = backgroundSearcher.GetPluginStatus(plugin);
                if(status != EPluginStatus.RUNNING)
                {
                    pluginsFinishedStates[plugin] = System.Enum.GetName(typeof(EPluginStatus), status).ToLower();
                }
            }
        }

        /// <summary>
        /// Logs only plugins that were never reported finished and are still RUNNING.
        /// </summary>
        private void CheckAndLogPluginsWhichAreNotFinished()
        {
            if (runningPlugins.Count == 0)
            {
                return;
            }
            var notFinishedPlugins = new System.Text.StringBuilder();
            int notFinishedPluginsCount = 0;
            foreach (string plugin in runningPlugins)
            {
                EPluginStatus status = backgroundSearcher.GetPluginStatus(plugin);
                if (status == EPluginStatus.RUNNING)
                {
                    notFinishedPlugins.Append(' ').Append(plugin);
                    notFinishedPluginsCount++;
                }
            }
            if (notFinishedPluginsCount > 0)
            {
                Logger.Instance().WriteLog(LogLevels.INFO, string.Format("{0} NOT finished plugins: cnt.running={1}, not.finished={2} :{3}",
                    this.myToString, runningPlugins.Count, notFinishedPluginsCount, notFinishedPlugins.ToString()));
            }
        }
    }
}
