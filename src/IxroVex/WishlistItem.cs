/*
 * Tracks one wishlist's display and fulfillment status for the UI. updateWishlistItem copies the
 * name, counts and ids from a server Wishlist and picks the fulfilling-client entry whose UID
 * matches this client. updateWishlistState then maps the server state to a WishlistState, copies
 * the job settings into CurrentFulfillmentJob, derives the limit type and progress, and takes a
 * counter snapshot. A start/stop request blocks further server requests until the next state
 * change or a 60-second timeout, whichever comes first. When a list moves from a fulfilling state
 * to a finished one, the static actionOnFulfilledWishlist callback is queued on the UI dispatcher.
 */
using System;
using System.Linq;
using System.Windows.Threading;
using IxroVex.TormeraServerAPI;
using jData.wishlist;
using log4net;
using ManagedInterfaces;
using BelsaTra.Utils;
using BindableObject = ManagedInterfaces.BindableObject;


namespace IxroVex
{ 
    /// <summary>
    /// A read-only snapshot of one FulfillmentState's counters. The parameterless constructor
    /// leaves every count at 0 and is used when no state is known.
    /// </summary>
    public class FulfillmentFilesInfo : BindableObject
    {
        public FulfillmentFilesInfo()
        {
        }

        public FulfillmentFilesInfo(FulfillmentState fst)
        {
            // For example, 4 fulfilled in the job plus 2 already available locally gives 6.
            FulfilledAndLocalFilesCount = fst.numFulfilledInJob + fst.numFulfilledBecauseLocallyAvailable;

            LocallyAvailableCount = fst.numFulfilledBecauseLocallyAvailable;

            FulfilledInJobCount = fst.numFulfilledInJob;

            CurrentlyRecordingInJobCount = fst.numCurrentlyRecordingInJob;

            WontLoadBecauseExhaustedCount = fst.numNotFulfilledBecauseExhausted;
            
            int validFulfillmentJobCount;
            // numToBefulfilledInJob is a string. "10" with 2 local files gives 12, while a
            // non-numeric value such as "unlimited" gives -1.
            if (Int32.TryParse(fst.numToBefulfilledInJob, out validFulfillmentJobCount))
                FilesToBeFulfilledInJobPlusLocallyAvailableCount = validFulfillmentJobCount + fst.numFulfilledBecauseLocallyAvailable;
            else
                FilesToBeFulfilledInJobPlusLocallyAvailableCount = -1;
        }

        public int FulfilledAndLocalFilesCount { get; private set; }

        public int LocallyAvailableCount { get; private set; }

        public int FulfilledInJobCount { get; private set; }

        public int CurrentlyRecordingInJobCount { get; private set; }

        public int WontLoadBecauseExhaustedCount { get; private set; }

        public int FilesToBeFulfilledInJobPlusLocallyAvailableCount { get; private set; }
    }


    public class WishlistItem : BindableObject
    {
        private string wishlistName;

        public string WishlistName
        {
            get
            {
                return wishlistName;
            }
            set
            {
                SetAndNotify(ref wishlistName, value);
            }
        }

        /// <summary>
        /// Both identifiers are set only by the first constructor or by updateWishlistItem.
        /// </summary>
        public int ListItemId { get; private set; }

        public string WishlistUID { get; private set; }

        private int wishesCount;
        public int WishesCount
        {
            get { return wishesCount; }
            set { SetAndNotify(ref wishesCount, value); }
        }

        private int currentlyRecordedCount;
        public int CurrentlyRecordedCount
        {
            get { return currentlyRecordedCount; }
            set { SetAndNotify(ref currentlyRecordedCount, value); }
        }
        
        private int wishlistRecordingCount;
        public int WishlistRecordingCount
        {
            get { return wishlistRecordingCount; }
            set { SetAndNotify(ref wishlistRecordingCount, value); }
        }

        // GUI showing list of Wishlists:
        private bool isSelected;
        public bool IsWishlistItemSelected
        {
            get { return isSelected; }
            set
            {
                SetAndNotify(ref isSelected, value);
            }
        }

        private WishlistState fulfillingState;
        public WishlistState FulfillingState
        {
            get { return fulfillingState; }
            protected set
            {
                // IsIdle and IsFulfilling are derived from this field, so they are notified as
                // well. The body runs only when SetAndNotify reports a change. It then syncs
                // IsWaitingForWishes and lifts any pending request block through
                // onStateUpdateEvent.
                if (SetAndNotify(ref fulfillingState, value, "FulfillingState", "IsIdle", "IsFulfilling"))
                {
                    IsWaitingForWishes = (value == WishlistState.AwaitingNewWishes);
                    
                    onStateUpdateEvent();
                }
            }
        }

