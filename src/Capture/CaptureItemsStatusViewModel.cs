/*
 * Holds bindable counts of recorded, queued and failed items, plus an ActionMessenger for
 * in-progress action text. The setters raise change notifications through SetAndNotify and do no
 * validation, so callers set each count directly.
 */
using ManagedInterfaces;

namespace Capture
{
    public class CaptureItemsStatusViewModel : BindableObject
    {
        #region Queued

        public int RecordedItemsCount
        {
            get => recordedItemsCount;
            set => SetAndNotify(ref recordedItemsCount, value, nameof(RecordedItemsCount));
        }

        public int QueuedItemsCount
        {
            get => queuedItemsCount;
            set => SetAndNotify(ref queuedItemsCount, value, nameof(QueuedItemsCount));
        }

        public int FailedItemsCount
        {
            get => failedItemsCount;
            set => SetAndNotify(ref failedItemsCount, value, nameof(FailedItemsCount));
        }

        private int recordedItemsCount;
        private int queuedItemsCount;
        private int failedItemsCount;

        #endregion

        /// <summary>
        /// Created once per view model and never replaced, so bindings to it stay valid.
        /// </summary>
        public ActionMessenger ActionMessenger { get; } = new ActionMessenger();

        public CaptureItemsStatusViewModel() { }
    }
}
