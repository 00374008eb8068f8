namespace GlobalPlayer
{
    /// <summary>
    /// State of a player, shown by the player controls.
    /// </summary>
    public enum PlayingStateType
    {
        /// <summary>
        /// Idle is the default: nothing is played.
        /// </summary>
        Idle,
        Buffering,
        Playing,
        Paused,
    }
}
