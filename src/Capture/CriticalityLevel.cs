namespace Capture
{
    /// <summary>
    /// How much a running application disturbs a recording.
    /// </summary>
    public enum CriticalityLevel
    {
        NONE = 0,
        LOW,
        HIGH,
    }
}
