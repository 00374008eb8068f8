namespace PostProcessing
{
    /// <summary>
    /// State of a job in the post-processing queue.
    /// </summary>
    public enum JobStateType
    {
        /// <summary>
        /// Waiting for its turn; the default.
        /// </summary>
        JobStateQueued,
        JobStateActive,
        JobStateCancelled,
        JobStateFinishedSuccessful,
        JobStateFinishedUnsuccessful,

        /// <summary>
        /// Finished, but the result was filtered out (for instance a radio track that does not
        /// match the user's filters); it is not taken into the media organizer.
        /// </summary>
        JobStateFilteredOut,

        queued = JobStateQueued,
        finished = JobStateFinishedSuccessful,
        third_rdy = JobStateFilteredOut,
    }
}
