/*
 * Holds the player state that all playback controls share as one process-wide instance: the
 * current item and playlist, volume and mute, shuffle and loop, the active player kind, the
 * recording session, and where the single video host element sits. Setters compare against the
 * stored value and raise change notifications through the inherited Notify and SetAndNotify.
 * Volume and mute changes are also pushed to every registered IVolumeControlListener. Moving the
 * video goes through updateVideoPlayerLocation, which takes the host out of one placeholder and
 * puts it into another, and adjusts the main window's minimum size, position and Topmost flag
 * around item-display-only mode. PlayerCommandState, further down, holds the enable flags for the
 * playback commands and raises one change event whenever any of them flips.
 */
using System;
using System.Collections.Generic;
using IxroVex;
using SolneTor;
using ManagedInterfaces;
using BelsaTra.RSControls;
using BelsaTra.Utils;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;

namespace GlobalPlayer
{
    /// <summary>
    /// Reached through Instance. Notify and SetAndNotify are not defined here, so they come from
    /// BindableObject.
    /// </summary>
    public class GlobalPlayerControlsDataModel : BindableObject
    {
        /// <summary>
        /// Runs once, before Instance is first used. Instance must be assigned before its
        /// mediaKeyHandler is read, so the handler handed to WPFWindow belongs to the singleton and
        /// media keys end up in HandleKey.
        /// </summary>
        static GlobalPlayerControlsDataModel()
        {
            Instance = new GlobalPlayerControlsDataModel();
            WPFWindow.MediaKeyHandler = Instance.mediaKeyHandler;
        }

        //the singleton instance
        public static GlobalPlayerControlsDataModel Instance { get; private set; }

        /// <summary>
        /// This is a counter rather than a flag, so overlapping play commands nest: each true adds
        /// one and each false subtracts one, and the property reads true while the count is above
        /// zero. For example, two overlapping startPlaying calls raise it to 2, and after one
        /// finishes it is 1, which still reads true.
        /// </summary>
        int isPlayCommandInProgress = 0;
        public bool IsPlayCommandInProgress
        {
            get { return isPlayCommandInProgress > 0; }
            set
            {
                if (value)
                    ++isPlayCommandInProgress;
                else
                    --isPlayCommandInProgress;

                // The log shows both the value that was set and the count that remains after it.
                Logger.Instance().WriteLog(LogLevels.traceLogLevelLocal, "GLOBAL PLAYER set IsPlayCommandInProgress to " + value + ", remains " + isPlayCommandInProgress);
            }
        }

        /// <summary>
        /// Starts as DummyItem, and setPlayingItemNEW maps null to DummyItem as well. As a result,
        /// getters such as IsTVPlayerActive can read IsPlaying without a null check.
        /// </summary>
        protected PlayableItem currentPlayingItem = PlayableItem.DummyItem;

        private PlayList currentPlayList = new PlayList();
        /// <summary>
        /// Placeholder model until setPlayingItemNEW switches to the model of the player chosen for
        /// the first real item.
        /// </summary>
        private PlayerDataModel currentPlayerDataModel = new PlayerDataModel("DummyPlayerDataModel");

        /// <summary>
        /// Receives every accepted mute and volume change. The volume starts at 50 on the 0..100
        /// scale that the Volume setter enforces.
        /// </summary>
        private List<IVolumeControlListener> volumeControlsListeners = new List<IVolumeControlListener>();
        private int volume = 50;

        /// <summary>
        /// These three fields decide whether size changes raise the adjust-video-window event. The
        /// event fires only while the size is bound and not in full screen. A factor of 1 means the
        /// video is shown at 100%.
        /// </summary>
        private Size detachedVideoSize = new Size(0, 0);
        private bool isVideoSizeBound = true; // true for default values (scale with 100%)
        private int videoSizeFactor = 1;

        private string playingVideoName = "";
        /// <summary>
        /// Stays -1 until the PlayingVideoState setter stores a value.
        /// </summary>
        private int playingVideoState = -1;

        /// <summary>
        /// A public field without change notification. Nothing in this class reads or writes it
        /// after it is initialised.
        /// </summary>
        public Rect rectVideoWindow = new Rect(0, 0, 0, 0);

        /// <summary>
        /// Created lazily by startUpdateTimer and never replaced afterwards.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer updateTimer;

        private bool isMuted = false;
        private bool isShuffleOn = false;
        private LoopPlayMode loopPlayState = LoopPlayMode.LoopPlayModeOff;
        private bool isPlayingVideo = false;

        /// <summary>
        /// The initial state decides which placeholder initVideoPlayerGUI puts the video host into
        /// first.
        /// </summary>
        private VideoHostState currentVideoHostState = VideoHostState.Miniplayer;
        /// <summary>
        /// Filled by initVideoPlayerGUI with one entry for each of four states. Until then,
        /// showOrHideVideoInHolder finds no key and does nothing.
        /// </summary>
        private Dictionary<VideoHostState, IVideoPlayerUserControl> videoPlaceHolders = new Dictionary<VideoHostState, IVideoPlayerUserControl>();

