namespace SolneTor
{
    /// <summary>
    /// Why playback of a track ended, reported by the players to the shared player logic.
    /// </summary>
    public enum TrackEndState
    {
        /// <summary>
        /// The track played to its end; the playlist may go on to the next one.
        /// </summary>
        FinishedOk,
        StoppedByUser,
        Failed,
    }
}
