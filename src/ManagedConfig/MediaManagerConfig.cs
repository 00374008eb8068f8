using System;
using System.Collections.Generic;
using BelsaTra.BaseServicesNet;

namespace ManagedConfig
{
    /// <summary>
    /// Typed view over the USER.MediaManager keys (music organizer view); live through Instance or a
    /// loaded snapshot otherwise.
    /// </summary>
    public class MediaManagerConfig
    {
        private IConfig config;
        private bool onlineMode;

        public const string key_LeftColumnsMode = "USER.MediaManager.LeftColumnsMode";
        public const string key_ShowGenres = "USER.MediaManager.ShowGenres";

        private LeftColumnsModes value_LeftColumnsMode;
        private bool value_ShowGenres;

        static MediaManagerConfig()
        {
            Instance = new MediaManagerConfig(true);
        }

        public static MediaManagerConfig Instance { get; private set; }

        private HashSet<string> mySections = new HashSet<string>();

        /// <summary>
        /// Live mode (Instance) reads and writes the store on every access; a snapshot loads in
        /// the constructor, so it must follow RegisterConfigValues, and keeps changes until
        /// SaveToConfig.
        /// </summary>
        public MediaManagerConfig(bool onlineMode = false)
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
            Config.Instance.Register(key_LeftColumnsMode, (int)LeftColumnsModes.ArtistAlbum);
            AddMyKey(key_LeftColumnsMode);
            Config.Instance.Register(key_ShowGenres, true);
            AddMyKey(key_ShowGenres);
        }

        /// <summary>
        /// The columns of the music organizer's left browser.
        /// </summary>
        public LeftColumnsModes LeftColumnsMode
        {
            get
            {
                if (onlineMode)
                {
                    value_LeftColumnsMode = (LeftColumnsModes)config.GetInt(key_LeftColumnsMode);
                }
                return value_LeftColumnsMode;
            }
            set
            {
                value_LeftColumnsMode = value;
                if (onlineMode)
                {
                    config.Set(key_LeftColumnsMode, (int)value_LeftColumnsMode);
                }
            }
        }

        public bool ShowGenres
        {
            get
            {
                if (onlineMode)
                {
                    value_ShowGenres = config.Is(key_ShowGenres);
                }
                return value_ShowGenres;
            }
            set
            {
                value_ShowGenres = value;
                if (onlineMode)
                {
                    config.Set(key_ShowGenres, value_ShowGenres);
                }
            }
        }

        private void LoadFromConfig()
        {
            value_LeftColumnsMode = (LeftColumnsModes)config.GetInt(key_LeftColumnsMode);
            value_ShowGenres = config.Is(key_ShowGenres);
        }

        /// <summary>
        /// Writes every field, so a stale snapshot also overwrites values it never touched.
        /// </summary>
        public void SaveToConfig()
        {
            config.Set(key_LeftColumnsMode, (int)value_LeftColumnsMode);
            config.Set(key_ShowGenres, value_ShowGenres);
        }

        /// <summary>
        /// Setter-based, so live mode persists the reset at once and a snapshot waits for
        /// SaveToConfig.
        /// </summary>
        public void ResetToDefaults()
        {
            LeftColumnsMode = LeftColumnsModes.ArtistAlbum;
            ShowGenres = true;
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

        /// <summary>
        /// The column sets of the music organizer's left browser.
        /// </summary>
        public enum LeftColumnsModes
        {
            ArtistAlbum = 0,
            GenreArtistAlbum = 1,
            GenreAlbumSortUniverse = 2
        }
    }
}
