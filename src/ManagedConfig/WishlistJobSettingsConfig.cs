/*
 * Gives typed access to seven wishlist job settings, one bool or int per configuration key, in two
 * modes. The static Instance is live: every getter rereads its key from the shared store and every
 * setter writes straight back. An object built with the default constructor argument is a snapshot
 * instead. LoadFromConfig fills its value_ fields once in the constructor, its setters change only
 * those fields, and SaveToConfig writes all seven back together. RegisterConfigValues sets each
 * key's default and records the key sections that IsKeyMine later tests incoming keys against.
 */
using System;
using System.Collections.Generic;
using BelsaTra.BaseServicesNet;

namespace ManagedConfig
{
    /// <summary>
    /// Typed view over the USER.WishlistJobSettings keys: which radio streams wish hunting may record
    /// from; live through Instance or a loaded snapshot otherwise. Bit rates are kbit/s.
    /// </summary>
    public class WishlistJobSettingsConfig
    {
        /// <summary>
        /// Taken from Config.Instance at construction, so live and snapshot objects read and write
        /// the same global store; only onlineMode separates their behaviour.
        /// </summary>
        private IConfig config;
        /// <summary>
        /// Fixed for the object's lifetime; it decides whether the properties touch the store or
        /// only their backing fields.
        /// </summary>
        private bool onlineMode;

        /// <summary>
        /// These are the exact store keys, used for registration and for every read and write
        /// below; changing one string leaves any value already stored under the old key unread.
        /// </summary>
        public const string key_RecordOnlyStationsThatProvideCompleteSongs = "USER.WishlistJobSettings.RecordOnlyStationsThatProvideCompleteSongs";
        public const string key_UseMP3RadioStations = "USER.WishlistJobSettings.UseMP3RadioStations";
        public const string key_MinimumBitrateMP3 = "USER.WishlistJobSettings.MinimumBitrateMP3";
        public const string key_UseAACRadioStations = "USER.WishlistJobSettings.UseAACRadioStations";
        public const string key_MinimumBitrateAAC = "USER.WishlistJobSettings.MinimumBitrateAAC";
        public const string key_UseWMARadioStations = "USER.WishlistJobSettings.UseWMARadioStations";
        public const string key_MinimumBitrateWMA = "USER.WishlistJobSettings.MinimumBitrateWMA";

        /// <summary>
        /// For a snapshot these backing fields are the only copy of the settings; in live mode they
        /// just hold the last value read or written.
        /// </summary>
        private bool value_RecordOnlyStationsThatProvideCompleteSongs;
        private bool value_UseMP3RadioStations;
        private int value_MinimumBitrateMP3;
        private bool value_UseAACRadioStations;
        private int value_MinimumBitrateAAC;
        private bool value_UseWMARadioStations;
        private int value_MinimumBitrateWMA;

        /// <summary>
        /// Builds Instance in live mode on first use of the type; live mode skips LoadFromConfig,
        /// so nothing is read from the store at this point.
        /// </summary>
        static WishlistJobSettingsConfig()
        {
            Instance = new WishlistJobSettingsConfig(true);
        }

        public static WishlistJobSettingsConfig Instance { get; private set; }

        /// <summary>
        /// Upper-cased section names filled by AddMyKey; empty until RegisterConfigValues runs, so
        /// IsKeyMine returns false for every key before that.
        /// </summary>
        private HashSet<string> mySections = new HashSet<string>();

        /// <summary>
        /// Live mode (Instance) reads and writes the store on every access; a snapshot loads in
        /// the constructor, so it must follow RegisterConfigValues, and keeps changes until
        /// SaveToConfig.
        /// </summary>
        public WishlistJobSettingsConfig(bool onlineMode = false)
        {
            config = Config.Instance;
            this.onlineMode = onlineMode;

            // Only a snapshot loads here; a live object reads the store on each getter call
            // instead.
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
            // Defaults: complete-songs filter on, all three formats enabled, minimum bit rates 128
            // for MP3, 64 for AAC and 96 for WMA.
            Config.Instance.Register(key_RecordOnlyStationsThatProvideCompleteSongs, true);
            // Each key is registered and then its section recorded; if this runs twice, the
            // HashSet ignores the repeated section.
            AddMyKey(key_RecordOnlyStationsThatProvideCompleteSongs);
            Config.Instance.Register(key_UseMP3RadioStations, true);
            AddMyKey(key_UseMP3RadioStations);
            Config.Instance.Register(key_MinimumBitrateMP3, 128);
            AddMyKey(key_MinimumBitrateMP3);
            Config.Instance.Register(key_UseAACRadioStations, true);
            AddMyKey(key_UseAACRadioStations);
            Config.Instance.Register(key_MinimumBitrateAAC, 64);
            AddMyKey(key_MinimumBitrateAAC);
            Config.Instance.Register(key_UseWMARadioStations, true);
            AddMyKey(key_UseWMARadioStations);
            Config.Instance.Register(key_MinimumBitrateWMA, 96);
            AddMyKey(key_MinimumBitrateWMA);
        }

        public bool RecordOnlyStationsThatProvideCompleteSongs
        {
            get
            {
                // The live getter refreshes the field from the store first, so a change made
                // elsewhere shows on the next read; a snapshot returns the value loaded at
                // construction or last set.
                if (onlineMode)
                {
                    value_RecordOnlyStationsThatProvideCompleteSongs = config.Is(key_RecordOnlyStationsThatProvideCompleteSongs);
                }
                return value_RecordOnlyStationsThatProvideCompleteSongs;
            }
            set
            {
                // The field is set in both modes, but only live mode writes through; a snapshot's
                // change is lost unless SaveToConfig follows.
                value_RecordOnlyStationsThatProvideCompleteSongs = value;
                if (onlineMode)
                {
                    config.Set(key_RecordOnlyStationsThatProvideCompleteSongs, value_RecordOnlyStationsThatProvideCompleteSongs);
                }
            }
        }

