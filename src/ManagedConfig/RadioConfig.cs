/*
 * Manages five radio settings as typed properties over keys in the shared Config store. Four are
 * flags, and one is a song length limit in minutes. The static Instance works in online mode,
 * where every get re-reads the store and every set writes through at once. Objects made with the
 * default offline mode snapshot all values in the constructor, change only their fields, and push
 * them back with SaveToConfig. RegisterConfigValues sets each default and records key sections for
 * IsKeyMine.
 */
using System;
using System.Collections.Generic;
using BelsaTra.BaseServicesNet;

namespace ManagedConfig
{
    public class RadioConfig
    {
        /// <summary>
        /// Set from Config.Instance when the object is built; all reads and writes go through it.
        /// </summary>
        private IConfig config;
        private bool onlineMode;

        public const string key_ShowProposalsInStyle = "USER.RTUserSettings.ShowProposalsInStyle";
        public const string key_StopStationsWithTooLongSongs = "USER.RTUserSettings.StopStationsWithTooLongSongs";
        public const string key_StopStationsSongLengthMinutes = "USER.RTUserSettings.StopStationsSongLengthMinutes";
        public const string key_SuppressFarEastStations = "USER.RTUserSettings.SuppressFarEastStations";
        public const string key_AutoRipNoLimitServers = "USER.RTUserSettings.AutoRipNoLimitServers";

        /// <summary>
        /// Cache of the last value in online mode, working copy until SaveToConfig in offline mode.
        /// </summary>
        private bool value_ShowProposalsInStyle;
        private bool value_StopStationsWithTooLongSongs;
        private int value_StopStationsSongLengthMinutes;
        private bool value_SuppressFarEastStations;
        private bool value_AutoRipNoLimitServers;

        /// <summary>
        /// Runs once before the type is first used, giving Instance a live, non-snapshot view of
        /// the store.
        /// </summary>
        static RadioConfig()
        {
            Instance = new RadioConfig(true);
        }

        public static RadioConfig Instance { get; private set; }

        /// <summary>
        /// Stays empty until RegisterConfigValues is called on this same object, so an unregistered
        /// instance claims no keys.
        /// </summary>
        private HashSet<string> mySections = new HashSet<string>();

        public RadioConfig(bool onlineMode = false)
        {
            config = Config.Instance;
            this.onlineMode = onlineMode;

            // Offline objects read everything once here and do not notice later changes made in
            // the store.
            if (!onlineMode)
            {
                LoadFromConfig();
            }
        }

        /// <summary>
        /// Defaults: both stop flags and the proposals flag start true, the length limit starts at
        /// 120 minutes, and the remaining two flags start false. ResetToDefaults uses the same
        /// values.
        /// </summary>
        public void RegisterConfigValues()
        {
            Config.Instance.Register(key_ShowProposalsInStyle, true);
            AddMyKey(key_ShowProposalsInStyle);
            Config.Instance.Register(key_StopStationsWithTooLongSongs, true);
            AddMyKey(key_StopStationsWithTooLongSongs);
            Config.Instance.Register(key_StopStationsSongLengthMinutes, 120);
            AddMyKey(key_StopStationsSongLengthMinutes);
            Config.Instance.Register(key_SuppressFarEastStations, false);
            AddMyKey(key_SuppressFarEastStations);
            Config.Instance.Register(key_AutoRipNoLimitServers, false);
            AddMyKey(key_AutoRipNoLimitServers);
        }

        public bool ShowProposalsInStyle
        {
            get
            {
                if (onlineMode)
                {
                    value_ShowProposalsInStyle = config.Is(key_ShowProposalsInStyle);
                }
                return value_ShowProposalsInStyle;
            }
            set
            {
                value_ShowProposalsInStyle = value;
                if (onlineMode)
                {
                    config.Set(key_ShowProposalsInStyle, value_ShowProposalsInStyle);
                }
            }
        }

        /// <summary>
        /// The stop flag and the minute limit below are separate keys, and changing one leaves the
        /// other untouched.
        /// </summary>
        public bool StopStationsWithTooLongSongs
        {
            get
            {
                if (onlineMode)
                {
                    value_StopStationsWithTooLongSongs = config.Is(key_StopStationsWithTooLongSongs);
                }
                return value_StopStationsWithTooLongSongs;
            }
            set
            {
                value_StopStationsWithTooLongSongs = value;
                if (onlineMode)
                {
                    config.Set(key_StopStationsWithTooLongSongs, value_StopStationsWithTooLongSongs);
                }
            }
        }

