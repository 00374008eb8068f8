using System.Collections.Generic;

namespace DVDRip
{
    /// <summary>
    /// What the ripping engine found in a drive: whether it is a video DVD, whether it is copy
    /// protected (then it can only be recorded while it plays), its name and titles.
    /// </summary>
    public class DvdDiscInfo
    {
        public bool IsDvd { get; set; }
        public bool IsProtected { get; set; }
        public string VolumeName { get; set; } = string.Empty;
        public List<DvdTitleInfo> Titles { get; set; } = new List<DvdTitleInfo>();
    }
}
