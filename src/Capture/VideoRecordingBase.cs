/*
 * Holds five browser-recording options as bindable properties. Every setter passes its backing
 * field by reference, together with the property's name, to the inherited SetAndNotify. The
 * options don't depend on each other. Each starts off: the flags are false and SubtitleMode is
 * Off.
 */
using ManagedInterfaces;

namespace Capture
{
    /// <summary>
    /// Options of the browser-based video recording; the browser is launched with the ones the
    /// selected browser supports (SiteHintBrowserHelper).
    /// </summary>
    public class VideoRecordingBase : BindableObject
    {
        /// <summary>
        /// Off has the value zero, so an unset or default SubtitleModes value means subtitles are
        /// not recorded.
        /// </summary>
        public enum SubtitleModes
        {
            /// <summary>Subtitles are not recorded.</summary>
            Off = 0,
            /// <summary>Subtitles shown by the player are recorded into the video.</summary>
            Record,
        }

        private bool isForceFullHDEnabled;
        private bool isHighRecordingSpeedEnabled;
        private SubtitleModes subtitleMode = SubtitleModes.Off;
        private bool isAdvancedSplittingEnabled;
        private bool isRecordingSurroundSoundEnabled;

        public bool IsForceFullHDEnabled
        {
            get { return isForceFullHDEnabled; }
            // The string passed is the name that gets notified. If the property is renamed, this
            // string must be renamed with it, and the same holds for every setter below.
            set { SetAndNotify(ref isForceFullHDEnabled, value, "IsForceFullHDEnabled"); }
        }

        public bool IsHighRecordingSpeedEnabled
        {
            get { return isHighRecordingSpeedEnabled; }
            set { SetAndNotify(ref isHighRecordingSpeedEnabled, value, "IsHighRecordingSpeedEnabled"); }
        }

        public SubtitleModes SubtitleMode
        {
            get { return subtitleMode; }
            set { SetAndNotify(ref subtitleMode, value, "SubtitleMode"); }
        }

        public bool IsAdvancedSplittingEnabled
        {
            get { return isAdvancedSplittingEnabled; }
            set { SetAndNotify(ref isAdvancedSplittingEnabled, value, "IsAdvancedSplittingEnabled"); }
        }

        public bool IsRecordingSurroundSoundEnabled
        {
            get { return isRecordingSurroundSoundEnabled; }
            set { SetAndNotify(ref isRecordingSurroundSoundEnabled, value, "IsRecordingSurroundSoundEnabled"); }
        }
    }
}
