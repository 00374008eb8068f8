/*
 * Tracks recording health from two signals and folds them into one VideoRecordingFeedbackState.
 * The first signal is free video buffers together with dropped video time; the second is the
 * recent average captured frame rate. A producer sets the measured properties and then calls
 * UpdateState, which rates each signal, remembers past errors per signal and picks the combined
 * State by priority. CanChangeState tells callers whether a non-Normal state is at least ten
 * seconds old. Copy takes over measurements and sticky error flags from another instance, while
 * ToStats and Trace export the current values as key/value pairs or as one verbose log line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using ManagedInterfaces;

using BelsaTra.Utils;

namespace CaptureCore
{
    /// <summary>
    /// GetState ranks these as Error, PastError, WarningSolvable, WarningUnsolvable, then Normal.
    /// WarningSolvable comes only from the buffer signal and WarningUnsolvable only from the frame
    /// rate.
    /// </summary>
    public enum VideoRecordingFeedbackState
    {
        Normal,
        WarningSolvable,
        WarningUnsolvable,
        Error,
        PastError,
    }

    /// <summary>
    /// The getters expose the measured values and the methods drive state evaluation, copying and
    /// export. RegularStats reads instances through this interface.
    /// </summary>
    public interface IVideoRecordingFeedback
    {
        VideoRecordingFeedbackState State { get; }
        bool VideoBuffer_HasIssues { get; }
        int VideoBuffer_FreeBuffersPercent { get; }
        int VideoBuffer_DroppedVideoDurationSec { get; }
        int VideoBuffer_IssueCount { get; }
        bool Encoder_HasIssues { get; }
        double Encoder_OverallDroppedAndInsertedVideoFrameSec { get; }
        int Encoder_CurrentDroppedAndInsertedVideoFrameRate { get; }
        double OverallCapturedVideoFrameRate { get; }
        double CurrentCapturedVideoFrameRate { get; }
        double LastNSecAverageCapturedVideoFrameRate { get; }
        int IntervalWithFramesErrorsSec { get; }
        int IntervalWithErrorsSec { get; }

        void UpdateState();
        bool CanChangeState();
        void Copy(IVideoRecordingFeedback another);
        void ToStats(Dictionary<string, string> stats);
        void Trace(string prefix);
    }

    public class VideoRecordingFeedback : BindableObject, IVideoRecordingFeedback
    {
        #region public methods
        /// <summary>
        /// Starts healthy: no issues and 25 fps overall. The backing fields add 100% free buffers,
        /// 25 fps current, and -1 for the recent average, which marks no reading yet.
        /// </summary>
        public VideoRecordingFeedback()
        {
            VideoBuffer_HasIssues = false;
            VideoBuffer_IssueCount = 0;
            Encoder_HasIssues = false;
            OverallCapturedVideoFrameRate = 25.0;
            Encoder_OverallDroppedAndInsertedVideoFrameSec = 0;
            Encoder_CurrentDroppedAndInsertedVideoFrameRate = 0;
        }

        /// <summary>
        /// Only a real change notifies and restarts the clock that CanChangeState measures. The
        /// setter is private, so State moves only through UpdateState and Copy.
        /// </summary>
        public VideoRecordingFeedbackState State { get { return state; } private set { if (state != value) { state = value; Notify("State"); lastStateChangeTime = DateTime.Now; } } }
        public bool VideoBuffer_HasIssues { get; set; }
        public int VideoBuffer_FreeBuffersPercent { get { return videoBuffer_FreeBuffersPercent; } set { if (videoBuffer_FreeBuffersPercent != value) { videoBuffer_FreeBuffersPercent = value; Notify("VideoBuffer_FreeBuffersPercent"); } } }
        /// <summary>
        /// Also raises the notification for IntervalWithErrorsSec, the sum that this value feeds into.
        /// </summary>
        public int VideoBuffer_DroppedVideoDurationSec { get { return videoBuffer_DroppedVideoDurationSec; } set { if (videoBuffer_DroppedVideoDurationSec != value) { videoBuffer_DroppedVideoDurationSec = value; Notify("VideoBuffer_DroppedVideoDurationSec"); Notify("IntervalWithErrorsSec"); } } }
        /// <summary>
        /// From here to OverallCapturedVideoFrameRate the properties are plain auto-properties that
        /// raise no notification.
        /// </summary>
        public int VideoBuffer_IssueCount { get; set; }
        public bool Encoder_HasIssues { get; set; }
        public double Encoder_OverallDroppedAndInsertedVideoFrameSec { get; set; }
        public int Encoder_CurrentDroppedAndInsertedVideoFrameRate { get; set; }
        public double OverallCapturedVideoFrameRate { get; set; }
        public double CurrentCapturedVideoFrameRate
        {
            get
            {
                return currentCapturedVideoFrameRate;
            }
            set
            {
                if (currentCapturedVideoFrameRate != value)
                {
                    currentCapturedVideoFrameRate = value;
                    Notify("CurrentCapturedVideoFrameRate");
                }
            }
        }
        public double LastNSecAverageCapturedVideoFrameRate
        {
            get
            {
                return lastNSecAverageCapturedVideoFrameRate;
            }
            set
            {
                if (lastNSecAverageCapturedVideoFrameRate != value)
                {
                    lastNSecAverageCapturedVideoFrameRate = value;
                    Notify("LastNSecAverageCapturedVideoFrameRate");
                }
            }
        }
        public int IntervalWithFramesErrorsSec
        {
            get { return intervalWithFramesErrorsSec; }
            // Like the buffer duration, this also notifies IntervalWithErrorsSec, because that sum
            // depends on it.
            set { if (intervalWithFramesErrorsSec != value) { intervalWithFramesErrorsSec = value; Notify("IntervalWithFramesErrorsSec"); Notify("IntervalWithErrorsSec"); } }
        }
        /// <summary>
        /// Computed on each read: 12 s dropped plus 3 frame-error counts gives 15.
        /// </summary>
        public int IntervalWithErrorsSec { get { return videoBuffer_DroppedVideoDurationSec + intervalWithFramesErrorsSec; } }

        /// <summary>
        /// Both per-signal helpers must run before GetState. GetFramesState may increase
        /// IntervalWithFramesErrorsSec, and each helper sets the sticky past-error flag that later
        /// calls depend on.
        /// </summary>
        public void UpdateState()
        {
            VideoRecordingFeedbackState videoBufferState = GetVideoBufferState();
            VideoRecordingFeedbackState framesState = GetFramesState();

            State = GetState(videoBufferState, framesState);

            // PastError counts as an issue too, so a signal's HasIssues stays true after it
            // recovers.
            VideoBuffer_HasIssues = (videoBufferState != VideoRecordingFeedbackState.Normal);
            Encoder_HasIssues = (framesState != VideoRecordingFeedbackState.Normal);

            // Debug switch shared by all instances. The next UpdateState on any instance forces
            // one Error with a buffer issue and then clears the switch, so the call after that
            // computes the real state again. State can notify twice within this call.
            if (FAKE_ERROR_STATE)
            {
                FAKE_ERROR_STATE = false;
                State = VideoRecordingFeedbackState.Error;
                VideoBuffer_HasIssues = true;
                Encoder_HasIssues = false;
            }
        }

        /// <summary>
        /// A Normal state can always be left at once. Otherwise the answer is true only when more
        /// than NOTIFICATION_INTERVAL has passed since the last State change. For a change at time
        /// t, a call at t+9 s returns false and one at t+11 s returns true; exactly 10 s makes
        /// Compare return 0, so the answer is false.
        /// </summary>
        public bool CanChangeState()
        {
            if (state == VideoRecordingFeedbackState.Normal)
            {
                return true;
            }
            return TimeSpan.Compare(NOTIFICATION_INTERVAL, DateTime.Now - lastStateChangeTime) == -1;
        }

        /// <summary>
        /// null, or any implementation other than VideoRecordingFeedback, is ignored. The sticky
        /// flags are copied so that later UpdateState calls here keep reporting PastError. State
        /// goes through its setter, so when it differs the change time becomes now, not the
        /// source's time. The HasIssues flags are written last.
        /// </summary>
        public void Copy(IVideoRecordingFeedback another)
        {
            VideoRecordingFeedback vrf = another as VideoRecordingFeedback;
            if (vrf == null)
            {
                return;
            }
            VideoBuffer_FreeBuffersPercent = vrf.VideoBuffer_FreeBuffersPercent;
            VideoBuffer_DroppedVideoDurationSec = vrf.VideoBuffer_DroppedVideoDurationSec;
            VideoBuffer_IssueCount = vrf.VideoBuffer_IssueCount;
            Encoder_OverallDroppedAndInsertedVideoFrameSec = vrf.Encoder_OverallDroppedAndInsertedVideoFrameSec;
            Encoder_CurrentDroppedAndInsertedVideoFrameRate = vrf.Encoder_CurrentDroppedAndInsertedVideoFrameRate;
            OverallCapturedVideoFrameRate = vrf.OverallCapturedVideoFrameRate;
            CurrentCapturedVideoFrameRate = vrf.CurrentCapturedVideoFrameRate;
            LastNSecAverageCapturedVideoFrameRate = vrf.LastNSecAverageCapturedVideoFrameRate;
            IntervalWithFramesErrorsSec = vrf.IntervalWithFramesErrorsSec;
            hasPastBufferErrors = vrf.hasPastBufferErrors;
            hasPastFramesErrors = vrf.hasPastFramesErrors;
            State = vrf.State;
            VideoBuffer_HasIssues = vrf.VideoBuffer_HasIssues;
            Encoder_HasIssues = vrf.Encoder_HasIssues;
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException on an existing key, so stats must not already
        /// hold these keys, and a second call with the same dictionary throws. Integer rates also
        /// get three decimals, so 3 becomes "3.000".
        /// </summary>
        public void ToStats(Dictionary<string, string> stats)
        {
            if (stats == null)
            {
                return;
            }
            stats.Add("videoRecordingFeedback.State", State.ToString());
            stats.Add("videoRecordingFeedback.VideoBuffer_HasIssues", VideoBuffer_HasIssues.ToString());
            stats.Add("videoRecordingFeedback.VideoBuffer_IssueCount", VideoBuffer_IssueCount.ToString());
            stats.Add("videoRecordingFeedback.VideoBuffer_FreeBuffersPercent", VideoBuffer_FreeBuffersPercent.ToString());
            stats.Add("videoRecordingFeedback.VideoBuffer_DroppedVideoDurationSec", VideoBuffer_DroppedVideoDurationSec.ToString());
            stats.Add("videoRecordingFeedback.Encoder_HasIssues", Encoder_HasIssues.ToString());
            stats.Add("videoRecordingFeedback.Encoder_OverallDroppedAndInsertedVideoFrameSec", Encoder_OverallDroppedAndInsertedVideoFrameSec.ToString("0.000", CultureInfo.InvariantCulture));
            stats.Add("videoRecordingFeedback.Encoder_CurrentDroppedAndInsertedVideoFrameRate", Encoder_CurrentDroppedAndInsertedVideoFrameRate.ToString("0.000", CultureInfo.InvariantCulture));
            stats.Add("videoRecordingFeedback.OverallCapturedVideoFrameRate", OverallCapturedVideoFrameRate.ToString("0.000", CultureInfo.InvariantCulture));
            stats.Add("videoRecordingFeedback.CurrentCapturedVideoFrameRate", CurrentCapturedVideoFrameRate.ToString("0.000", CultureInfo.InvariantCulture));
            stats.Add("videoRecordingFeedback.LastNSecAverageCapturedVideoFrameRate", LastNSecAverageCapturedVideoFrameRate.ToString("0.000", CultureInfo.InvariantCulture));
            stats.Add("videoRecordingFeedback.IntervalWithFramesErrorsSec", IntervalWithFramesErrorsSec.ToString());
            stats.Add("videoRecordingFeedback.IntervalWithErrorsSec", IntervalWithErrorsSec.ToString());
        }

        /// <summary>
        /// Writes one VERBOSE line through Logger, with prefix placed right after the type name.
        /// The slot labelled LowCapturedVideoFrameRateIntervalSec carries
        /// IntervalWithFramesErrorsSec.
        /// </summary>
        public void Trace(string prefix)
        {
            Logger.Instance().WriteLog(LogLevels.VERBOSE,
                String.Format("VideoRecordingFeedback:{0} VideoBuffer: HasIssues={1}, FreeBuffersPercent={2}%, DroppedVideoDurationSec={3}, IssueCount={4}; " +
                    "Encoder: HasIssues={5}, OverallDroppedAndInsertedVideoFrameSec={6}, CurrentDroppedAndInsertedVideoFrameRate={7}%; " +
                    "AVG: OverallCapturedVideoFrameRate={8}, CurrentCapturedVideoFrameRate={9}, LastNSecAverageCapturedVideoFrameRate={10}, LowCapturedVideoFrameRateIntervalSec={11}, IntervalWithErrorsSec={12}; " +
                    "==> state={13}",
                    prefix,
                    VideoBuffer_HasIssues,
                    VideoBuffer_FreeBuffersPercent,
                    VideoBuffer_DroppedVideoDurationSec,
                    VideoBuffer_IssueCount,
                    Encoder_HasIssues,
                    Encoder_OverallDroppedAndInsertedVideoFrameSec.ToString("0.000", CultureInfo.InvariantCulture),
                    Encoder_CurrentDroppedAndInsertedVideoFrameRate.ToString("0.000", CultureInfo.InvariantCulture),
                    OverallCapturedVideoFrameRate.ToString("0.000", CultureInfo.InvariantCulture),
                    CurrentCapturedVideoFrameRate.ToString("0.000", CultureInfo.InvariantCulture),
                    LastNSecAverageCapturedVideoFrameRate.ToString("0.000", CultureInfo.InvariantCulture),
                    IntervalWithFramesErrorsSec,
                    IntervalWithErrorsSec,
                    State));
        }
        #endregion

        #region private methods
        /// <summary>
        /// Momentary rating of one signal, before past errors are taken into account.
        /// </summary>
        enum InstantState { Normal = 0, Warning = 1, Error = 2 }

        private VideoRecordingFeedback.InstantState GetVideoBufferInstantState()
        {
            InstantState st = InstantState.Normal;
            // Below 30% free, the buffer is at least a warning. It becomes an error only when more
            // than 10 s of video were dropped. 25% free with 12 s dropped gives Error, 25% with 5
            // s gives Warning, and 30% or more gives Normal whatever was dropped.
            if (VideoBuffer_FreeBuffersPercent < 30)
            {
                if (VideoBuffer_DroppedVideoDurationSec > 10)
                {
                    st = InstantState.Error;
                }
                else
                {
                    st = InstantState.Warning;
                }
            }
            else
            {
                st = InstantState.Normal;
            }
            return st;
        }

        /// <summary>
        /// A current Error sets hasPastBufferErrors. From then on, a non-error reading yields
        /// PastError instead of a warning or Normal, because that branch is checked before the
        /// warning.
        /// </summary>
        private VideoRecordingFeedbackState GetVideoBufferState()
        {
            VideoRecordingFeedbackState videoBufferStatus = VideoRecordingFeedbackState.Normal;
            InstantState videoBufferCurrentState = GetVideoBufferInstantState();
            if (videoBufferCurrentState == InstantState.Error)
            {
                videoBufferStatus = VideoRecordingFeedbackState.Error;
                hasPastBufferErrors = true;
            }
            else if (hasPastBufferErrors)
            {
                videoBufferStatus = VideoRecordingFeedbackState.PastError;
            }
            else if (videoBufferCurrentState == InstantState.Warning)
            {
                videoBufferStatus = VideoRecordingFeedbackState.WarningSolvable;
            }
            else
            {
                videoBufferStatus = VideoRecordingFeedbackState.Normal;
            }
            return videoBufferStatus;
        }

        private VideoRecordingFeedback.InstantState GetFramesInstantState()
        {
            // return if the frame-count is lower than expected
            InstantState st = InstantState.Normal;
            // The -0.99 bound skips the -1 no-reading marker. 8 fps gives Error, 12 fps gives
            // Warning, and 15 fps or more, or -1, gives Normal.
            if (LastNSecAverageCapturedVideoFrameRate > -0.99 && LastNSecAverageCapturedVideoFrameRate < 10)
            {
                st = InstantState.Error;
            }
            else if (LastNSecAverageCapturedVideoFrameRate > -0.99 && LastNSecAverageCapturedVideoFrameRate < 15)
            {
                st = InstantState.Warning;
            }
            else
            {
                st = InstantState.Normal;
            }
            return st;
        }

        /// <summary>
        /// Uses the same sticky rule as the buffer. In addition, each call rated Error adds one to
        /// IntervalWithFramesErrorsSec, which notifies both interval properties. A warning here
        /// maps to WarningUnsolvable.
        /// </summary>
        private VideoRecordingFeedbackState GetFramesState()
        {
            VideoRecordingFeedbackState framesStatus = VideoRecordingFeedbackState.Normal;
            InstantState framesCurrentState = GetFramesInstantState();
            if (framesCurrentState == InstantState.Error)
            {
                framesStatus = VideoRecordingFeedbackState.Error;
                hasPastFramesErrors = true;
                ++IntervalWithFramesErrorsSec;
            }
            else if (hasPastFramesErrors)
            {
                framesStatus = VideoRecordingFeedbackState.PastError;
            }
            else if (framesCurrentState == InstantState.Warning)
            {
                framesStatus = VideoRecordingFeedbackState.WarningUnsolvable;
            }
            else
            {
                framesStatus = VideoRecordingFeedbackState.Normal;
            }
            return framesStatus;
        }

        /// <summary>
        /// A buffer warning outranks a frame-rate warning: WarningSolvable from the buffer with
        /// WarningUnsolvable from frames returns WarningSolvable. Each signal falls back to
        /// PastError after an error, so once either has failed the result stays Error or PastError
        /// unless Copy brings in cleared flags.
        /// </summary>
        private static VideoRecordingFeedbackState GetState(VideoRecordingFeedbackState videoBufferState, VideoRecordingFeedbackState framesState)
        {
            // order of checks is important: state can't go down anymore if it was set to Error
            if (videoBufferState == VideoRecordingFeedbackState.Error || framesState == VideoRecordingFeedbackState.Error)
            {
                return VideoRecordingFeedbackState.Error;
            }
            if (videoBufferState == VideoRecordingFeedbackState.PastError || framesState == VideoRecordingFeedbackState.PastError)
            {
                return VideoRecordingFeedbackState.PastError;
            }
            if (videoBufferState == VideoRecordingFeedbackState.WarningSolvable)
            {
                return VideoRecordingFeedbackState.WarningSolvable;
            }
            if (framesState == VideoRecordingFeedbackState.WarningUnsolvable)
            {
                return VideoRecordingFeedbackState.WarningUnsolvable;
            }
            return VideoRecordingFeedbackState.Normal;
        }
        #endregion

        #region fields
        private VideoRecordingFeedbackState state = VideoRecordingFeedbackState.Normal;
        private int videoBuffer_FreeBuffersPercent = 100;
        private int videoBuffer_DroppedVideoDurationSec = 0;
        private int intervalWithFramesErrorsSec = 0;
        private double currentCapturedVideoFrameRate = 25.0;
        /// <summary>
        /// -1 means no recent average yet. Both the frame-rate rating and RegularStats skip values
        /// at or below about -0.99.
        /// </summary>
        private double lastNSecAverageCapturedVideoFrameRate = -1;
        /// <summary>
        /// Ten seconds, read only by CanChangeState.
        /// </summary>
        private TimeSpan NOTIFICATION_INTERVAL = new TimeSpan(0, 0, 10);
        public static bool FAKE_ERROR_STATE = false; // for debug
        /// <summary>
        /// MinValue until the first State change. State starts Normal, so CanChangeState returns
        /// true before that anyway.
        /// </summary>
        private DateTime lastStateChangeTime = DateTime.MinValue;

        /// <summary>
        /// Set on a signal's first Error and cleared only when Copy takes the flags from an
        /// instance that lacks them.
        /// </summary>
        private bool hasPastBufferErrors = false;
        private bool hasPastFramesErrors = false;

        #endregion
    }
}
