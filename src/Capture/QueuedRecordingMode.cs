using System;
using BelsaTra.Utils;
using ManagedInterfaces;

namespace Capture
{
    /// <summary>
    /// Runs the download queue: while started, records the queued links one after the other. Each
    /// link is handed to the capture data model, and the next one starts when the recording of the
    /// current one stopped (finished, failed or stopped).
    /// </summary>
    public class QueuedRecordingMode : BindableObject
    {
        private readonly Func<QueuedItem, CapturedItem> recordItem;
        private bool isStarted;
        private QueuedItem currentItem;
        private int recordedCount;
        private int failedCount;

        /// <param name="helper">finds the site hints of the queued links</param>
        /// <param name="recordItem">starts recording a link; null when it cannot be recorded</param>
        public QueuedRecordingMode(SiteHintHelper helper, Func<QueuedItem, CapturedItem> recordItem)
        {
            this.recordItem = recordItem;
            Items = new QueuedItemCollection(helper);
        }

        public QueuedItemCollection Items { get; private set; }

        public bool IsStarted
        {
            get { return isStarted; }
            private set { SetAndNotify(ref isStarted, value, "IsStarted"); }
        }

        public QueuedItem CurrentItem
        {
            get { return currentItem; }
            private set { SetAndNotify(ref currentItem, value, "CurrentItem"); }
        }

        public int RecordedCount
        {
            get { return recordedCount; }
            private set { SetAndNotify(ref recordedCount, value, "RecordedCount"); }
        }

        public int FailedCount
        {
            get { return failedCount; }
            private set { SetAndNotify(ref failedCount, value, "FailedCount"); }
        }

        public QueuedItem Add(string url, string title, string portalName)
        {
            var item = QueueRecordingHelper.CreateQueuedItem(url, title, portalName);
            Items.Add(item);
            return item;
        }

        /// <summary>
        /// Starts the queue; false when it is empty or already running.
        /// </summary>
        public bool Start()
        {
            if (IsStarted || Items.Count == 0)
            {
                return false;
            }

            IsStarted = true;
            startNext();
            return true;
        }

        /// <summary>
        /// Stops taking new links; the link being recorded goes on until it ends.
        /// </summary>
        public void Stop()
        {
            IsStarted = false;
        }

        private void startNext()
        {
            while (IsStarted && CurrentItem == null)
            {
                QueuedItem next = null;
                foreach (var queued in Items)
                {
                    if (!queued.IsRecording && !queued.IsScheduled)
                    {
                        next = queued;
                        break;
                    }
                }

                if (next == null)
                {
                    // Everything is recorded: the queue stops by itself.
                    IsStarted = false;
                    return;
                }

                next.IsScheduling = true;
                CapturedItem captured = null;
                try
                {
                    captured = recordItem(next);
                }
                catch (Exception e)
                {
                    Logger.Instance().WriteLog(LogLevels.logERROR, "QueuedRecordingMode: recording " + next.Url + " failed: " + e.Message);
                }

                next.IsScheduling = false;
                if (captured == null)
                {
                    FailedCount++;
                    Items.Remove(next);
                    continue;
                }

                next.IsScheduled = true;
                next.IsRecording = true;
                next.RecordingItem = captured;
                captured.RecordingMode = CaptureVideoRecordingMode.Queued;
                captured.ShouldNotifyDownloadState = true;
                captured.DownloadStopped += onDownloadStopped;
                CurrentItem = next;

                // The engine may have ended the recording already while it was handed over.
                if (captured.IsCompleted || captured.TormeraItem.IsFailed)
                {
                    onDownloadStopped(captured, captured.TormeraItem.IsFailed ? DownloadResult.Failed : DownloadResult.Finished);
                }
            }
        }

        private void onDownloadStopped(CapturedItem item, DownloadResult result)
        {
            item.DownloadStopped -= onDownloadStopped;
            UIDispatcher.BeginInvoke(() =>
            {
                var queued = CurrentItem;
                if (queued == null || queued.RecordingItem != item)
                {
                    return;
                }

                queued.IsRecording = false;
                if (result == DownloadResult.Finished)
                {
                    RecordedCount++;
                    Items.Remove(queued);
                }
                else if (result == DownloadResult.Failed)
                {
                    FailedCount++;
                    Items.Remove(queued);
                }
                else
                {
                    // Stopped by the user: the link stays queued for a later run.
                    queued.Reset();
                    queued.RecordingItem = null;
                    IsStarted = false;
                }

                CurrentItem = null;
                startNext();
            });
        }
    }
}
