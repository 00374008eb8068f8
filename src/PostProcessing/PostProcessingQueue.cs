using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using IxroVex;
using SolneTor;

namespace PostProcessing
{
    /// <summary>
    /// The post-processing queue the kernel creates and hands out through
    /// ITormeraInterfaces.getPostProcessing. Items are worked through in the order they were
    /// added: a job runs (at most MaxActiveJobs at a time), its result is written into the item,
    /// and the finished file is taken into the media organizer. The item's state tells the GUI
    /// where it is; the GUI's actions (stop, resume, cancel, abort) come back through the state.
    /// </summary>
    public class PostProcessingQueue : IPostProcessing, IDisposable
    {
        private static log4net.ILog logger = log4net.LogManager.GetLogger("PPQ");

        private class Entry
        {
            public TormeraItemData Data;
            public PPQJob Job;
            public ManagedSolneTortate State;
            public PPQGuiItem GuiItem;
            public bool Started;
            public bool Stopped;
        }

        private readonly object syncObject = new object();
        private readonly List<Entry> entries = new List<Entry>();
        private Timer timer;
        private int processing;

        /// <summary>
        /// The queue polls its jobs at this interval once Start was called.
        /// </summary>
        public const int PollIntervalMilliseconds = 500;

        public PostProcessingQueue()
        {
            PodcastFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), "Podcasts");
        }

        /// <summary>
        /// Where podcast episodes are downloaded to.
        /// </summary>
        public string PodcastFolder { get; set; }

        /// <summary>
        /// Gives the download URL of a podcast episode (by its UID); the kernel sets it to the
        /// server's answer.
        /// </summary>
        public Func<string, string> PodcastDownloadUrlResolver { get; set; }

        /// <summary>
        /// Takes a finished file into the media organizer and returns its id there. Without it
        /// the file path stands for the id.
        /// </summary>
        public Func<TormeraItemData, string> TakeIntoMediaOrganizer { get; set; }

        /// <summary>
        /// The number of jobs that may run at once (the download limit of the settings).
        /// </summary>
        public int MaxActiveJobs
        {
            get
            {
                int limit = ManagedConfig.PostProcessingConfig.Instance.MaxDownloadLimit;
                return limit > 0 ? limit : 1;
            }
        }

        public int Count
        {
            get { lock (syncObject) return entries.Count; }
        }

        /// <summary>
        /// Starts polling the jobs in the background (done by the first item added).
        /// </summary>
        public void Start()
        {
            lock (syncObject)
            {
                if (timer == null)
                    timer = new Timer(_ => processQueue(), null, PollIntervalMilliseconds, PollIntervalMilliseconds);
            }
        }

        public void Dispose()
        {
            var t = timer;
            timer = null;
            if (t != null)
                t.Dispose();
        }

        #region IPostProcessing

        public void AddRippedFile(TormeraItemData itemData, ManagedSolneTortate itemState)
        {
            add(itemData, null, itemState ?? new ManagedSolneTortate(), ProcessingStateType.streamRecordingComplete);
        }

        public void AddTormeraItem(TormeraItemData itemData, PPQJob job, ManagedSolneTortate itemState)
        {
            add(itemData, job, itemState, ProcessingStateType.queued);
        }

        public void AddPodcastItem(IPodcastItem4PPQ podcastItem, ManagedSolneTortate itemState)
        {
            var data = new TormeraItemData(SourceType.Podcast) { DescriptionInPPQ = podcastItem.getDescription() };
            var job = new PodcastDownloadJob(podcastItem, PodcastDownloadUrlResolver, PodcastFolder);
            add(data, job, itemState, ProcessingStateType.queued);
        }

        #endregion

        private void add(TormeraItemData itemData, PPQJob job, ManagedSolneTortate itemState, ProcessingStateType firstState)
        {
            var entry = new Entry { Data = itemData, Job = job, State = itemState };
            entry.GuiItem = new PPQGuiItem(itemData, itemState, IntPtr.Zero);

            lock (syncObject)
            {
                entries.Add(entry);
            }
            logger.Info("queued: " + itemData.DescriptionInPPQ);

            if (itemState != null)
            {
                itemState.ActionRequested += onActionRequested;
                itemState.setActivityState(ActivityStateType.idle);
                itemState.setProcessingState(firstState);
            }
            PPQDataModel.Instance.AddItemsToGui(new List<PPQGuiItem> { entry.GuiItem });

            // The queue works as soon as it has items.
            Start();
        }

        /// <summary>
        /// One round: starts the jobs whose turn it is, reads their states and finishes the
        /// entries that are done. The timer calls it; a round that is still running is not
        /// entered a second time.
        /// </summary>
        public void processQueue()
        {
            if (Interlocked.Exchange(ref processing, 1) == 1)
                return;
            try
            {
                List<Entry> snapshot;
                lock (syncObject)
                {
                    snapshot = new List<Entry>(entries);
                }

                // Place holders of work the engine does elsewhere (a track still being recorded)
                // take no turn: they are only watched until they end.
                int active = snapshot.Count(e => e.Started && !e.Stopped && !isPlaceHolder(e));
                foreach (var entry in snapshot)
                {
                    if (entry.Stopped)
                        continue;

                    if (entry.Job == null)
                    {
                        // A complete file needs no job.
                        finish(entry, true);
                        continue;
                    }

                    if (!entry.Started && isPlaceHolder(entry))
                    {
                        entry.Started = true;
                    }
                    else if (!entry.Started)
                    {
                        if (active >= MaxActiveJobs)
                            continue;
                        entry.Started = true;
                        active++;
                        if (entry.State != null)
                        {
                            entry.State.setActivityState(ActivityStateType.running);
                            entry.State.setProcessingState(entry.Data.Source == SourceType.Podcast
                                ? ProcessingStateType.downloading : ProcessingStateType.processing);
                        }
                        if (!entry.Job.startJob() && isFinalFailure(entry.Job.getState()))
                        {
                            finish(entry, false);
                            active--;
                            continue;
                        }
                    }

                    var info = new PPQJobProgressInfo();
                    entry.Job.getJobProgress(info);

                    switch (entry.Job.getState())
                    {
                        case JobStateType.JobStateFinishedSuccessful:
                            entry.Job.writeJobResultTo(entry.Data);
                            finish(entry, true);
                            if (!isPlaceHolder(entry)) active--;
                            break;
                        case JobStateType.JobStateFinishedUnsuccessful:
                        case JobStateType.JobStateCancelled:
                            finish(entry, false);
                            if (!isPlaceHolder(entry)) active--;
                            break;
                        case JobStateType.JobStateFilteredOut:
                            filteredOut(entry);
                            if (!isPlaceHolder(entry)) active--;
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error("post-processing round failed", e);
            }
            finally
            {
                Interlocked.Exchange(ref processing, 0);
            }
        }

        private static bool isPlaceHolder(Entry entry)
        {
            return entry.Job != null && entry.Job.NoActionsAllowedInPpqGui();
        }

        private static bool isFinalFailure(JobStateType state)
        {
            return state == JobStateType.JobStateFinishedUnsuccessful || state == JobStateType.JobStateCancelled
                || state == JobStateType.JobStateQueued;
        }

        private void remove(Entry entry)
        {
            lock (syncObject)
            {
                if (!entries.Remove(entry))
                    return;
            }
            if (entry.State != null)
                entry.State.ActionRequested -= onActionRequested;
            if (entry.Job != null)
                entry.Job.releaseJob();
            PPQDataModel.Instance.RemoveItemsFromGui(new List<PPQGuiItem> { entry.GuiItem });
        }

        /// <summary>
        /// A successful item is taken into the media organizer; a failed one stays marked failed.
        /// </summary>
        private void finish(Entry entry, bool success)
        {
            remove(entry);
            var state = entry.State;
            if (success)
            {
                logger.Info("done: " + entry.Data.DescriptionInPPQ + " -> " + entry.Data.currentFilePath);
                if (state != null)
                {
                    state.setProcessingState(ProcessingStateType.processingFinished);
                    string id = TakeIntoMediaOrganizer != null ? TakeIntoMediaOrganizer(entry.Data) : entry.Data.currentFilePath;
                    state.setInMO(id);
                }
            }
            else
            {
                logger.Info("failed: " + entry.Data.DescriptionInPPQ);
                if (state != null)
                {
                    state.setProcessingState(ProcessingStateType.failed);
                    state.setActivityState(ActivityStateType.failed);
                }
                PPQDataModel.Instance.HasFailedItems = true;
            }
        }

        private void filteredOut(Entry entry)
        {
            remove(entry);
            PPQCountersAndStatus.Instance.FilteredCounter++;
            if (entry.State != null)
            {
                entry.State.setProcessingState(ProcessingStateType.NO_PROCESSING);
                entry.State.setActivityState(ActivityStateType.ITEM_ACTIVITY_FINISHED);
            }
        }

        private Entry find(ManagedSolneTortate state)
        {
            lock (syncObject)
            {
                return entries.FirstOrDefault(e => e.State == state);
            }
        }

        /// <summary>
        /// Stop halts the job and keeps the item; resume puts it back in turn; cancel and abort
        /// drop it.
        /// </summary>
        private void onActionRequested(ManagedSolneTortate state, ManagedSolneTortate.Action action)
        {
            var entry = find(state);
            if (entry == null)
                return;

            switch (action)
            {
                case ManagedSolneTortate.Action.Stop:
                    if (entry.Job != null && entry.Started && entry.Job.NoActionsAllowedInPpqGui() == false)
                        entry.Job.stopJob();
                    entry.Stopped = true;
                    entry.Started = false;
                    state.setActivityState(ActivityStateType.stopped);
                    break;

                case ManagedSolneTortate.Action.Resume:
                case ManagedSolneTortate.Action.Retry:
                    entry.Stopped = false;
                    entry.Started = false;
                    state.setActivityState(ActivityStateType.idle);
                    state.setProcessingState(ProcessingStateType.queued);
                    break;

                case ManagedSolneTortate.Action.Cancel:
                case ManagedSolneTortate.Action.ActionAbort:
                    if (entry.Job != null && entry.Started)
                        entry.Job.stopJob();
                    remove(entry);
                    state.setProcessingState(ProcessingStateType.NO_PROCESSING);
                    state.setActivityState(ActivityStateType.ITEM_ACTIVITY_FINISHED);
                    break;
            }
        }
    }
}
