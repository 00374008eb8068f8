// Replaces Utils.HpcHelperNET of the maker's (top-level) Utils library: a high performance counter for a scope
// (`using (new HpcHelperNET("name")) {...}`); on Dispose the time taken is written into the program log
// (verbose level) and added to the per-name totals.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using BelsaTra.Utils;

namespace Utils
{
    public sealed class HpcHelperNET : IDisposable
    {
        private static readonly object sync = new object();
        private static readonly Dictionary<string, TimeSpan> totals = new Dictionary<string, TimeSpan>();
        private static readonly Dictionary<string, long> counts = new Dictionary<string, long>();

        private readonly string name;
        private readonly Stopwatch watch;
        private bool disposed;

        public HpcHelperNET(string name)
        {
            this.name = name ?? string.Empty;
            watch = Stopwatch.StartNew();
        }

        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            watch.Stop();
            lock (sync)
            {
                TimeSpan total;
                totals.TryGetValue(name, out total);
                totals[name] = total + watch.Elapsed;
                long count;
                counts.TryGetValue(name, out count);
                counts[name] = count + 1;
            }
            Logger.Instance().WriteLog(LogLevels.logVERBOSE, "HPC " + name + ": " + watch.Elapsed.TotalMilliseconds.ToString("F3") + " ms");
        }

        /// <summary>Total time measured under the name so far.</summary>
        public static TimeSpan GetTotal(string name)
        {
            lock (sync)
            {
                TimeSpan total;
                return totals.TryGetValue(name ?? string.Empty, out total) ? total : TimeSpan.Zero;
            }
        }

        /// <summary>How often a scope of the name was measured.</summary>
        public static long GetCount(string name)
        {
            lock (sync)
            {
                long count;
                return counts.TryGetValue(name ?? string.Empty, out count) ? count : 0;
            }
        }
    }
}
