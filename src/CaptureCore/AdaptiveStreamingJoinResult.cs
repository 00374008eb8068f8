namespace CaptureCore
{
    /// <summary>
    /// Outcome of joining the parts of an adaptive stream.
    /// </summary>
    public class AdaptiveStreamingJoinResult
    {
        public AdaptiveStreamingJoinResult(bool isSuccessful, string filePath)
        {
            IsSuccessful = isSuccessful;
            FilePath = filePath ?? string.Empty;
        }

        public bool IsSuccessful { get; private set; }
        public string FilePath { get; private set; }
    }
}
