namespace ManagedInterfaces
{
    /// <summary>
    /// The main views by content. Each value equals the ETabButtonsSelection value of the tab that
    /// shows it, so a tab stored as (int)ETabButtonsSelection reads back as the same view.
    /// </summary>
    public enum TormeraTabViews
    {
        NONE = ETabButtonsSelection.etbsNONE,
        DASHBOARD = ETabButtonsSelection.BUTTON_DASHBOARD,
        RADIO = ETabButtonsSelection.BUTTON_RADIO,
        /// <summary>Music search.</summary>
        MUSIC = ETabButtonsSelection.BUTTON_SEARCH,
        WISHES = ETabButtonsSelection.BUTTON_WISHES,
        TV = ETabButtonsSelection.BUTTON_VIDEOS,
        PODCAST = ETabButtonsSelection.BUTTON_PODCASTS,
        STREAMING = ETabButtonsSelection.BUTTON_AUDIO_VIDEO_STREAMING,
        CAPTURE_AUDIO = ETabButtonsSelection.BUTTON_CAPTURE_AUDIO,
        CAPTURE_VIDEO = ETabButtonsSelection.BUTTON_CAPTURE_VIDEO,
        CONVERT = ETabButtonsSelection.BUTTON_CONVERT,
        DVD_RIP = ETabButtonsSelection.BUTTON_DVD_RIP,
        /// <summary>The local music tab.</summary>
        MyMusicTab = ETabButtonsSelection.BUTTON_MUSIC_PLAYER,
        MOVIES = ETabButtonsSelection.BUTTON_MOVIES,
        /// <summary>The music organizer's file view.</summary>
        MOTab = ETabButtonsSelection.BUTTON_MEDIA_FILES,
        PLAYLIST = ETabButtonsSelection.BUTTON_PLAYLIST,
    }
}
