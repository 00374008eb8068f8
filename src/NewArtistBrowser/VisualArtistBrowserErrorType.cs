/*
 * Error states of the visual artist browser; None is zero and so the default.
 */
namespace NewArtistBrowser
{
    public enum VisualArtistBrowserErrorType
    {
        None,
        UnknownArtist,
        ServerError,
        Initializing,
        SearchFilterUnknownArtist,
        AllArtistsFiltered
    }
}
