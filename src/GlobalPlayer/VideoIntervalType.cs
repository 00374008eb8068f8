namespace GlobalPlayer
{
    /// <summary> Kind of video interval on the player timeline. </summary>
    /// <remarks>It affects drawing and actions.</remarks>
    public enum VideoIntervalType
    {
        /// <summary>
        /// None is the default value, for a part of the timeline with no special interval.
        /// </summary>
        None,
        Intro,
        Outro,
        Ad,
    }
}