        private bool isVideoFullScreen = false;
        private bool isForceHideVideoWindow = false;

        private System.Windows.UIElement videoHost;

        /// <summary>
        /// Remembered so that setEmbeddedMode and onMainWndFoldingStateChanged can choose between
        /// MainTab (tabs only) and Miniplayer.
        /// </summary>
        private bool tormeraMainWindowShowsTabsOnly = false;

        /// <summary>
        /// The state that toggleItemDisplayOnlyMode returns to when it leaves item-display-only
        /// mode.
        /// </summary>
        private VideoHostState videoHostStateBeforeItemDisplayOnly = VideoHostState.ItemDisplayOnlyMode;
        /// <summary>
        /// The main window's Topmost value, saved when leaving item-display-only mode and reapplied
        /// when entering it again.
        /// </summary>
        private bool isPinnedInItemDisplayOnly = false;     //only needed while not HTML
        /// <summary>
        /// The main window's minimum size divided by the zoom factor. It is saved when entering
        /// item-display-only mode and multiplied back by the zoom of that moment when leaving.
        /// </summary>
        private Size minSize_Tormera = new Size();

        /// <summary>
        /// Repeated calls do nothing once the timer exists. Because this is a DispatcherTimer, each
        /// Tick runs on the dispatcher thread of the thread that calls this method.
        /// </summary>
        public void startUpdateTimer()
        {
            if(updateTimer==null)
            {
                updateTimer = new DispatcherTimer();
                updateTimer.Interval = TimeSpan.FromMilliseconds(500);
                updateTimer.Tick += updateTimer_Tick;
                updateTimer.Start();
            }
        }

        /// <summary>
        /// Polls only while the current item plays. The player is picked by item type through
        /// get_ItemPlayer, so a radio item is polled on the auto-rip player.
        /// </summary>
        private void updateTimer_Tick(object sender, EventArgs e)
        {
            if(CurrentPlayingItem.IsPlaying)
                getCurrentItemPlayer().updateTimeAndPosition();
        }

        /// <summary>
        /// Returns true only when the item actually changed, and null counts as DummyItem. If the
        /// old item is playing, it is stopped through the playlist before currentPlayingItem is
        /// replaced. CurrentPlayerDataModel then switches to the data model of the new item's
        /// player, and two notifications follow. Passing the current item again changes nothing and
        /// returns false.
        /// </summary>
        public bool setPlayingItemNEW(PlayableItem newItem)
        {
            var itemChanged = false;
            if(newItem == null)
                newItem = PlayableItem.DummyItem;
            if(currentPlayingItem != newItem)
            {
                itemChanged = true;
                if(currentPlayingItem.IsPlaying)
                    CurrentPlayList.stopCurrentItem();
                currentPlayingItem = newItem;
                CurrentPlayerDataModel = get_ItemPlayer(newItem).getPlayerDataModel();
                
                Logger.Instance().WriteLog(LogLevels.traceLogLevelLocal, "GLOBAL PLAYER new CurrentPlayingItem is " + currentPlayingItem.Id4Logging);
                Notify("CurrentPlayingItem");
                onDisplayOrPlayingItemChanged();
            }
          
            return itemChanged;
        }



            
        /// <summary>
        /// Read-only on purpose: every change goes through setPlayingItemNEW, so the stop, model
        /// switch and notifications stay together.
        /// </summary>
        public virtual PlayableItem CurrentPlayingItem
        {
            get { return currentPlayingItem; }
        }

        /// <summary>
        /// Only this one notification is raised, because DisplayCurrentPlayingAsButton depends on
        /// both the mode and the video state.
        /// </summary>
        public void onDisplayOrPlayingItemChanged()
        {
            Notify("DisplayCurrentPlayingAsButton");
        }

        /// <summary>
        /// True whenever the item display is not in connected mode, and also while a video plays,
        /// in either mode.
        /// </summary>
        public bool DisplayCurrentPlayingAsButton
        {
            get
            {
                //during browsing the Stationpage, the currentPlayingItem is shown only as a (running) button at the left (side panel of tormera). This also applies for videos, because there is no video placeholder there
                //when entering Tormera, the currentPlayingItem is shown only as a button in the same manner

                return !IxroVex.ItemDisplayAndPlayerBusinessLogic.isConnectedMode() || IsPlayingVideo;
            }
        }

        /// <summary>
        /// The setter stops the outgoing list's item without changing the current playing item,
        /// then refreshes the new list's next and previous buttons. Because the refresh is called
        /// on the new value right away, a null value must not be assigned. Assigning the same list
        /// again does nothing.
        /// </summary>
        public PlayList CurrentPlayList
        {
            get { return currentPlayList; }
            set
            {
                if (currentPlayList != value)
                {
                    if (currentPlayList != null)
                        currentPlayList.stopCurrentItem_dontchangecurrentplayingitem();

                    currentPlayList = value;
                    currentPlayList.updateNextAndPrevButtonsState();
                    Notify("CurrentPlayList");
                }
            }
        }