        public virtual bool IsIdle { get { return fulfillingState == WishlistState.Idle; } }

        /// <summary>
        /// Covers Fulfilling, AwaitingNewWishes and Stopping. updateCurrentFulfillingState checks
        /// this flag before assigning the new state, to detect a transition out of fulfilling.
        /// </summary>
        public virtual bool IsFulfilling { get { return fulfillingState == WishlistState.Fulfilling || fulfillingState == WishlistState.AwaitingNewWishes || fulfillingState == WishlistState.Stopping; } }

        private bool isWaitingForWishes = false;
        public bool IsWaitingForWishes
        {
            get { return isWaitingForWishes; }
            set { SetAndNotify(ref isWaitingForWishes, value); }
        }

        public WishlistFulfillmentJobParameters CurrentFulfillmentJob { get { return currentFulfillmentJob; } }
        private WishlistFulfillmentJobParameters currentFulfillmentJob = new WishlistFulfillmentJobParameters();


        private FulfillingJobType jobLimitType;
        public FulfillingJobType JobLimitType
        {
            get { return jobLimitType; }
            set
            {
                // The four properties below are derived from jobLimitType, so they are re-notified
                // only when it actually changes.
                if (SetAndNotify(ref jobLimitType, value))
                {
                    Notify("UnlimitedFulfilling");
                    Notify("IsLimitedFulfillingWithMaxFilesLimit");
                    Notify("IsUnlimitedOrLimitedWithFilesCount");
                    Notify("IsLimitedFulfillingWithDataAmountOrTimeLimit");
                }
            }
        }

        public bool UnlimitedFulfilling { get { return jobLimitType == FulfillingJobType.Unlimited; } }

        public bool IsLimitedFulfillingWithMaxFilesLimit { get { return FulfillingJobType.FilesCount == jobLimitType; } }

        public bool IsUnlimitedOrLimitedWithFilesCount { get { return jobLimitType == FulfillingJobType.Unlimited 
                                                                    || FulfillingJobType.FilesCount == jobLimitType; } }
        
        public bool IsLimitedFulfillingWithDataAmountOrTimeLimit { get { return FulfillingJobType.DataAmount == jobLimitType 
                                                                            || FulfillingJobType.EndTime == jobLimitType; } }


        /// <summary>
        /// Starts as an all-zero snapshot, so bindings never see null before the first server
        /// update.
        /// </summary>
        private FulfillmentFilesInfo currentFulfillmentFilesInfo = new FulfillmentFilesInfo();
        public FulfillmentFilesInfo CurrentFulfillmentFilesInfo
        {
            get { return currentFulfillmentFilesInfo; }
            set { SetAndNotify(ref currentFulfillmentFilesInfo, value); }
        }


        /// <summary>
        /// False from a start/stop request until the next state change or the 60-second timeout.
        /// </summary>
        private bool areServerRequestsAllowed = true;
        public bool AreServerRequestsAllowed
        {
            get
            {
                return areServerRequestsAllowed;
            }
            private set
            {
                SetAndNotify(ref areServerRequestsAllowed, value);
            }
        }

        /// <summary>
        /// Megabytes in DataAmount mode and minutes in EndTime mode; 0 until either mode is set.
        /// </summary>
        private int maxMegabytesOrMinutes = 0;
        public int MaxMegabytesOrMinutes
        {
            get { return maxMegabytesOrMinutes; }
            set
            {
                SetAndNotify(ref maxMegabytesOrMinutes, value);
            }
        }

        private int currentMegabytesOrMinutes = 0;
        public int CurrentMegabytesOrMinutes
        {
            get { return currentMegabytesOrMinutes; }
            set
            {
                SetAndNotify(ref currentMegabytesOrMinutes, value);
            }
        }

        public void updateTimeBasedValues()
        {
            if (this.JobLimitType == FulfillingJobType.EndTime)
            {
                // Example: a begin time of 10:00 and an end time of 12:30 give a maximum of 150.
                // At 11:15 the current value is 75, so the progress is 50. The casts drop
                // fractional minutes.
                MaxMegabytesOrMinutes = (int)(endTime - beginTime).TotalMinutes;
                CurrentMegabytesOrMinutes = (int)(DateTime.Now - beginTime).TotalMinutes;

                updateDataOrTimeProgressPercent();
            }
        }

