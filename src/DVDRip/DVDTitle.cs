using System;

namespace DVDRip
{
    /// <summary>
    /// A title of a DVD as offered for ripping: its name and length.
    /// </summary>
    public class DVDTitle
    {
        public DVDTitle(string title, int durationSeconds)
        {
            Title = title ?? string.Empty;
            DurationSeconds = durationSeconds;
        }

        public string Title { get; private set; }

        public int DurationSeconds { get; private set; }

        /// <summary>
        /// Example: "Title 1 (1:32:05)"; a title without length shows its name only.
        /// </summary>
        public string DisplayText
        {
            get
            {
                if (DurationSeconds <= 0)
                    return Title;
                var ts = TimeSpan.FromSeconds(DurationSeconds);
                return string.Format("{0} ({1}:{2:00}:{3:00})", Title, (int)ts.TotalHours, ts.Minutes, ts.Seconds);
            }
        }

        public override string ToString()
        {
            return DisplayText;
        }
    }
}
