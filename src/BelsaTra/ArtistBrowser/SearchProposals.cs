/*
 * Enumerates thirteen kinds of search proposal, numbered from zero in declaration order, which
 * puts NoMatchesFound last at 12.
 */
using BelsaTra.Utils;
using Music;

namespace BelsaTra.ArtistBrowser
{
   public enum SearchProposals
    {
        Artist,
        ArtistAlbum,
        Track,
        Compilation,
        ArtistTrack,
        RadioStation,
        Genre,
        FavList,
        Templist,
        TopCharts,
        MyMusic,
        MultipleSelection,
        NoMatchesFound
    }
}
