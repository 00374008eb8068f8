namespace EncodingProfiles
{
    /// <summary>
    /// A recording quality a capture source offers (for instance "320 kbit/s" or "lossless"). Its
    /// abstract quality (LOSSY_320, LOSSLESS_44100_16 ...) is turned into a concrete encoding
    /// profile by AbstractProfileGenerator.
    /// </summary>
    public class RecordingQualityProfile
    {
        public string Id { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public bool IsLossless { get; set; }
        public bool IsDefault { get; set; }

        /// <summary>
        /// One of the abstract quality keys; empty when the source's own format is kept.
        /// </summary>
        public string AbstractQualityProfile { get; set; } = string.Empty;
    }
}
