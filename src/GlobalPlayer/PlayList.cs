using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BelsaTra.Utils;
using SolneTor;

namespace GlobalPlayer
{
    /// <summary>
    /// The list a tab plays from: its rows, the row playing now, next/previous with shuffle and
    /// repeat, and the choice of the player for an item. A tab hands its list (and, for a tab
    /// that plays its items itself, its ICustomLivePlayer) to the global player.
    /// </summary>
    public class PlayList
    {
        private static ItemPlayerBase liveInstance;
        private static readonly Random random = new Random();

        /// <summary>
        /// The radio player (the ripping business logic registers itself).
        /// </summary>
        public static ItemPlayerBase AutoRipPlayerInstance { get; set; }

        /// <summary>
        /// The player of non-radio items that is active now: the TV player or the media file
        /// player when one of them plays, otherwise the live stream player the kernel registers.
        /// </summary>
        public static ItemPlayerBase LivePlayerInstance
        {
            get
            {
                switch (GlobalPlayerControlsDataModel.Instance.PlayerKind)
                {
                    case PlayerKind.TVPlayer:
                        return IxroVex.TVProgramsPlayer.Instance;
                    case PlayerKind.MediaPlayer:
                        return MediaPlayerNET.Instance;
                    default:
                        return liveInstance ?? MediaPlayerNET.Instance;
                }
            }
            set { liveInstance = value; }
        }

        private IList items;
        private PlayableItem currentItem;
        private bool nextEnabledByServer;
        private bool previousEnabledByServer;
        private bool hasServerNextPrev;

        public PlayList()
        {
            HasAutoPlayNextFeature = true;
            CanShuffle = true;
        }

        public PlayList(ICustomLivePlayer customLivePlayer) : this()
        {
            CustomLivePlayer = customLivePlayer;
        }

        /// <summary>
        /// The tab that plays its items itself, or null.
        /// </summary>
        public ICustomLivePlayer CustomLivePlayer { get; set; }

        /// <summary>
        /// After an item ended, the next one is started.
        /// </summary>
        public bool HasAutoPlayNextFeature { get; set; }

        public bool CanShuffle { get; set; }

        /// <summary>
        /// The rows of the tab, in the order shown. The tab sets it whenever its list changes.
        /// </summary>
        public IList Items
        {
            get { return items; }
            set
            {
                items = value;
                updateNextAndPrevButtonsState();
            }
        }

        public PlayableItem CurrentItem
        {
            get { return currentItem; }
        }

        private List<PlayableItem> playableItems()
        {
            if (items == null)
                return new List<PlayableItem>();
            return items.OfType<PlayableItem>().Where(i => i.IsPlayable).ToList();
        }

        /// <summary>
        /// The player that plays an item: radio items the ripper, TV items the browser player,
        /// local media files the media player, everything else the live stream player.
        /// </summary>
        public static ItemPlayerBase getPlayerFor(PlayableItem item, out PlayerKind kind)
        {
            if (item is IxroVex.Radio_LivingItemDisplayData && AutoRipPlayerInstance != null)
            {
                kind = GlobalPlayerControlsDataModel.Instance.PlayerKind;
                return AutoRipPlayerInstance;
            }
            if (item is IxroVex.TVProgram_LivingItemDisplayData || item.IsTV)
            {
                kind = PlayerKind.TVPlayer;
                return IxroVex.TVProgramsPlayer.Instance;
            }
            if (liveInstance == null || MediaPlayerNET.CanPlay(item))
            {
                kind = PlayerKind.MediaPlayer;
                return MediaPlayerNET.Instance;
            }
            kind = PlayerKind.MFCPlayer;
            return liveInstance;
        }

        /// <summary>
        /// Plays a row of this list (or a display item). The item playing before is stopped, this
        /// list becomes the current one, and the row's display data goes to the player.
        /// Returns whether the player started.
        /// </summary>
        public bool playItem(PlayableItem row, bool? next = null)
        {
            if (row == null)
                return false;

            PlayableItem item = row.getDisplayItem() ?? row;

            PlayerKind kind;
            ItemPlayerBase player = getPlayerFor(item, out kind);
            if (player == null || (player == MediaPlayerNET.Instance && MediaPlayerNET.Instance.RealMediaPlayer == null))
            {
                Logger.Instance().WriteLog(LogLevels.logERROR, "PLAYLIST no player for " + item.Id4Logging);
                return false;
            }

            var controls = GlobalPlayerControlsDataModel.Instance;
            if (controls.CurrentPlayingItem.IsPlaying)
                controls.CurrentPlayList.stopCurrentItem_dontchangecurrentplayingitem();
            controls.PlayerKind = kind;
            controls.CurrentPlayList = this;
            currentItem = row;
            controls.setPlayingItemNEW(item);

            Logger.Instance().WriteLog(LogLevels.traceLogLevelLocal, "PLAYLIST play " + item.Id4Logging + " with " + player.GetType().Name);
            bool started = player.startPlaying(CustomLivePlayer, item, true, this, next);
            row.IsPlaying = started;

            IxroVex.ItemDisplayAndPlayerBusinessLogic.Instance.onPlayItemChanged(item);
            updateCommandState();
            updateNextAndPrevButtonsState();
            return started;
        }

