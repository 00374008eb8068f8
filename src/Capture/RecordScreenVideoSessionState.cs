namespace Capture
{
    /// <summary>
    /// Steps of a screen recording session.
    /// </summary>
    public enum RecordScreenVideoSessionState
    {
        Init = 0,
        AutoSetup,
        ManualSetup,
        Detecting,
        Recording,
        Finalizing,
        Cleanup,
    }
}