        /// <summary>
        /// Shortcut for get_ItemPlayer applied to the current item, which is DummyItem when nothing
        /// is set.
        /// </summary>
        public ItemPlayerBase getCurrentItemPlayer()
        {
            return get_ItemPlayer(currentPlayingItem);
        }

        /// <summary>
        /// Radio_LivingItemDisplayData items go to the shared auto-rip player. Every other item,
        /// DummyItem included, goes to the shared live player. Both instances are static on
        /// PlayList.
        /// </summary>
        public ItemPlayerBase get_ItemPlayer(PlayableItem item)
        {
            return item is Radio_LivingItemDisplayData ? PlayList.AutoRipPlayerInstance : PlayList.LivePlayerInstance;
        }

        /// <summary>
        /// Unlike the CurrentPlayList setter, this swaps the list without stopping anything. It
        /// acts only when oldPlaylist is the current list and the new one is not null; otherwise
        /// the call is ignored.
        /// </summary>
        public void replacePlaylists(PlayList oldPlaylist, PlayList newPlaylist)
        {
            if (currentPlayList == oldPlaylist && newPlaylist != null)
            {
                currentPlayList = newPlaylist;
                currentPlayList.updateNextAndPrevButtonsState();
                Notify("CurrentPlayList");
            }
        }

        /// <summary>
        /// Set by setPlayingItemNEW whenever the current item changes, so bindings follow the
        /// active player's model.
        /// </summary>
        public PlayerDataModel CurrentPlayerDataModel
        {
            get { return currentPlayerDataModel; }
            set
            {
                if (currentPlayerDataModel != value)
                {
                    currentPlayerDataModel = value;
                    Notify("CurrentPlayerDataModel");
                }
            }
        }

        /// <summary>
        /// MFCPlayer until a player sets another kind.
        /// </summary>
        private PlayerKind playerKind = PlayerKind.MFCPlayer;

        /// <summary>
        /// Which non-radio player plays now; the players set it when they start.
        /// </summary>
        public PlayerKind PlayerKind
        {
            get { return playerKind; }
            // The three Is...Active properties are derived from the kind, so a change notifies
            // them as well. Within this class, only a kind change notifies them.
            set
            {
                if (playerKind != value)
                {
                    playerKind = value;
                    Notify("PlayerKind");
                    Notify("IsTVPlayerActive");
                    Notify("IsMediaPlayerActive");
                    Notify("IsMFCVideoPlayerActive");
                }
            }
        }

        /// <summary>
        /// The kind's player is active while the current item plays with it.
        /// </summary>
        public bool IsTVPlayerActive
        {
            get { return playerKind == PlayerKind.TVPlayer && currentPlayingItem.IsPlaying; }
        }

        public bool IsMediaPlayerActive
        {
            get { return playerKind == PlayerKind.MediaPlayer && currentPlayingItem.IsPlaying; }
        }

        public bool IsMFCVideoPlayerActive
        {
            // On top of the kind and play checks, this one also requires isPlayingVideo, so MFC
            // audio playback reads false.
            get { return playerKind == PlayerKind.MFCPlayer && currentPlayingItem.IsPlaying && isPlayingVideo; }
        }

        /// <summary>
        /// The capture session that records the played item (a TV programme), null when none
        /// does; the controls show the recording state from it.
        /// </summary>
        public Capture.VideoSession RecordingSession { get; private set; }

        public bool IsRecordingPlayingItem
        {
            get { return RecordingSession != null; }
        }

        /// <summary>
        /// Raises notifications only when the session changes. Passing null clears the recording
        /// state, and IsRecordingPlayingItem then reads false.
        /// </summary>
        public void onRecordingStateChanged(Capture.VideoSession recordingSession)
        {
            if (RecordingSession != recordingSession)
            {
                RecordingSession = recordingSession;
                Notify("RecordingSession");
                Notify("IsRecordingPlayingItem");
            }
        }

        /// <summary>
        /// A new listener is given the current mute and volume straight away, so it starts in step
        /// without waiting for the next change. Duplicates are not checked: a listener added twice
        /// is called twice per change.
        /// </summary>
        public void addVolumeControlListener(IVolumeControlListener listener)
        {
            volumeControlsListeners.Add(listener);

            listener.setMuted(isMuted);
            listener.setVolume(volume);
        }

        public void removeVolumeControlListener(IVolumeControlListener listener)
        {
            volumeControlsListeners.Remove(listener);
        }


        public bool IsMuted
        {
            get { return isMuted; }
            // Notifies bindings first, then pushes the new state to every listener. Setting the
            // same value again reaches neither.
            set
            {
                if (isMuted != value)
                {
                    isMuted = value;
                    Notify("IsMuted");
                    foreach (IVolumeControlListener listener in volumeControlsListeners)
                         listener.setMuted(isMuted);
                }
            }
        }

