/*
 * Builds LaunchParams for a selected browser from the recording settings.
 */
namespace Capture
{
    public static class SiteHintBrowserHelper
    {
        public static LaunchParams GetLaunchParamsForSelectedBrowser(bool forQueueMode, bool restart, bool isMethod, string url, SiteHintBrowser selectedBrowser, VideoRecordingBase videoRecording)
        {
            var launchParams = new LaunchParams();
            // With no browser, every other argument is ignored and the all-off defaults from the
            // LaunchParams constructor are returned.
            if (selectedBrowser != null)
            {
                var forceFullHD = videoRecording.IsForceFullHDEnabled;
                // Browser-dependent options need both browser support and the matching recording
                // setting, so high-speed recording stays off on a browser without support even
                // when enabled. The subtitle workaround also needs SubtitleMode to be Record.
                var highSpeedVideoRecording = selectedBrowser.IsHighSpeedVideoRecordingSupported && videoRecording.IsHighRecordingSpeedEnabled;
                var applySubtitleWorkaround = selectedBrowser.DoesSubtitleCaptureRequireWorkaround && videoRecording.SubtitleMode == VideoRecordingBase.SubtitleModes.Record;
                var advancedSplitting = selectedBrowser.IsAdvancedSplittingSupported && videoRecording.IsAdvancedSplittingEnabled;
                var enable6chAudio = videoRecording.IsRecordingSurroundSoundEnabled;

                launchParams.ForQueueMode = forQueueMode;
                launchParams.Url = url;
                // These four are fixed for every browser: no sandbox, maximized, prepared for
                // video recording and never full screen.
                launchParams.NoSandbox = true;
                launchParams.Restart = restart;
                launchParams.ForceFullHD = forceFullHD;
                launchParams.FullScreen = false;
                launchParams.Maximized = true;
                launchParams.PrepareForVideoRecording = true;
                launchParams.PrepareForHighSpeedVideoRecording = highSpeedVideoRecording;
                launchParams.ApplySubtitlesWorkaround = applySubtitleWorkaround;
                launchParams.PrepareForAdvancedSplitting = advancedSplitting;
                launchParams.Enable6chAudio = enable6chAudio;
            }
            
            return launchParams;
        }
    }

}
