namespace IxroVex
{
    /// <summary>
    /// The places of the GUI that show podcast episodes; an episode's shared state lives while at
    /// least one of them shows it.
    /// </summary>
    public enum PodcastItemLocation
    {
        PodcastTab,
        RadioSingleStation,
        Dashboard,
    }
}
