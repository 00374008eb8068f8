// Replaces BelsaTra.BaseServicesNet.StartupTaskManager of the maker's BaseServicesNet library: keeps the background
// tasks started during program start (e.g. the first login), logs their failures and lets later start steps wait
// for them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BelsaTra.Utils;

namespace BelsaTra.BaseServicesNet
{
    public class StartupTaskManager
    {
        public static StartupTaskManager Instance { get; } = new StartupTaskManager();

        private readonly object sync = new object();
        private readonly List<Task> tasks = new List<Task>();

        private StartupTaskManager()
        {
        }

        /// <summary>Adds a running start task.</summary>
        public void Register(Task task)
        {
            if (task == null)
                return;
            lock (sync)
            {
                tasks.Add(task);
            }
            task.ContinueWith(t =>
            {
                var ex = t.Exception != null ? t.Exception.GetBaseException() : null;
                Logger.Instance().WriteLog(LogLevels.logERROR, "StartupTaskManager: a start task failed: " + ex);
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>The start tasks registered so far.</summary>
        public IList<Task> Tasks
        {
            get
            {
                lock (sync)
                {
                    return tasks.ToList();
                }
            }
        }

        /// <summary>A task that ends when all start tasks registered so far have ended (failed ones included).</summary>
        public Task WhenAll()
        {
            var current = Tasks;
            return Task.WhenAll(current.Select(t => t.ContinueWith(_ => { }, TaskContinuationOptions.ExecuteSynchronously)));
        }

        /// <summary>Waits for the start tasks at most the timeout; false when some are still running.</summary>
        public bool WaitAll(TimeSpan timeout)
        {
            return WhenAll().Wait(timeout);
        }
    }
}
