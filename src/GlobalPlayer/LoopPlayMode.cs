namespace GlobalPlayer
{
    /// <summary>
    /// Repeat setting of the player: off, repeat the whole list, or repeat the current item.
    /// </summary>
    public enum LoopPlayMode
    {
        LoopPlayModeOff,
        LoopPlayModeAll,
        LoopPlayModeOne,
    }
}
