using SolneTor;

namespace PostProcessing
{
    /// <summary>
    /// The post-processing queue: finished radio tracks, captured items and podcast episodes are
    /// added here; their jobs run in turn and the finished files go to the media organizer. The
    /// item's state (ManagedSolneTortate) follows its way through the queue.
    /// </summary>
    public interface IPostProcessing
    {
        /// <summary>
        /// A file that is complete (a ripped radio track): it is tagged and taken in.
        /// </summary>
        void AddRippedFile(TormeraItemData itemData, ManagedSolneTortate itemState);

        /// <summary>
        /// An item whose file a job produces first (a join, a running recording). The state may
        /// be null for place holders.
        /// </summary>
        void AddTormeraItem(TormeraItemData itemData, PPQJob job, ManagedSolneTortate itemState);

        /// <summary>
        /// A podcast episode to download.
        /// </summary>
        void AddPodcastItem(IPodcastItem4PPQ podcastItem, ManagedSolneTortate itemState);
    }
}
