using System.Collections.Generic;

namespace DVDRip
{
    /// <summary>
    /// A title of a disc as the ripping engine reports it.
    /// </summary>
    public class DvdTitleInfo
    {
        public string Name { get; set; } = string.Empty;
        public int DurationSeconds { get; set; }
        public List<string> AudioLanguages { get; set; } = new List<string>();
        public List<string> SubtitleLanguages { get; set; } = new List<string>();
    }
}
