// Replaces BelsaTra.Utils.DelayHelper of the maker's BelsaTra.Utils library: runs an action on the UI thread after
// a delay. Calls for the same action while it is still waiting restart the wait, so a burst of calls
// (e.g. one per collection change) runs the action once.
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace BelsaTra.Utils
{
    public static class DelayHelper
    {
        private static readonly object sync = new object();
        private static readonly Dictionary<Delegate, DispatcherTimer> pending = new Dictionary<Delegate, DispatcherTimer>();

        public static void Delay(int milliseconds, Action action)
        {
            if (action == null)
                throw new ArgumentNullException("action");
            UIDispatcher.BeginInvokeIfNecessary(() =>
            {
                DispatcherTimer timer;
                lock (sync)
                {
                    if (!pending.TryGetValue(action, out timer))
                    {
                        timer = new DispatcherTimer(DispatcherPriority.Normal, UIDispatcher.Dispatcher);
                        timer.Tick += (s, e) =>
                        {
                            timer.Stop();
                            lock (sync)
                            {
                                pending.Remove(action);
                            }
                            try
                            {
                                action();
                            }
                            catch (Exception ex)
                            {
                                Logger.Instance().WriteLog(LogLevels.logERROR, "DelayHelper: delayed action failed: " + ex);
                            }
                        };
                        pending[action] = timer;
                    }
                }
                timer.Stop();
                timer.Interval = TimeSpan.FromMilliseconds(Math.Max(0, milliseconds));
                timer.Start();
            });
        }
    }
}
