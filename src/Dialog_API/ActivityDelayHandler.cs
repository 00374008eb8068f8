using System;

namespace Dialog_API
{
    /// <summary>
    /// Runs an action once IdleTime has passed: NotifyAfterActivity arms it, autoStop disarms it
    /// after the first run.
    /// </summary>
    public class ActivityDelayHandler
    {
        private System.Windows.Threading.DispatcherTimer timer;
        private Action action;
        private bool autoStop;

        public TimeSpan IdleTime { get; } = TimeSpan.FromSeconds(30);
        public bool isInited { get; private set; }

        /// <summary>Creates the idle timer on the UI dispatcher.</summary>
        public ActivityDelayHandler()
        {
            timer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Normal, BelsaTra.Utils.UIDispatcher.Dispatcher);
            timer.Tick += (s, e) =>
            {
                if (autoStop)
                {
                    timer.Stop();
                }
                action?.Invoke();
            };
            isInited = true;
        }

        public void NotifyAfterActivity(Action actionToTake, bool autoStopTimer)
        {
            action = actionToTake;
            autoStop = autoStopTimer;
            timer.Interval = IdleTime;
            timer.Stop();
            timer.Start();
        }

        public void StopNotifyingAfterActivity()
        {
            timer.Stop();
            action = null;
        }
    }
}
