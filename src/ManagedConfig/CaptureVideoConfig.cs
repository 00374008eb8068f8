using System;
using System.Collections.Generic;
using BelsaTra.BaseServicesNet;
using ManagedInterfaces;

namespace ManagedConfig
{
    /// <summary>
    /// Settings of the video capture (ICaptureVideoConfig) over the USER.TB_CaptureVideo keys; live
    /// through Instance or a loaded snapshot otherwise.
    /// </summary>
    public class CaptureVideoConfig : ICaptureVideoConfig
    {
        private IConfig config;
        private bool onlineMode;

        public const string key_DoNotCheckForIncompatibleAppsAgain = "USER.TB_CaptureVideo.DoNotCheckForIncompatibleAppsAgain";
        public const string key_ShowFilterBar = "USER.TB_CaptureVideo.ShowFilterBar";
        public const string key_VSyncAnalysis = "USER.TB_CaptureVideo.VSyncAnalysis";
        public const string key_DoNotShowRAMLimitsWarningAgain = "USER.TB_CaptureVideo.DoNotShowRAMLimitsWarningAgain";

        private bool value_DoNotCheckForIncompatibleAppsAgain;
        private bool value_ShowFilterBar;
        private bool value_VSyncAnalysis;
        private bool value_DoNotShowRAMLimitsWarningAgain;

        static CaptureVideoConfig()
        {
            Instance = new CaptureVideoConfig(true);
        }

        public static CaptureVideoConfig Instance { get; private set; }

        private HashSet<string> mySections = new HashSet<string>();

        /// <summary>
        /// Live mode (Instance) reads and writes the store on every access; a snapshot loads in
        /// the constructor, so it must follow RegisterConfigValues, and keeps changes until
        /// SaveToConfig.
        /// </summary>
        public CaptureVideoConfig(bool onlineMode = false)
        {
            config = Config.Instance;
            this.onlineMode = onlineMode;

            if (!onlineMode)
            {
                LoadFromConfig();
            }
        }

        /// <summary>
        /// Registers every key with its default; ResetToDefaults must be kept in step with these
        /// values.
        /// </summary>
        public void RegisterConfigValues()
        {
            Config.Instance.Register(key_DoNotCheckForIncompatibleAppsAgain, false);
            AddMyKey(key_DoNotCheckForIncompatibleAppsAgain);
            Config.Instance.Register(key_ShowFilterBar, false);
            AddMyKey(key_ShowFilterBar);
            Config.Instance.Register(key_VSyncAnalysis, false);
            AddMyKey(key_VSyncAnalysis);
            Config.Instance.Register(key_DoNotShowRAMLimitsWarningAgain, false);
            AddMyKey(key_DoNotShowRAMLimitsWarningAgain);
        }

        /// <summary>
        /// Set when the user asked not to be warned about incompatible applications again.
        /// </summary>
        public bool DoNotCheckForIncompatibleAppsAgain
        {
            get
            {
                if (onlineMode)
                {
                    value_DoNotCheckForIncompatibleAppsAgain = config.Is(key_DoNotCheckForIncompatibleAppsAgain);
                }
                return value_DoNotCheckForIncompatibleAppsAgain;
            }
            set
            {
                value_DoNotCheckForIncompatibleAppsAgain = value;
                if (onlineMode)
                {
                    config.Set(key_DoNotCheckForIncompatibleAppsAgain, value_DoNotCheckForIncompatibleAppsAgain);
                }
            }
        }

        public bool ShowFilterBar
        {
            get
            {
                if (onlineMode)
                {
                    value_ShowFilterBar = config.Is(key_ShowFilterBar);
                }
                return value_ShowFilterBar;
            }
            set
            {
                value_ShowFilterBar = value;
                if (onlineMode)
                {
                    config.Set(key_ShowFilterBar, value_ShowFilterBar);
                }
            }
        }

        /// <summary>
        /// Whether captured video is analysed for vertical-sync problems.
        /// </summary>
        public bool VSyncAnalysis
        {
            get
            {
                if (onlineMode)
                {
                    value_VSyncAnalysis = config.Is(key_VSyncAnalysis);
                }
                return value_VSyncAnalysis;
            }
            set
            {
                value_VSyncAnalysis = value;
                if (onlineMode)
                {
                    config.Set(key_VSyncAnalysis, value_VSyncAnalysis);
                }
            }
        }

        public bool DoNotShowRAMLimitsWarningAgain
        {
            get
            {
                if (onlineMode)
                {
                    value_DoNotShowRAMLimitsWarningAgain = config.Is(key_DoNotShowRAMLimitsWarningAgain);
                }
                return value_DoNotShowRAMLimitsWarningAgain;
            }
            set
            {
                value_DoNotShowRAMLimitsWarningAgain = value;
                if (onlineMode)
                {
                    config.Set(key_DoNotShowRAMLimitsWarningAgain, value_DoNotShowRAMLimitsWarningAgain);
                }
            }
        }

        private void LoadFromConfig()
        {
            value_DoNotCheckForIncompatibleAppsAgain = config.Is(key_DoNotCheckForIncompatibleAppsAgain);
            value_ShowFilterBar = config.Is(key_ShowFilterBar);
            value_VSyncAnalysis = config.Is(key_VSyncAnalysis);
            value_DoNotShowRAMLimitsWarningAgain = config.Is(key_DoNotShowRAMLimitsWarningAgain);
        }

        /// <summary>
        /// Writes every field, so a stale snapshot also overwrites values it never touched.
        /// </summary>
        public void SaveToConfig()
        {
            config.Set(key_DoNotCheckForIncompatibleAppsAgain, value_DoNotCheckForIncompatibleAppsAgain);
            config.Set(key_ShowFilterBar, value_ShowFilterBar);
            config.Set(key_VSyncAnalysis, value_VSyncAnalysis);
            config.Set(key_DoNotShowRAMLimitsWarningAgain, value_DoNotShowRAMLimitsWarningAgain);
        }

        /// <summary>
        /// Setter-based, so live mode persists the reset at once and a snapshot waits for
        /// SaveToConfig.
        /// </summary>
        public void ResetToDefaults()
        {
            DoNotCheckForIncompatibleAppsAgain = false;
            ShowFilterBar = false;
            VSyncAnalysis = false;
            DoNotShowRAMLimitsWarningAgain = false;
        }

        private void AddMyKey(string key)
        {
            string section, sub;
            if (ConfigChangeEventArgs.SplitKey(key, out section, out sub))
            {
                mySections.Add(section.ToUpper());
            }
        }

        /// <summary>
        /// A case-insensitive prefix match against registered sections; null or empty is never
        /// mine.
        /// </summary>
        public bool IsKeyMine(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }
            string theKey = key.ToUpper();
            foreach (string startsWithKey in mySections)
            {
                if (theKey.StartsWith(startsWithKey))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
