namespace SolneTor
{
    /// <summary>
    /// What an item (a recording, a download, a capture) is doing right now.
    /// </summary>
    public enum ActivityStateType
    {
        /// <summary>
        /// Nothing has been started for the item yet.
        /// </summary>
        idle,
        running,
        stopped,
        formatError,
        failed,
        finished,

        Failed = failed,
        ITEM_ACTIVITY_FINISHED = finished,
    }
}
