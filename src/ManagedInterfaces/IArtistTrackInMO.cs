namespace ManagedInterfaces
{
    /// <summary>
    /// A track (of a search result or wish) that the music organizer marks when the collection
    /// holds it.
    /// </summary>
    public interface IArtistTrackInMO
    {
        string Artist { get; }

        string Title { get; }

        /// <summary>
        /// Set by the music organizer: whether the collection holds the track.
        /// </summary>
        bool IsAvailableInMO { get; set; }
    }
}
