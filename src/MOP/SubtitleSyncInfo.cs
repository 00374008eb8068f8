namespace MOP
{
    /// <summary>
    /// A subtitle file to be brought in time with a movie; the autotagger writes the synchronized
    /// subtitle to OutputFilePath.
    /// </summary>
    public class SubtitleSyncInfo
    {
        public string MovieFilePath { get; set; } = string.Empty;
        public string SubtitleFilePath { get; set; } = string.Empty;
        public string OutputFilePath { get; set; } = string.Empty;
    }
}
