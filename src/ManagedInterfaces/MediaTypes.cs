namespace ManagedInterfaces
{
    /// <summary>
    /// Kind of media a search, wish or fulfilment job is for.
    /// </summary>
    public enum MediaTypes
    {
        Audio = 0,
        Video,
        Karaoke,
        TVSeries,
    }
}
