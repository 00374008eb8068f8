/*
 * Tests the capture area's rules that run without WPF types. It covers parsing the server's
 * capture-session data into methods, sites and a disclaimer, matching a URL to a site hint, and
 * the pre-start checks for incompatible applications and memory. It also covers the opened-sources
 * monitor's listener lifecycle and the video-recording health state machine. The GUI callbacks
 * that a test replaces are static and shared with every other test in the run, so they are put
 * back in a finally block.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelsaTra.BaseServicesNet;
using Capture;
using ManagedConfig;
using Xunit;

namespace IxroVex.Tests
{
    // Under Mono no CaptureDataModel can be made (its item lists hold CapturedItem, an ItemDisplayData with an ImageSource
    // field), so neither a capture session nor the screen-recording licence cap (RecordScreenVideoSession holds a
    // CapturedItem) runs here, nor the data models' method texts, the download queue (QueuedRecordingMode) or the
    // report-a-problem address; these are the rules beneath them.
    public class CaptureTests
    {
        [Fact]
        public void ServerCaptureSessionDataGivesMethodsSitesAndDisclaimer()
        {
            // The program is started before the download, and the asserted title, methods and
            // sites are what that download returns.
            ProgramStart.StartProgram();
            var data = SiteHintHelper.ParseCaptureSessionsData(CaptureSessionsDataDownloader.Download());
            Assert.Equal("Recording for private use", data.Server_Disclaimer.Title);
            // The whole array is compared, so the parse must keep the methods in the order the
            // data lists them.
            Assert.Equal(new[] { CaptureSessionMethod.InternetRecordingAudio, CaptureSessionMethod.SaveAll, CaptureSessionMethod.RecordScreenVideo_Auto },
                data.Server_Methods.Select(m => m.Method).ToArray());
            // Each parsed site is wrapped in a SiteSessionInfo, which is where IsVideo, IsAudio
            // and MaxVideoHeight are read from.
            var sites = data.Server_Sites.Select(s => new SiteSessionInfo(s)).ToList();
            var tube = sites.Single(s => s.SiteSourceKey == "tube");
            Assert.True(tube.IsVideo);
            Assert.Equal(1080, tube.MaxVideoHeight);
            Assert.True(sites.Single(s => s.SiteSourceKey == "musicstream").IsAudio);
        }

        [Fact]
        public void UrlFindsTheMostSpecificSiteOfItsHost()
        {
            var data = SiteHintHelper.ParseCaptureSessionsData(@"{""sites"":[
                {""name"":""Ex"",""url"":""http://example.com"",""method"":""SaveAll"",""sourceKey"":""ex""},
                {""name"":""Music"",""url"":""https://www.music.example.com/start"",""method"":""SaveAll"",""sourceKey"":""music""}]}");
            var sites = data.Server_Sites.Select(s => new SiteSessionInfo(s)).ToList();
            var hints = new SiteHintHelper(() => sites);
            // The host matches despite its different capitals, and the more specific music entry
            // wins over the plain example.com entry that also covers it.
            Assert.Equal("music", hints.GetSiteHintByUrl("https://WWW.Music.Example.com/watch?v=1").SiteSourceKey);
            // A URL without a scheme still resolves, and a subdomain with no site of its own falls
            // back to its parent's entry ("ex").
            Assert.Equal("ex", hints.GetSiteHintByUrl("video.example.com/x").SiteSourceKey);
            // notexample.com only ends in the same letters and is no subdomain of example.com, so
            // no site matches.
            Assert.Null(hints.GetSiteHintByUrl("http://notexample.com/"));
            // An empty URL gives null rather than an exception.
            Assert.Null(hints.GetSiteHintByUrl(""));
        }

        [Fact]
        public void PreStartChecksAskAboutAppsCriticalForTheRecordingKindAndLowMemoryUnlessTurnedOff()
        {
            // Settings go to a fresh file in the temp folder, so the flag written at 248 does not
            // reach other tests' settings; the file is deleted in finally.
            string settings = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Config.FilePath = settings;
            RSConfigWrapper.RegisterAllConfigValues();
            var apps = SiteHintHelper.ParseIncompatibleApplications(@"{""incompatibleApplications"":[
                {""name"":""Grabber"",""processName"":""grab"",""audioCriticality"":""high"",""videoCriticality"":""NONE""},
                {""name"":""NoProcess"",""videoCriticality"":""LOW""},{""name"":""Overlay"",""processName"":""ovl"",""videoCriticality"":""low""}]}");
            // Only two entries come out: the one without a processName is dropped. Criticality is
            // read regardless of case ("high" gives HIGH), and Overlay's missing audioCriticality
            // gives NONE.
            Assert.Equal(new[] { CriticalityLevel.HIGH, CriticalityLevel.NONE }, apps.Select(a => a.AudioRecordingCriticality).ToArray());

            var asked = new List<string>();
            // The original dialog callbacks are kept here and restored in finally.
            var appsDialog = TormeraGUICallbacks.Func_ShowIncompatibleApplicationsDialog;
            var ramDialog = TormeraGUICallbacks.Func_ShowRAMLimitsWarningDialog;
            // This callback records which applications were shown and answers false, as a user who
            // declines to start.
            TormeraGUICallbacks.Func_ShowIncompatibleApplicationsDialog = (config, shown) => { asked.AddRange(shown.Select(a => a.Name)); return false; };
            TormeraGUICallbacks.Func_ShowRAMLimitsWarningDialog = config => { asked.Add("RAM"); return true; };
            try
            {
                // For the video check Grabber's criticality is NONE, so only Overlay (low) is
                // shown. The dialog's false answer then refuses the start.
                Assert.False(CaptureLimitsHelper.CanStartByIncompatibleAppsLimits(true, CaptureVideoConfig.Instance, apps));
                Assert.Equal(new[] { "Overlay" }, asked);
                // With Grabber alone there is nothing critical for video, so no dialog is shown
                // and the start is allowed; asked still holds only Overlay.
                Assert.True(CaptureLimitsHelper.CanStartByIncompatibleAppsLimits(true, CaptureVideoConfig.Instance, apps.Take(1).ToList()));
                CaptureAudioConfig.Instance.DoNotCheckForIncompatibleAppsAgain = true;
                // Grabber is high for audio, but DoNotCheckForIncompatibleAppsAgain skips the
                // dialog; the next line confirms nothing new was asked.
                Assert.True(CaptureLimitsHelper.CanStartByIncompatibleAppsLimits(false, CaptureAudioConfig.Instance, apps));
                Assert.Single(asked);

                // With the second argument at 0 no warning is shown. At long.MaxValue the dialog
                // appears, and its true answer lets the start go ahead.
                Assert.True(CaptureLimitsHelper.CanStartByRAMLimits(CaptureVideoConfig.Instance, 0));
                Assert.Single(asked); // enough memory: no warning
                Assert.True(CaptureLimitsHelper.CanStartByRAMLimits(CaptureVideoConfig.Instance, long.MaxValue));
                Assert.Equal("RAM", asked.Last());
            }
            finally
            {
                TormeraGUICallbacks.Func_ShowIncompatibleApplicationsDialog = appsDialog;
                TormeraGUICallbacks.Func_ShowRAMLimitsWarningDialog = ramDialog;
                File.Delete(settings);
            }
        }

        [Fact]
        public void OpenedSourcesAreReportedOnlyOnceSomeoneListensAndWhileStarted()
        {
            var monitor = new CaptureEngine.OpenedSourcesMonitor(); // the engine's monitor
            var info = new CaptureOpenedSourceInfo();
            // Init comes before anyone subscribes, so the start that follows leaves the listener
            // in NONE and uninitialized.
            info.Init(monitor); // nobody has subscribed yet
            info.StartOpenedSourcesListener();
            Assert.False(info.IsInitialized);
            Assert.Equal(OpenedSourcesListenerState.NONE, info.ListenerState);

            bool initialized = false;
            info.OnCaptureOpenedSourceInitialized += () => initialized = true;
            // With a subscriber in place, Activate raises OnCaptureOpenedSourceInitialized and
            // marks the info initialized.
            info.Activate();
            Assert.True(initialized && info.IsInitialized);
            var listener = new OpenedSourcesMonitorEventsListener();
            var reports = new List<List<string>>();
            listener.OnOpenedSourcesMonitorStateChanged += keys => reports.Add(keys);
            info.SetListener(listener);
            // The same start call that did nothing before now reaches STARTED, because a listener
            // has been set.
            info.StartOpenedSourcesListener();
            Assert.Equal(OpenedSourcesListenerState.STARTED, info.ListenerState);
            // Opening a source on the monitor reaches the listener as the list of open source
            // keys.
            monitor.SourceOpened("tube");
            Assert.Equal(new[] { "tube" }, reports.Last());
            info.StopOpenedSourcesListener();
            Assert.Equal(OpenedSourcesListenerState.STOPPED, info.ListenerState);
            // Stopping the listener also stops the underlying monitor.
            Assert.False(monitor.IsStarted);
        }

        [Fact]
        public void RecordingHealthWarnsOnLowBuffersOrFramesAndRemembersPastErrors()
        {
            // With 50% free buffers and 25 fps there is nothing to warn about.
            var health = new CaptureCore.VideoRecordingFeedback { VideoBuffer_FreeBuffersPercent = 50, LastNSecAverageCapturedVideoFrameRate = 25 };
            health.UpdateState();
            Assert.Equal(CaptureCore.VideoRecordingFeedbackState.Normal, health.State);

            // A low frame rate alone counts as a warning the user cannot solve.
            health.LastNSecAverageCapturedVideoFrameRate = 12;
            health.UpdateState();
            Assert.Equal(CaptureCore.VideoRecordingFeedbackState.WarningUnsolvable, health.State);
            health.VideoBuffer_FreeBuffersPercent = 20; // a buffer warning can be solved: it wins
            health.UpdateState();
            Assert.Equal(CaptureCore.VideoRecordingFeedbackState.WarningSolvable, health.State);
            // Both issue flags are set at once, even though the state reports only the buffer
            // warning.
            Assert.True(health.VideoBuffer_HasIssues && health.Encoder_HasIssues);

            // Dropped video (11 s here) raises the state to Error.
            health.VideoBuffer_DroppedVideoDurationSec = 11;
            health.UpdateState();
            Assert.Equal(CaptureCore.VideoRecordingFeedbackState.Error, health.State);
            health.LastNSecAverageCapturedVideoFrameRate = 5;
            health.UpdateState();
            Assert.Equal(1, health.IntervalWithFramesErrorsSec);
            Assert.Equal(12, health.IntervalWithErrorsSec);

            // Healthy values again do not bring back Normal: the state remembers that an error
            // happened.
            health.VideoBuffer_FreeBuffersPercent = 80;
            health.LastNSecAverageCapturedVideoFrameRate = 25;
            health.UpdateState();
            Assert.Equal(CaptureCore.VideoRecordingFeedbackState.PastError, health.State);
            Assert.False(health.CanChangeState()); // at most one change in 10 s after leaving Normal
        }
    }
}
