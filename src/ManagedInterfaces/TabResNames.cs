namespace ManagedInterfaces
{
    /// <summary>
    /// Resource names of the tab buttons' captions and icons; the enum name is the resource key
    /// suffix.
    /// </summary>
    public enum TabResNames
    {
        dashboard = 0,
        radio,
        search,
        wishes,
        tv,
        podcasts,
        music_television,
        capture_audio,
        capture_video,
        capture_youtube,
        youtube_music,
        convert,
        dvdrip,
        music,
        movies_entertainment,
        media_files,
        playlist,
    }
}
