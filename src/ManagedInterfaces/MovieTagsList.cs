using System.Collections.Generic;

namespace ManagedInterfaces
{
    /// <summary>
    /// The movies the movie autotagger found for a search, best match first.
    /// </summary>
    public class MovieTagsList : List<MovieTagsViewModel>
    {
    }
}
