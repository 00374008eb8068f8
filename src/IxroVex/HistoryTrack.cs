/*
 * A bindable model of one track in the history list. Flag properties raise change notifications
 * through SetAndNotify, and IsSaving and IsCompleted also notify ShowStateIcon because it is
 * derived from them. Assigning a post-processing state object subscribes the track to its
 * processing changes and marks it as saving. OnProcessingStateChanged then updates completion and
 * saving and forwards the change through Action_NotifyHistoryItemPPQ_StateChanged.
 */
using System;
using System.Linq;
using SolneTor;
using ManagedInterfaces;


namespace IxroVex
{
    // Representation of the tryck in the Hisory tree list
    public class HistoryTrack : BindableObject, ActivityNotifier.IStateChangeListener
    {
        // values from item
        public string StreamUID { get; set; }
        public string StationUID { get; set; }

        // folder structure
        public string Artist { get; set; }
        public string Title { get; set; }
        public string FilePath { get; set; }
        /// <summary>
        /// A plain field, so changing it raises no change notification.
        /// </summary>
        public bool PlayOnly = false;

        public DateTime Start_Time { get; set; }

        // for online info
        public string SongUID { get; set; }
        public int Length { get; set; }

        // trackOccurrenceUID for continuous ripped files
        public String TrackOccurrenceUID { get; set; }

        public class ContinuousTrackEndInfo
        {
            public int bitrate;
            public string name;
            public string category;
            public string year;
            public string source;
        }
        public ContinuousTrackEndInfo ContinuousInfo { get; set; }

        /// <summary>
        /// Indicates if the state on the History Item
        /// (used so that de Status Display does not force a 
        /// redraw on each notification)
        /// </summary>
        private bool _isPlaying;
        public bool IsPlaying
        {
            get { return _isPlaying; }
            set { SetAndNotify(ref _isPlaying, value); }
        }

        private bool isSavable;
        public bool IsSavable
        {
            get { return isSavable; }
            set { SetAndNotify(ref isSavable, value); }
        }

        private bool hasRealignment;
        public bool HasRealignment
        {
            get { return hasRealignment; }
            set { SetAndNotify(ref hasRealignment, value); }
        }

        public RTHistory_LocalItem_For_ItemDisplayData CopyOfHistoryItemDisplay { get; set; }

        public string ContextMenu_ItemText
        {
            // Joined with "-" the same way CutTrackInfo builds strTrackName; a null part shows as
            // empty.
            get { return Artist + "-" + Title; }
        }

        // For online matching
        public bool HasMatchTrackOnServerList { get; set; }

        private bool isSaving;
        public bool IsSaving
        {
            get { return isSaving; }
            set { SetAndNotify(ref isSaving, value, nameof(IsSaving), nameof(ShowStateIcon)); }
        }

        private bool isCompleted;
        public bool IsCompleted
        {
            get { return isCompleted; }
            set { SetAndNotify(ref isCompleted, value, nameof(IsCompleted), nameof(ShowStateIcon)); }
        }

        public bool ShowStateIcon => IsSaving || IsCompleted;

        private bool isContinousRecording = false;
        public bool IsContinousRecording
        {
            get { return isContinousRecording; }
            set { SetAndNotify(ref isContinousRecording, value); }
        }

        private ManagedSolneTortate itemState;

        /// <summary>
        /// An alias for IsContinousRecording; reading or writing either name uses the same field
        /// and raises that property's notification.
        /// </summary>
        public bool IstrackFromContinuousRipping { get { return IsContinousRecording; } set { IsContinousRecording = value; } }

        public SolneTor.ManagedSolneTortate SolneTortate
        {
            get
            {
                return itemState;
            }
            set
            {
                // Only a non-null value is subscribed and marks the item as saving. Assigning null
                // clears the state without changing IsSaving.
                if (value != null)
                {
                    value.AddProcessingStateChangeListener(this);
                    IsSaving = true;
                }

                SetAndNotify(ref itemState, value);
            }
        }

        public Action<HistoryTrack> Action_NotifyHistoryItemPPQ_StateChanged;

        /// <summary>
        /// Activity changes are ignored; only processing changes update this item.
        /// </summary>
        void ActivityNotifier.IStateChangeListener.OnActivityStateChanged()
        {
        }

        void ActivityNotifier.IStateChangeListener.OnProcessingStateChanged()
        {
            // The callback comes only from a state object assigned through SolneTortate, so the
            // property is non-null here. Reaching IsInMO marks completion, and continuous-rip
            // items become savable at that point.
            if (SolneTortate.IsInMO)
            {
                IsCompleted = true;
                if (IstrackFromContinuousRipping)
                {
                    IsSavable = true;
                }
            }

            // Saving ends either in MO or when the item finished with no processing. For example,
            // NO_PROCESSING with ITEM_ACTIVITY_FINISHED clears IsSaving but leaves IsCompleted
            // unchanged.
            if (SolneTortate.IsInMO || (SolneTortate.ProcessingState == SolneTor.ProcessingStateType.NO_PROCESSING && SolneTortate.ActivityState == SolneTor.ActivityStateType.ITEM_ACTIVITY_FINISHED))
            {
                IsSaving = false;
            }
            
            Action_NotifyHistoryItemPPQ_StateChanged?.Invoke(this);
        }
    }
}
