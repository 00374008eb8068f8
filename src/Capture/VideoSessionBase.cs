/*
 * Provides base classes for video capture sessions built on CaptureSession. On start, VideoSession
 * clears its per-session item list and its stop guard. It records each stream started during the
 * session once, flags streams that began within five seconds of session start, and caches a
 * CPU-based recording capability rating. While HasDebugInfo is on, a one-second timer refreshes
 * and logs debug info on PerformanceInfo. IPickVideoSession turns automatic video download off
 * before starting and derives its item flags and front item from CapturedItems.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using CaptureCore;
using BelsaTra.Utils;

namespace Capture
{
    //
    // base for video / pickvideo session
    //
    public abstract class VideoSession : CaptureSession
    {
        /// <summary>
        /// Static, so the flag is shared by every session instance.
        /// </summary>
        public static bool SimulateVideoFailureOnPerformanceButton = false;

        /// <summary>
        /// Window used by OnStreamStarted: a stream starting within 5 seconds of SessionStartedTime
        /// counts as already running.
        /// </summary>
        public static TimeSpan MinSecondsToDetectIfVideoWasAlreadyRunningWhenSessionStarted = new TimeSpan(0, 0, 5);

        //
        // for "GetRecordingCapabilities" below
        //
        public enum RecordingCapabilities
        {
            /// <summary>
            /// Ordered from best to worst, with Good as 0.
            /// </summary>
            Good=0,
            Average,
            Poor
        }

        protected VideoSession(ICaptureDataModel dataModel, CaptureSessionMethod sessionType, CaptureFeature captureFeature)
            : base(dataModel, sessionType, captureFeature)
        {
            // Created and wired here, but started only when HasDebugInfo turns true.
            debugInfoTimer = new System.Windows.Threading.DispatcherTimer();
            debugInfoTimer.Interval = TimeSpan.FromSeconds(1);
            debugInfoTimer.Tick += debugInfoTimer_Tick;
        }

        public virtual void InitSystemStats()
        {
        }

        //
        // sessionFlow methods
        //
        public override bool startCaptureSession(CaptureSessionInfo sessionInfo, bool runConfigurationWizard = false)
        {
            // Reset before calling base so a session that was stopped earlier can be stopped
            // again.
            _sessionAlreadyStopped = false;
            // Drops items left from a previous session.
            _allItems.Clear();

            CurrentSessionInfo = sessionInfo;

            // for debugging purposes:
            DebugInfoRetriever debugInfoRetriever = DebugInfoRetriever.Instance;

            return base.startCaptureSession(sessionInfo, runConfigurationWizard);
        }

        public bool IsStoppedOrStopping
        {
            get
            {
                return _sessionAlreadyStopped;
            }
        }

        /// <summary>
        /// Runs at most once per started session; repeated calls return at once.
        /// </summary>
        public override void stopCaptureSession()
        {
            if ( _sessionAlreadyStopped )
            {
                return;
            }

            // Set before the base stop, so IsStoppedOrStopping is already true while base teardown
            // runs.
            _sessionAlreadyStopped = true;

            base.stopCaptureSession();

            _allItems.Clear();
        }

        public bool HasItems { get { return hasItems; } set { SetAndNotify(ref hasItems, value); } }
        bool hasItems;

        public CaptureCore.ICaptureCoreItem PerformanceInfo { get { return performanceInfo; } set { SetAndNotify(ref performanceInfo, value); } }
        CaptureCore.ICaptureCoreItem performanceInfo;

        //
        // check cpu configuration
        // 
        private RecordingCapabilities _recordingCapabilities;
        /// <summary>
        /// The rating is computed on the first call and reused for the rest of the instance's life.
        /// </summary>
        private bool _hasCalculatedRecordingCapabilities = false;

        public RecordingCapabilities GetRecordingCapabilities()
        {
            if ( ! _hasCalculatedRecordingCapabilities )
            {
                _recordingCapabilities = CalculateRecordingCapabilities();
                _hasCalculatedRecordingCapabilities = true;
            }
            return _recordingCapabilities;
        }

        private RecordingCapabilities CalculateRecordingCapabilities()
        {
            uint cpuMaxClockSpeedMhz = MachineConfiguration.getCpuMaxClockSpeed();

            // A reading of 0 means the speed could not be read; that case is rated Good.
            if ( cpuMaxClockSpeedMhz != 0)
            {
                // Traces: 2400 MHz gives Good; 1600 MHz with a name containing core in any letter
                // case gives Average; 1600 MHz with another name gives Poor; 1600 MHz with an
                // unreadable name gives Average.
                if (cpuMaxClockSpeedMhz >= 2000) 
                {
                    return RecordingCapabilities.Good;
                }
                else
                {
                    string cpuName = MachineConfiguration.getCpuName();
                    if ( ! string.IsNullOrEmpty(cpuName) )
                    {
                        if (cpuName.ToLower().Contains("core"))
                        {
                            return RecordingCapabilities.Average;
                        }
                        else
                        {
                            return RecordingCapabilities.Poor;
                        }
                    }
                    else
                    {
                        Logger.Instance().WriteLog(LogLevels.logWARN, "CalculateRecordingCapabilities(): failed to read cpu name");
                        return RecordingCapabilities.Average;
                    }
                }
            }
            else
            {
                Logger.Instance().WriteLog(LogLevels.logWARN, "CalculateRecordingCapabilities(): failed to read cpu max speed");
                return RecordingCapabilities.Good;
            }
        }

        public List<SiteHintBrowser> GetAllBrowsers()
        {
            List<SiteHintBrowser> allBrowsers = new List<SiteHintBrowser>();
            // Takes the browser list of the first site whose Browsers is not null and stops there;
            // if no site has one, the result is empty.
            foreach (SiteSessionInfo siteSessionInfo in _dataModel.VideoDataModel.getAllSites() )
            {
                if (siteSessionInfo.Browsers != null)
                {
                    allBrowsers.AddRange(siteSessionInfo.Browsers);
                    break;
                }
            }
            return allBrowsers;
        }

        public override void OnStreamCreated(CapturedItem item)
        {
            base.OnStreamCreated(item);
        }

        public override void OnStreamStarted(CapturedItem item)
        {
            // Example: a stream starting 3 seconds after the session started is flagged; one
            // starting at 6 seconds is not.
            if (DateTime.Now - SessionStartedTime <= MinSecondsToDetectIfVideoWasAlreadyRunningWhenSessionStarted)
            {
                item.setVideoWasAlreadyRunningWhenRecordingStarted();
            }

            // Each item is added once, and MovieNameQuality is copied from the session info only
            // on that first start and only when session info exists.
            if (!_allItems.Contains(item))
            {
                if (CurrentSessionInfo != null)
                {
                    item.CoreItem.MovieNameQuality = CurrentSessionInfo.MovieNameQuality;
                }

                _allItems.Add(item);
            }

            base.OnStreamStarted(item);
        }

        public override void OnStreamRemoved(CapturedItem item)
        {
            // Removing the item here means a later start of the same item is treated as new and
            // added again.
            _allItems.Remove(item);

            base.OnStreamRemoved(item);
        }

        /// <summary>
        /// Re-raises both notifications because the values live in the data model and can change
        /// without going through these setters.
        /// </summary>
        public void UpdateVolume()
        {
            Notify("IsMuted");
            Notify("VolumeLevel");
        }

        /// <summary>
        /// Unlike the audio IsMuted setter, this one writes and notifies only when the value
        /// changes.
        /// </summary>
        public virtual bool IsMuted { get { return _dataModel.IsCaptureFeatureMuted(CaptureFeature.videoFeature); } set { if (value != _dataModel.IsCaptureFeatureMuted(CaptureFeature.videoFeature)) { _dataModel.SetCaptureFeatureMuted(CaptureFeature.videoFeature, value); Notify("IsMuted"); } } }
        public virtual int VolumeLevel { get { return _dataModel.GetCaptureFeatureVolumeLevel(CaptureFeature.videoFeature); } set { if (value != _dataModel.GetCaptureFeatureVolumeLevel(CaptureFeature.videoFeature)) { _dataModel.SetCaptureFeatureVolumelevel(CaptureFeature.videoFeature, value); Notify("VolumeLevel"); } } }
        /// <summary>
        /// Turning on starts the timer if idle; turning off stops it and clears
        /// PerformanceInfo.DebugInfo. The notification fires on every set, even when nothing
        /// changed.
        /// </summary>
        public bool HasDebugInfo { get { return _hasDebugInfo; } set { if (_hasDebugInfo != value) { _hasDebugInfo = value; if (_hasDebugInfo) { if (! debugInfoTimer.IsEnabled) { debugInfoTimer.Start(); } } else { if (debugInfoTimer.IsEnabled) { debugInfoTimer.Stop(); } if (PerformanceInfo != null ) { PerformanceInfo.DebugInfo = null; } } } Notify("HasDebugInfo"); } }
        private bool _hasDebugInfo;
        public bool VSyncAnalysis { get { return _dataModel.VideoDataModel.Config.VSyncAnalysis; } set { _dataModel.VideoDataModel.Config.VSyncAnalysis = value; Notify("VSyncAnalysis"); } }

        private System.Windows.Threading.DispatcherTimer debugInfoTimer;

        private void debugInfoTimer_Tick(object sender, EventArgs e)
        {
            if ( PerformanceInfo != null )
            {
                // Debug info is refreshed each second only while PerformanceInfo is set; otherwise
                // the tick does nothing.
                PerformanceInfo.DebugInfo = DebugInfoRetriever.Instance.Retrieve(PerformanceInfo, VSyncAnalysis, ActiveTagPollingBroken);

                string debugInfo = string.Empty;
                // Joins pairs as key: value with comma separators; for example, two entries A=1
                // and B=2 give "A: 1, B: 2".
                foreach (KeyValuePair<string, string> kv in PerformanceInfo.DebugInfo)
                {
                    if ( ! string.IsNullOrEmpty(debugInfo) )
                    {
                        debugInfo += ", ";
                    }
                    debugInfo += (kv.Key + ": " + kv.Value);
                }

                Logger.Instance().WriteLog(LogLevels.logDEBUG, "DebugInfo: " + debugInfo);
            }
        }

        private List<CapturedItem> _allItems = new List<CapturedItem>();
        private bool _sessionAlreadyStopped;
    }

    public abstract class IPickVideoSession : VideoSession
    {
        /// <summary>
        /// The setter is protected, so only subclasses change the state.
        /// </summary>
        public PickVideoSessionState State { get { return state; } protected set { SetAndNotify(ref state, value); } }
        public ObservableCollection<CapturedItem> CapturedItems { get; protected set; }
        public bool HasOneItem { get { return hasOneItem; } set { SetAndNotify(ref hasOneItem, value); } }
        public bool HasManyItems { get { return hasManyItems; } set { SetAndNotify(ref hasManyItems, value); } }
        public CapturedItem FrontItem { get { return frontItem; } set { SetAndNotify(ref frontItem, value); } }
        PickVideoSessionState state;
        bool hasOneItem;
        bool hasManyItems;
        CapturedItem frontItem;

        public IPickVideoSession(ICaptureDataModel dataModel) : base(dataModel, CaptureSessionMethod.PickVideo, CaptureFeature.videoFeature)
        {
            // Left null here; subclasses must assign it before resetSession or UpdateProps, which
            // both read it.
            CapturedItems = null;
        }

        public override bool startCaptureSession(CaptureSessionInfo sessionInfo, bool runConfigurationWizard = false)
        {
            // in pick video mode we never allow to download video automatically

            _dataModel.VideoDataModel.setAutoDownloadVideo( false );

            return base.startCaptureSession(sessionInfo, runConfigurationWizard);
        }

        public void resetSession()
        {
            CapturedItems.Clear();
            UpdateProps();
        }

        protected void UpdateProps()
        {
            // Example: two items give HasItems true, HasOneItem false, HasManyItems true and
            // FrontItem the first item; zero items give all three false and FrontItem null.
            HasItems = CapturedItems.Count > 0;
            HasOneItem = CapturedItems.Count == 1;
            HasManyItems = CapturedItems.Count > 1;
            FrontItem = HasItems ? CapturedItems[0] : null;
        }
    }

}
