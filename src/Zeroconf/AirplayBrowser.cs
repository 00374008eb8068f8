/*
 * Runs at most one AirPlay browse session at a time. Start creates a cancellation source under the
 * lock and starts two tasks that share its token: a single resolve query with the fixed arguments
 * shown, and an open-ended listener for announcements. Both tasks pass the hosts they find to the
 * same callback, so the callback can see a host more than once. Stop cancels the token and clears
 * the source, so the next Start begins a new session. Failures of either task are only logged.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Zeroconf
{
    /// <summary>
    /// Browses the local network for AirPlay speakers while AirPlay is on: one query at start,
    /// then every announcement. Each find is handed to the callback (AirplayBusinessLogic
    /// .onZeroconfHostsFound, which fills the AirplayDataModel).
    /// </summary>
    public static class AirplayBrowser
    {
        private static log4net.ILog logger = log4net.LogManager.GetLogger("Zeroconf");
        private static readonly object syncObject = new object();
        private static CancellationTokenSource cancellation;

        public static void Start(string serviceType, Action<IEnumerable<IZeroconfHost>> onHostsFound)
        {
            CancellationToken token;
            lock (syncObject)
            {
                // A second Start during a session returns at once, so the first call's service
                // type and callback stay in use until Stop.
                if (cancellation != null)
                    return;
                cancellation = new CancellationTokenSource();
                // The token is read inside the lock, so both tasks use this session's token even
                // if Stop runs right after the lock is released.
                token = cancellation.Token;
            }

            ZeroconfResolver.ResolveAsync(serviceType, TimeSpan.FromSeconds(3), 2, 1000, token).ContinueWith(t =>
            {
                // A cancelled query or an empty result never reaches the callback. Of the
                // unsuccessful outcomes, only a fault is logged.
                if (t.Status == TaskStatus.RanToCompletion && t.Result.Count > 0)
                    onHostsFound(t.Result);
                else if (t.IsFaulted)
                    logger.Warn("AirPlay query failed: " + t.Exception.GetBaseException().Message);
            });
            ZeroconfResolver.ListenForAnnouncementsAsync(serviceType, hosts => onHostsFound(hosts), token).ContinueWith(t =>
            {
                if (t.IsFaulted)
                    logger.Warn("AirPlay browsing ended: " + t.Exception.GetBaseException().Message);
            });
        }

        public static void Stop()
        {
            lock (syncObject)
            {
                if (cancellation == null)
                    return;
                // Cancelling ends both the query and the listener. Clearing the field lets a later
                // Start pass the null check and create a new source.
                cancellation.Cancel();
                cancellation = null;
            }
        }
    }
}
