namespace PostProcessing
{
    /// <summary>
    /// A job of the post-processing queue (a join, a download, a place holder of a running
    /// recording). The queue starts it when its turn comes, polls getJobProgress and getState, and
    /// after a successful end lets it write its result (the new file) into the item's data.
    /// </summary>
    public abstract class PPQJob
    {
        protected PPQJob()
        {
        }

        public abstract JobStateType getState();

        /// <summary>
        /// Returns false when the job could not be started.
        /// </summary>
        public virtual bool startJob()
        {
            return true;
        }

        /// <summary>
        /// Asks the job to stop; returns whether it will.
        /// </summary>
        public virtual bool stopJob()
        {
            return true;
        }

        /// <summary>
        /// Called once when the queue drops the job.
        /// </summary>
        public virtual void releaseJob()
        {
        }

        public virtual void getJobProgress(PPQJobProgressInfo info)
        {
        }

        /// <summary>
        /// After a successful end: the job's result (new file path, tags) goes into the item.
        /// </summary>
        public virtual void writeJobResultTo(SolneTor.TormeraItemData itemData)
        {
        }

        /// <summary>
        /// True for jobs the user can neither stop nor remove in the queue list.
        /// </summary>
        public virtual bool NoActionsAllowedInPpqGui()
        {
            return false;
        }
    }
}
