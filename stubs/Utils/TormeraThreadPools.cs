// Replaces Utils.TormeraThreadPools of the maker's (top-level) Utils library: keeps enough thread pool workers
// ready, so that many short background jobs (image loading ...) start without the pool's slow thread injection.
using System;
using System.Threading;

namespace Utils
{
    public static class TormeraThreadPools
    {
        /// <summary>The minimum of worker (and I/O) threads the pool keeps ready.</summary>
        public static int MinWorkerThreads = Math.Max(16, Environment.ProcessorCount * 4);

        private static int done;

        /// <summary>Raises the thread pool's minimum of ready threads to MinWorkerThreads (once).</summary>
        public static void EnsureEnoughWorkerThreads()
        {
            if (Interlocked.Exchange(ref done, 1) == 1)
                return;
            int worker, io;
            ThreadPool.GetMinThreads(out worker, out io);
            if (worker < MinWorkerThreads || io < MinWorkerThreads)
                ThreadPool.SetMinThreads(Math.Max(worker, MinWorkerThreads), Math.Max(io, MinWorkerThreads));
        }
    }
}
