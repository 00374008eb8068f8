// Replaces BelsaTra.Utils.TaskUtil of the maker's BelsaTra.Utils library: runs work on the thread pool with
// its failure logged under the given name, and runs work that a cancellation abandons at once.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace BelsaTra.Utils
{
    public static class TaskUtil
    {
        /// <summary>Runs the action on the thread pool; a failure is logged with the name and faults the task.</summary>
        public static Task Exec(string name, Action action)
        {
            return Task.Run(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Logger.Instance().WriteLog(LogLevels.logERROR, "Task '" + name + "' failed: " + ex);
                    throw;
                }
            });
        }

        /// <summary>Runs the function on the thread pool; a failure is logged with the name and faults the task.</summary>
        public static Task<T> Exec<T>(string name, Func<T> func)
        {
            return Task.Run(() =>
            {
                try
                {
                    return func();
                }
                catch (Exception ex)
                {
                    Logger.Instance().WriteLog(LogLevels.logERROR, "Task '" + name + "' failed: " + ex);
                    throw;
                }
            });
        }

        /// <summary>
        /// Runs the function on the thread pool. When the token is cancelled the returned task is cancelled at
        /// once, without waiting for the function (whose late result is dropped).
        /// </summary>
        public static async Task<T> RunWithForcedCancellation<T>(Func<T> func, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            var work = Task.Run(func);
            var cancelled = new TaskCompletionSource<bool>();
            using (token.Register(() => cancelled.TrySetResult(true)))
            {
                var first = await Task.WhenAny(work, cancelled.Task).ConfigureAwait(false);
                if (first != work)
                {
                    // observe a late failure so it is not reported as unobserved
                    var ignored = work.ContinueWith(t => { var e = t.Exception; }, TaskContinuationOptions.OnlyOnFaulted);
                    throw new OperationCanceledException(token);
                }
            }
            return await work.ConfigureAwait(false);
        }
    }
}
