/*
 * Tracks one recording job of mass recording. UpdateJobSectionStatus starts the job when mass
 * recording turns on, resetting the counters and the start time, and ends it when mass recording
 * turns off. The counters are fed in from outside, and IsLimitReached compares them with the
 * chosen limit on every read.
 */
using ManagedInterfaces;

namespace IxroVex
{
    /// <summary>
    /// The recording job section of the radio view: whether mass recording runs, what the
    /// current job has recorded, and an optional limit (tracks, megabytes or minutes) after which
    /// the job ends.
    /// </summary>
    public class JobLimitDataModel : BindableObject
    {
        public enum eJobLimitType { none, tracks, megabytes, minutes }

        /// <summary>
        /// May be null; then only the two flags decide whether the job button shows.
        /// </summary>
        private readonly RTDataModel owner;
        private bool isMassRippingActive;
        private bool isJobRunning;
        private eJobLimitType limitType = eJobLimitType.none;
        private int limitValue;
        private int recordedTracks;
        private long recordedBytes;
        private System.DateTime jobStart;

        public JobLimitDataModel(RTDataModel owner)
        {
            this.owner = owner;
        }

        public bool IsMassRippingActive
        {
            get { return isMassRippingActive; }
            // IsJobBtnVisible reads this flag, so it is notified as well.
            set { SetAndNotify(ref isMassRippingActive, value, "IsMassRippingActive", "IsJobBtnVisible"); }
        }

        public bool IsJobRunning
        {
            get { return isJobRunning; }
            private set { SetAndNotify(ref isJobRunning, value, "IsJobRunning", "IsJobBtnVisible"); }
        }

        public eJobLimitType LimitType
        {
            get { return limitType; }
            set { SetAndNotify(ref limitType, value, "LimitType", "IsLimitReached"); }
        }

        public int LimitValue
        {
            get { return limitValue; }
            set { SetAndNotify(ref limitValue, value, "LimitValue", "IsLimitReached"); }
        }

        public int RecordedTracks
        {
            get { return recordedTracks; }
            set { SetAndNotify(ref recordedTracks, value, "RecordedTracks", "IsLimitReached"); }
        }

        public long RecordedBytes
        {
            get { return recordedBytes; }
            set { SetAndNotify(ref recordedBytes, value, "RecordedBytes", "IsLimitReached"); }
        }

        public System.TimeSpan JobDuration
        {
            get { return IsJobRunning ? System.DateTime.Now - jobStart : System.TimeSpan.Zero; }
        }

        /// <summary>
        /// The job button shows while mass recording runs or any station records.
        /// </summary>
        public bool IsJobBtnVisible
        {
            get { return IsMassRippingActive || IsJobRunning || (owner != null && owner.RunningItems.Count > 0); }
        }

        public bool IsLimitReached
        {
            get
            {
                // When no job is running, or the limit is zero or less, there is no limit,
                // whatever the type.
                if (!IsJobRunning || LimitValue <= 0)
                {
                    return false;
                }
                switch (LimitType)
                {
                    case eJobLimitType.tracks: return RecordedTracks >= LimitValue;
                    // Cast to long first: a limit of 5 gives 5242880 bytes, and from 2048 upward
                    // the int product would overflow.
                    case eJobLimitType.megabytes: return RecordedBytes >= (long)LimitValue * 1024 * 1024;
                    // Minutes come from the clock at read time, so the view only sees this turn
                    // true when Notify_IsJobBtnVisible or a counter change raises it again.
                    case eJobLimitType.minutes: return JobDuration.TotalMinutes >= LimitValue;
                    default: return false;
                }
            }
        }

        /// <summary>
        /// Starts counting a new job when mass recording became active.
        /// </summary>
        public void UpdateJobSectionStatus()
        {
            // Repeated calls while mass recording stays on leave a running job's counters alone.
            if (IsMassRippingActive && !IsJobRunning)
            {
                jobStart = System.DateTime.Now;
                RecordedTracks = 0;
                RecordedBytes = 0;
                IsJobRunning = true;
            }
            else if (!IsMassRippingActive && IsJobRunning)
            {
                IsJobRunning = false;
            }
            Notify_IsJobBtnVisible();
        }

        public void StopJob()
        {
            // Mass recording stays flagged as active, so the next UpdateJobSectionStatus starts a
            // fresh job with zeroed counters.
            IsJobRunning = false;
            Notify_IsJobBtnVisible();
        }

        public void Notify_IsJobBtnVisible()
        {
            // Both values depend on state outside their setters, namely the owner's running items
            // and the clock, so they are raised by hand.
            Notify("IsJobBtnVisible");
            Notify("IsLimitReached");
        }
    }
}
