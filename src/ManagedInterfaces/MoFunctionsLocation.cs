namespace ManagedInterfaces
{
    /// <summary>
    /// Where the music organizer's functions (tags menu) were opened from.
    /// </summary>
    public enum MoFunctionsLocation
    {
        MusicTab = 0,
        MoviesTab,
        MediaFilesTab,
        PlaylistTab,
        Dashboard,
    }
}
