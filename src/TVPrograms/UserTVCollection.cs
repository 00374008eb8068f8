/*
 * Holds a user's named TV stream URLs in XML-serializable form, checks a station by playing it,
 * and tracks an import's progress. UserTVHelper starts playback and then polls until the player's
 * data model reports Playing for that URL or a timeout passes. Its state (the URL under test, the
 * result and the token source) is static and shared, so a new check first cancels and waits out
 * any running one. UserTVImporterDataModel holds bindable counters and a state, reset whenever a
 * different collection is assigned.
 */
namespace TVPrograms
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Xml.Serialization;
    using GlobalPlayer;
    using ManagedInterfaces;

    public class UserTVCollection
    {
        [XmlElement]
        public List<UserTVItem> Items { get; set; } = new List<UserTVItem>();

        public class UserTVItem
        {
            [XmlAttribute]
            public string Name { get; set; }
            [XmlAttribute]
            public string Url { get; set; }
        }
    }

    public static class UserTVHelper
    {
        /// <summary>
        /// Lazy, so the player is fetched and the PropertyChanged handler attached just once, on
        /// first use.
        /// </summary>
        private static readonly Lazy<IxroVex.TVProgramsPlayer> lazyPlayer;
        /// <summary>
        /// Non-empty while a check runs; cleared by the handler on success or at the end of
        /// IsUserStationUrlValid.
        /// </summary>
        private static string checkingUrl;
        /// <summary>
        /// Kept after the check ends so StopPlayingIfNeeded can tell whether the player is still on
        /// the checked stream.
        /// </summary>
        private static string lastCheckedUrl;
        private static bool isUrlOk;
        private static System.Threading.CancellationTokenSource cancellationTokenSource;

        static UserTVHelper()
        {
            lazyPlayer = new Lazy<IxroVex.TVProgramsPlayer>(GetPlayerFirstTime);
        }

        public static string CurrentTvPlayerUrl { get; set; } = string.Empty;

        private static IxroVex.TVProgramsPlayer Player => lazyPlayer.Value;

        private static IxroVex.TVProgramsPlayer GetPlayerFirstTime()
        {
            var player = IxroVex.TVProgramsPlayer.Instance;
            player.getPlayerDataModel().PropertyChanged += PlayerDataModel_PropertyChanged;
            return player;
        }

        private static bool IsChecking => !string.IsNullOrEmpty(checkingUrl);

        private static void PlayerDataModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!IsChecking)
            {
                return;
            }

            // Success needs all three: a PlayingState change, the state now Playing, and the
            // player's current URL equal to the one under test, so another stream starting does
            // not count.
            if (e.PropertyName == nameof(PlayerDataModel.PlayingState)
                && (sender as PlayerDataModel).PlayingState == PlayingStateType.Playing
                && CurrentTvPlayerUrl == checkingUrl)
            {
                isUrlOk = true;
                checkingUrl = null;
            }
        }

        public static async Task<bool> IsUserStationUrlValid(string name, string url, int delay = 5000)
        {
            // Cleared first so a result left from an earlier check cannot leak into this one.
            isUrlOk = false;
            var result = false;

            if (IsChecking)
            {
                await CancelAsync();
            }

            // The source cancels itself after delay milliseconds; with the default 5000, a stream
            // not reported as playing within five seconds yields false.
            cancellationTokenSource = new System.Threading.CancellationTokenSource(delay);
            var token = cancellationTokenSource.Token;

            checkingUrl = lastCheckedUrl = url;
            // Playback starts before polling, so the handler can set isUrlOk as soon as the player
            // reports Playing.
            Player.playExternalUrl(url, name);
            try
            {
                await Task.Run(async () =>
                {
                    // Polls every 10 ms until the handler clears checkingUrl; the token throws on
                    // timeout or when CancelAsync cancels it.
                    while (IsChecking)
                    {
                        token.ThrowIfCancellationRequested();
                        await Task.Delay(10);
                    }

                    result = isUrlOk;
                }, token);
            }
            catch (OperationCanceledException)
            {
                // Timeout and cancellation both count as an invalid URL.
                result = false;
            }

            // Needed on the timeout path, where the handler never cleared it; this also releases a
            // CancelAsync waiting on IsChecking.
            checkingUrl = null;
            return result;
        }

        public static async Task CancelAsync()
        {
            if (!IsChecking)
            {
                // Keeps the method asynchronous for callers even when there is nothing to cancel.
                await Task.Yield();
                return;
            }

            cancellationTokenSource?.Cancel();
            // Waits until the cancelled check clears checkingUrl, so a following check starts with
            // the shared fields free.
            await Task.Run(async () =>
            {
                while (IsChecking)
                {
                    await Task.Delay(10);
                }
            });
        }

        public static void StopPlayingIfNeeded()
        {
            // Stops the player only if it is still on the last checked URL, leaving a stream the
            // user switched to alone; the URL is forgotten either way.
            if (lastCheckedUrl == CurrentTvPlayerUrl)
            {
                IxroVex.PlayerControlCommands.Stop();
            }

            lastCheckedUrl = null;
        }
    }

    public class UserTVImporterDataModel : BindableObject
    {
        private UserTVCollection userTVCollection = new UserTVCollection();
        private UserTVCollection.UserTVItem currentItem;
        private int stationsAdded;
        private int stationsFailed;
        private ImportState state;

        public enum ImportState
        {
            NotStarted,
            Importing,
            Finished,
            CancelledByUser,
        }

        public UserTVCollection UserTVCollection
        {
            // Callers never get null; a null field yields a fresh, empty collection.
            get => userTVCollection ?? new UserTVCollection();
            set
            {
                // Counters and state are reset only when SetAndNotify reports that the value
                // changed.
                if (SetAndNotify(ref userTVCollection, value, nameof(UserTVCollection)))
                {
                    Reset();
                }
            }
        }

        public UserTVCollection.UserTVItem CurrentItem
        {
            get => currentItem;
            // Also notifies CurrentItemNumber, which is derived from this item.
            set => SetAndNotify(ref currentItem, value, nameof(CurrentItem), nameof(CurrentItemNumber));
        }

        /// <summary>
        /// One-based position: the third item gives 3; null or an item not in the list makes
        /// IndexOf return -1, so 0.
        /// </summary>
        public int CurrentItemNumber => userTVCollection.Items.IndexOf(currentItem) + 1;

        public int StationsAdded
        {
            get => stationsAdded;
            set => SetAndNotify(ref stationsAdded, value, nameof(StationsAdded));
        }

        public int StationsFailed
        {
            get => stationsFailed;
            set => SetAndNotify(ref stationsFailed, value, nameof(StationsFailed));
        }

        public ImportState State
        {
            get => state;
            // Also notifies the three derived flags, since each is computed from state.
            set => SetAndNotify(ref state, value, nameof(State), nameof(IsImporting), nameof(IsFinished), nameof(IsCancelled));
        }

        public bool IsImporting => state == ImportState.Importing;
        public bool IsFinished => state == ImportState.Finished;
        public bool IsCancelled => state == ImportState.CancelledByUser;

        private void Reset()
        {
            CurrentItem = null;
            StationsAdded = StationsFailed = 0;
            State = ImportState.NotStarted;
        }
    }
}
