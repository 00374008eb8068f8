using GlobalPlayer;

namespace IxroVex
{
    /// <summary>
    /// Display data of a local track shown on the dashboard; keyed by the file path.
    /// </summary>
    public class GlobalTrackItemDisplayData : LivingItemDisplayData
    {
        private GlobalTrackItemDisplayData(string filePath)
            : base(filePath, "dashboard", filePath, string.Empty)
        {
            FilePath = filePath;
        }

        public string FilePath { get; private set; }

        /// <summary>
        /// Builds the display data of a local dashboard track (one with a file).
        /// </summary>
        public static GlobalTrackItemDisplayData createGlobalTrackItemDisplayData(Dashboard.GlobalTrackItem item)
        {
            var file = item.OwnTrack;
            var data = new GlobalTrackItemDisplayData(file.Path)
            {
                Artist = item.Artist,
                Album = item.Album,
                Title = item.Title,
                Headline = item.Artist + " - " + item.Title,
                PlayerDisplayName = item.Artist + " - " + item.Title,
                PrimaryPicturePath = string.IsNullOrEmpty(file.CoverPath) ? null : file.CoverPath,
            };
            data.IsVideo = !file.IsMusic && item.IsMae;
            data.setAttachedTabPlayingItem(item);
            return data;
        }
    }
}
