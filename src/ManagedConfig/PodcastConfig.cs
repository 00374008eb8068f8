/*
 * Exposes four podcast settings as typed properties over keys in the shared Config store: a
 * primary language, a secondary language, a flag for the secondary language and a flag for showing
 * downloaded podcasts. In online mode, used by the static Instance, each getter re-reads the store
 * and each setter writes to it immediately. Offline objects snapshot the values at construction,
 * keep changes local, and write them back with SaveToConfig. RegisterConfigValues declares
 * defaults and records the key sections that IsKeyMine checks.
 */
using System;
using System.Collections.Generic;
using BelsaTra.BaseServicesNet;

namespace ManagedConfig
{
    public class PodcastConfig
    {
        private IConfig config;
        private bool onlineMode;

        public const string key_PrimaryLanguage = "USER.PodcastSettings.PrimaryLanguage";
        public const string key_SecondaryLanguage = "USER.PodcastSettings.SecondaryLanguage";
        public const string key_IsSecondaryLanguageActive = "USER.PodcastSettings.IsSecondaryLanguageActive";
        public const string key_ShowDownloadedPodcasts = "USER.PodcastSettings.ShowDownloadedPodcasts";

        private string value_PrimaryLanguage;
        private string value_SecondaryLanguage;
        private bool value_IsSecondaryLanguageActive;
        private bool value_ShowDownloadedPodcasts;

        /// <summary>
        /// Creates Instance once, in online mode, before the type is first used.
        /// </summary>
        static PodcastConfig()
        {
            Instance = new PodcastConfig(true);
        }

        public static PodcastConfig Instance { get; private set; }

        /// <summary>
        /// Filled only by RegisterConfigValues on this object; until then IsKeyMine finds no match.
        /// </summary>
        private HashSet<string> mySections = new HashSet<string>();

        public PodcastConfig(bool onlineMode = false)
        {
            config = Config.Instance;
            this.onlineMode = onlineMode;

            // Online objects skip the snapshot because their getters always read the store.
            if (!onlineMode)
            {
                LoadFromConfig();
            }
        }

        /// <summary>
        /// Languages default to empty strings and both flags to false, the same values
        /// ResetToDefaults applies.
        /// </summary>
        public void RegisterConfigValues()
        {
            Config.Instance.Register(key_PrimaryLanguage, "");
            AddMyKey(key_PrimaryLanguage);
            Config.Instance.Register(key_SecondaryLanguage, "");
            AddMyKey(key_SecondaryLanguage);
            Config.Instance.Register(key_IsSecondaryLanguageActive, false);
            AddMyKey(key_IsSecondaryLanguageActive);
            Config.Instance.Register(key_ShowDownloadedPodcasts, false);
            AddMyKey(key_ShowDownloadedPodcasts);
        }

        public string PrimaryLanguage
        {
            get
            {
                if (onlineMode)
                {
                    value_PrimaryLanguage = config.GetString(key_PrimaryLanguage);
                }
                return value_PrimaryLanguage;
            }
            // The field changes first, then online mode writes it through; offline, only the field
            // changes.
            set
            {
                value_PrimaryLanguage = value;
                if (onlineMode)
                {
                    config.Set(key_PrimaryLanguage, value_PrimaryLanguage);
                }
            }
        }

        public string SecondaryLanguage
        {
            get
            {
                if (onlineMode)
                {
                    value_SecondaryLanguage = config.GetString(key_SecondaryLanguage);
                }
                return value_SecondaryLanguage;
            }
            set
            {
                value_SecondaryLanguage = value;
                if (onlineMode)
                {
                    config.Set(key_SecondaryLanguage, value_SecondaryLanguage);
                }
            }
        }

        /// <summary>
        /// Independent of SecondaryLanguage: switching it off leaves the stored secondary language
        /// as it is.
        /// </summary>
        public bool IsSecondaryLanguageActive
        {
            get
            {
                if (onlineMode)
                {
                    value_IsSecondaryLanguageActive = config.Is(key_IsSecondaryLanguageActive);
                }
                return value_IsSecondaryLanguageActive;
            }
            set
            {
                value_IsSecondaryLanguageActive = value;
                if (onlineMode)
                {
                    config.Set(key_IsSecondaryLanguageActive, value_IsSecondaryLanguageActive);
                }
            }
        }

        public bool ShowDownloadedPodcasts
        {
            get
            {
                if (onlineMode)
                {
                    value_ShowDownloadedPodcasts = config.Is(key_ShowDownloadedPodcasts);
                }
                return value_ShowDownloadedPodcasts;
            }
            set
            {
                value_ShowDownloadedPodcasts = value;
                if (onlineMode)
                {
                    config.Set(key_ShowDownloadedPodcasts, value_ShowDownloadedPodcasts);
                }
            }
        }

        /// <summary>
        /// Reads all four keys into the fields; it is called only from the constructor in offline
        /// mode.
        /// </summary>
        private void LoadFromConfig()
        {
            value_PrimaryLanguage = config.GetString(key_PrimaryLanguage);
            value_SecondaryLanguage = config.GetString(key_SecondaryLanguage);
            value_IsSecondaryLanguageActive = config.Is(key_IsSecondaryLanguageActive);
            value_ShowDownloadedPodcasts = config.Is(key_ShowDownloadedPodcasts);
        }

        /// <summary>
        /// Writes every field regardless of mode. Online, the fields hold just the last value this
        /// object read or wrote.
        /// </summary>
        public void SaveToConfig()
        {
            config.Set(key_PrimaryLanguage, value_PrimaryLanguage);
            config.Set(key_SecondaryLanguage, value_SecondaryLanguage);
            config.Set(key_IsSecondaryLanguageActive, value_IsSecondaryLanguageActive);
            config.Set(key_ShowDownloadedPodcasts, value_ShowDownloadedPodcasts);
        }

        /// <summary>
        /// Assigns through the properties, so online the defaults are stored at once and offline
        /// they wait for SaveToConfig.
        /// </summary>
        public void ResetToDefaults()
        {
            PrimaryLanguage = "";
            SecondaryLanguage = "";
            IsSecondaryLanguageActive = false;
            ShowDownloadedPodcasts = false;
        }

        /// <summary>
        /// A key is recorded only if SplitKey succeeds, and its section is stored upper-cased; the
        /// set ignores repeats.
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
        /// True when the upper-cased key starts with any recorded section. Null, empty or unmatched
        /// keys give false, as does any key before registration.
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
