using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelsaTra.Utils;
using IxroVex.TaskDialogs;
using ManagedInterfaces;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// The radio business logic the program creates. It supplies the parts RTBusinessLogic leaves
    /// to its host: the ripping threads (RadioRippingThread on the ripping engine), the dialogs
    /// (task dialogs), playback control of the engine, the job byte count and the artist filter.
    /// </summary>
    public class RadioBusinessLogic : RTBusinessLogic
    {
        private string playingStreamUID;
        private int volumePercent = 100;
        private bool muted;

        /// <summary>Artists whose tracks are not kept (compared without regard to case).</summary>
        public HashSet<string> AvoidedArtists { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Creates the helpers, registers for the server's radio events and starts the ripped
        /// tracks manager.
        /// </summary>
        public void Initialize(ITormeraInterfaces tormeraInterfaces)
        {
            initializeRTBusinessLogic(tormeraInterfaces);
            new RadioRippedTracksManager(this);
            // The messages of the recording timers and of mass recording's end, and the question before exit while timers are scheduled.
            showRecordingJobFailedMessageEvent += message => UIDispatcher.BeginInvoke(() => TaskDialog.ShowMessage(message, GUIUtils.GetStringResource("Title_RecordingTimer", "Recording timers")));
            showSoftStopFinnishMessageEvent += forced => UIDispatcher.BeginInvoke(() => TaskDialog.ShowMessage(forced
                ? GUIUtils.GetStringResource("Message_MassRecordingStopped", "Mass recording was stopped.")
                : GUIUtils.GetStringResource("Message_MassRecordingFinished", "Mass recording has finished: the last tracks were recorded to their end."),
                GUIUtils.GetStringResource("Title_StopMassRecording", "Stop mass recording")));
            SetHandlerForShowingInfoThatTimersAreRunning(() => TaskDialog.ShowMessage(GUIUtils.GetStringResource("Message_TimersScheduled",
                "Recording timers are scheduled. They do not record while the program is closed. Exit anyway?"),
                GUIUtils.GetStringResource("Title_RecordingTimer", "Recording timers"), TaskDialogCommonButtons.YesNo) == TaskDialogSimpleResult.Yes);
            // The left side's type and layout are kept for the next start.
            LeftSideRestrictions.Changed += () => AutoRipCfg.setRadioLeftSideRestrictionCfg(LeftSideRestrictions.ToConfigString());
            if (JobLimitBusinessLogic != null)
            {
                JobLimitBusinessLogic.LimitReached += () => UIDispatcher.BeginInvoke(() =>
                {
                    Logger.qaRadioLog.Info("RadioBusinessLogic: job limit reached, mass recording finishes");
                    RipManager.Start_SoftStop();
                });
            }
        }

        public override RippingThread startRippingItem(RTStreamItem item, RippingMode mode, bool listen, string recordingJobComment)
        {
            if (item == null || string.IsNullOrEmpty(item.StreamUID))
            {
                return null;
            }
            var thread = new RadioRippingThread(this, item, mode, listen, recordingJobComment);
            thread.SetVolume(volumePercent, muted);
            thread.Start();
            return thread;
        }

        /// <summary>The ripping engine's stream session plays the stream itself; no buffer comes here.</summary>
        public override void PlayMp3Buffer(IntPtr mp3Buffer)
        {
        }

        /// <summary>The ripper dialogs are task dialogs here; there is no unmanaged wrapper.</summary>
        public override IUnmanagedDialogWrapper getRipperDlgWrapper()
        {
            return null;
        }

        /// <summary>Yes: record and cut, No: record continuously, Cancel: do not start.</summary>
        protected override eCutWarningReturnType ShowCutWarningDlg()
        {
            var result = TaskDialog.ShowMessage(GUIUtils.GetStringResource("Message_CutQualityWarning",
                "Some of these stations cannot be cut into single tracks reliably. Yes: record and cut anyway, No: record continuously, Cancel: do not record."),
                GUIUtils.GetStringResource("Title_CutQualityWarning", "Cut quality"), TaskDialogCommonButtons.YesNoCancel);
            switch (result)
            {
                case TaskDialogSimpleResult.Yes: return eCutWarningReturnType.rip_and_cut;
                case TaskDialogSimpleResult.No: return eCutWarningReturnType.continuos;
                default: return eCutWarningReturnType.cancel;
            }
        }

        /// <summary>Yes: finish the current tracks, No: stop now, Cancel: go on recording.</summary>
        protected override eStopAutomaticDialogReturnCode ShowStopAllDialog(int runningServers)
        {
            var result = TaskDialog.ShowMessage(string.Format(GUIUtils.GetStringResource("Message_StopMassRecording",
                "{0} stations are recording. Yes: finish the current tracks, No: stop now, Cancel: go on recording."), runningServers),
                GUIUtils.GetStringResource("Title_StopMassRecording", "Stop mass recording"), TaskDialogCommonButtons.YesNoCancel);
            switch (result)
            {
                case TaskDialogSimpleResult.Yes: return eStopAutomaticDialogReturnCode.finish_and_stop;
                case TaskDialogSimpleResult.No: return eStopAutomaticDialogReturnCode.stop_now;
                default: return eStopAutomaticDialogReturnCode.cancel;
            }
        }

        public override void OnPlayPause(bool bPause)
        {
            var thread = RipManager?.GetRippingThread(playingStreamUID) as RadioRippingThread;
            thread?.SetPaused(bPause);
        }

        /// <summary>
        /// Adds the station of a playlist file (.pls or .m3u: first stream URL and its title) to
        /// the favourites.
        /// </summary>
        public override void OpenAddManuallyStationMFCDialog(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                return;
            }
            string url = null, name = null;
            foreach (var raw in File.ReadAllLines(filePath))
            {
                var line = raw.Trim();
                if (line.StartsWith("File1=", StringComparison.OrdinalIgnoreCase)) url = url ?? line.Substring(6);
                else if (line.StartsWith("Title1=", StringComparison.OrdinalIgnoreCase)) name = name ?? line.Substring(7);
                else if (line.StartsWith("#EXTINF:", StringComparison.OrdinalIgnoreCase) && line.Contains(",")) name = name ?? line.Substring(line.IndexOf(',') + 1);
                else if (!line.StartsWith("#") && Uri.IsWellFormedUriString(line, UriKind.Absolute)) url = url ?? line;
            }
            if (url == null)
            {
                Logger.qaRadioLog.Info("OpenAddManuallyStation: no stream URL in " + filePath);
                return;
            }
            AddManualFavoriteStation(name ?? Path.GetFileNameWithoutExtension(filePath), url, ManagedConfig.CommonConfig.Instance.CountryCodeFromServer, 128, eRadioStreamType.ICY_MP3);
        }

        public override void notifyJobManager(long bytes)
        {
            JobLimitBusinessLogic?.AddDownloadedBytes(bytes);
        }

        public override bool checkNegativeFilter(string artist, string title)
        {
            return !string.IsNullOrEmpty(artist) && AvoidedArtists.Contains(artist.Trim());
        }

        public override void OnPlayStarted(string streamUID)
        {
            playingStreamUID = streamUID;
            onPlayStarted();
        }

        public override void OnPlayStopped(string streamUID)
        {
            if (playingStreamUID == streamUID)
            {
                playingStreamUID = null;
                onPlayStopped();
            }
        }

        public override void setVolume(int volumePercent)
        {
            this.volumePercent = volumePercent;
            applyVolume();
        }

        public override void setMuted(bool muted)
        {
            this.muted = muted;
            applyVolume();
        }

        private void applyVolume()
        {
            var thread = RipManager?.GetRippingThread(playingStreamUID) as RadioRippingThread;
            thread?.SetVolume(volumePercent, muted);
        }
    }
}
