namespace IxroVex
{
    /// <summary>
    /// Cut quality of a ripped track as the server's realignment event reports it ("good", "bad",
    /// "unknown"). The post-processing settings name the same qualities Complete, Incomplete and
    /// TrackFoundAtSilencePoints; those names are aliases.
    /// </summary>
    public enum ECutQuality
    {
        Undefined = 0,
        Good,
        Bad,
        Unknown,
        Complete = Good,
        Incomplete = Bad,
        TrackFoundAtSilencePoints = Unknown
    }
}
