/*
 * Keeps three counts of captured items for the status line and recomputes all of them from one
 * item sequence whenever Update is called. Each count has a private setter that raises change
 * notifications, so bound views refresh, and IsRecording is derived from the recording count
 * rather than stored.
 */
using System.Collections.Generic;
using System.Linq;
using ManagedInterfaces;

namespace Capture
{
    /// <summary>
    /// Counts the recording, recorded and failed items of a data model for the status line.
    /// </summary>
    public class CaptureStatusDataModel : BindableObject, ICaptureStatusDataModel
    {
        private int recordingItemsCount;
        private int recordedItemsCount;
        private int failedItemsCount;

        public int RecordingItemsCount
        {
            get { return recordingItemsCount; }
            // Also names IsRecording, because that property has no setter of its own and only
            // changes through this field.
            private set { SetAndNotify(ref recordingItemsCount, value, "RecordingItemsCount", "IsRecording"); }
        }

        public int RecordedItemsCount
        {
            get { return recordedItemsCount; }
            private set { SetAndNotify(ref recordedItemsCount, value, "RecordedItemsCount"); }
        }

        public int FailedItemsCount
        {
            get { return failedItemsCount; }
            private set { SetAndNotify(ref failedItemsCount, value, "FailedItemsCount"); }
        }

        public bool IsRecording
        {
            get { return recordingItemsCount > 0; }
        }

        /// <summary>
        /// Counts the given items again.
        /// </summary>
        public void Update(IEnumerable<CapturedItem> items)
        {
            // Materialized once because the sequence is counted three times. Example: one
            // recording item, one completed item and one completed failed item give counts 1, 1
            // and 1; the failed count does not look at completion.
            var list = items.ToList();
            RecordingItemsCount = list.Count(i => i.IsRecording);
            RecordedItemsCount = list.Count(i => i.IsCompleted && !i.TormeraItem.IsFailed);
            FailedItemsCount = list.Count(i => i.TormeraItem.IsFailed);
        }
    }
}
