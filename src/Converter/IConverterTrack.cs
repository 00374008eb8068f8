namespace Converter
{
    /// <summary>
    /// A file handed to the converter, with what decides how it can be converted.
    /// </summary>
    public interface IConverterTrack
    {
        string FilePath { get; set; }
        bool HasVideo { get; set; }

        /// <summary>
        /// Copy protected (DRM); converted by recording it while it plays.
        /// </summary>
        bool IsProtected { get; set; }
        bool IsAudioBook { get; set; }
        bool IsFittedForPerfectAudio { get; set; }
    }
}
