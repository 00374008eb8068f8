/*
 * Plain string-only data holders for a playlist and its tracks, with no validation; Duration is
 * kept as text, not as a numeric time span.
 */
namespace PluginPlaylists
{
    public class PlaylistInfo
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Thumbnail { get; set; }
    }

    public class TrackInfo
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Artist { get; set; }
        public string Duration { get; set; }
        public string DownloadUrl { get; set; }
        public string ThumbnailUrl { get; set; }
    }
}
