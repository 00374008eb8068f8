namespace GlobalPlayer
{
    /// <summary> Defines player types which are supported by GlobaPlayer. </summary>
    public enum PlayerKind
    {
        /// <summary>
        /// MFCPlayer is the default value of this enum.
        /// </summary>
        MFCPlayer,
        TVPlayer,
        MediaPlayer,
    }
}
