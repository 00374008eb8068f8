/*
 * Stores a music-zoom search history entry.
 */
using jData.events;
using BelsaTra.ArtistBrowser;
using BelsaTra.Utils;

namespace IxroVex
{
    public class SearchHistoryItem_MusicZoom : SearchHistoryItem
    {
        public SearchHistoryItem_MusicZoom(SearchProposalItem proposal) : base(proposal, SearchMusic.SearchTabType.MusicZoom)
        {
            // The artist uid is kept only for artist and artist-track proposals; any other
            // proposal leaves ArtistUid null.
            if (proposal is ArtistProposal)
                ArtistUid = (proposal as ArtistProposal).ArtistUid;
            else
                if (proposal is ArtistTrackProposal)
                    ArtistUid = (proposal as ArtistTrackProposal).ArtistUid;
        }

        public string ArtistUid { get; }
    }
}