        public int Volume
        {
            get { return volume; }
            // Values outside 0..100 and unchanged values are ignored; they are not clamped. Any
            // accepted change also unmutes. For example, at 99, VolumeUp in HandleKey tries 101,
            // which is rejected, so the volume stays at 99.
            set
            {
                if ((volume != value) && (value >= 0) && (value <= 100))
                {
                    volume = value;
                    Notify("Volume");
                    foreach (IVolumeControlListener listener in volumeControlsListeners)
                        listener.setVolume(volume);

                    IsMuted = false;
                }
            }
        }

        /// <summary>
        /// Sets both fields directly. This skips the range check and the change notifications, but
        /// still pushes both values to every listener.
        /// </summary>
        public void InitializeVolume(int volumePercent, bool muted)
        {
            volume = volumePercent;
            isMuted = muted;

            foreach (IVolumeControlListener listener in volumeControlsListeners)
            {
                listener.setMuted(isMuted);
                listener.setVolume(volume);
            }
        }

        /// <summary>
        /// Shuffle applies only when the user switch is on and the current playlist allows
        /// shuffling.
        /// </summary>
        public bool UseShuffle()
        {
            //implements the "RandomPlay"-Logic
            if(IsShuffleOn && CurrentPlayList.CanShuffle)
                return true;
            else
                return false;
        }

        public bool IsShuffleOn
        {
            get { return isShuffleOn; }
            // Next and previous availability depends on shuffle, so the buttons are refreshed
            // after each real change.
            set
            {
                if (isShuffleOn != value)
                {         
                    isShuffleOn = value;
                    Notify("IsShuffleOn");

                    // update prev next button state according to shuffle state
                    CurrentPlayList.updateNextAndPrevButtonsState();
                }
            }
        }

        public LoopPlayMode LoopPlayState
        {
            get { return loopPlayState; }
            // The buttons are refreshed on every assignment, because the result of SetAndNotify is
            // ignored here.
            set
            {
                SetAndNotify(ref loopPlayState, value);

                // update prev next button state according to loop-play state
                CurrentPlayList.updateNextAndPrevButtonsState();
            }
        }

        public bool IsPlayingVideo
        {
            get { return isPlayingVideo; }
            set
            {
                // SetAndNotify reports whether the value changed, and only then is the holder of
                // the current host state shown or hidden. This is queued on the UI dispatcher,
                // with the new value captured, so it runs after the current call returns.
                if (SetAndNotify(ref isPlayingVideo, value, new string[] { "IsPlayingVideo", "DisplayCurrentPlayingAsButton" }))
                {
                    // display/hide video in holder according to Video mode (attached/detached)
                    UIDispatcher.BeginInvoke(() => showOrHideVideoInHolder(currentVideoHostState, value));
                }
            }
        }

        public bool IsVideoDetached
        {
            get
            {
                return currentVideoHostState == VideoHostState.Detached;
            }
        }

        public bool IsItemDisplayOnlyMode
        {
            get { return currentVideoHostState == VideoHostState.ItemDisplayOnlyMode; }
        }

        /// <summary>
        /// A change raises the adjust event only while the video is detached and playing, because
        /// only the detached window is resized.
        /// </summary>
        public bool IsVideoFullScreen
        {
            get { return isVideoFullScreen; }
            set
            {
                if(isVideoFullScreen != value)
                {
                    isVideoFullScreen = value;
                    Notify("IsVideoFullScreen");
                    if (IsVideoDetached && isPlayingVideo)
                        raiseAdjustVideoWindowEvent();
                }
            }
        }

        /// <summary>
        /// A plain flag without notification. startPlaying sets it from IsPlayVideoAsAudio for each
        /// item.
        /// </summary>
        public bool IsForceHideVideoWindow
        {
            get { return isForceHideVideoWindow; }
            set
            {
                isForceHideVideoWindow = value;
            }
        }

        /// <summary>
        /// Does nothing unless a video is playing. X5 and Maximized change nothing, and FullScreen
        /// leaves the size settings alone. For X2, the call leaves full screen, binds the size and
        /// sets the factor to 2; the factor setter then raises the adjust event because the size is
        /// bound.
        /// </summary>
        public void setVideoMode(VideoDialogModeType mode)
        {
            if (IsPlayingVideo)
            {
                switch (mode)
                {
                    case VideoDialogModeType.X1:
                        IsVideoFullScreen = false;
                        IsVideoSizeBound = true;
                        VideoSizeFactor = 1;
                        break;

                    case VideoDialogModeType.X2:
                        IsVideoFullScreen = false;
                        IsVideoSizeBound = true;
                        VideoSizeFactor = 2;
                        break;

                    case VideoDialogModeType.X5:
                    case VideoDialogModeType.Maximized:
                        break;

                    case VideoDialogModeType.FullScreen:
                        IsVideoFullScreen = true;
                        break;
                }
            }
        }