        /// <summary>
        /// No bounds are applied: any int, including 0 or negative, is stored as given. Example in
        /// online mode: setting 90 puts 90 in the field and writes 90 to the key, and the next get
        /// reads 90 back from the store.
        /// </summary>
        public int StopStationsSongLengthMinutes
        {
            get
            {
                if (onlineMode)
                {
                    // Re-read on each online get, so a value set elsewhere in the store replaces
                    // the cached one.
                    value_StopStationsSongLengthMinutes = config.GetInt(key_StopStationsSongLengthMinutes);
                }
                return value_StopStationsSongLengthMinutes;
            }
            set
            {
                // The field is assigned first, so an offline get returns the new number even
                // though the store is not written.
                value_StopStationsSongLengthMinutes = value;
                if (onlineMode)
                {
                    config.Set(key_StopStationsSongLengthMinutes, value_StopStationsSongLengthMinutes);
                }
            }
        }

        public bool SuppressFarEastStations
        {
            get
            {
                if (onlineMode)
                {
                    value_SuppressFarEastStations = config.Is(key_SuppressFarEastStations);
                }
                return value_SuppressFarEastStations;
            }
            set
            {
                value_SuppressFarEastStations = value;
                if (onlineMode)
                {
                    config.Set(key_SuppressFarEastStations, value_SuppressFarEastStations);
                }
            }
        }

        public bool AutoRipNoLimitServers
        {
            get
            {
                if (onlineMode)
                {
                    value_AutoRipNoLimitServers = config.Is(key_AutoRipNoLimitServers);
                }
                return value_AutoRipNoLimitServers;
            }
            set
            {
                value_AutoRipNoLimitServers = value;
                if (onlineMode)
                {
                    config.Set(key_AutoRipNoLimitServers, value_AutoRipNoLimitServers);
                }
            }
        }

        /// <summary>
        /// Fills all five fields from the store; it is called only by the constructor in offline
        /// mode.
        /// </summary>
        private void LoadFromConfig()
        {
            value_ShowProposalsInStyle = config.Is(key_ShowProposalsInStyle);
            value_StopStationsWithTooLongSongs = config.Is(key_StopStationsWithTooLongSongs);
            value_StopStationsSongLengthMinutes = config.GetInt(key_StopStationsSongLengthMinutes);
            value_SuppressFarEastStations = config.Is(key_SuppressFarEastStations);
            value_AutoRipNoLimitServers = config.Is(key_AutoRipNoLimitServers);
        }

        /// <summary>
        /// Writes every field whatever the mode. Online, a field holds only the last value this
        /// object read or wrote, and that is what gets written.
        /// </summary>
        public void SaveToConfig()
        {
            config.Set(key_ShowProposalsInStyle, value_ShowProposalsInStyle);
            config.Set(key_StopStationsWithTooLongSongs, value_StopStationsWithTooLongSongs);
            config.Set(key_StopStationsSongLengthMinutes, value_StopStationsSongLengthMinutes);
            config.Set(key_SuppressFarEastStations, value_SuppressFarEastStations);
            config.Set(key_AutoRipNoLimitServers, value_AutoRipNoLimitServers);
        }

        /// <summary>
        /// Goes through the setters, so in online mode each default reaches the store immediately,
        /// while offline the defaults stay local until SaveToConfig.
        /// </summary>
        public void ResetToDefaults()
        {
            ShowProposalsInStyle = true;
            StopStationsWithTooLongSongs = true;
            StopStationsSongLengthMinutes = 120;
            SuppressFarEastStations = false;
            AutoRipNoLimitServers = false;
        }

        /// <summary>
        /// Only keys that SplitKey accepts add a section; it is upper-cased so that IsKeyMine can
        /// compare without regard to case.
        /// </summary>
        private void AddMyKey(string key)
        {
            string section, sub;
            if (ConfigChangeEventArgs.SplitKey(key, out section, out sub))
            {
                mySections.Add(section.ToUpper());
            }
        }

        /// <summary>
        /// Upper-cases the key and returns true as soon as one recorded section is a prefix of it.
        /// A null or empty key, or no match, returns false.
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
