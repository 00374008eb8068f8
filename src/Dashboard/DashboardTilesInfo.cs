/*
 * Holds how many tiles each dashboard section shows. It starts from fixed defaults, and callers
 * may overwrite any count through the public setters.
 */
using IxroVex;
using ManagedInterfaces;

namespace Dashboard
{
    public class DashboardTilesInfo
    {
        public DashboardTilesInfo()
        {
            // Defaults are four tiles each for broadcast items, artists, compilations and capture
            // buttons, and two each for the two track rows.
            BroadcastItemsTilesCount = 4;
            ArtistsTilesCount = 4;
            ArtistTracksTilesCount = 2;
            TracksForAnyArtistTilesCount = 2;
            CompilationsTilesCount = 4;
            CaptureButtonTilesCount = 4;
        }

        public int BroadcastItemsTilesCount { get; set; }
        public int ArtistsTilesCount { get; set; }
        public int ArtistTracksTilesCount { get; set; }
        public int TracksForAnyArtistTilesCount { get; set; }
        public int CompilationsTilesCount { get; set; }
        public int CaptureButtonTilesCount { get; set; }

        public int getArtistsCount(bool dashboard)
        {
            return ArtistsTilesCount;
        }
    }
}
