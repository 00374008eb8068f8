namespace GlobalPlayer
{
    /// <summary>
    /// Where the video is shown: in the main tab, in the mini player, in the item-display-only
    /// window, or in its own detached window.
    /// </summary>
    public enum VideoHostState
    {
        Miniplayer,
        MainTab,
        ItemDisplayOnlyMode,
        Detached,
    }
}
