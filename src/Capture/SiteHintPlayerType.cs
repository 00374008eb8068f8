namespace Capture
{
    /// <summary>
    /// Where a site plays its media: in a browser or in a player application.
    /// </summary>
    public enum SiteHintPlayerType
    {
        None = 0,
        Browser,
        PlayerApp,
    }
}
