/*
 * Stores one track row's display values and derives its length text and its label from them.
 */
using System;

namespace Music
{
    /// <summary>
    /// A track row of the overview. A child row is indented under its parent track.
    /// </summary>
    public abstract class OverviewTrackItem : OverviewItem
    {
        protected OverviewTrackItem(object source) : base(source)
        {
        }

        public string Title { get; set; }
        public string Artist { get; set; }
        public string TrackNr { get; set; }
        public TimeSpan Duration { get; set; }
        public string PluginName { get; set; }
        public bool IsVideo { get; set; }
        public bool IsDisabled { get; set; }
        public bool IsChild { get; set; }

        public string DurationText
        {
            // Hours appear only from one hour on: 3725 seconds gives "1:02:05", 247 seconds gives
            // "4:07".
            get { return Duration.TotalHours >= 1 ? Duration.ToString(@"h\:mm\:ss") : Duration.ToString(@"m\:ss"); }
        }

        public override string ToString()
        {
            // With no artist only the title shows, e.g. "Song"; otherwise "Band - Song".
            return string.IsNullOrEmpty(Artist) ? Title : Artist + " - " + Title;
        }
    }
}
