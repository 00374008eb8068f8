/*
 * Singleton that plays TV programs and external URLs in an embedded browser player and ties that
 * playback to TV recording through a capture data model. Playback starts either through the
 * ItemPlayerBase overrides, which resolve an episode's playable URL and pass it through a login
 * check before the browser plays it, or by opening the URL outside the player.
 * setCaptureVideoDataModel must be called before state-change handling, since that path uses the
 * model and browserPlayer without checks. While recording, the browser runs at full volume unmuted
 * and the user's volume and mute go to the SaveAll capture session; they return to the browser
 * when recording stops.
 */
using IxroVex.TormeraServerAPI;
using Capture;
using GlobalPlayer;
using ManagedInterfaces;
using BelsaTra.Utils;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace IxroVex
{
    public class TVProgramsPlayer : ItemPlayerBase, ICODisturberManaged
    {
        /// <summary>
        /// Sole instance; the private constructor prevents any other.
        /// </summary>
        public static TVProgramsPlayer Instance { get; } = new TVProgramsPlayer();

        private ICaptureVideoDataModel captureVideoDataModel;
        public ITVBrowserPlayer browserPlayer;
        /// <summary>
        /// Recording state seen at the last onRecordingStateChanged, so volume and mute are swapped
        /// only on a transition, not on every property change.
        /// </summary>
        private bool isRecordingSaved;
        /// <summary>
        /// Last mute state requested through setMuted, restored to the browser when recording ends.
        /// </summary>
        private bool mutedSaved;

        /// <summary>
        /// Browser scripts taken from the capture model in setCaptureVideoDataModel; empty until
        /// then.
        /// </summary>
        public string scriptToExecuteInBrowser = string.Empty;

        private string playableUrl = string.Empty;
        /// <summary>
        /// Last requested volume percent, 10 until setVolume runs; it goes to the capture session
        /// while recording and to the browser otherwise.
        /// </summary>
        private int volumePercentSaved = 10;

        /// <summary>
        /// Debounce for end of playback: set on the first tick that reports the stream ended while
        /// not playing, with its start time stored in DateTime ticks.
        /// </summary>
        private bool isStopPlaybackPending;
        private long timeStopPlaybackPendingStarted;
        /// <summary>
        /// DateTime ticks are 100 ns, so 9 × 1000 ms × 10000 ticks per ms = 90,000,000 ticks.
        /// </summary>
        private long timeToStopPlayback = 9 * 1000 * 10000; // 9 sec

        private TVProgramsPlayer()
        { }

        private log4net.ILog getLogger() { return log4net.LogManager.GetLogger("MAIN"); }

        public void setCaptureVideoDataModel(ICaptureVideoDataModel captureVideoDataModel)
        {
            this.captureVideoDataModel = captureVideoDataModel;

            // Syncs the recording flags and volume routing with the model's current state before
            // subscribing, so a recording already in progress is handled.
            onRecordingStateChanged();

            captureVideoDataModel.PropertyChanged += this.CaptureVideoDataModel_PropertyChanged;
            scriptToExecuteInBrowser = captureVideoDataModel.GetTVBrowserScripts();
        }

        private void CaptureVideoDataModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the TV recording flag and the feature-started flag affect recording state;
            // other property changes are ignored.
            if (e.PropertyName == nameof(captureVideoDataModel.IsTVRecordingStarted) || e.PropertyName == nameof(captureVideoDataModel.IsFeatureStarted))
            {
                onRecordingStateChanged();
            }
        }

        private void onRecordingStateChanged()
        {
            // Publishes the recording flag to the player and hands the global controls the SaveAll
            // session while recording, or null when not recording.
            playerDataModel.IsRecording = captureVideoDataModel.IsTVRecordingStarted;
            GlobalPlayerControlsDataModel.Instance.onRecordingStateChanged(captureVideoDataModel.IsTVRecordingStarted ? captureVideoDataModel.SaveAllVideoSession : null);

            bool isRecordingCurrent = isRecording();
            if (isRecordingSaved != isRecordingCurrent)
            {
                // Recording just began: the browser is forced to 100 percent and unmuted, and the
                // user's saved volume and mute are moved onto the SaveAll session.
                if (isRecording())
                {
                    browserPlayer.setVolume(100);
                    browserPlayer.setMuted(false);

                    captureVideoDataModel.SaveAllVideoSession.VolumeLevel = volumePercentSaved;
                    captureVideoDataModel.SaveAllVideoSession.IsMuted = mutedSaved;
                }
                else
                {
                    // Recording just ended: the user's saved volume and mute go back to the
                    // browser.
                    browserPlayer.setVolume(volumePercentSaved);
                    browserPlayer.setMuted(mutedSaved);
                }

                isRecordingSaved = isRecordingCurrent;
            }
        }

        /// <summary>
        /// False when no capture model has been set.
        /// </summary>
        public bool isRecording() { return captureVideoDataModel is null ? false : captureVideoDataModel.IsTVRecordingStarted; }

        internal bool canStartRecording()
        {
            // Without a model nothing can be recorded.
            if (captureVideoDataModel is null)
            {
                return false;
            }
            else
            {
                return !captureVideoDataModel.IsFeatureStarted; // Because if there is a paused video session (not started), both "Record" and this, should be enabled
            }
        }

        /// <summary>
        /// Invoked from tv-program treeview "record" link.
        /// </summary>
        public void recordViaBrowser(TVPrograms.TVProgramItem item)
        {
            // The cast yields null when the display item is not a living TV item.
            var livingItem = item.getDisplayItem() as TVProgram_LivingItemDisplayData;

            recordViaBrowser(livingItem);
        }

        public void recordViaBrowser(TVProgram_LivingItemDisplayData item)
        {
            // The browser opens only after the capture session has started.
            if (startRecording(item, true))
                playInBrowser(item);
        }

        public bool startRecordingInPlayer(TVPrograms.TVProgramItem item)
        {
            var livingItem = item.getDisplayItem() as TVProgram_LivingItemDisplayData;

            return startRecordingInPlayer(livingItem);
        }

        /// <summary>
        /// Invoked from player "capture video" button click.
        /// </summary>
        public bool startRecordingInPlayer(TVProgram_LivingItemDisplayData item)
        {
            return startRecording(item, false);
        }

        public bool startRecording(TVProgram_LivingItemDisplayData item, bool viaBrowser)
        {
            // Any running TV recording is stopped first so a new session can begin.
            if (isRecording())
                stopRecording();

            bool canStart = false;
            if (captureVideoDataModel is null)
                return false;
            var activeSession = captureVideoDataModel.ActiveSession;
            // With no active session, recording starts only if the model allows it. A started
            // active session is stopped unless it is already SaveAll, and recording then proceeds.
            // An active session that is not started leaves canStart false, so the method returns
            // false.
            if (activeSession is null)
            {
                if (captureVideoDataModel.CanStartRecording())
                    canStart = true;
            }
            else if (activeSession is not null &&  activeSession.IsStarted)
            {
                if (activeSession.Type != CaptureSessionMethod.SaveAll)
                    activeSession.stopCaptureSession();
                canStart = true;
            }

            if (canStart)
            {
                var sessionInfo = CaptureSessionInfo.getMethodSessionInfo(CaptureSessionMethod.SaveAll, true, false);
                sessionInfo.ProgramName = item.ChannelName;

                var tags = new TvSessionTags();
                tags.Title = item.Title;
                // Strips the channel suffix from the display name, e.g. "News - Channel 5" with
                // channel "Channel 5" gives "News".
                tags.TvShow = item.PlayerDisplayName.Replace(" - " + item.ChannelName, "");
                tags.Year = Convert.ToString(item.Year);
                tags.TvNetworkName = item.ChannelName;
                tags.Source = item.ChannelName;
                tags.Lyrics = item.Description;

                // The second argument is true only for in-player recording (viaBrowser false); a
                // true result means recording started.
                if (captureVideoDataModel.SaveAllVideoSession.startCaptureSessionFromTvTab(sessionInfo, !viaBrowser, tags, false)) // deleteCurrentSessionMedia 
                {
                    return true;
                }
            }

            return false;
        }

        public void stopRecording()
        {
            // Returns early only when a model exists and reports no TV recording; with no model,
            // the null-conditional calls below do nothing.
            if (captureVideoDataModel?.IsTVRecordingStarted == false)
            {
                return;
            }

            var activeSession = captureVideoDataModel?.ActiveSession;

            // Stops whichever session is active, not only a SaveAll one.
            if (activeSession?.IsStarted == true)
            {
                activeSession.stopCaptureSession();
            }
        }

        /// <summary>
        /// Called on each updateTimeAndPosition tick. A Playing state cancels a pending stop.
        /// Otherwise an ended stream schedules a stop on its first tick, and a later ended tick
        /// more than 9 s after that stops the playlist item. For example, ended ticks at t=0 and
        /// t=5 s do nothing, and one at t=9.5 s stops playback. Non-playing ticks without playEnded
        /// leave the pending state unchanged.
        /// </summary>
        private void checkStopPlayback(bool playEnded)
        {
            if (playerDataModel.PlayingState == PlayingStateType.Playing)
            {
                if (this.isStopPlaybackPending)
                {
                    getLogger().Debug("TVProgramsPlayer.checkStopPlayback: canceling StopPlaybackPending because PlayingState = Playing");
                    this.isStopPlaybackPending = false;
                }
            }
            else
            {
                if (playEnded)
                {
                    var now = DateTime.Now.Ticks;

                    if (this.isStopPlaybackPending)
                    {
                        if (now - this.timeStopPlaybackPendingStarted > this.timeToStopPlayback)
                        {
                            getLogger().Debug("TVProgramsPlayer.checkStopPlayback: stopping playback (timeEllapsed > timeToStopPlayback)");
                            this.isStopPlaybackPending = false;

                            GlobalPlayerControlsDataModel.Instance.CurrentPlayList.stopCurrentItem();
                        }
                    }
                    else
                    {
                        getLogger().Debug("TVProgramsPlayer.checkStopPlayback: scheduling StopPlaybackPending because playEnded");
                        this.isStopPlaybackPending = true;
                        this.timeStopPlaybackPendingStarted = now;
                    }
                }
            }
        }

        /// <summary>
        /// Invoked from tv-program treeview "play in browser" link.
        /// </summary>
        public void playInBrowser(TVPrograms.TVProgramItem item)
        {
            var livingItem = item.getDisplayItem() as TVProgram_LivingItemDisplayData;

            playInBrowser(livingItem);
        }

        public void playInBrowser(TVProgram_LivingItemDisplayData livingItem)
        {
            // A null item passes a null UID; an empty URL means nothing opens and no play event is
            // raised.
            playableUrl = BroadcastEpisodeAPI.getTVPlayableUrl(livingItem?.PlayableEpisodeUID);
            if (!string.IsNullOrEmpty(playableUrl))
            {
                // Opens the URL with Process.Start, outside the embedded browser player, and
                // reports the play start with false, unlike the in-player path.
                Process.Start(playableUrl);
                livingItem.PlayableUrl = playableUrl;

                UserDataEvents.TVPrograms_PlayStarted(livingItem, false);
            }
        }

        private void playUrl(string url)
        {
            // The user station check waits for the player to play this URL.
            TVPrograms.UserTVHelper.CurrentTvPlayerUrl = url;
            // The continuation runs on the caller's synchronization context, so this must be
            // called from a thread that has one; TaskScheduler.FromCurrentSynchronizationContext
            // throws otherwise. A failed login check stops playback through the player commands.
            LoginHelper.IsLoggedIn(url, captureVideoDataModel).ContinueWith((task) =>
            {
                if (task.Result)
                {
                    // The background brush is disabled here and re-enabled in stopTVProgram.
                    BelsaTra.RSControls.SkinHelper.DisableMainWindowBackgroundBrush();
                    browserPlayer.play(url);
                }
                else
                {
                    PlayerControlCommands.Stop();
                }
            },
                TaskScheduler.FromCurrentSynchronizationContext()
            );
        }

        private void startTVProgram()
        {
            // These go through the overrides below, so while recording they reach the capture
            // session, not the browser.
            setVolume(GlobalPlayerControlsDataModel.Instance.Volume);
            setMuted(GlobalPlayerControlsDataModel.Instance.IsMuted);

            playUrl(playableUrl);
        }

        private void stopTVProgram()
        {
            browserPlayer.stop();
            BelsaTra.RSControls.SkinHelper.EnableMainWindowBackgroundBrush();
        }

        public void playExternalUrl(string url, string displayName)
        {
            // The item becomes the current display item of a fresh empty playlist; this path
            // leaves playableUrl unchanged.
            ExternalUrlItemDisplayData item = new ExternalUrlItemDisplayData(displayName) { IsPlaying = true };
            ItemDisplayAndPlayerBusinessLogic.Instance.setCurrentDisplayItem(new PlayList(), item);
            GlobalPlayerControlsDataModel.Instance.setPlayingItemNEW(item);
            GlobalPlayerControlsDataModel.Instance.PlayerKind = PlayerKind.TVPlayer;

            GlobalPlayerControlsDataModel.Instance.IsPlayingVideo = true;
            GlobalPlayerControlsDataModel.Instance.PlayingVideoName = displayName;

            playUrl(url);
        }

        public void setZoomInState(bool zoomIn)
        {
            browserPlayer.setZoomInState(zoomIn);
        }

        #region ItemPlayerBase methods

        protected override bool startActualPlayer(ICustomLivePlayer customLivePlayer, PlayableItem item)
        {
            var livingItem =  item as TVProgram_LivingItemDisplayData;
            if (livingItem != null)
            {
                playableUrl = BroadcastEpisodeAPI.getTVPlayableUrl(livingItem.PlayableEpisodeUID);
                if (!string.IsNullOrEmpty(playableUrl))
                {
                    livingItem.PlayableUrl = playableUrl;

                    GlobalPlayerControlsDataModel.Instance.PlayerKind = PlayerKind.TVPlayer;

                    startTVProgram();

                    // The slider is shown only for non-live items, yet every item is marked
                    // seekable so the slider is enabled when shown.
                    playerDataModel.IsPositionSliderVisible = !livingItem.IsLive;
                    playerDataModel.setCurrentItemIsSeekable(true); // to enable position slider
                    playerDataModel.setPlayingState(PlayingStateType.Playing);

                    GlobalPlayerControlsDataModel.Instance.IsPlayingVideo = true;
                    GlobalPlayerControlsDataModel.Instance.PlayingVideoName = livingItem.PlayableDisplayName;

                    // Passes true to mark an in-player start, versus false from playInBrowser.
                    UserDataEvents.TVPrograms_PlayStarted(livingItem, true);

                    return true;
                }
            }

            // Returns false for any other item type or when no URL resolves, and nothing is
            // started.
            return false;
        }

        protected override void stopActualPlayer()
        {
            // Stopping playback also ends any active capture session.
            stopTVProgram();
            stopRecording();
        }

        public override void pauseOrResumePlaying()
        {
            browserPlayer.pauseOrResumePlaying();
        }

        public override void updateTimeAndPosition()
        {
            if (CanAutoUpdateTimeAndPosition)
            {
                // The browser fills time and position into playerDataModel and reports whether the
                // stream ended, which drives the delayed stop.
                browserPlayer.updateTimeAndPosition(playerDataModel, out bool playEnded);
                checkStopPlayback(playEnded);
            }
        }

        protected override bool canSeekTo(double seekToValue)
        {
            // Any seek value is accepted; seekTo passes the percent straight to the browser.
            return true;
        }

        protected override bool seekTo(double percent)
        {
            return browserPlayer.seekTo(percent);
        }

        public override void setMuted(bool muted)
        {
            // Saved first in either case so onRecordingStateChanged can later restore it to the
            // browser.
            this.mutedSaved = muted;
            if (isRecording()) // If we record a video, the saved value should be applied only after capture stopped
            {
                captureVideoDataModel.SaveAllVideoSession.IsMuted = muted;
            }
            else
            {
                browserPlayer.setMuted(muted);
            }
        }

        public override void setVolume(int volumePercent)
        {
            // Stored, then sent to the session while recording or to the browser otherwise, the
            // same routing as setMuted.
            volumePercentSaved = volumePercent;
            if (isRecording()) // If we record a video, the saved value should be applied only after capture stopped
            {
                captureVideoDataModel.SaveAllVideoSession.VolumeLevel = volumePercent;
            }
            else
            {
                browserPlayer.setVolume(volumePercent);
            }
        }
        #endregion

        #region ICODisturberManaged Members
        bool ICODisturberManaged.isDisturbing(CriticalOperationType coType)
        {
            // A critical operation of type none is never disturbed.
            if (coType == CriticalOperationType.none)
                return false;

            // Otherwise playback disturbs the operation only while the player state is Playing.
            return playerDataModel.PlayingState == PlayingStateType.Playing;
        }

        void ICODisturberManaged.onCOInitiated(CriticalOperationType coType)
        {
            if (coType == CriticalOperationType.none)
                return;

            // The stop is queued on the UI dispatcher rather than run inline, and is skipped while
            // the MFC video player is active.
            if (GlobalPlayerControlsDataModel.Instance.IsMFCVideoPlayerActive == false)
                UIDispatcher.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(StopCurrentPlayingItem));
        }

        /// <summary>
        /// Nothing resumes after the operation ends.
        /// </summary>
        void ICODisturberManaged.onCOFinalized(CriticalOperationType coType)
        {
        }

        static void StopCurrentPlayingItem()
        {
            GlobalPlayerControlsDataModel.Instance.CurrentPlayList.stopCurrentItem();
        }
        #endregion
    }
}
