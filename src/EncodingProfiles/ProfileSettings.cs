namespace EncodingProfiles
{
    /// <summary>
    /// The encoder settings of a profile: container format, bit rate (kbit/s) for lossy and sample
    /// rate (Hz) for lossless formats, or "keep original" (no re-encoding).
    /// </summary>
    public class ProfileSettings
    {
        public string EncodingProfileContainerFormat { get; set; } = string.Empty;
        public int EncodingProfileBitRate { get; set; }
        public int EncodingProfileSampleRate { get; set; }
        public bool IsLossless { get; set; }
        public bool IsKeepOriginal { get; set; }

        /// <summary>
        /// ffmpeg's audio or video codec name for the format ("copy" for keep original).
        /// </summary>
        public string Codec { get; set; } = string.Empty;
    }
}