        public Size DetachedVideoSize
        {
            get
            {
                return detachedVideoSize;
            }

            // Raises no change notification. A new size triggers the adjust event only while the
            // size is bound and not in full screen.
            set
            {
                // this = GlobalPlayerControlsDataModel.Instance !!!
                if (detachedVideoSize != value)
                {
                    detachedVideoSize = value;

                    // adjust video mode window
                    if (isVideoSizeBound && !isVideoFullScreen)
                        raiseAdjustVideoWindowEvent();
                }
            }
        }

        public bool IsVideoSizeBound
        {
            get
            {
                return isVideoSizeBound;
            }
            // Changing this neither notifies nor adjusts. The next size or factor change acts on
            // the new value.
            set
            {
                if (isVideoSizeBound != value)
                {
                    isVideoSizeBound = value;
                }
            }
        }

        public int VideoSizeFactor
        {
            get
            {
                return videoSizeFactor;
            }
            // Not compared against the old value, so assigning the same factor still raises the
            // adjust event while the size is bound.
            set
            {
                videoSizeFactor = value;
                if (isVideoSizeBound)
                    raiseAdjustVideoWindowEvent();
            }
        }

        public string PlayingVideoName
        {
            get
            {
                return playingVideoName;
            }
            set
            {
                if (value != playingVideoName)
                {
                    playingVideoName = value;
                    Notify("PlayingVideoName");
                }
            }
        }

        public int PlayingVideoState
        {
            get
            {
                return playingVideoState;
            }
            set
            {
                if (value != playingVideoState)
                {
                    playingVideoState = value;
                    Notify("PlayingVideoState");
                }
            }
        }

        /// <summary>
        /// Backing event for OnAdjustVideoWindow, raised by the size, full-screen and
        /// detached-holder changes.
        /// </summary>
        private event EventHandler AdjustVideoWindowEvent;
        private void raiseAdjustVideoWindowEvent()
        {
            if (AdjustVideoWindowEvent != null)
                AdjustVideoWindowEvent(this, new EventArgs());
        }

        /// <summary>
        /// The first subscriber is assigned directly. Later ones are combined while locking the
        /// delegate that is current at that moment. Removing with no subscribers does nothing.
        /// </summary>
        public event EventHandler OnAdjustVideoWindow
        {
            add
            {
                if (AdjustVideoWindowEvent != null)
                {
                    lock (AdjustVideoWindowEvent)
                    {
                        AdjustVideoWindowEvent += value;
                    }
                }
                else
                {
                    AdjustVideoWindowEvent = value;
                }
            }
            remove
            {
                if (AdjustVideoWindowEvent != null)
                {
                    lock (AdjustVideoWindowEvent)
                    {
                        AdjustVideoWindowEvent -= value;
                    }
                }
            }
        }


        /// <summary>
        /// Backing event for OnForceHideVideoWindowEvent. Callers outside this class raise it
        /// through raiseForceHideVideoWindowEvent.
        /// </summary>
        private event EventHandler ForceHideVideoWindowEvent;
        public void raiseForceHideVideoWindowEvent()
        {
            if (ForceHideVideoWindowEvent != null)
                ForceHideVideoWindowEvent(this, new EventArgs());
        }

        public event EventHandler OnForceHideVideoWindowEvent
        {
            add
            {
                if (ForceHideVideoWindowEvent != null)
                {
                    lock (ForceHideVideoWindowEvent)
                    {
                        ForceHideVideoWindowEvent += value;
                    }
                }
                else
                {
                    ForceHideVideoWindowEvent = value;
                }
            }
            remove
            {
                if (ForceHideVideoWindowEvent != null)
                {
                    lock (ForceHideVideoWindowEvent)
                    {
                        ForceHideVideoWindowEvent -= value;
                    }
                }
            }
        }



        /// <summary>
        /// Backing event for OnPopToFront. startPlaying raises it for a video that will be shown as
        /// video when a pop-up is requested.
        /// </summary>
        private event EventHandler PopToFrontEvent;
        public void raisePopToFrontEvent()
        {
            if (PopToFrontEvent != null)
                PopToFrontEvent(this, new EventArgs());
        }

        public event EventHandler OnPopToFront
        {
            add
            {
                if (PopToFrontEvent != null)
                {
                    lock (PopToFrontEvent)
                    {
                        PopToFrontEvent += value;
                    }
                }
                else
                {
                    PopToFrontEvent = value;
                }
            }
            remove
            {
                if (PopToFrontEvent != null)
                {
                    lock (PopToFrontEvent)
                    {
                        PopToFrontEvent -= value;
                    }
                }
            }
        }

