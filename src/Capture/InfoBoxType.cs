namespace Capture
{
    /// <summary>
    /// Type of infobox. It depends on selected source type.
    /// </summary>
    public enum InfoBoxType
    {
        /// <summary>
        /// Unset is the default value, so a fresh field reads Unset until a source type is chosen.
        /// </summary>
        Unset,
        Plugin, // streaming-based plugins
        MusicStreaming, // music streaming site
        VideoStreaming // video streaming site
    }
}
