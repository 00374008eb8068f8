/*
 * Option set describing how a browser is to be started, filled in by SiteHintBrowserHelper from
 * browser support and recording settings.
 */
namespace Capture
{
    public class LaunchParams
    {
        public bool ForQueueMode { get; set; }
        public string Url { get; set; }
        public bool NoSandbox { get; set; }
        public bool ForceFullHD { get; set; }
        public bool Enable6chAudio { get; set; }
        public bool FullScreen { get; set; }
        public bool Restart { get; set; }
        public bool Maximized { get; set; }
        public bool PrepareForVideoRecording { get; set; }
        public bool ApplySubtitlesWorkaround { get; set; }
        public bool PrepareForHighSpeedVideoRecording { get; set; }
        public bool PrepareForAdvancedSplitting { get; set; }

        /// <summary>
        /// Every flag starts false and Url starts empty rather than null, so an unconfigured
        /// instance has all options off and a non-null Url.
        /// </summary>
        public LaunchParams()
        {
            ForQueueMode = false;
            Url = string.Empty;
            NoSandbox = false;
            ForceFullHD = false;
            Enable6chAudio = false;
            FullScreen = false;
            Restart = false;
            Maximized = false;
            PrepareForVideoRecording = false;
            ApplySubtitlesWorkaround = false;
            PrepareForHighSpeedVideoRecording = false;
            PrepareForAdvancedSplitting = false;
        }
    }

}
