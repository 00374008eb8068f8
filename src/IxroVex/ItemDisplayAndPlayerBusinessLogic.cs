using System.Collections.Generic;
using GlobalPlayer;
using SolneTor;
using BelsaTra.Utils;

namespace IxroVex
{
    /// <summary>
    /// Joins the item display and the global player: which item is displayed and which plays,
    /// the player commands (play, stop, pause, next, previous), the end of a track, and the tabs
    /// (ItemDisplaySetterInterface) that link their list rows to the displayed and played item.
    /// </summary>
    public class ItemDisplayAndPlayerBusinessLogic
    {
        private static log4net.ILog logger = log4net.LogManager.GetLogger("ItemDisplayAndPlayer");

        public static ItemDisplayAndPlayerBusinessLogic Instance { get; } = new ItemDisplayAndPlayerBusinessLogic();

        private readonly object settersLock = new object();
        private readonly List<ItemDisplaySetterInterface> itemDisplaySetters = new List<ItemDisplaySetterInterface>();
        private Podcast.PodcastBusinessLogic podcastBusinessLogic;

        // Kept here as well as in the player's model, so the tabs can ask for the played item
        // without touching the player controls.
        private PlayableItem currentPlayItem;

        private ItemDisplayAndPlayerBusinessLogic()
        {
        }

        public GlobalItemDisplayDataModel DisplayItem_DataModel
        {
            get { return GlobalItemDisplayDataModel.Instance; }
        }

        public GlobalPlayerControlsDataModel PlayingItem_DataModel
        {
            get { return GlobalPlayerControlsDataModel.Instance; }
        }

        #region tabs showing living items

        /// <summary>
        /// A tab is told about every display and play change from now on.
        /// </summary>
        public void registerItemDisplaySetter(ItemDisplaySetterInterface setter)
        {
            if (setter == null)
                return;
            lock (settersLock)
            {
                if (!itemDisplaySetters.Contains(setter))
                    itemDisplaySetters.Add(setter);
            }
        }

        public void unregisterItemDisplaySetter(ItemDisplaySetterInterface setter)
        {
            lock (settersLock)
            {
                itemDisplaySetters.Remove(setter);
            }
        }

        private List<ItemDisplaySetterInterface> getSetters()
        {
            lock (settersLock)
            {
                return new List<ItemDisplaySetterInterface>(itemDisplaySetters);
            }
        }

        public void setPodcastBusinessLogic(Podcast.PodcastBusinessLogic businessLogic)
        {
            if (podcastBusinessLogic != null)
                unregisterItemDisplaySetter(podcastBusinessLogic);
            podcastBusinessLogic = businessLogic;
            registerItemDisplaySetter(businessLogic);
        }

        public Podcast.PodcastBusinessLogic PodcastBusinessLogic
        {
            get { return podcastBusinessLogic; }
        }

        #endregion

        #region current items

        public T getCurrentDisplayItem<T>() where T : class
        {
            return DisplayItem_DataModel.CurrentDisplayItem as T;
        }

        public T getCurrentPlayItem<T>() where T : class
        {
            return currentPlayItem as T;
        }

        /// <summary>
        /// Displays an item of a list; the tabs link their rows to it. Returns whether the
        /// displayed item changed.
        /// </summary>
        public bool setCurrentDisplayItem(PlayList playList, ItemDisplayData item)
        {
            DisplayItem_DataModel.CurrentDisplayList = playList;
            bool changed = DisplayItem_DataModel.setDisplayItemNEW(item);
            if (changed)
            {
                foreach (var setter in getSetters())
                    setter.setItemDisplay(DisplayItem_DataModel.CurrentDisplayItem);
            }
            return changed;
        }

        /// <summary>
        /// Called by the play list when it started an item.
        /// </summary>
        public void onPlayItemChanged(PlayableItem item)
        {
            currentPlayItem = item;
            foreach (var setter in getSetters())
                setter.setItemPlay(item);
        }

        /// <summary>
        /// The display shows the item that plays (or nothing plays); otherwise the player shows the
        /// playing item as a button of its own.
        /// </summary>
        public static bool isConnectedMode()
        {
            var playing = GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem;
            if (playing == null || playing == PlayableItem.DummyItem)
                return true;
            var displayed = GlobalItemDisplayDataModel.Instance.CurrentDisplayItem;
            return ReferenceEquals(displayed, playing) || ReferenceEquals(displayed, playing.getDisplayItem());
        }

        #endregion

        #region player commands

        /// <summary>
        /// Resumes the paused item when it is the displayed one; otherwise plays the displayed
        /// item from its list.
        /// </summary>
        public void Play()
        {
            var controls = PlayingItem_DataModel;
            ItemDisplayData displayed = DisplayItem_DataModel.CurrentDisplayItem;

            if (controls.CurrentPlayerDataModel.PlayingState == PlayingStateType.Paused && isConnectedMode())
            {
                controls.CurrentPlayList.pauseOrResumeCurrentItem();
                return;
            }

            if (displayed == null || !displayed.IsValidSelection || !displayed.CanStartPlay)
                return;

            PlayList list = DisplayItem_DataModel.CurrentDisplayList ?? new PlayList();
            PlayableItem row = displayed;
            var living = displayed as LivingItemDisplayData;
            if (living != null && living.AttachedTabPlayingItem != null)
                row = living.AttachedTabPlayingItem;
            list.playItem(row);
        }

