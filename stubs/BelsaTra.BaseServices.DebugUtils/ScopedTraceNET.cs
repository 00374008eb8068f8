// Replaces BelsaTra.BaseServices.DebugUtils.ScopedTraceNET of the maker's BaseServices library: traces a scope
// (`using (new ScopedTraceNET("name")) {...}`): writes the entry and, on Dispose, the exit with the time taken,
// into the program log at verbose level.
using System;
using System.Diagnostics;
using BelsaTra.Utils;

namespace BelsaTra.BaseServices.DebugUtils
{
    public sealed class ScopedTraceNET : IDisposable
    {
        private readonly string name;
        private readonly Stopwatch watch;
        private bool disposed;

        public ScopedTraceNET(string name)
        {
            this.name = name;
            watch = Stopwatch.StartNew();
            Logger.Instance().WriteLog(LogLevels.logVERBOSE, "--> " + name);
        }

        /// <summary>Time spent in the scope so far.</summary>
        public TimeSpan Elapsed
        {
            get { return watch.Elapsed; }
        }

        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            watch.Stop();
            Logger.Instance().WriteLog(LogLevels.logVERBOSE, "<-- " + name + " (" + watch.Elapsed.TotalMilliseconds.ToString("F1") + " ms)");
        }
    }
}
