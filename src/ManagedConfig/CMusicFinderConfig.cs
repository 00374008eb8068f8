using System;
using System.Collections.Generic;
using BelsaTra.BaseServicesNet;

namespace ManagedConfig
{
    /// <summary>
    /// Typed view over the USER.MusicFinder keys (wishes tab and wish hunting); live through Instance
    /// or a loaded snapshot otherwise.
    /// </summary>
    public class CMusicFinderConfig
    {
        private IConfig config;
        private bool onlineMode;

        public const string key_ShowWishlistsPanel = "USER.MusicFinder.ShowWishlistsPanel";
        public const string key_WishGroup = "USER.MusicFinder.WishGroup";
        public const string key_WishesSortMethod = "USER.MusicFinder.WishesSortMethod";
        public const string key_DisplayOwnTracksTooChecked = "USER.MusicFinder.DisplayOwnTracksTooChecked";
        public const string key_MaxRadioReconnectAttempts = "USER.MusicFinder.MaxRadioReconnectAttempts";

        private bool value_ShowWishlistsPanel;
        private string value_WishGroup;
        private int value_WishesSortMethod;
        private bool value_DisplayOwnTracksTooChecked;
        private int value_MaxRadioReconnectAttempts;

        static CMusicFinderConfig()
        {
            Instance = new CMusicFinderConfig(true);
        }

        public static CMusicFinderConfig Instance { get; private set; }

        private HashSet<string> mySections = new HashSet<string>();

        /// <summary>
        /// Live mode (Instance) reads and writes the store on every access; a snapshot loads in
        /// the constructor, so it must follow RegisterConfigValues, and keeps changes until
        /// SaveToConfig.
        /// </summary>
        public CMusicFinderConfig(bool onlineMode = false)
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
            Config.Instance.Register(key_ShowWishlistsPanel, true);
            AddMyKey(key_ShowWishlistsPanel);
            Config.Instance.Register(key_WishGroup, "");
            AddMyKey(key_WishGroup);
            Config.Instance.Register(key_WishesSortMethod, 0);
            AddMyKey(key_WishesSortMethod);
            Config.Instance.Register(key_DisplayOwnTracksTooChecked, false);
            AddMyKey(key_DisplayOwnTracksTooChecked);
            Config.Instance.Register(key_MaxRadioReconnectAttempts, 5);
            AddMyKey(key_MaxRadioReconnectAttempts);
        }

        public bool ShowWishlistsPanel
        {
            get
            {
                if (onlineMode)
                {
                    value_ShowWishlistsPanel = config.Is(key_ShowWishlistsPanel);
                }
                return value_ShowWishlistsPanel;
            }
            set
            {
                value_ShowWishlistsPanel = value;
                if (onlineMode)
                {
                    config.Set(key_ShowWishlistsPanel, value_ShowWishlistsPanel);
                }
            }
        }

        /// <summary>
        /// Name of the wishlist shown last; empty for the default wishlist.
        /// </summary>
        public string WishGroup
        {
            get
            {
                if (onlineMode)
                {
                    value_WishGroup = config.GetString(key_WishGroup);
                }
                return value_WishGroup;
            }
            set
            {
                value_WishGroup = value;
                if (onlineMode)
                {
                    config.Set(key_WishGroup, value_WishGroup);
                }
            }
        }

        /// <summary>
        /// Sort order of the wishes (a WishesSortMethod value).
        /// </summary>
        public int WishesSortMethod
        {
            get
            {
                if (onlineMode)
                {
                    value_WishesSortMethod = config.GetInt(key_WishesSortMethod);
                }
                return value_WishesSortMethod;
            }
            set
            {
                value_WishesSortMethod = value;
                if (onlineMode)
                {
                    config.Set(key_WishesSortMethod, value_WishesSortMethod);
                }
            }
        }

        public bool DisplayOwnTracksTooChecked
        {
            get
            {
                if (onlineMode)
                {
                    value_DisplayOwnTracksTooChecked = config.Is(key_DisplayOwnTracksTooChecked);
                }
                return value_DisplayOwnTracksTooChecked;
            }
            set
            {
                value_DisplayOwnTracksTooChecked = value;
                if (onlineMode)
                {
                    config.Set(key_DisplayOwnTracksTooChecked, value_DisplayOwnTracksTooChecked);
                }
            }
        }

        /// <summary>
        /// How often a recording reconnects to a station after the stream broke.
        /// </summary>
        public int MaxRadioReconnectAttempts
        {
            get
            {
                if (onlineMode)
                {
                    value_MaxRadioReconnectAttempts = config.GetInt(key_MaxRadioReconnectAttempts);
                }
                return value_MaxRadioReconnectAttempts;
            }
            set
            {
                value_MaxRadioReconnectAttempts = value;
                if (onlineMode)
                {
                    config.Set(key_MaxRadioReconnectAttempts, value_MaxRadioReconnectAttempts);
                }
            }
        }

        private void LoadFromConfig()
        {
            value_ShowWishlistsPanel = config.Is(key_ShowWishlistsPanel);
            value_WishGroup = config.GetString(key_WishGroup);
            value_WishesSortMethod = config.GetInt(key_WishesSortMethod);
            value_DisplayOwnTracksTooChecked = config.Is(key_DisplayOwnTracksTooChecked);
            value_MaxRadioReconnectAttempts = config.GetInt(key_MaxRadioReconnectAttempts);
        }

        /// <summary>
        /// Writes every field, so a stale snapshot also overwrites values it never touched.
        /// </summary>
        public void SaveToConfig()
        {
            config.Set(key_ShowWishlistsPanel, value_ShowWishlistsPanel);
            config.Set(key_WishGroup, value_WishGroup);
            config.Set(key_WishesSortMethod, value_WishesSortMethod);
            config.Set(key_DisplayOwnTracksTooChecked, value_DisplayOwnTracksTooChecked);
            config.Set(key_MaxRadioReconnectAttempts, value_MaxRadioReconnectAttempts);
        }

        /// <summary>
        /// Setter-based, so live mode persists the reset at once and a snapshot waits for
        /// SaveToConfig.
        /// </summary>
        public void ResetToDefaults()
        {
            ShowWishlistsPanel = true;
            WishGroup = "";
            WishesSortMethod = 0;
            DisplayOwnTracksTooChecked = false;
            MaxRadioReconnectAttempts = 5;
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
