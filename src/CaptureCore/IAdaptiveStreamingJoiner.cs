namespace CaptureCore
{
    /// <summary>
    /// Joins the downloaded parts of an adaptive stream (e.g. DASH/HLS segments) into one file, one
    /// item at a time.
    /// </summary>
    public interface IAdaptiveStreamingJoiner
    {
        /// <summary>Starts joining the item's parts; false when it cannot start.</summary>
        bool startJoin(CaptureCoreTormeraItemBase item);
        void stopCurrentJoin();
        bool isCurrentJoinReady();
        /// <summary>Progress of the current join, 0..100.</summary>
        int getJoinProgress();
        AdaptiveStreamingJoinResult getCurrentJoinResult();
    }
}
