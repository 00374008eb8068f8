/*
 * Callback contract that delivers similar artists together with the artist data they belong to.
 */
using System.Collections.Generic;

namespace NewArtistBrowser
{
    public interface ISimilarArtistsReceiver
    {
        void onSimilarArtistsReceived(ArtistData artistData, List<SimilarArtist> similarArtists);
    }
}
