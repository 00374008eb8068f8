namespace Capture
{
    /// <summary>
    /// Queue job state
    /// </summary>
    public enum DownloadQueueJobState
    {
        /// <summary>
        /// STARTED
        /// </summary>
        Started,
        /// <summary>
        /// FINISHED
        /// </summary>
        Finished,
        /// <summary>
        /// STOPPED
        /// </summary>
        Stopped,
    }
}
