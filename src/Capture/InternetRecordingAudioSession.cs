/*
 * Internet-recording audio session that marks items IsDelayed a short time after their stream
 * ends. Destroyed, finished and stopped streams put their item into an ageing collection with a
 * 3-second limit. When an item ages out, it is flagged on the UI dispatcher. If a stream is
 * removed before that happens, its item leaves the collection and is never flagged. LastItem
 * follows the most recently created stream and is cleared at every start.
 */
using BelsaTra.Utils;

namespace Capture
{
    public class InternetRecordingAudioSession : AudioSession
    {
        private CapturedItem lastItem;
        private const int DelayedRemovalTimeSec = 3;
        private AgeingCapturedItemCollection _delayedRemovalItems;

        public InternetRecordingAudioSession(ICaptureDataModel dataModel) : base(dataModel, CaptureSessionMethod.InternetRecordingAudio, 0)
        {
            _delayedRemovalItems = new AgeingCapturedItemCollection(DelayedRemovalTimeSec);
            // The collection raises this handler on its timer tick, one call for each aged item.
            _delayedRemovalItems.ItemRemoved += DelayedRemoveItem;
        }

        public override bool startCaptureSession(CaptureSessionInfo sessionInfo, bool runConfigurationWizard = false)
        {
            // LastItem is cleared before the base start, so a new session does not show the
            // previous session's stream.
            LastItem = null;
            return base.startCaptureSession(sessionInfo, runConfigurationWizard);
        }

        public override void sessionFinished()
        {
            // Cleanup stops the timer and drops pending items without flagging them, and this
            // happens before the base finish.
            _delayedRemovalItems.Cleanup();
            base.sessionFinished();
        }

        protected void DelayedRemoveItem(CapturedItem item)
        {
            // BeginInvoke only queues the change, so IsDelayed is set later on the UI thread and
            // not inside the timer callback.
            UIDispatcher.BeginInvoke(() =>
                {
                    item.IsDelayed = true;
                });
        }

        public override void OnStreamCreated(CapturedItem item)
        {
            base.OnStreamCreated(item);
            LastItem = item;
        }

        public override void OnStreamDestroyed(CapturedItem item)
        {
            base.OnStreamDestroyed(item);
            // The collection ignores an item that is already pending, so a stream that is both
            // destroyed and finished keeps its first 3-second countdown.
            _delayedRemovalItems.Add(item);
        }

        public override void OnStreamStarted(CapturedItem item)
        {
            base.OnStreamStarted(item);
        }

        public override void OnStreamFinished(CapturedItem item)
        {
            base.OnStreamFinished(item);
            _delayedRemovalItems.Add(item);
        }

        public override void OnStreamStopped(CapturedItem item)
        {
            base.OnStreamStopped(item);
            _delayedRemovalItems.Add(item);
        }

        public override void OnStreamRemoved(CapturedItem item)
        {
            base.OnStreamRemoved(item);
            // Removing the item here cancels its pending delay.
            _delayedRemovalItems.Remove(item);
        }

        public CapturedItem LastItem
        {
            get { return lastItem; }
            set
            {
                SetAndNotify(ref lastItem, value, "LastItem");
            }
        }


    }
}
