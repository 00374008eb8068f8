namespace ManagedInterfaces
{
    /// <summary>
    /// A media file of the music organizer that is being copied or downloaded (e.g. from a second
    /// device) while it is played; the player reads the part that is already there.
    /// </summary>
    public interface IMoFileSynchronizer
    {
        /// <summary>
        /// Local path the file is written to.
        /// </summary>
        string LocalFilePath { get; }

        long TotalBytes { get; }

        long AvailableBytes { get; }

        bool IsCompleted { get; }
    }
}
