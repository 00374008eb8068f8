namespace MOP
{
    /// <summary>
    /// A downloaded subtitle: the .srt file the autotagger wrote.
    /// </summary>
    public class SubtitleDownloadResult
    {
        public string FilePath { get; set; } = string.Empty;
    }
}
