namespace SolneTor
{
    /// <summary>
    /// How far an item has come through the post-processing queue, from the raw recording to the
    /// file in the media organizer.
    /// </summary>
    public enum ProcessingStateType
    {
        /// <summary>
        /// The item has not been queued.
        /// </summary>
        idle,
        queued,
        downloading,
        streamRecordingComplete,
        downloadComplete,
        processing,
        processingFinished,
        recorded,
        failed,

        NO_PROCESSING = idle,
    }
}
