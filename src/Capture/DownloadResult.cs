namespace Capture
{
    /// <summary>
    /// How the download of a captured item ended.
    /// </summary>
    public enum DownloadResult
    {
        Finished = 0,
        Stopped,
        Failed,
    }
}
