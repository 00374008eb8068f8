using System;
using System.Collections.Generic;
using BelsaTra.BaseServicesNet;

namespace ManagedConfig
{
    /// <summary>
    /// Typed view over the USER.TVPrograms keys; live through Instance or a loaded snapshot
    /// otherwise.
    /// </summary>
    public class TVProgramsConfig
    {
        private IConfig config;
        private bool onlineMode;

        public const string key_TvCountryCode = "USER.TVPrograms.TvCountryCode";
        public const string key_MinimalDuration = "USER.TVPrograms.MinimalDuration";
        public const string key_UseMinimalDurationFilter = "USER.TVPrograms.UseMinimalDurationFilter";
        public const string key_AllGroupsLevels = "USER.TVPrograms.AllGroupsLevels";

        private string value_TvCountryCode;
        private int value_MinimalDuration;
        private bool value_UseMinimalDurationFilter;
        private string value_AllGroupsLevels;

        static TVProgramsConfig()
        {
            Instance = new TVProgramsConfig(true);
        }

        public static TVProgramsConfig Instance { get; private set; }

        private HashSet<string> mySections = new HashSet<string>();

        /// <summary>
        /// Live mode (Instance) reads and writes the store on every access; a snapshot loads in
        /// the constructor, so it must follow RegisterConfigValues, and keeps changes until
        /// SaveToConfig.
        /// </summary>
        public TVProgramsConfig(bool onlineMode = false)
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
            Config.Instance.Register(key_TvCountryCode, "");
            AddMyKey(key_TvCountryCode);
            Config.Instance.Register(key_MinimalDuration, 10);
            AddMyKey(key_MinimalDuration);
            Config.Instance.Register(key_UseMinimalDurationFilter, false);
            AddMyKey(key_UseMinimalDurationFilter);
            Config.Instance.Register(key_AllGroupsLevels, "");
            AddMyKey(key_AllGroupsLevels);
        }

        /// <summary>
        /// Country of the TV programme guide; empty uses the country the server reports.
        /// </summary>
        public string TvCountryCode
        {
            get
            {
                if (onlineMode)
                {
                    value_TvCountryCode = config.GetString(key_TvCountryCode);
                }
                return value_TvCountryCode;
            }
            set
            {
                value_TvCountryCode = value;
                if (onlineMode)
                {
                    config.Set(key_TvCountryCode, value_TvCountryCode);
                }
            }
        }

        /// <summary>
        /// Minimal duration (minutes) of the programmes listed while UseMinimalDurationFilter is on.
        /// </summary>
        public int MinimalDuration
        {
            get
            {
                if (onlineMode)
                {
                    value_MinimalDuration = config.GetInt(key_MinimalDuration);
                }
                return value_MinimalDuration;
            }
            set
            {
                value_MinimalDuration = value;
                if (onlineMode)
                {
                    config.Set(key_MinimalDuration, value_MinimalDuration);
                }
            }
        }

        public bool UseMinimalDurationFilter
        {
            get
            {
                if (onlineMode)
                {
                    value_UseMinimalDurationFilter = config.Is(key_UseMinimalDurationFilter);
                }
                return value_UseMinimalDurationFilter;
            }
            set
            {
                value_UseMinimalDurationFilter = value;
                if (onlineMode)
                {
                    config.Set(key_UseMinimalDurationFilter, value_UseMinimalDurationFilter);
                }
            }
        }

        /// <summary>
        /// The user's group levels per country in TvGroupsUserSettings' text form.
        /// </summary>
        public string AllGroupsLevels
        {
            get
            {
                if (onlineMode)
                {
                    value_AllGroupsLevels = config.GetString(key_AllGroupsLevels);
                }
                return value_AllGroupsLevels;
            }
            set
            {
                value_AllGroupsLevels = value;
                if (onlineMode)
                {
                    config.Set(key_AllGroupsLevels, value_AllGroupsLevels);
                }
            }
        }

        private void LoadFromConfig()
        {
            value_TvCountryCode = config.GetString(key_TvCountryCode);
            value_MinimalDuration = config.GetInt(key_MinimalDuration);
            value_UseMinimalDurationFilter = config.Is(key_UseMinimalDurationFilter);
            value_AllGroupsLevels = config.GetString(key_AllGroupsLevels);
        }

        /// <summary>
        /// Writes every field, so a stale snapshot also overwrites values it never touched.
        /// </summary>
        public void SaveToConfig()
        {
            config.Set(key_TvCountryCode, value_TvCountryCode);
            config.Set(key_MinimalDuration, value_MinimalDuration);
            config.Set(key_UseMinimalDurationFilter, value_UseMinimalDurationFilter);
            config.Set(key_AllGroupsLevels, value_AllGroupsLevels);
        }

        /// <summary>
        /// Setter-based, so live mode persists the reset at once and a snapshot waits for
        /// SaveToConfig.
        /// </summary>
        public void ResetToDefaults()
        {
            TvCountryCode = "";
            MinimalDuration = 10;
            UseMinimalDurationFilter = false;
            AllGroupsLevels = "";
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
