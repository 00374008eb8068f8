/*
 * Records a top artists history entry that carries a genre next to the search proposal; the
 * display text, whether the entry can be applied and the sameness check all take the genre into
 * account besides the base entry.
 */
using BelsaTra.ArtistBrowser;
using SearchMusic;

namespace IxroVex
{
    /// <summary>
    /// A history entry of the top artists tab: the genre whose top artists were listed and the
    /// artist proposal selected there (either may be null).
    /// </summary>
    public class SearchHistoryItem_TopArtists : SearchHistoryItem
    {
        public SearchHistoryItem_TopArtists(GenreItem genre, SearchProposalItem proposal)
            : base(proposal, SearchTabType.TopArtists)
        {
            Genre = genre;
        }

        public GenreItem Genre { get; private set; }

        public override string DisplayText
        {
            get
            {
                string genre = Genre?.GenreDisplayName ?? string.Empty;
                string proposal = base.DisplayText;
                // Genre "Rock" with proposal "X" gives "Rock: X"; an empty proposal shows only the
                // genre, an empty genre only the proposal.
                return string.IsNullOrEmpty(proposal) ? genre : (string.IsNullOrEmpty(genre) ? proposal : genre + ": " + proposal);
            }
        }

        public override bool CanApplyHistoryItem
        {
            // An entry with only a genre can still be applied, because restoring it sets the top
            // artists genre.
            get { return Genre != null || base.CanApplyHistoryItem; }
        }

        public override bool isSameHistoryItem(SearchHistoryItem other)
        {
            var topArtists = other as SearchHistoryItem_TopArtists;
            if (topArtists == null)
                return false;
            // Two null genres count as the same; otherwise genres match by GenreUID, not by
            // reference.
            bool sameGenre = Genre == null ? topArtists.Genre == null : (topArtists.Genre != null && Genre.GenreUID == topArtists.Genre.GenreUID);
            return sameGenre && base.isSameHistoryItem(other);
        }
    }
}
