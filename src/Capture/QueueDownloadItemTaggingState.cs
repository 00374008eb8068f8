namespace Capture
{
    /// <summary>
    /// Queue download item tagging state
    /// </summary>
    public enum QueueDownloadItemTaggingState
    {
        /// <summary>
        /// Not started
        /// </summary>
        NotStarted,
        /// <summary>
        /// Started
        /// </summary>
        Started,
        /// <summary>
        /// Finished
        /// </summary>
        Finished,
        /// <summary>
        /// Stopped
        /// </summary>
        Stopped
    }
}
