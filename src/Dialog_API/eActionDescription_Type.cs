namespace Dialog_API
{
    /// <summary>What a server action asks the client to do (ActionDescriptionObject.type).</summary>
    public enum eActionDescription_Type
    {
        DoNothing = 0,
        Start_or_Show_Tormera = 1,
        OpenBrowser = 2,
        OpenDefaultBrowser = 3,
        ShowDialogByDescription = 4,
        BroadcastNavigation = 5,
        MusicSearchArtist = 6,
        MusicSearchArtistTrack = 7,
        MusicSearchCompilation = 8
    }
}
