using System.Collections.Generic;
using BelsaTra.Utils;

namespace Capture
{
    /// <summary>
    /// Describes what a capture session records: a method (one shared instance a method, filled in
    /// with texts from the server) or a site (SiteSessionInfo, built from the server's site data).
    /// </summary>
    public class CaptureSessionInfo
    {
        #region Method infos

        private static readonly object methodInfosLock = new object();
        private static readonly Dictionary<CaptureSessionMethod, CaptureSessionInfo> methodInfos = new Dictionary<CaptureSessionMethod, CaptureSessionInfo>();

        /// <summary>
        /// Returns the shared info of a method, or a copy of it when createCopy is set (for a
        /// caller that changes it, such as the TV tab). Null for CaptureSessionMethod.None.
        /// </summary>
        public static CaptureSessionInfo getMethodSessionInfo(CaptureSessionMethod method, bool createCopy, bool forQueueMode)
        {
            if (method == CaptureSessionMethod.None)
            {
                return null;
            }

            CaptureSessionInfo info;
            lock (methodInfosLock)
            {
                if (!methodInfos.TryGetValue(method, out info))
                {
                    info = new CaptureSessionInfo(method);
                    methodInfos.Add(method, info);
                }
            }

            if (createCopy || forQueueMode)
            {
                info = info.Clone();
                info.IsForQueueMode = forQueueMode;
            }

            return info;
        }

        /// <summary>
        /// The special source key that stands for a method in the site lists.
        /// </summary>
        public static string GetMethodSourceKey(CaptureSessionMethod method)
        {
            switch (method)
            {
                case CaptureSessionMethod.InternetRecordingAudio: return SpecialSiteHintSourceKey.DownloadWhilePlaying;
                case CaptureSessionMethod.SoundRecordingContinuosly: return SpecialSiteHintSourceKey.ContinuousRecording;
                case CaptureSessionMethod.SoundRecordingWithTagging: return SpecialSiteHintSourceKey.OtherSourceThroughSoundcard;
                case CaptureSessionMethod.SaveAll: return SpecialSiteHintSourceKey.AdaptiveStreaming;
                case CaptureSessionMethod.PickVideo: return SpecialSiteHintSourceKey.ListViewedVideos;
                case CaptureSessionMethod.RecordScreenVideo_Auto: return SpecialSiteHintSourceKey.SplitVideosIntoFiles;
                case CaptureSessionMethod.RecordScreenVideo_Manual: return SpecialSiteHintSourceKey.LiveStreaming;
                default: return string.Empty;
            }
        }

        public static bool IsAudioMethod(CaptureSessionMethod method)
        {
            return method == CaptureSessionMethod.InternetRecordingAudio
                || method == CaptureSessionMethod.SoundRecordingContinuosly
                || method == CaptureSessionMethod.SoundRecordingWithTagging;
        }

        public static bool IsVideoMethod(CaptureSessionMethod method)
        {
            return method != CaptureSessionMethod.None && !IsAudioMethod(method);
        }

        #endregion

        protected CaptureSessionInfo(CaptureSessionMethod method)
        {
            Method = method;
            IsMethod = true;
            SiteName = string.Empty;
            SiteSourceKey = GetMethodSourceKey(method);
            GroupName = string.Empty;
            Url = string.Empty;
            ProgramName = string.Empty;

            Instructions = string.Empty;
            HelpSection_TipsAndTricks = string.Empty;
            HelpSection_NotDetected = string.Empty;
            HelpSection_Failed = string.Empty;

            MaxVideoHeight = 720;
            PlayerName = string.Empty;
            Browsers = new List<SiteHintBrowser>();
            PlayerApps = new List<SiteHintPlayerApp>();
            PlayerType = SiteHintPlayerType.None;
        }

        public CaptureSessionMethod Method { get; protected set; }

        /// <summary>
        /// True for a method, false for a site.
        /// </summary>
        public bool IsMethod { get; protected set; }

        public bool IsAudio { get { return IsAudioMethod(Method); } }
        public bool IsVideo { get { return IsVideoMethod(Method); } }

        /// <summary>
        /// Set on a copy made for the download queue.
        /// </summary>
        public bool IsForQueueMode { get; set; }

        public string SiteName { get; protected set; }
        public string SiteSourceKey { get; protected set; }
        public string GroupName { get; protected set; }
        public string Url { get; protected set; }
        public bool IsMainInGroup { get; set; }

        /// <summary>
        /// Name of the TV programme a TV-tab recording is made of.
        /// </summary>
        public string ProgramName { get; set; }

        public string Instructions { get; set; }
        public string HelpSection_TipsAndTricks { get; set; }
        public string HelpSection_NotDetected { get; set; }
        public string HelpSection_Failed { get; set; }

        public int MaxVideoHeight { get; protected set; }
        public ManagedInterfaces.MovieNameQuality MovieNameQuality { get; protected set; }
        public string PlayerName { get; protected set; }
        public bool EnableHighSpeedHooking { get; protected set; }
        public bool HideInitialTagsDialog { get; protected set; }
        public bool AudiobooksAvailable { get; protected set; }
        public bool AllowMultiplePlayersInstances { get; protected set; }
        public bool ReduceScreenResolution { get; protected set; }

        public List<SiteHintBrowser> Browsers { get; protected set; }
        public List<SiteHintPlayerApp> PlayerApps { get; protected set; }
        public SiteHintPlayerType PlayerType { get; protected set; }

        public bool HasPlayerApp
        {
            get { return PlayerApps != null && PlayerApps.Count > 0; }
        }

        /// <summary>
        /// The first player application of the session, or null.
        /// </summary>
        public SiteHintPlayerApp PlayerApp
        {
            get { return HasPlayerApp ? PlayerApps[0] : null; }
        }

        /// <summary>
        /// The name shown for the session: the site's name, or the method's resource text.
        /// </summary>
        public virtual string DisplayName
        {
            get
            {
                if (!string.IsNullOrEmpty(SiteName))
                {
                    return SiteName;
                }

                return GUIUtils.GetStringResource("CaptureSessionMethod_" + Method.ToString());
            }
        }

        protected virtual CaptureSessionInfo Clone()
        {
            var copy = (CaptureSessionInfo)MemberwiseClone();
            copy.Browsers = new List<SiteHintBrowser>(Browsers);
            copy.PlayerApps = new List<SiteHintPlayerApp>(PlayerApps);
            return copy;
        }

        /// <summary>
        /// Two infos are the same session when method, kind and source key match; a copy of a
        /// method info equals the shared one.
        /// </summary>
        public override bool Equals(object obj)
        {
            var that = obj as CaptureSessionInfo;
            if (that == null)
            {
                return false;
            }

            return Method == that.Method && IsMethod == that.IsMethod && string.Equals(SiteSourceKey, that.SiteSourceKey);
        }

        public override int GetHashCode()
        {
            return ((int)Method * 397) ^ (SiteSourceKey ?? string.Empty).GetHashCode();
        }

        public override string ToString()
        {
            return Method.ToString() + (IsMethod ? string.Empty : ":" + SiteSourceKey);
        }
    }
}
