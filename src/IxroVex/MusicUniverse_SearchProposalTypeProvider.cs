using SearchMusic;

namespace IxroVex
{
    /// <summary>
    /// Tells the Music Universe search box which proposal kinds to ask for: the artists, tracks and
    /// genres the map holds. Kinds the debug panel hides can be switched off.
    /// </summary>
    public class MusicUniverse_SearchProposalTypeProvider
    {
        public bool WithArtists { get; set; } = true;
        public bool WithTracks { get; set; } = true;
        public bool WithGenres { get; set; } = true;

        public Proposals RequestTypes
        {
            get
            {
                Proposals types = Proposals.None;
                if (WithArtists) types |= Proposals.Artists;
                if (WithTracks) types |= Proposals.Tracks;
                if (WithGenres) types |= Proposals.Genres;
                return types;
            }
        }
    }
}