        /// <summary>
        /// Stops the playing item and clears the player's current item.
        /// </summary>
        public void stopCurrentItem()
        {
            stopCurrentItem_dontchangecurrentplayingitem();
            GlobalPlayerControlsDataModel.Instance.setPlayingItemNEW(null);
            updateCommandState();
        }

        /// <summary>
        /// Stops the player but keeps the item shown as the last one played.
        /// </summary>
        public void stopCurrentItem_dontchangecurrentplayingitem()
        {
            var controls = GlobalPlayerControlsDataModel.Instance;
            PlayableItem playing = controls.CurrentPlayingItem;
            if (playing != null && playing != PlayableItem.DummyItem)
            {
                controls.get_ItemPlayer(playing).stopPlaying();
                playing.IsPlaying = false;
            }
            if (currentItem != null)
                currentItem.IsPlaying = false;
            controls.IsPlayingVideo = false;
            updateCommandState();
        }

        public void pauseOrResumeCurrentItem()
        {
            var controls = GlobalPlayerControlsDataModel.Instance;
            if (controls.CurrentPlayingItem.IsPlaying)
            {
                controls.getCurrentItemPlayer().pauseOrResumePlaying();
                updateCommandState();
            }
        }

        private int indexOfCurrent(List<PlayableItem> list)
        {
            if (currentItem == null)
                return -1;
            int index = list.IndexOf(currentItem);
            if (index < 0)
            {
                // The row may have been rebuilt (a refreshed list); its display data still matches.
                var display = currentItem.getDisplayItem();
                index = list.FindIndex(i => display != null && i.getDisplayItem() == display);
            }
            return index;
        }

        /// <summary>
        /// The row that "next" (or "previous") plays: a random other row with shuffle, the same row
        /// with repeat-one, wrapping around with repeat-all. Null when there is none.
        /// </summary>
        public PlayableItem getNeighbour(bool next)
        {
            var list = playableItems();
            if (list.Count == 0)
                return null;

            var controls = GlobalPlayerControlsDataModel.Instance;
            int index = indexOfCurrent(list);

            if (controls.LoopPlayState == LoopPlayMode.LoopPlayModeOne && index >= 0)
                return list[index];

            if (controls.UseShuffle() && list.Count > 1)
            {
                int pick;
                do { pick = random.Next(list.Count); } while (pick == index);
                return list[pick];
            }

            int newIndex = next ? index + 1 : index - 1;
            if (newIndex >= list.Count || newIndex < 0)
            {
                if (controls.LoopPlayState != LoopPlayMode.LoopPlayModeAll)
                    return null;
                newIndex = next ? 0 : list.Count - 1;
            }
            return list[newIndex];
        }

        public bool playNext()
        {
            var item = getNeighbour(true);
            return item != null && playItem(item, true);
        }

        public bool playPrevious()
        {
            var item = getNeighbour(false);
            return item != null && playItem(item, false);
        }

        /// <summary>
        /// Lists paged by the server (radio) say themselves whether there is a next or previous
        /// item; other lists are computed from their rows. Lists that do not play leave the
        /// buttons alone.
        /// </summary>
        public void updateNextAndPrevButtonsState()
        {
            // Only the list the player plays from sets the player's buttons.
            var controls = GlobalPlayerControlsDataModel.Instance;
            if (controls.CurrentPlayList != this)
                return;
            var state = controls.PlayerCommandState;
            if (hasServerNextPrev)
            {
                state.NextCommandEnabled = nextEnabledByServer;
                state.PreviousCommandEnabled = previousEnabledByServer;
            }
            else
            {
                state.NextCommandEnabled = getNeighbour(true) != null;
                state.PreviousCommandEnabled = getNeighbour(false) != null;
            }
        }

        public void updateNextAndPrevButtonsStateFromServerResponse(bool nextEnabled, bool previousEnabled)
        {
            hasServerNextPrev = true;
            nextEnabledByServer = nextEnabled;
            previousEnabledByServer = previousEnabled;
            updateNextAndPrevButtonsState();
        }

        /// <summary>
        /// Play, stop and pause follow the state of the current player.
        /// </summary>
        public static void updateCommandState()
        {
            var controls = GlobalPlayerControlsDataModel.Instance;
            var state = controls.PlayerCommandState;
            var model = controls.CurrentPlayerDataModel;
            state.StopCommandEnabled = model.IsStopAllowed;
            state.PauseCommandEnabled = model.IsPauseAllowed;
            state.IsPaused = model.PlayingState == PlayingStateType.Paused;
            state.PlayCommandEnabled = !model.IsPlaying;
        }
    }
}
