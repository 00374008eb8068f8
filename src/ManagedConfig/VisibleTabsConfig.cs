using System;
using System.Collections.Generic;
using BelsaTra.BaseServicesNet;
using ManagedInterfaces;

namespace ManagedConfig
{
    /// <summary>
    /// Which tab buttons the user has hidden: one USER.VisibleTabs.&lt;tab name&gt; flag per tab,
    /// the tab name being ETabButtonsSelection's ToString(). Live through Instance or a loaded
    /// snapshot otherwise.
    /// </summary>
    public class VisibleTabsConfig
    {
        private IConfig config;
        private bool onlineMode;

        public const string section_VisibleTabs = "USER.VisibleTabs";

        /// <summary>
        /// Snapshot values by tab name; in live mode the store is read on every access.
        /// </summary>
        private Dictionary<string, bool> value_TabHidden = new Dictionary<string, bool>();

        static VisibleTabsConfig()
        {
            Instance = new VisibleTabsConfig(true);
        }

        public static VisibleTabsConfig Instance { get; private set; }

        private HashSet<string> mySections = new HashSet<string>();

        /// <summary>
        /// Snapshot mode loads in the constructor and needs the keys registered beforehand.
        /// </summary>
        public VisibleTabsConfig(bool onlineMode = false)
        {
            config = Config.Instance;
            this.onlineMode = onlineMode;

            if (!onlineMode)
            {
                LoadFromConfig();
            }
        }

        private static string keyOf(string tabName)
        {
            return section_VisibleTabs + "." + tabName;
        }

        /// <summary>
        /// The names of all tabs, one per tab (aliases give the same name).
        /// </summary>
        private static IEnumerable<string> allTabNames()
        {
            HashSet<string> names = new HashSet<string>();
            foreach (ETabButtonsSelection tab in Enum.GetValues(typeof(ETabButtonsSelection)))
            {
                if (tab != ETabButtonsSelection.etbsNONE)
                {
                    names.Add(tab.ToString());
                }
            }
            return names;
        }

        /// <summary>
        /// Every tab is visible by default.
        /// </summary>
        public void RegisterConfigValues()
        {
            foreach (string tabName in allTabNames())
            {
                Config.Instance.Register(keyOf(tabName), false);
                AddMyKey(keyOf(tabName));
            }
        }

        /// <summary>
        /// Whether the user hid the tab. A tab name without a registered key (no such tab) is
        /// visible.
        /// </summary>
        public bool GetTabHidden(string tabName)
        {
            if (string.IsNullOrEmpty(tabName))
            {
                return false;
            }
            bool hidden;
            if (onlineMode)
            {
                hidden = config.Is(keyOf(tabName));
                value_TabHidden[tabName] = hidden;
                return hidden;
            }
            return value_TabHidden.TryGetValue(tabName, out hidden) && hidden;
        }

        public void SetTabHidden(string tabName, bool hidden)
        {
            if (string.IsNullOrEmpty(tabName))
            {
                return;
            }
            value_TabHidden[tabName] = hidden;
            if (onlineMode)
            {
                config.Set(keyOf(tabName), hidden);
            }
        }

        private void LoadFromConfig()
        {
            value_TabHidden.Clear();
            foreach (string tabName in allTabNames())
            {
                value_TabHidden[tabName] = config.Is(keyOf(tabName));
            }
        }

        /// <summary>
        /// Writes every tab's flag, so a stale snapshot also overwrites values it never touched.
        /// </summary>
        public void SaveToConfig()
        {
            foreach (string tabName in allTabNames())
            {
                bool hidden;
                config.Set(keyOf(tabName), value_TabHidden.TryGetValue(tabName, out hidden) && hidden);
            }
        }

        /// <summary>
        /// Shows every tab again; live mode persists at once, a snapshot waits for SaveToConfig.
        /// </summary>
        public void ResetToDefaults()
        {
            foreach (string tabName in allTabNames())
            {
                SetTabHidden(tabName, false);
            }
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
