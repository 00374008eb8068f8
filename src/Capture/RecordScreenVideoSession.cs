using System;
using System.Collections.Generic;
using BelsaTra.Utils;
using IxroVex;
using ManagedInterfaces;

namespace Capture
{
    /// <summary>
    /// Screen recording session, with automatic video detection or a manually placed recording
    /// area. While it records, each progress report of the engine checks the licence's duration
    /// cap and the user's auto-stop timer, and stops the session when one is reached.
    /// </summary>
    public class RecordScreenVideoSession : IRecordScreenVideoSession
    {
        /// <summary>
        /// Screen-capturing features that carry a time limit in some licence levels
        /// (FeatureLimitations' screen capturing group: 407 and 408).
        /// </summary>
        private static readonly EnumTormeraFeatures[] TimeLimitedScreenCapturingFeatures = new EnumTormeraFeatures[]
        {
            (EnumTormeraFeatures)407,
            (EnumTormeraFeatures)408,
        };

        /// <summary>
        /// A recording whose duration has not grown for this long counts as stalled.
        /// </summary>
        private static readonly TimeSpan StalledAfter = TimeSpan.FromSeconds(10);

        private long lastRecordedDuration = -1;
        private bool isDetectionRunning;
        private DateTime lastDurationChange = DateTime.MinValue;

        public RecordScreenVideoSession(ICaptureDataModel dataModel, bool autoDetectVideo)
            : base(dataModel, autoDetectVideo)
        {
        }

        public override double DefaultWidth
        {
            get { return 400; }
        }

        public int VideoDetectionMinTop { get; private set; }
        public int VideoDetectionMinLeft { get; private set; }

        public override bool startCaptureSession(CaptureSessionInfo sessionInfo, bool runConfigurationWizard = false)
        {
            resetRecordScreenVideoSession();
            return base.startCaptureSession(sessionInfo, runConfigurationWizard);
        }

        public override void sessionStarted()
        {
            base.sessionStarted();
            State = IsManualRecordingSession ? RecordScreenVideoSessionState.ManualSetup : RecordScreenVideoSessionState.AutoSetup;
        }

        public override void stopCaptureSession()
        {
            if (IsState_Recording)
            {
                State = RecordScreenVideoSessionState.Finalizing;
            }

            base.stopCaptureSession();
        }

        public override void sessionFinished()
        {
            base.sessionFinished();
            State = RecordScreenVideoSessionState.Cleanup;
        }

        public override void SetVideoDetectionMinTop(int value)
        {
            VideoDetectionMinTop = Math.Max(0, value);
        }

        public override void SetVideoDetectionMinLeft(int value)
        {
            VideoDetectionMinLeft = Math.Max(0, value);
        }

        /// <summary>
        /// Starts looking for a playing video. Returns true once the engine reported one.
        /// </summary>
        public override bool DetectVideo()
        {
            if (!IsStarted)
            {
                return false;
            }

            if (HasDetectedPlayback())
            {
                return true;
            }

            if (!IsState_Detecting)
            {
                State = RecordScreenVideoSessionState.Detecting;
                isDetectionRunning = true;
                VideoDetectionStarted();
            }

            return false;
        }

        public override bool HasDetectedPlayback()
        {
            return Item != null;
        }

        public override bool HasRecordingStalled()
        {
            if (!IsRecording())
            {
                return false;
            }

            return lastDurationChange != DateTime.MinValue && DateTime.Now - lastDurationChange > StalledAfter;
        }

        public override bool IsRecording()
        {
            return Item != null && Item.IsRecording;
        }

        protected override int getCaptureRecordedDuration()
        {
            return Item != null ? (int)Item.CoreItem.RecordedDuration : 0;
        }

        /// <summary>
        /// The longest recording the licence allows, in seconds, or -1 for no limit: the smallest
        /// demo limit of the screen-capturing features that the current licence time-limits.
        /// </summary>
        protected override int getMaxRecordingDurationByLicense()
        {
            int maxDuration = -1;
            // Without a licence manager (not started yet) no licence is held: the demo levels apply.
            var licensedProducts = LicensesManager.Instance != null
                ? LicensesManager.Instance.getLicensedProducts()
                : new List<Tuple<TormeraProductId, TormeraRegistrationType>>();
            foreach (var feature in TimeLimitedScreenCapturingFeatures)
            {
                var level = FeatureLimitations.Instance.getBestFeatureLevel(feature, licensedProducts);
                if (FeatureLimitations.Instance.getFeatureLimitation(feature, level) == FeatureLimitationType.Timelimit)
                {
                    int limit = (int)FeatureLimitations.Instance.getDemoLimit(feature);
                    if (limit > 0 && (maxDuration == -1 || limit < maxDuration))
                    {
                        maxDuration = limit;
                    }
                }
            }

            return maxDuration;
        }

        protected override void onStateChanged()
        {
            Logger.Instance().WriteLog(LogLevels.logINFO, string.Format("RecordScreenVideoSession.onStateChanged(): {0}, state: {1}", Type, State));

            if (IsState_Recording)
            {
                lastRecordedDuration = -1;
                lastDurationChange = DateTime.Now;
            }

            if (isDetectionRunning && !IsState_Detecting)
            {
                isDetectionRunning = false;
                VideoDetectionEnded();
            }
        }

        public override void OnStreamCreated(CapturedItem item)
        {
            base.OnStreamCreated(item);
            if (Item == null)
            {
                Item = item;
                PerformanceInfo = item.CoreItem;
            }
        }

        public override void OnStreamStarted(CapturedItem item)
        {
            base.OnStreamStarted(item);
            if (item == Item)
            {
                State = RecordScreenVideoSessionState.Recording;
            }
        }

        public override void OnStreamFinished(CapturedItem item)
        {
            base.OnStreamFinished(item);
            if (item == Item && IsState_Recording)
            {
                State = RecordScreenVideoSessionState.Finalizing;
            }
        }

        public override void OnStreamStopped(CapturedItem item)
        {
            base.OnStreamStopped(item);
            if (item == Item && IsState_Recording)
            {
                State = RecordScreenVideoSessionState.Finalizing;
            }
        }

        /// <summary>
        /// Called by the capture manager for each progress report of an item of this session.
        /// </summary>
        public void OnRecordingProgress(CapturedItem item)
        {
            if (item == null || item != Item)
            {
                return;
            }

            long duration = Item.CoreItem.RecordedDuration;
            if (duration != lastRecordedDuration)
            {
                lastRecordedDuration = duration;
                lastDurationChange = DateTime.Now;
            }

            if (IsState_Recording && HasRecordingReachedMaxDuration())
            {
                Logger.Instance().WriteLog(LogLevels.logINFO, string.Format("RecordScreenVideoSession: maximum duration reached at {0} s, stopping", duration));
                stopCaptureSession();
            }
        }
    }
}
