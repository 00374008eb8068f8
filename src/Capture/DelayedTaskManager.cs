/*
 * Counts down to a target time and then runs a callback. Run polls every 100 ms, writing the
 * remaining seconds to a TickBox, until the target passes or Cancel is called. On reaching the
 * target it calls functionToRun, then functionToCompleted, then awaits the optional further task.
 * A cancellation calls functionToCancel instead, unless Cancel was told not to notify. Exceptions
 * thrown anywhere in the work, callbacks included, are swallowed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Capture
{
    public class DelayedTaskManager
    {
        #region Members

        private CancellationToken cancellationToken;
        /// <summary>
        /// Created once and never replaced, so after Cancel this instance stays cancelled and a
        /// later Run ends at once through the cancel path.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        private DateTime targetDateTime;
        private int timeoutInSeconds;
        private Func<bool> functionToRun;
        private Func<bool> functionToCancel;
        private Func<bool> functionToCompleted;
        private bool countDelayInForward;
        TickBox tickBox = new TickBox();
        private DelayedTaskManager furtherTask;
        private bool notifyCancellation = true;
        #endregion

        public DelayedTaskManager(DateTime targetDateTime, int timeoutInSeconds, bool countDelayInForward, Func<bool> functionToRun, Func<bool> functionToCancel = null, Func<bool> functionToCompleted=null, DelayedTaskManager furtherTask = null)
        {
            this.targetDateTime = targetDateTime;
            this.timeoutInSeconds = timeoutInSeconds;
            this.countDelayInForward = countDelayInForward;
            this.functionToRun = functionToRun;
            this.functionToCancel = functionToCancel;
            this.functionToCompleted = functionToCompleted;
            this.furtherTask = furtherTask;
            // The further task reports its countdown into this instance's TickBox, so one display
            // shows both countdowns in turn.
            this.furtherTask?.SetInternalTickBox(this.tickBox);
            this.cancellationToken = cancellationTokenSource.Token;
        }

        public TickBox GetInternalTickBox()
        {
            return tickBox;
        }

        public void SetInternalTickBox(TickBox tickBox)
        {
            this.tickBox = tickBox;
        }

        public async Task Run()
        {
            await StartDelayedTask();
        }

        public void Cancel(bool notifyCancellation = true)
        {
            this.notifyCancellation = notifyCancellation;
            CancelDelayedTask();
        }

        private async Task StartDelayedTask()
        {
            try
            {
                await DoWork();
            }
            catch { }
        }

        private void CancelDelayedTask()
        {
            try
            {
                if (cancellationToken.CanBeCanceled)
                {
                    cancellationTokenSource.Cancel();
                }
            }
            catch
            { }
        }

        private async Task DoWork()
        {

            var deltaTime = 0d;

            while (true)
            {
                deltaTime = GetTimeDifference(DateTime.Now, targetDateTime);
                // A target already in the past ends the loop on the first pass with no tick
                // update. A target 2.5 s ahead gives roughly 25 rounds showing about 2.5, 2.4 and
                // so on. Cancellation is seen only at the next check, up to about 100 ms after
                // Cancel.
                if (cancellationToken.IsCancellationRequested || deltaTime <= 0)
                {
                    break;
                }

                tickBox?.UpdateTick(deltaTime);
                await Task.Delay(100);
            }

            if (cancellationToken.IsCancellationRequested)
            {
                if (notifyCancellation)
                {
                    functionToCancel?.Invoke();
                }
            }
            else
            {
                // The bool results of these callbacks are ignored.
                functionToRun?.Invoke();
                functionToCompleted?.Invoke();
                if (furtherTask != null) await furtherTask.Run();
            }
        }

        private double GetTimeDifference(DateTime current, DateTime target)
        {
            return target.Subtract(current).TotalSeconds;
        }
    }
}
