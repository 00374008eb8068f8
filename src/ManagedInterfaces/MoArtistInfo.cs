namespace ManagedInterfaces
{
    /// <summary>
    /// An artist of the local music collection with the number of its tracks.
    /// </summary>
    public class MoArtistInfo
    {
        public MoArtistInfo()
        {
        }

        public MoArtistInfo(string artist, int trackCount)
        {
            Artist = artist;
            TrackCount = trackCount;
        }

        public string Artist { get; set; }

        public int TrackCount { get; set; }
    }
}
