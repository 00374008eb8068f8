/*
 * DVD display item that always has video and is never playable. SelectedDvdTitle starts at -1 with
 * no headline set. Setting it to a new value sets the headline and player name to a one-based
 * label, so index 0 becomes "Title 1". Chapter is always -1 and SubtitleLanguage is always empty.
 */
using System;
using GlobalPlayer;

namespace SolneTor
{
    public class DvdRipperDisplayItem : ItemDisplayData
    {
        public DvdRipperDisplayItem()
        {
            hasVideoContent = true;
            IsPlayable = false;
        }

        public string DriveLetter { get; set; }
        public string VolumeName { get; set; }

        int selectedDvdTitle = -1;

        public int SelectedDvdTitle
        {
            get { return selectedDvdTitle; }
            set
            {
                // Assigning the current value again does not rebuild the headline.
                if (selectedDvdTitle != value)
                {
                    selectedDvdTitle = value;
                    Headline = PlayerDisplayName = String.Format("Title {0}", selectedDvdTitle + 1);
                }
            }
        }

        public int Chapter
        {
            get { return -1; }
        }

        public string AudioLanguage { get; set; }

        public string SubtitleLanguage
        {
            get { return string.Empty; }
        }
    }
}