        /// <summary>
        /// Must run before any video is shown, because it fills the four placeholders. It then
        /// places the one video host element into the placeholder of the current state, which is
        /// Miniplayer unless the state changed earlier.
        /// </summary>
        public void initVideoPlayerGUI(UIElement videoHost, IVideoPlayerUserControl videoPlaceholderMain, IVideoPlayerUserControl videoPlaceholderMP, IVideoPlayerUserControl videoPlaceholder_ItemDisplayOnlyMode, IVideoPlayerUserControl videoPlaceHolderDetached)
        {
            this.videoHost = videoHost;
            videoPlaceHolders[VideoHostState.MainTab] = videoPlaceholderMain;
            videoPlaceHolders[VideoHostState.Miniplayer] = videoPlaceholderMP;
            videoPlaceHolders[VideoHostState.ItemDisplayOnlyMode] = videoPlaceholder_ItemDisplayOnlyMode;
            videoPlaceHolders[VideoHostState.Detached] = videoPlaceHolderDetached;
            videoPlaceHolders[currentVideoHostState].VideoPlaceHolder.Children.Add(videoHost);
        }

        /// <summary>
        /// Only the embedded states follow the folding of the main window. In Detached or
        /// ItemDisplayOnlyMode, the flag is only remembered for a later setEmbeddedMode.
        /// </summary>
        public void onMainWndFoldingStateChanged(bool showVideoInTabsOnly)
        {
            tormeraMainWindowShowsTabsOnly = showVideoInTabsOnly;

            if (currentVideoHostState == VideoHostState.MainTab ||
                currentVideoHostState == VideoHostState.Miniplayer)
            {
                VideoHostState newState = showVideoInTabsOnly ? VideoHostState.MainTab : VideoHostState.Miniplayer;
                if (newState != currentVideoHostState)
                    updateVideoPlayerLocation(newState);
            }
        }

        /// <summary>
        /// The same UIElement is moved between holders, and a WPF element can have only one visual
        /// parent. That is why updateVideoPlayerLocation hides the old holder, which clears its
        /// children, before showing the new one. Showing adds the host only to an empty holder. The
        /// detached holder raises the adjust event on both show and hide, so its window follows.
        /// </summary>
        void showOrHideVideoInHolder(VideoHostState videoHostState, bool show)
        {
            if (videoPlaceHolders.ContainsKey(videoHostState))
            {
                IVideoPlayerUserControl videoPlaceHolder = videoPlaceHolders[videoHostState];

                if (show)
                {
                    // if video host is not added to video place holder
                    if (videoPlaceHolder.VideoPlaceHolder.Children.Count == 0)
                        videoPlaceHolder.VideoPlaceHolder.Children.Add(videoHost);

                    videoPlaceHolder.setVisible(show);

                    if (videoHostState == VideoHostState.Detached)
                        raiseAdjustVideoWindowEvent();
                }
                else
                {
                    if (videoPlaceHolder.VideoPlaceHolder.Children.Count > 0)
                        videoPlaceHolder.VideoPlaceHolder.Children.Clear();

                    videoPlaceHolder.setVisible(false);

                    if (videoHostState == VideoHostState.Detached)
                        raiseAdjustVideoWindowEvent();
                }
            }
        }

        public void setDetachedMode()
        {
            updateVideoPlayerLocation(VideoHostState.Detached);
        }

        public void setEmbeddedMode()
        {
            // Returns the video to the main window, choosing the tab or the mini-player according
            // to the last folding state.
            updateVideoPlayerLocation(tormeraMainWindowShowsTabsOnly ? VideoHostState.MainTab : VideoHostState.Miniplayer);
        }

        public void setItemDisplayOnlyMode()
        {
            updateVideoPlayerLocation(VideoHostState.ItemDisplayOnlyMode);
        }

        /// <summary>
        /// On entering, the current state is saved, so toggling again returns to Detached, MainTab
        /// or Miniplayer as it was before.
        /// </summary>
        public void toggleItemDisplayOnlyMode()
        {
            if (IsItemDisplayOnlyMode)
                updateVideoPlayerLocation(videoHostStateBeforeItemDisplayOnly);
            else
            {
                videoHostStateBeforeItemDisplayOnly = currentVideoHostState;
                setItemDisplayOnlyMode();
            }
        }

