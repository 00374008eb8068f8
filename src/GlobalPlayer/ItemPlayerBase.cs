using System;
using IxroVex;
using System.Web.UI;
using BelsaTra.RSControls;
using System.Diagnostics;

namespace GlobalPlayer
{
    /// <summary>
    /// Base for item players. Subclasses override startActualPlayer, stopActualPlayer and seekTo.
    /// The defaults do nothing and report failure.
    /// </summary>
    public class ItemPlayerBase 
    {
        protected PlayerDataModel playerDataModel;

        public ItemPlayerBase()
        {
            playerDataModel = new PlayerDataModel(this.GetType().ToString());
            CanAutoUpdateTimeAndPosition = true;
        }
        public PlayerDataModel getPlayerDataModel()
        {
            return playerDataModel;
        }

        /// <summary>
        /// IsPlayCommandInProgress is raised and lowered as a pair around the start. A video played
        /// as audio is marked not-video, so no video window is shown for it.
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

            if (startActualPlayer(customLivePlayer, item))
            {
                item.IsPlaying = true;
                EqualizerDataModel.Instance.onPlayingStarted();
            }
            else
            {
                // On failure, the video and buffering state set above are rolled back to idle.
                item.IsPlaying = false;
                GlobalPlayerControlsDataModel.Instance.IsPlayingVideo = false;
                playerDataModel.setPlayingState(PlayingStateType.Idle);
            }

            GlobalPlayerControlsDataModel.Instance.IsPlayCommandInProgress = false;
            return item.IsPlaying;
        }
        protected virtual bool startActualPlayer(ICustomLivePlayer customLivePlayer, PlayableItem item)
        {
            return false;
        }

        public virtual void setZoomInState(bool zoomIn)
        {
        }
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
        /// Refuses to seek past the buffered position when one is known. Otherwise pending buffers
        /// are cleared first, so the seek takes effect at once.
        /// </summary>
        public bool trySeekTo(double seekToValue)
        {
            if (playerDataModel.HasBufferedPosition && playerDataModel.BufferedPosition < seekToValue)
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

        protected virtual bool seekTo(double percent)
        { 
            return false;
        }

        public virtual IntPtr CreateVideoWindow(IntPtr ptrParentWnd)
        {
            return IntPtr.Zero;
        }
        public virtual void DestroyVideoWindow()
        {
        }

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