        public void updateDataOrTimeProgressPercent()
        {
            // Integer percent. 30 of 120 gives 25, a maximum of 0 gives 0 instead of dividing by
            // zero, and a current value above the maximum gives more than 100.
            DataOrTimeProgressPercent = MaxMegabytesOrMinutes > 0 ? CurrentMegabytesOrMinutes * 100 / MaxMegabytesOrMinutes : 0;
        }

        private int dataOrTimeProgressPercent = 0;
        public int DataOrTimeProgressPercent
        {
            get { return dataOrTimeProgressPercent; }
            protected set
            {
                SetAndNotify(ref dataOrTimeProgressPercent, value);
            }
        }

        // GUI showing options like "Fulfill from radio or internet MP3 search" below Wishlist item
        private bool isJobParametersStatusVisible;
        public virtual bool IsJobParametersStatusVisible
        {
            get { return isJobParametersStatusVisible; }
            set { SetAndNotify(ref isJobParametersStatusVisible, value); }
        }

        private DispatcherTimer timerWaitingForServerEvent;

        public WishlistItem(string name, int dataCount, string wishlistUid, int listItemId)
        {
            WishlistName = name;
            WishlistUID = wishlistUid;
            WishesCount = dataCount;
            ListItemId = listItemId;
        }

        /// <summary>
        /// All state comes from the server data; see updateWishlistItem.
        /// </summary>
        public WishlistItem(jData.wishlist.Wishlist serverData, string clientUID)
        {
            updateWishlistItem(serverData, clientUID);
        }

        public void onStartStopFulfillingRequest(bool finishRecordingsFirst)
        {
            // This flag is read later, when the server reports stoppedByUser, to decide whether to
            // notify.
            StoppedWithCompleteOnGoingFiles = finishRecordingsFirst;
            AreServerRequestsAllowed = false;
            // The timer is created once and reused. Each tick calls onStateUpdateEvent, which
            // stops the timer, so it fires at most once per request.
            if (timerWaitingForServerEvent == null)
            {
                timerWaitingForServerEvent = new DispatcherTimer();
                timerWaitingForServerEvent.Interval = new TimeSpan(0, 0, 60);
                timerWaitingForServerEvent.Tick += onWaitingForServerEventTimedOut;
            }
            timerWaitingForServerEvent.Start();
        }

        /// <summary>
        /// To avoid getting stuck if a server request takes too long for some reason
        /// </summary>
        private void onWaitingForServerEventTimedOut(object sender, EventArgs e)
        {
            onStateUpdateEvent();
        }

       
        /// <summary>
        /// Called both from a real FulfillingState change and from the timeout. Either way, it
        /// stops the timer and allows server requests again.
        /// </summary>
        private void onStateUpdateEvent()
        {
            if (timerWaitingForServerEvent != null)
                timerWaitingForServerEvent.Stop();
            AreServerRequestsAllowed = true;
        }


        // LIST ITEM INTERFACE

        public bool HasAtLeastOneArtistWish
        {
            get { return hasAtLeastOneArtistWish; }
            set { SetAndNotify(ref hasAtLeastOneArtistWish, value); }
        }

        private bool hasAtLeastOneArtistWish = false; 

        /// <summary>
        /// A shared sentinel for the "create new" list entry. isButton compares by reference, so
        /// another item with the same name is not treated as the button.
        /// </summary>
        public static WishlistItem ButtonItem_CreateNew = new WishlistItem("CREATE_NEW_BUTTON", 0, "NO_UID", -1);
        public bool isButton()
        {
            return this == WishlistItem.ButtonItem_CreateNew;
        }

        /// <summary>
        /// A static callback shared by all instances; while it is null, finish events are dropped.
        /// </summary>
        public static Action<string, WishlistFulfillmentReason> actionOnFulfilledWishlist = null;

        private void onFulfilled(WishlistFulfillmentReason reason)
        {
            if (actionOnFulfilledWishlist != null)
                UIDispatcher.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new Action(() => actionOnFulfilledWishlist(this.WishlistName, reason)));
        }