        /// <summary>
        /// Stops the player; the item stays shown as the last one played.
        /// </summary>
        public void Stop()
        {
            PlayingItem_DataModel.CurrentPlayList.stopCurrentItem_dontchangecurrentplayingitem();
        }

        public void Pause()
        {
            PlayingItem_DataModel.CurrentPlayList.pauseOrResumeCurrentItem();
        }

        public void Next()
        {
            moveInList(true);
        }

        public void Previous()
        {
            moveInList(false);
        }

        /// <summary>
        /// The display follows the player when it showed the playing item.
        /// </summary>
        private void moveInList(bool next)
        {
            bool connected = isConnectedMode();
            PlayList list = PlayingItem_DataModel.CurrentPlayList;
            bool started = next ? list.playNext() : list.playPrevious();
            if (started && connected)
            {
                var nowPlaying = PlayingItem_DataModel.CurrentPlayingItem as ItemDisplayData;
                if (nowPlaying != null)
                    setCurrentDisplayItem(list, nowPlaying);
            }
        }

        /// <summary>
        /// A player reports the end of its track. With FinishedOk the list goes on to the next
        /// item if it plays on by itself; otherwise the player stops. Reports of a player that is
        /// not the current one are ignored.
        /// </summary>
        public static void trackEnded(ItemPlayerBase player, TrackEndState state)
        {
            UIDispatcher.BeginInvoke(() =>
            {
                var controls = GlobalPlayerControlsDataModel.Instance;
                if (controls.getCurrentItemPlayer() != player)
                    return;

                logger.Info("track ended: " + state + " " + controls.CurrentPlayingItem.Id4Logging);
                PlayList list = controls.CurrentPlayList;
                if (state == TrackEndState.FinishedOk && list.HasAutoPlayNextFeature)
                {
                    bool connected = isConnectedMode();
                    if (list.playNext())
                    {
                        var nowPlaying = controls.CurrentPlayingItem as ItemDisplayData;
                        if (connected && nowPlaying != null)
                            Instance.setCurrentDisplayItem(list, nowPlaying);
                        return;
                    }
                }
                list.stopCurrentItem_dontchangecurrentplayingitem();
            });
        }

        #endregion

        #region radio state reports

        private IEnumerable<LivingItemDisplayData> livingItemsFor(string broadcastUID)
        {
            if (string.IsNullOrEmpty(broadcastUID))
                yield break;
            var displayed = DisplayItem_DataModel.CurrentDisplayItem as LivingItemDisplayData;
            var played = currentPlayItem as LivingItemDisplayData;
            if (displayed != null && displayed.LivingItemBroadcastUID == broadcastUID)
                yield return displayed;
            if (played != null && played != displayed && played.LivingItemBroadcastUID == broadcastUID)
                yield return played;
        }

        /// <summary>
        /// A radio row started or stopped listening to its station.
        /// </summary>
        public void onPlayingStateChanged(string broadcastUID, bool isPlaying)
        {
            foreach (var item in livingItemsFor(broadcastUID))
                item.IsPlaying = isPlaying;
        }

        public void onRecordingStateChanged(string broadcastUID, bool isRecording, bool isBuffering)
        {
            foreach (var item in livingItemsFor(broadcastUID))
            {
                var radio = item as Radio_LivingItemDisplayData;
                if (radio != null)
                {
                    radio.IsRecording = isRecording;
                    radio.IsBuffering = isBuffering;
                }
            }
        }

        public void onUpdateShowPlayTime(string broadcastUID, bool showPlayTime)
        {
            foreach (var item in livingItemsFor(broadcastUID))
            {
                var radio = item as Radio_LivingItemDisplayData;
                if (radio != null)
                    radio.ShowPlayTime = showPlayTime;
            }
        }

        public void onUpdate_PlayTimeInSeconds(string broadcastUID, int playTimeInSeconds)
        {
            foreach (var item in livingItemsFor(broadcastUID))
            {
                var radio = item as Radio_LivingItemDisplayData;
                if (radio != null)
                    radio.PlayTimeInSeconds = playTimeInSeconds;
            }
        }

        #endregion

        /// <summary>
        /// The forward button of a radio tile: the station is displayed and played from the radio
        /// list. An already displayed data object of the same station is reused, so its state
        /// stays.
        /// </summary>
        public LivingItemDisplayData ForwardBtn_For_RadioList(PlayList playList, LivingItemDisplayData item)
        {
            if (item == null)
                return null;

            var displayed = getCurrentDisplayItem<LivingItemDisplayData>();
            if (displayed != null && displayed.LivingItemBroadcastUID == item.LivingItemBroadcastUID)
            {
                if (item.AttachedTabPlayingItem != null)
                    displayed.setAttachedTabPlayingItem(item.AttachedTabPlayingItem);
                item = displayed;
            }

            setCurrentDisplayItem(playList, item);
            if (!item.IsPlaying)
                (playList ?? new PlayList()).playItem(item.AttachedTabPlayingItem ?? item);
            return item;
        }
    }
}