        public bool UseMP3RadioStations
        {
            get
            {
                if (onlineMode)
                {
                    value_UseMP3RadioStations = config.Is(key_UseMP3RadioStations);
                }
                return value_UseMP3RadioStations;
            }
            set
            {
                value_UseMP3RadioStations = value;
                if (onlineMode)
                {
                    config.Set(key_UseMP3RadioStations, value_UseMP3RadioStations);
                }
            }
        }

        public int MinimumBitrateMP3
        {
            get
            {
                if (onlineMode)
                {
                    // GetInt's result is used as it is, with no range check here, so a zero or
                    // negative minimum passes through to callers.
                    value_MinimumBitrateMP3 = config.GetInt(key_MinimumBitrateMP3);
                }
                return value_MinimumBitrateMP3;
            }
            set
            {
                value_MinimumBitrateMP3 = value;
                if (onlineMode)
                {
                    config.Set(key_MinimumBitrateMP3, value_MinimumBitrateMP3);
                }
            }
        }

        public bool UseAACRadioStations
        {
            get
            {
                if (onlineMode)
                {
                    value_UseAACRadioStations = config.Is(key_UseAACRadioStations);
                }
                return value_UseAACRadioStations;
            }
            set
            {
                value_UseAACRadioStations = value;
                if (onlineMode)
                {
                    config.Set(key_UseAACRadioStations, value_UseAACRadioStations);
                }
            }
        }

        public int MinimumBitrateAAC
        {
            get
            {
                if (onlineMode)
                {
                    value_MinimumBitrateAAC = config.GetInt(key_MinimumBitrateAAC);
                }
                return value_MinimumBitrateAAC;
            }
            set
            {
                value_MinimumBitrateAAC = value;
                if (onlineMode)
                {
                    config.Set(key_MinimumBitrateAAC, value_MinimumBitrateAAC);
                }
            }
        }

        public bool UseWMARadioStations
        {
            get
            {
                if (onlineMode)
                {
                    value_UseWMARadioStations = config.Is(key_UseWMARadioStations);
                }
                return value_UseWMARadioStations;
            }
            set
            {
                value_UseWMARadioStations = value;
                if (onlineMode)
                {
                    config.Set(key_UseWMARadioStations, value_UseWMARadioStations);
                }
            }
        }

        public int MinimumBitrateWMA
        {
            get
            {
                if (onlineMode)
                {
                    value_MinimumBitrateWMA = config.GetInt(key_MinimumBitrateWMA);
                }
                return value_MinimumBitrateWMA;
            }
            set
            {
                value_MinimumBitrateWMA = value;
                if (onlineMode)
                {
                    config.Set(key_MinimumBitrateWMA, value_MinimumBitrateWMA);
                }
            }
        }

        private void LoadFromConfig()
        {
            // Fills every field in one pass; it is called only from the constructor, so a snapshot
            // never refreshes itself afterwards.
            value_RecordOnlyStationsThatProvideCompleteSongs = config.Is(key_RecordOnlyStationsThatProvideCompleteSongs);
            value_UseMP3RadioStations = config.Is(key_UseMP3RadioStations);
            value_MinimumBitrateMP3 = config.GetInt(key_MinimumBitrateMP3);
            value_UseAACRadioStations = config.Is(key_UseAACRadioStations);
            value_MinimumBitrateAAC = config.GetInt(key_MinimumBitrateAAC);
            value_UseWMARadioStations = config.Is(key_UseWMARadioStations);
            value_MinimumBitrateWMA = config.GetInt(key_MinimumBitrateWMA);
        }

        /// <summary>
        /// Writes every field, so a stale snapshot also overwrites values it never touched.
        /// </summary>
        public void SaveToConfig()
        {
            config.Set(key_RecordOnlyStationsThatProvideCompleteSongs, value_RecordOnlyStationsThatProvideCompleteSongs);
            config.Set(key_UseMP3RadioStations, value_UseMP3RadioStations);
            config.Set(key_MinimumBitrateMP3, value_MinimumBitrateMP3);
            config.Set(key_UseAACRadioStations, value_UseAACRadioStations);
            config.Set(key_MinimumBitrateAAC, value_MinimumBitrateAAC);
            config.Set(key_UseWMARadioStations, value_UseWMARadioStations);
            config.Set(key_MinimumBitrateWMA, value_MinimumBitrateWMA);
        }

        /// <summary>
        /// Setter-based, so live mode persists the reset at once and a snapshot waits for
        /// SaveToConfig.
        /// </summary>
        public void ResetToDefaults()
        {
            // Example: after ResetToDefaults on a snapshot, MinimumBitrateAAC reads 64, while the
            // store keeps its old value until SaveToConfig.
            RecordOnlyStationsThatProvideCompleteSongs = true;
            UseMP3RadioStations = true;
            MinimumBitrateMP3 = 128;
            UseAACRadioStations = true;
            MinimumBitrateAAC = 64;
            UseWMARadioStations = true;
            MinimumBitrateWMA = 96;
        }

        private void AddMyKey(string key)
        {
            string section, sub;
            // A key that SplitKey does not split is not recorded, so IsKeyMine never matches on
            // it.
            if (ConfigChangeEventArgs.SplitKey(key, out section, out sub))
            {
                // Stored upper-cased because IsKeyMine upper-cases the incoming key, which makes
                // the match case-insensitive.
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
            // The test is a prefix test only: any key whose upper-cased text begins with a
            // recorded section counts as mine, including keys that are not among the seven.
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
