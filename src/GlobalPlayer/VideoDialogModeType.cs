namespace GlobalPlayer
{
    /// <summary>
    /// Size modes of the video window chosen by the user (the same choices as VideoWindowSize,
    /// plus full screen).
    /// </summary>
    public enum VideoDialogModeType
    {
        X1,
        X2,
        X5,
        Maximized,
        FullScreen,
    }
}
