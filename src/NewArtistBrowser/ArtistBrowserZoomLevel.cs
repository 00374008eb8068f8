/*
 * Three zoom steps for the artist browser, from Minimum to Maximum.
 */
namespace NewArtistBrowser
{
    public enum ArtistBrowserZoomLevel
    {
        Minimum,
        Middle,
        Maximum
    }
}
