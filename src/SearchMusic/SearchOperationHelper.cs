/*
 * Decides from the search proposal type whether result tracks may be laid out on two lines.
 */
using BelsaTra.ArtistBrowser;

namespace SearchMusic
{
    public static class SearchOperationHelper
    {
        #region Public methods

        public static bool CanTracksBeDisplayedOnTwoLines(SearchProposals searchProposalType)
        {
            // Artist, track and artist-track proposals all force one line; any other value,
            // including unlisted enum members, falls to true.
            return searchProposalType switch
            {
                SearchProposals.Artist      => false,
                SearchProposals.Track       => false,
                SearchProposals.ArtistTrack => false,
                _                           => true
            };
        }

        #endregion Public methods
    }
}