        /// <summary>
        /// A call for the state already in use returns early, unless the video is in full screen;
        /// in that case the call still runs, so it leaves full screen. The order matters: the old
        /// holder is emptied before the new one is filled, and full screen is left before the move.
        /// The window position and minimum size are reset only when entering or leaving
        /// item-display-only mode.
        /// </summary>
        void updateVideoPlayerLocation(VideoHostState newVideoHostState)
        {
            if(currentVideoHostState == newVideoHostState && !IsVideoFullScreen)
            {
                return;
            }

            // Leaving item-display-only mode: its pin state is saved, and the main window is
            // unpinned for the other states.
            if (currentVideoHostState == VideoHostState.ItemDisplayOnlyMode)
            {
                isPinnedInItemDisplayOnly = Application.Current.MainWindow.Topmost;
                Application.Current.MainWindow.Topmost = false;
            }

            // hide video in video place holder for current video host state
            showOrHideVideoInHolder(currentVideoHostState, false); 

            if (IsVideoFullScreen)
                IsVideoFullScreen = false;

            // display video in video place holder for the new video host state
            if (IsPlayingVideo)
                showOrHideVideoInHolder(newVideoHostState, true); 

            // Minimum sizes are saved divided by the zoom factor and applied multiplied by it. For
            // example, at zoom 1.25, item-display-only mode gets a MinWidth of 600 × 1.25 = 750.
            double zoomFactor = GUIUtils.GetZoomFactor();
            bool resetWindowPosition = false;

            // for min size (w/h), use 600 for width and for height the size for the extended or for the folded state
            if (newVideoHostState == VideoHostState.ItemDisplayOnlyMode)
            {
                resetWindowPosition = true;
                // Saved only when entering, so it holds the size of the normal layout that is
                // restored on leaving.
                minSize_Tormera.Width = Application.Current.MainWindow.MinWidth / zoomFactor;
                minSize_Tormera.Height = Application.Current.MainWindow.MinHeight / zoomFactor;
            }
            else if (currentVideoHostState == VideoHostState.ItemDisplayOnlyMode)
                resetWindowPosition = true;

            // Updated only after the window calculations, which still need the old state to tell
            // whether they are entering or leaving.
            currentVideoHostState = newVideoHostState;

            Notify("IsVideoDetached");
            Notify("IsItemDisplayOnlyMode");

            if (resetWindowPosition)
            {
                Rect rectToSetTo;
                if (currentVideoHostState == VideoHostState.ItemDisplayOnlyMode)
                {
                    rectToSetTo = MainWndStatus.Instance.MainWndItemDisplayOnlyRect.ZoomRect(zoomFactor, false);
                    //very eager resizing within ItemdisplayOnly mode isn't really limited to 600x400 - is Event dependant or at least not simultaneus for both values
                    Application.Current.MainWindow.MinWidth = 600*zoomFactor;
                    Application.Current.MainWindow.MinHeight = GlobalItemDisplayDataModel.Instance.MinHeightForItemDisplayOnly * zoomFactor;
                }
                else
                {
                    rectToSetTo = MainWndStatus.Instance.MainWndRect.ZoomRect(zoomFactor, false);
                    Application.Current.MainWindow.MinWidth = minSize_Tormera.Width * zoomFactor;
                    Application.Current.MainWindow.MinHeight = minSize_Tormera.Height * zoomFactor;
                }

                Application.Current.MainWindow.SetWindowPosition(rectToSetTo);
            }

            // The saved pin state is reapplied at ApplicationIdle priority, so it runs after the
            // higher-priority dispatcher work that is already queued.
            if (newVideoHostState == VideoHostState.ItemDisplayOnlyMode)
                UIDispatcher.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => Application.Current.MainWindow.Topmost = isPinnedInItemDisplayOnly));
        }

        /// <summary>
        /// Ignored outside item-display-only mode. The height is given unzoomed and multiplied by
        /// the current zoom.
        /// </summary>
        public void UpdateItemDisplayOnlyWindowMinHeightBecauseOfEditing(double minHeightForItemDisplay)
        {
            if (currentVideoHostState == VideoHostState.ItemDisplayOnlyMode)
            {
                double zoomFactor = GUIUtils.GetZoomFactor();
                Application.Current.MainWindow.MinHeight = minHeightForItemDisplay * zoomFactor;
            }
        }


        /// <summary>
        /// Takes a snapshot of where the video sits before full screen. MainTab and Miniplayer both
        /// count as in the main window.
        /// </summary>
        public void initStatesForFullScreen()
        {
            IsVideoBeforeFullScreenInMain = currentVideoHostState == VideoHostState.MainTab || currentVideoHostState == VideoHostState.Miniplayer;
            IsVideoBeforeFullScreenDetached = currentVideoHostState == VideoHostState.Detached;
            IsVideoBeforeFullScreenItemDisplayOnly = currentVideoHostState == VideoHostState.ItemDisplayOnlyMode;
        }


        public bool IsVideoBeforeFullScreenInMain { get; private set; }

        public bool IsVideoBeforeFullScreenDetached { get; private set; }

        public bool IsVideoBeforeFullScreenItemDisplayOnly { get; private set; }

        //this object disables and enables the PlayBackCommands

        private PlayerCommandState playerCommandState = new PlayerCommandState();

        /// <summary>
        /// One instance for the object's whole lifetime, so subscribers to
        /// PlayerCommandStateChanged stay attached.
        /// </summary>
        public PlayerCommandState PlayerCommandState
        {
            get { return playerCommandState; }
        }

        /// <summary>
        /// Only recognised keys are marked handled; all other keys continue to propagate.
        /// </summary>
        private void mediaKeyHandler(KeyEventArgs e)
        {
            e.Handled = HandleKey(e.Key);
        }

        /// <summary>
        /// The volume keys step by 2 through the Volume setter, so a step past 0 or 100 is
        /// rejected. The play/pause key plays when play can execute, and otherwise pauses. Returns
        /// false for any other key.
        /// </summary>
        public bool HandleKey(Key key)
        {
            var handled = true;

            switch (key)
            {
                case Key.VolumeMute:
                    IsMuted = !IsMuted;
                    break;
                case Key.VolumeDown:
                    Volume -= 2;
                    break;
                case Key.VolumeUp:
                    Volume += 2;
                    break;
                case Key.MediaNextTrack:
                    IxroVex.PlayerControlCommands.Next();
                    break;
                case Key.MediaPreviousTrack:
                    IxroVex.PlayerControlCommands.Previous();
                    break;
                case Key.MediaStop:
                    IxroVex.PlayerControlCommands.Stop();
                    break;
                case Key.MediaPlayPause:
                    if (IxroVex.PlayerControlCommands.CanExecutePlay())
                        IxroVex.PlayerControlCommands.Play();
                    else
                        IxroVex.PlayerControlCommands.Pause();
                    break;
                default:
                    handled = false;
                    break;
            }

            return handled;
        }

        //events to enable/disable the previous/next buttons in Player and in ItemDisplays according to current track in result list
        //(may also be enabled/disabled according to shuffle on/off)
        protected bool nextEnabled = false;
        protected bool previousEnabled = false;

        /// <summary>
        /// Stores the last server-reported availability and applies it to the current playlist.
        /// </summary>
        public void UpdateNext_Prev(bool next, bool prev)
        {
            nextEnabled = next;
            previousEnabled = prev;
            CurrentPlayList.updateNextAndPrevButtonsStateFromServerResponse(nextEnabled, previousEnabled);
        }

        /// <summary>
        /// Reapplies the stored values to whatever playlist is current now, without asking the
        /// server again.
        /// </summary>
        public void UpdateNextPrev_FromStoredResult()
        {
            CurrentPlayList.updateNextAndPrevButtonsStateFromServerResponse(nextEnabled, previousEnabled);
        }
    }

    /// <summary>
    /// Each setter raises the one shared change event only when its value changes. Clearing
    /// PauseCommandEnabled also clears IsPaused, so that one assignment can raise the event twice:
    /// once from IsPaused and once from the pause flag.
    /// </summary>
    public class PlayerCommandState
    {
        private bool playCommandEnabled;
        private bool stopCommandEnabled;
        private bool pauseCommandEnabled;
        private bool nextCommandEnabled;
        private bool previousCommandEnabled;
        private bool isPaused;

        private event EventHandler PlayerCommandStateChangeEvent;

        private void raisePlayerCommandStateChangedEvent()
        {
            if (PlayerCommandStateChangeEvent != null)
                PlayerCommandStateChangeEvent(this, new EventArgs());
        }

        /// <summary>
        /// Uses the same pattern as the events above. The first subscriber is assigned directly,
        /// and later adds and removes lock on the delegate that is current at that moment.
        /// </summary>
        public event EventHandler PlayerCommandStateChanged
        {
            add
            {
                if (PlayerCommandStateChangeEvent != null)
                {
                    lock (PlayerCommandStateChangeEvent)
                    {
                        PlayerCommandStateChangeEvent += value;
                    }
                }
                else
                {
                    PlayerCommandStateChangeEvent = value;
                }
            }
            remove
            {
                if (PlayerCommandStateChangeEvent != null)
                {
                    lock (PlayerCommandStateChangeEvent)
                    {
                        PlayerCommandStateChangeEvent -= value;
                    }
                }
            }
        }

        public bool PlayCommandEnabled
        {
            get { return playCommandEnabled; }
            set
            {
                if (playCommandEnabled != value)
                {
                    playCommandEnabled = value;
                    raisePlayerCommandStateChangedEvent();
                }
            }
        }

        public bool StopCommandEnabled
        {
            get { return stopCommandEnabled; }
            set
            {
                if (stopCommandEnabled != value)
                {
                    stopCommandEnabled = value;
                    raisePlayerCommandStateChangedEvent();
                }
            }
        }

        public bool PauseCommandEnabled
        {
            get { return pauseCommandEnabled; }
            set
            {
                if (pauseCommandEnabled != value)
                {
                    pauseCommandEnabled = value;

                    // Clears the paused state before raising this setter's own event, so
                    // subscribers never see paused without pause being enabled.
                    if (!pauseCommandEnabled)
                        IsPaused = false;//if pause is not enabled, then the paused-state must be false

                    raisePlayerCommandStateChangedEvent();
                }
            }
        }

        public bool NextCommandEnabled
        {
            get { return nextCommandEnabled; }
            set
            {
                if (nextCommandEnabled != value)
                {
                    nextCommandEnabled = value;
                    raisePlayerCommandStateChangedEvent();
                }
            }
        }

        public bool PreviousCommandEnabled
        {
            get { return previousCommandEnabled; }
            set
            {
                if (previousCommandEnabled != value)
                {
                    previousCommandEnabled = value;
                    raisePlayerCommandStateChangedEvent();
                }
            }
        }

        public bool IsPaused
        {
            get { return isPaused; }
            set
            {
                if (isPaused != value)
                {
                    isPaused = value;
                    raisePlayerCommandStateChangedEvent();
                }
            }
        }
    }
}
