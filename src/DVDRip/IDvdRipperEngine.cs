using System;

namespace DVDRip
{
    /// <summary>
    /// The DVD ripping engine as the rip wizard uses it.
    /// </summary>
    public interface IDvdRipperEngine
    {
        /// <summary>
        /// Reads the disc in the drive ("D:"); IsDvd is false when there is no video DVD.
        /// </summary>
        DvdDiscInfo ReadDisc(string driveLetter);

        /// <summary>
        /// Rips (or, for a protected disc, records) a title with the chosen audio and subtitle
        /// language into the folder. Progress (0..100) and the end (the file written, or null when
        /// it failed or was stopped) are reported from the engine's thread. Returns false when
        /// the rip cannot start.
        /// </summary>
        bool StartRip(string driveLetter, int titleIndex, string audioLanguage, string subtitleLanguage, string outputFolder,
            Action<int> onProgress, Action<string> onFinished);

        void StopRip();
    }
}
