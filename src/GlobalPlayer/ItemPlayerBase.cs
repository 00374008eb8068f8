/*
 * Base class for the item players. startPlaying sets the global state shared by all players around
 * a virtual startActualPlayer, and stopPlaying and trySeekTo wrap their own overridable hooks in
 * the same way. Each player owns a PlayerDataModel, which GlobalPlayerControlsDataModel exposes as
 * CurrentPlayerDataModel while that player's item is current. The base hooks start nothing, seek
 * nowhere and create no windows; subclasses override them.
 */
using System;
using IxroVex;
using System.Web.UI;
using BelsaTra.RSControls;
using System.Diagnostics;

namespace GlobalPlayer
{
    public class ItemPlayerBase : IVolumeControlListener
    {
        protected PlayerDataModel playerDataModel;

        public ItemPlayerBase()
        {
            // The model is named after the runtime type, so each subclass gets a distinct name.
            playerDataModel = new PlayerDataModel(this.GetType().ToString());
            CanAutoUpdateTimeAndPosition = true;
        }
        public PlayerDataModel getPlayerDataModel()
        {
            return playerDataModel;
        }

        /// <summary>
        /// A null item returns false before any global state is touched. For an item with
        /// IsPlayVideoAsAudio, IsPlayingVideo is first set true and then false, which queues a show
        /// and then a hide. On success the playing state is left to the subclass. On failure it
        /// falls back to Idle with no video. The in-progress count is raised and lowered exactly
        /// once either way, and the result is item.IsPlaying.
        /// </summary>
        public bool startPlaying(ICustomLivePlayer customLivePlayer, PlayableItem item, bool popUpVideoWindow, PlayList pl, bool? next)
        {
            if (item == null)
                return false;

            Trace.WriteLine("*** startPlaying ***");

            GlobalPlayerControlsDataModel.Instance.IsPlayCommandInProgress = true;
            GlobalPlayerControlsDataModel.Instance.IsPlayingVideo = item.IsVideo;

            GlobalPlayerControlsDataModel.Instance.IsForceHideVideoWindow = item.IsPlayVideoAsAudio;

            if (GlobalPlayerControlsDataModel.Instance.IsForceHideVideoWindow)
                GlobalPlayerControlsDataModel.Instance.IsPlayingVideo = false;

            if (popUpVideoWindow && item.IsVideo && !item.IsPlayVideoAsAudio)
                GlobalPlayerControlsDataModel.Instance.raisePopToFrontEvent();

            playerDataModel.setPlayingState(PlayingStateType.Buffering);

            // A player that throws counts as not started, so the command state is always lowered.
            bool started;
            try
            {
                started = startActualPlayer(customLivePlayer, item);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("*** startPlaying failed: " + ex.Message);
                started = false;
            }

            if (started)
            {
                item.IsPlaying = true;
                EqualizerDataModel.Instance.onPlayingStarted();
            }
            else
            {
                item.IsPlaying = false;
                GlobalPlayerControlsDataModel.Instance.IsPlayingVideo = false;
                playerDataModel.setPlayingState(PlayingStateType.Idle);
            }

            GlobalPlayerControlsDataModel.Instance.IsPlayCommandInProgress = false;
            return item.IsPlaying;
        }
        /// <summary>
        /// The base implementation starts nothing, so a player that does not override this always
        /// reports failure.
        /// </summary>
        protected virtual bool startActualPlayer(ICustomLivePlayer customLivePlayer, PlayableItem item)
        {
            return false;
        }

        public virtual void setZoomInState(bool zoomIn)
        {
        }
        /// <summary>
        /// The data model shows Idle before the engine's stop hook runs.
        /// </summary>
        public void stopPlaying()
        {
            playerDataModel.setPlayingState(PlayingStateType.Idle);
            stopActualPlayer();
        }
        protected virtual void stopActualPlayer()
        {
        }

        public virtual void pauseOrResumePlaying()
        {
        }

        public virtual void updateTimeAndPosition()
        {
        }

        /// <summary>
        /// Refuses a target beyond the buffered position when that position is known, a target that
        /// canSeekTo rejects, and any seek while paused unless the player allows it. For example,
        /// with 40 buffered, a seek to 60 returns false. Pending buffers are cleared only when the
        /// seek goes ahead.
        /// </summary>
        public bool trySeekTo(double seekToValue)
        {
            if (playerDataModel.HasBufferedPosition && playerDataModel.BufferedPosition < seekToValue)
            {
                return false;
            }
            else if (!canSeekTo(seekToValue) || (playerDataModel.PlayingState == PlayingStateType.Paused && !CanSeekWhilePaused))
            {
                return false;
            }
            else
            {
                // force immediate and reliable seeking for removal of pending buffers
                AirplayBusinessLogic.Instance.clearBuffers();

                return seekTo(seekToValue);
            }
        }

        /// <summary>
        /// The value is a percentage, matching the 0..100 range that canSeekTo accepts in the base.
        /// </summary>
        protected virtual bool seekTo(double percent)
        { 
            return false;
        }

        /// <summary>
        /// Players that cannot reach every position (a live stream) refuse some values here.
        /// </summary>
        protected virtual bool canSeekTo(double seekToValue)
        {
            return seekToValue >= 0 && seekToValue <= 100;
        }

        public virtual bool CanSeekWhilePaused
        {
            get { return false; }
        }

        /// <summary>
        /// Called with the global volume (0..100); players pass it on to their engine.
        /// </summary>
        public virtual void setVolume(int volumePercent)
        {
        }

        public virtual void setMuted(bool muted)
        {
        }

        public virtual IntPtr CreateVideoWindow(IntPtr ptrParentWnd)
        {
            return IntPtr.Zero;
        }
        public virtual void DestroyVideoWindow()
        {
        }

        /// <summary>
        /// True from construction onward.
        /// </summary>
        public bool CanAutoUpdateTimeAndPosition { get; set; }

        public virtual IntPtr CreateBrowserWindow(string ID, IntPtr ptrParentWnd)
        {
            return IntPtr.Zero;
        }

        public virtual void DestroyBrowserWindow(string ID)
        {
        }
    }
}