        private void updateWishlistState(jData.wishlist.ClientForDisplay info)
        {
            // Missing info means this client is not fulfilling the list, so everything is reset to
            // an idle, unlimited, zero-count state.
            if (info == null || info.fulfillmentState == null)
            {
                CurrentlyRecordedCount = 0;
                WishlistRecordingCount = 0;
                FulfillingState = WishlistState.Idle;
                JobLimitType = FulfillingJobType.Unlimited;
                CurrentFulfillmentFilesInfo = new FulfillmentFilesInfo();
                return;
            }

            CurrentlyRecordedCount = info.fulfillmentState.numFulfilledInJob;
            WishlistRecordingCount = info.fulfillmentState.numCurrentlyRecordingInJob;

            // The state is mapped before anything else, while IsFulfilling still reflects the
            // previous state, which the finish notifications depend on.
            updateCurrentFulfillingState(info.fulfillmentState);

            if (info.fulfillmentJob != null)
                updateCurrentFulfillmentJobData(info.fulfillmentJob);

            // Without a job there are no session limits, so updateJobProgress falls through to the
            // files-count checks.
            var sessionLimits = info.fulfillmentJob != null
                                    ? info.fulfillmentJob.perFulfillmentSessionLimits
                                    : null;

            updateJobProgress(sessionLimits, info.fulfillmentState);

            CurrentFulfillmentFilesInfo = new FulfillmentFilesInfo(info.fulfillmentState);
        }

        public bool StoppedWithCompleteOnGoingFiles { get; set; }

        private void updateCurrentFulfillingState(FulfillmentState fst)
        {
            switch (fst.state)
            {
                case FulfillmentState.State.awaitingNewWishes:
                case FulfillmentState.State.ongoing:
                    // Both server states are handled the same way; only runningRefinement decides
                    // between AwaitingNewWishes and Fulfilling.
                    if (fst.runningRefinement == "keepRunningEvenIfAllWishesAreFulfilled")
                    {
                        FulfillingState = WishlistState.AwaitingNewWishes;
                    }
                    else
                    { 
                        FulfillingState = WishlistState.Fulfilling;
                    }
                    break;
                case FulfillmentState.State.stopping:
                    FulfillingState = WishlistState.Stopping;
                    break;
                case FulfillmentState.State.stoppedByReason:
                    // The callback fires only when the previous local state was fulfilling.
                    // Repeated updates, or a first load of an already finished list, therefore do
                    // not notify. A "fulfilled" reason maps to Fulfilled, and any other reason
                    // maps to ReachedLimit.
                    if (IsFulfilling)
                        if (fst.fulfilledReason == FulfillmentState.FulfilledReason.fulfilled)
                            onFulfilled(WishlistFulfillmentReason.Fulfilled);
                        else
                            onFulfilled(WishlistFulfillmentReason.ReachedLimit);
                    FulfillingState = WishlistState.Fulfilled;
                    break;
                case FulfillmentState.State.dataExhausted:
                    if (IsFulfilling)
                        onFulfilled(WishlistFulfillmentReason.Exhausted);
                    FulfillingState = WishlistState.Exhausted;
                    break;
                case FulfillmentState.State.stoppedByUser:
                    // A user stop notifies only if the stop asked to finish running recordings
                    // first. The flag is then cleared so the callback fires once.
                    if (IsFulfilling)
                        if (StoppedWithCompleteOnGoingFiles)
                        {
                            onFulfilled(WishlistFulfillmentReason.Stopped);
                            StoppedWithCompleteOnGoingFiles = false;
                        }
                    FulfillingState = WishlistState.Stopped;
                    break;
                // An unrecognized server state leaves FulfillingState unchanged.
                default:
                    break;
            }
        }

        private void updateJobProgress(FulfillmentJob.PerFulfillmentSessionLimits sessionLimits, FulfillmentState fst)
        {
            // Precedence is: a size limit, then an end time, then an "unlimited" count, and
            // otherwise a files count. Example: sizeOfFilesAdded 500 and sizeFulfilledInJob 125
            // give DataAmount mode at 25%.
            if (sessionLimits != null && sessionLimits.limitType == "sizeOfFilesAdded")
            {
                if (sessionLimits.sizeOfFilesAdded != null && sessionLimits.sizeOfFilesAdded > 0)
                {
                    this.JobLimitType = FulfillingJobType.DataAmount;

                    this.MaxMegabytesOrMinutes = (int) sessionLimits.sizeOfFilesAdded;
                    this.CurrentMegabytesOrMinutes = fst.sizeFulfilledInJob;

                    updateDataOrTimeProgressPercent();
                }
                else
                { 
                    // A null or non-positive size is logged, and the limit type and progress keep
                    // their previous values.
                    LogManager.GetLogger("Wishlists").Error("ERROR in perFulfillmentSessionLimits: invalid perFulfillmentSessionLimits.sizeOfFilesAdded");
                }
            }
            else if (sessionLimits != null && sessionLimits.limitType == "endTime")
            {
                DateTime parsedEndTime;
                DateTime parsedStartTime;
                // Both strings must parse with DateTime.TryParse; if either fails, the error is
                // logged and nothing changes.
                if (DateTime.TryParse(sessionLimits.time, out parsedEndTime) 
                    && DateTime.TryParse(fst.lastFulfillmentStart, out parsedStartTime))
                {
                    this.JobLimitType = FulfillingJobType.EndTime;
                    endTime = parsedEndTime;
                    beginTime = parsedStartTime;

                    updateTimeBasedValues();
                }
                else
                {
                    LogManager.GetLogger("Wishlists").Error("ERROR in perFulfillmentSessionLimits: invalid perFulfillmentSessionLimits.time or fulfillmentState.lastFulfillmentStart");
                }
            }
            else if (fst.numToBefulfilledInJob == "unlimited")
            {
                this.JobLimitType = FulfillingJobType.Unlimited;
            }
            else
            {
                this.JobLimitType = FulfillingJobType.FilesCount;
            }
        }

