/*
 * Movie tag search, plus a bool-returning full tag fetch for a tags view model.
 */
using ManagedInterfaces;

namespace IxroVex
{
    public interface IMovieAutotagger
    {
        MovieTagsList getMovieTags(MOP.MovieAutotaggingSearchInput searchInput);
        bool getFullMovieTags(MovieTagsViewModel tags);
    }
}
