/*
 * Plain holder of seven boolean flags, named as states, that parallel most options of
 * LaunchParams.
 */
namespace Capture
{
    public class RunningParams
    {
        public bool NoSandbox { get; set; }
        public bool ForceFullHD { get; set; }
        public bool Is6chAudioEnabled { get; set; }
        public bool IsPreparedForVideoRecording { get; set; }
        public bool SubtitlesWorkaroundApplied { get; set; }
        public bool IsPreparedForHighSpeedVideoRecording { get; set; }
        public bool IsAdvancedSplittingAvailable { get; set; }

        /// <summary>
        /// All flags start false, their default anyway, so a new instance reports every option off.
        /// </summary>
        public RunningParams()
        {
            NoSandbox = false;
            ForceFullHD = false;
            Is6chAudioEnabled = false;
            IsPreparedForVideoRecording = false;
            SubtitlesWorkaroundApplied = false;
            IsPreparedForHighSpeedVideoRecording = false;
            IsAdvancedSplittingAvailable = false;
        }
    }

}
