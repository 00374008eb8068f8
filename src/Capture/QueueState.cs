namespace Capture
{
    /// <summary>
    /// Queue state
    /// </summary>
    public enum QueueState
    {
        /// <summary>
        /// STOPPED is the default value, so a new queue starts out stopped.
        /// </summary>
        STOPPED,
        PAUSED,
        WORKING,
    }
}
