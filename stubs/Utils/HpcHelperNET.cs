// Replaces Utils.HpcHelperNET of the maker's (top-level) Utils library: a high performance counter for a scope
// (`using (new HpcHelperNET("name")) {...}`); on Dispose the time taken is written into the program log
// (verbose level).
using System;
using System.Diagnostics;
using BelsaTra.Utils;

namespace Utils
{
    public sealed class HpcHelperNET : IDisposable
    {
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
            Logger.Instance().WriteLog(LogLevels.logVERBOSE, "HPC " + name + ": " + watch.Elapsed.TotalMilliseconds.ToString("F3") + " ms");
        }
    }
}
