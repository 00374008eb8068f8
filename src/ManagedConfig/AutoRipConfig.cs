using System;
using System.Collections.Generic;
using BelsaTra.BaseServicesNet;
using ManagedInterfaces;

namespace ManagedConfig
{
    /// <summary>
    /// Typed view over the USER.AutoRip keys (radio recording); live through Instance or a loaded
    /// snapshot otherwise. It is the IAutoRipConfig that RSConfigWrapper hands out.
    /// </summary>
    public class AutoRipConfig : IAutoRipConfig
    {
        private IConfig config;
        private bool onlineMode;

        public const string key_SortType = "USER.AutoRip.SortType";
        public const string key_RadioStationsRestrictionsCfg = "USER.AutoRip.RadioStationsRestrictionsCfg";
        public const string key_RadioLeftSideRestrictionCfg = "USER.AutoRip.RadioLeftSideRestrictionCfg";
        public const string key_DontBotherQualityWarning = "USER.AutoRip.DontBotherQualityWarning";

        private int value_SortType;
        private string value_RadioStationsRestrictionsCfg;
        private string value_RadioLeftSideRestrictionCfg;
        private bool value_DontBotherQualityWarning;

        static AutoRipConfig()
        {
            Instance = new AutoRipConfig(true);
        }

        public static AutoRipConfig Instance { get; private set; }

        private HashSet<string> mySections = new HashSet<string>();

        /// <summary>
        /// Live mode (Instance) reads and writes the store on every access; a snapshot loads in
        /// the constructor, so it must follow RegisterConfigValues, and keeps changes until
        /// SaveToConfig.
        /// </summary>
        public AutoRipConfig(bool onlineMode = false)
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
            Config.Instance.Register(key_SortType, 0);
            AddMyKey(key_SortType);
            Config.Instance.Register(key_RadioStationsRestrictionsCfg, "");
            AddMyKey(key_RadioStationsRestrictionsCfg);
            Config.Instance.Register(key_RadioLeftSideRestrictionCfg, "");
            AddMyKey(key_RadioLeftSideRestrictionCfg);
            Config.Instance.Register(key_DontBotherQualityWarning, false);
            AddMyKey(key_DontBotherQualityWarning);
        }

        /// <summary>
        /// Sort order of the station lists (an eStationsSortType value).
        /// </summary>
        public int SortType
        {
            get
            {
                if (onlineMode)
                {
                    value_SortType = config.GetInt(key_SortType);
                }
                return value_SortType;
            }
            set
            {
                value_SortType = value;
                if (onlineMode)
                {
                    config.Set(key_SortType, value_SortType);
                }
            }
        }

        /// <summary>
        /// The station restrictions in their config form ("key=value;key=value").
        /// </summary>
        public string RadioStationsRestrictionsCfg
        {
            get
            {
                if (onlineMode)
                {
                    value_RadioStationsRestrictionsCfg = config.GetString(key_RadioStationsRestrictionsCfg);
                }
                return value_RadioStationsRestrictionsCfg;
            }
            set
            {
                value_RadioStationsRestrictionsCfg = value;
                if (onlineMode)
                {
                    config.Set(key_RadioStationsRestrictionsCfg, value_RadioStationsRestrictionsCfg);
                }
            }
        }

        /// <summary>
        /// The left-side navigation state in its config form ("key=value;key=value").
        /// </summary>
        public string RadioLeftSideRestrictionCfg
        {
            get
            {
                if (onlineMode)
                {
                    value_RadioLeftSideRestrictionCfg = config.GetString(key_RadioLeftSideRestrictionCfg);
                }
                return value_RadioLeftSideRestrictionCfg;
            }
            set
            {
                value_RadioLeftSideRestrictionCfg = value;
                if (onlineMode)
                {
                    config.Set(key_RadioLeftSideRestrictionCfg, value_RadioLeftSideRestrictionCfg);
                }
            }
        }

        public bool DontBotherQualityWarning
        {
            get
            {
                if (onlineMode)
                {
                    value_DontBotherQualityWarning = config.Is(key_DontBotherQualityWarning);
                }
                return value_DontBotherQualityWarning;
            }
            set
            {
                value_DontBotherQualityWarning = value;
                if (onlineMode)
                {
                    config.Set(key_DontBotherQualityWarning, value_DontBotherQualityWarning);
                }
            }
        }

        #region IAutoRipConfig

        public int getSortType() { return SortType; }
        public void setSortType(int sortType) { SortType = sortType; }

        public string getRadioStationsRestrictionsCfg() { return RadioStationsRestrictionsCfg; }
        public void setRadioStationsRestrictionsCfg(string cfg) { RadioStationsRestrictionsCfg = cfg ?? string.Empty; }

        public string getRadioLeftSideRestrictionCfg() { return RadioLeftSideRestrictionCfg; }
        public void setRadioLeftSideRestrictionCfg(string cfg) { RadioLeftSideRestrictionCfg = cfg ?? string.Empty; }

        public bool getDontBotherQualityWarning() { return DontBotherQualityWarning; }
        public void setDontBotherQualityWarning(bool dontBother) { DontBotherQualityWarning = dontBother; }

        #endregion

        private void LoadFromConfig()
        {
            value_SortType = config.GetInt(key_SortType);
            value_RadioStationsRestrictionsCfg = config.GetString(key_RadioStationsRestrictionsCfg);
            value_RadioLeftSideRestrictionCfg = config.GetString(key_RadioLeftSideRestrictionCfg);
            value_DontBotherQualityWarning = config.Is(key_DontBotherQualityWarning);
        }

        /// <summary>
        /// Writes every field, so a stale snapshot also overwrites values it never touched.
        /// </summary>
        public void SaveToConfig()
        {
            config.Set(key_SortType, value_SortType);
            config.Set(key_RadioStationsRestrictionsCfg, value_RadioStationsRestrictionsCfg);
            config.Set(key_RadioLeftSideRestrictionCfg, value_RadioLeftSideRestrictionCfg);
            config.Set(key_DontBotherQualityWarning, value_DontBotherQualityWarning);
        }

        /// <summary>
        /// Setter-based, so live mode persists the reset at once and a snapshot waits for
        /// SaveToConfig.
        /// </summary>
        public void ResetToDefaults()
        {
            SortType = 0;
            RadioStationsRestrictionsCfg = "";
            RadioLeftSideRestrictionCfg = "";
            DontBotherQualityWarning = false;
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
