namespace ManagedInterfaces
{
    /// <summary>
    /// The main window's tabs. The BUTTON_* names are the tab buttons; the btn*, *Tab and other
    /// names that the dashboard, the Dialog API and the main window use are aliases of the same
    /// values, so every spelling selects the same tab.
    /// </summary>
    public enum ETabButtonsSelection
    {
        etbsNONE = 0,
        none = etbsNONE,
        None = etbsNONE,

        BUTTON_DASHBOARD = 1,

        BUTTON_RADIO = 2,
        btnRadio = BUTTON_RADIO,
        Broadcasts = BUTTON_RADIO,

        BUTTON_SEARCH = 3,
        btnMusicSearch = BUTTON_SEARCH,
        SearchTab = BUTTON_SEARCH,

        BUTTON_WISHES = 4,
        btnMusicWishes = BUTTON_WISHES,
        WishTab = BUTTON_WISHES,

        /// <summary>The TV tab (TabResNames.tv).</summary>
        BUTTON_VIDEOS = 5,
        btnTV = BUTTON_VIDEOS,

        BUTTON_PODCASTS = 6,
        btnPodcast = BUTTON_PODCASTS,

        BUTTON_AUDIO_VIDEO_STREAMING = 7,

        BUTTON_CAPTURE_AUDIO = 8,
        BUTTON_CAPTURE_VIDEO = 9,

        BUTTON_CONVERT = 10,
        ConvertTab = BUTTON_CONVERT,

        BUTTON_DVD_RIP = 11,
        RineTab = BUTTON_DVD_RIP,

        /// <summary>The local music tab; local music tracks open here.</summary>
        BUTTON_MUSIC_PLAYER = 12,
        btnLocalMedia = BUTTON_MUSIC_PLAYER,

        /// <summary>Movies and entertainment: local files that are not music open here.</summary>
        BUTTON_MOVIES = 13,
        btnMae = BUTTON_MOVIES,

        /// <summary>The music organizer's file view.</summary>
        BUTTON_MEDIA_FILES = 14,
        MusicOrganizerTab = BUTTON_MEDIA_FILES,

        BUTTON_PLAYLIST = 15,
    }
}
