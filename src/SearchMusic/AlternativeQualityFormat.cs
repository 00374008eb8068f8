namespace SearchMusic
{
    /// <summary>
    /// One of the formats a search plugin offers for a found video besides the default one
    /// (for example "720p mp4"): FormatId is what the plugin is asked to record, the rest is
    /// shown in the quality menu.
    /// </summary>
    public class AlternativeQualityFormat
    {
        public AlternativeQualityFormat(string formatId, string displayName, string container, int width, int height, int bitrate, bool isAudioOnly)
        {
            FormatId = formatId;
            DisplayName = string.IsNullOrEmpty(displayName) ? buildDisplayName(container, height, bitrate, isAudioOnly) : displayName;
            Container = container;
            Width = width;
            Height = height;
            Bitrate = bitrate;
            IsAudioOnly = isAudioOnly;
        }

        public string FormatId { get; private set; }
        public string DisplayName { get; private set; }
        public string Container { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        /// <summary>
        /// In kbit/s; 0 when unknown.
        /// </summary>
        public int Bitrate { get; private set; }
        public bool IsAudioOnly { get; private set; }

        private static string buildDisplayName(string container, int height, int bitrate, bool isAudioOnly)
        {
            string quality = isAudioOnly ? (bitrate > 0 ? bitrate + " kbit/s" : "audio") : (height > 0 ? height + "p" : "video");
            return string.IsNullOrEmpty(container) ? quality : quality + " " + container;
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