        /// <summary>
        /// These are set only in the endTime branch of updateJobProgress and are read by
        /// updateTimeBasedValues.
        /// </summary>
        private DateTime beginTime;
        private DateTime endTime;

        private void updateCurrentFulfillmentJobData(FulfillmentJob fj)
        {
            CurrentFulfillmentJob.FulfillmentMediaType = WishlistAPI.getMediaTypeFromText(fj.av);

            // When these limits are null, the caps, counting flag and artist strategy keep their
            // previous values.
            if (fj.perWishedConceptTargetLimits != null)
            {
                int intValueConverted = -1;
                // Round-tripping through int normalizes the text, so " 5" becomes "5", while a
                // null or non-numeric value becomes the empty string.
                if (Int32.TryParse(fj.perWishedConceptTargetLimits.maxVersionsPerTrack, out intValueConverted))
                {
                    CurrentFulfillmentJob.MaxVersionsPerTrack = intValueConverted.ToString();
                }
                else
                {
                    CurrentFulfillmentJob.MaxVersionsPerTrack = String.Empty;
                }

                if (Int32.TryParse(fj.perWishedConceptTargetLimits.maxTracksPerArtist, out intValueConverted))
                {
                    CurrentFulfillmentJob.MaxTracksPerArtist = intValueConverted.ToString();
                }
                else
                {
                    CurrentFulfillmentJob.MaxTracksPerArtist = String.Empty;
                }

                // Requires an exact, case-sensitive match with "collectionCounts"; null gives
                // false.
                CurrentFulfillmentJob.CountingMusicCollection = String.Compare(fj.perWishedConceptTargetLimits.limitTargetType, "collectionCounts") == 0;

                // A null or unrecognized strategy falls back to LoadEverything.
                if (fj.perWishedConceptTargetLimits.strategyArtistWishes == "tophits")
                {
                    CurrentFulfillmentJob.ArtistWishesSelection = ArtistWishesSelectionType.TopHitsOnly;
                }
                else if (fj.perWishedConceptTargetLimits.strategyArtistWishes == "wellknown")
                {
                    CurrentFulfillmentJob.ArtistWishesSelection = ArtistWishesSelectionType.WellKnownTracks;
                }
                else if (fj.perWishedConceptTargetLimits.strategyArtistWishes == "discography")
                {
                    CurrentFulfillmentJob.ArtistWishesSelection = ArtistWishesSelectionType.CompleteOfficialDiscography;
                }
                else
                {
                    CurrentFulfillmentJob.ArtistWishesSelection = ArtistWishesSelectionType.LoadEverything;
                }
            }

            // null means disabled by jData logic.
            CurrentFulfillmentJob.UseRadioSource = fj.recordRadio != null;

            // null means disabled by jData logic.
            CurrentFulfillmentJob.UseSearchMusicSource = fj.downloadPortal != null;
            
            // The server flag is inverted to give auto-stop.
            CurrentFulfillmentJob.AutoStopIfFulfilled = !fj.keepRunningEvenIfAllWishesAreFulfilled;
        }

        public void updateWishlistItem(jData.wishlist.Wishlist newData, string clientUID)
        {
            WishlistName = newData.name;
            WishesCount = newData.numWishes;
            WishlistUID = newData.wishlistUID;
            ListItemId = newData.itemID;

            jData.wishlist.ClientForDisplay info = null;
            // A null client list, or no entry matching clientUID, leaves info null, so
            // updateWishlistState takes its reset path.
            if (newData.fulfillingClients != null)
                info = newData.fulfillingClients.FirstOrDefault(x => x.clientUID == clientUID);

            updateWishlistState(info);
        }
    }
}
