using System;
using System.Collections.Generic;
using System.Linq;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// Remembers streams that failed to connect (or that the user stopped) for a while, so
    /// automatic recording does not pick them again at once. Entries expire after RetryAfter.
    /// </summary>
    public class FailedServerManager
    {
        public static TimeSpan RetryAfter = TimeSpan.FromMinutes(10);

        private readonly Dictionary<string, DateTime> failedServers = new Dictionary<string, DateTime>();

        public void AddFailedServer(string streamUID)
        {
            if (string.IsNullOrEmpty(streamUID))
            {
                return;
            }
            lock (failedServers)
            {
                failedServers[streamUID] = DateTime.Now;
            }
        }

        public bool IsFailedServer(string streamUID)
        {
            if (string.IsNullOrEmpty(streamUID))
            {
                return false;
            }
            lock (failedServers)
            {
                DateTime failedAt;
                if (!failedServers.TryGetValue(streamUID, out failedAt))
                {
                    return false;
                }
                if (DateTime.Now - failedAt >= RetryAfter)
                {
                    failedServers.Remove(streamUID);
                    return false;
                }
                return true;
            }
        }

        public void Clear()
        {
            lock (failedServers)
            {
                failedServers.Clear();
            }
        }
    }
}
