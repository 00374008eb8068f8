namespace Capture
{
    /// <summary>
    /// How a captured item was recorded: while the user played it, or from the download queue.
    /// </summary>
    public enum CaptureVideoRecordingMode
    {
        Normal = 0,
        Queued,
    }
}
