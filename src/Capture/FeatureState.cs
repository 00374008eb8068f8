namespace Capture
{
    /// <summary>
    /// State of a capture feature (audio or video) as a whole.
    /// </summary>
    public enum FeatureState
    {
        /// <summary>No session runs.</summary>
        Stopped = 0,
        /// <summary>A session runs and records.</summary>
        Started,
        /// <summary>A session is selected but does not record.</summary>
        Paused,
    }
}
