/*
 * Runs an adaptive-stream join as a post-processing queue job. startJob hands the capture item to
 * the joiner. getJobProgress is polled to report progress, and it moves the job to a finished
 * state once the join is ready. writeJobResultTo then copies the joined file path into the item
 * data. The state becomes finished only inside getJobProgress, so the job must be polled.
 */
using ManagedInterfaces;
using Dialog_API;
using CaptureCore;
using PostProcessing;

namespace IxroVex
{
    public class AdaptiveStreamJoining_PPQJob : PPQJob
    {
        /// <summary>
        /// Format string with {0} as the progress value; while it stays empty, the status text is
        /// empty too.
        /// </summary>
        public static string DisplayFormat = string.Empty;

        private JobStateType jobState;
        private IAdaptiveStreamingJoiner joiner;
        private CaptureCoreTormeraItemBase captureCoreItem;

        public AdaptiveStreamJoining_PPQJob(IAdaptiveStreamingJoiner joiner, CaptureCoreTormeraItemBase item)
            : base()
        {
            this.joiner = joiner;
            this.captureCoreItem = item;
        }

        public override JobStateType getState()
        {
            return jobState;
        }

        public override void writeJobResultTo(SolneTor.TormeraItemData itemData)
        {
            itemData.currentFilePath = joiner.getCurrentJoinResult().FilePath;
        }

        public override bool startJob()
        {
            bool result = joiner.startJoin(captureCoreItem);
            // The state is set to active after startJoin returns, whatever that call reported.
            jobState = JobStateType.JobStateActive;
            return result;
        }

        public override bool stopJob()
        {
            // The state is marked cancelled before the join is told to stop.
            jobState = JobStateType.JobStateCancelled;
            joiner.stopCurrentJoin();
            return true;
        }

        public override void releaseJob()
        {
        }

        public override void getJobProgress(PPQJobProgressInfo info)
        {
            // Once the join is ready, the progress info is left untouched and only the state moves
            // to finished, success or failure taken from the join result.
            if (joiner.isCurrentJoinReady())
            {
                bool success = joiner.getCurrentJoinResult().IsSuccessful;
                jobState = success ? JobStateType.JobStateFinishedSuccessful : JobStateType.JobStateFinishedUnsuccessful;
            }
            else
            {
                int progress = joiner.getJoinProgress();

                // For example, with a format of "Joining {0}%" and progress 40, the status text
                // becomes "Joining 40%".
                info.statusText = string.Format(DisplayFormat, progress);
                info.progress = progress;
            }
        }
    }
}
