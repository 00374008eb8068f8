namespace ManagedInterfaces
{
    /// <summary>
    /// Outcome of recognising a captured track by its audio fingerprint.
    /// </summary>
    public enum RecognitionResult
    {
        NotStarted = 0,
        Recognized,
        NotRecognized,
        Failed,
    }
}
