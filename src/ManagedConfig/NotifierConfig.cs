/*
 * Holds the notifier's action settings as typed properties over keys in the shared Config store.
 * These are two tab types, a radio navigation url, and artist, track and compilation ids and
 * names. In online mode each getter re-reads its key and each setter writes straight back.
 * Otherwise the constructor takes a snapshot with LoadFromConfig, setters change only the local
 * fields, and SaveToConfig pushes them all back. RegisterConfigValues declares the defaults and
 * records the key sections that IsKeyMine matches against. The static Instance runs in online
 * mode.
 */
using System;
using System.Collections.Generic;
using BelsaTra.BaseServicesNet;

namespace ManagedConfig
{
    public class NotifierConfig
    {
        /// <summary>
        /// Taken from Config.Instance at construction; every read and write in this class goes
        /// through it.
        /// </summary>
        private IConfig config;
        /// <summary>
        /// Fixed at construction; decides whether the properties pass through to config or work
        /// only on the local fields.
        /// </summary>
        private bool onlineMode;

        /// <summary>
        /// Each key string is used by RegisterConfigValues, its property, LoadFromConfig and
        /// SaveToConfig, so a renamed key has to change in all of them together.
        /// </summary>
        public const string key_Action_TabType = "USER.Notifier.Action_TabType";
        public const string key_Action_RadioNavigationUrl = "USER.Notifier.Action_RadioNavigationUrl";
        public const string key_Action_SearchTabType = "USER.Notifier.Action_SearchTabType";
        public const string key_Action_Search_ArtistUID = "USER.Notifier.Action_Search_ArtistUID";
        public const string key_Action_Search_ArtistName = "USER.Notifier.Action_Search_ArtistName";
        public const string key_Action_Search_TrackUID = "USER.Notifier.Action_Search_TrackUID";
        public const string key_Action_Search_TrackName = "USER.Notifier.Action_Search_TrackName";
        public const string key_Action_Search_CompilationUID = "USER.Notifier.Action_Search_CompilationUID";
        public const string key_Action_Search_CompilationName = "USER.Notifier.Action_Search_CompilationName";

        /// <summary>
        /// In online mode these only cache the last value read or written. In offline mode they are
        /// the working copy until SaveToConfig.
        /// </summary>
        private int value_Action_TabType;
        private string value_Action_RadioNavigationUrl;
        private int value_Action_SearchTabType;
        private string value_Action_Search_ArtistUID;
        private string value_Action_Search_ArtistName;
        private string value_Action_Search_TrackUID;
        private string value_Action_Search_TrackName;
        private string value_Action_Search_CompilationUID;
        private string value_Action_Search_CompilationName;

        /// <summary>
        /// Runs once before the type is first used and builds Instance in online mode, so Instance
        /// never takes a snapshot and reads the live store on every get.
        /// </summary>
        static NotifierConfig()
        {
            Instance = new NotifierConfig(true);
        }

        public static NotifierConfig Instance { get; private set; }

        /// <summary>
        /// Upper-cased section names of the registered keys. It stays empty until
        /// RegisterConfigValues runs on this same object, so IsKeyMine on an unregistered instance
        /// returns false for every key.
        /// </summary>
        private HashSet<string> mySections = new HashSet<string>();

        /// <summary>
        /// In the default offline mode all nine values are read once here. Later changes made to
        /// the store elsewhere are not seen by this object.
        /// </summary>
        public NotifierConfig(bool onlineMode = false)
        {
            config = Config.Instance;
            this.onlineMode = onlineMode;

            // Online mode skips the snapshot because each getter reads the store itself.
            if (!onlineMode)
            {
                LoadFromConfig();
            }
        }

        /// <summary>
        /// Registers each key with its default: -1 for the two tab types and an empty string for
        /// the rest. ResetToDefaults uses the same values. Each Register is paired with AddMyKey,
        /// so every declared key also has its section claimed for IsKeyMine.
        /// </summary>
        public void RegisterConfigValues()
        {
            Config.Instance.Register(key_Action_TabType, -1);
            AddMyKey(key_Action_TabType);
            Config.Instance.Register(key_Action_RadioNavigationUrl, "");
            AddMyKey(key_Action_RadioNavigationUrl);
            Config.Instance.Register(key_Action_SearchTabType, -1);
            AddMyKey(key_Action_SearchTabType);
            Config.Instance.Register(key_Action_Search_ArtistUID, "");
            AddMyKey(key_Action_Search_ArtistUID);
            Config.Instance.Register(key_Action_Search_ArtistName, "");
            AddMyKey(key_Action_Search_ArtistName);
            Config.Instance.Register(key_Action_Search_TrackUID, "");
            AddMyKey(key_Action_Search_TrackUID);
            Config.Instance.Register(key_Action_Search_TrackName, "");
            AddMyKey(key_Action_Search_TrackName);
            Config.Instance.Register(key_Action_Search_CompilationUID, "");
            AddMyKey(key_Action_Search_CompilationUID);
            Config.Instance.Register(key_Action_Search_CompilationName, "");
            AddMyKey(key_Action_Search_CompilationName);
        }

        /// <summary>
        /// Example in online mode: setting 3 stores 3 in the field and writes 3 under
        /// key_Action_TabType. The next get reads the key again, so a change made directly in the
        /// store shows up. Offline, the same set changes only the field.
        /// </summary>
        public int Action_TabType
        {
            get
            {
                if (onlineMode)
                {
                    // The field is overwritten with whatever the store holds on every online read.
                    value_Action_TabType = config.GetInt(key_Action_TabType);
                }
                return value_Action_TabType;
            }
            set
            {
                // The field is updated before the write, so in both modes the next offline get
                // returns the new value.
                value_Action_TabType = value;
                if (onlineMode)
                {
                    config.Set(key_Action_TabType, value_Action_TabType);
                }
            }
        }

        /// <summary>
        /// Same read-through and write-through pattern as Action_TabType, using GetString for the
        /// text value.
        /// </summary>
        public string Action_RadioNavigationUrl
        {
            get
            {
                if (onlineMode)
                {
                    value_Action_RadioNavigationUrl = config.GetString(key_Action_RadioNavigationUrl);
                }
                return value_Action_RadioNavigationUrl;
            }
            set
            {
                value_Action_RadioNavigationUrl = value;
                if (onlineMode)
                {
                    config.Set(key_Action_RadioNavigationUrl, value_Action_RadioNavigationUrl);
                }
            }
        }

        /// <summary>
        /// Second int setting; registered and reset to -1 like Action_TabType.
        /// </summary>
        public int Action_SearchTabType
        {
            get
            {
                if (onlineMode)
                {
                    value_Action_SearchTabType = config.GetInt(key_Action_SearchTabType);
                }
                return value_Action_SearchTabType;
            }
            set
            {
                value_Action_SearchTabType = value;
                if (onlineMode)
                {
                    config.Set(key_Action_SearchTabType, value_Action_SearchTabType);
                }
            }
        }

        /// <summary>
        /// The six search properties come as id and name pairs for artist, track and compilation,
        /// each following the same online and offline pattern.
        /// </summary>
        public string Action_Search_ArtistUID
        {
            get
            {
                if (onlineMode)
                {
                    value_Action_Search_ArtistUID = config.GetString(key_Action_Search_ArtistUID);
                }
                return value_Action_Search_ArtistUID;
            }
            set
            {
                value_Action_Search_ArtistUID = value;
                if (onlineMode)
                {
                    config.Set(key_Action_Search_ArtistUID, value_Action_Search_ArtistUID);
                }
            }
        }

        public string Action_Search_ArtistName
        {
            get
            {
                if (onlineMode)
                {
                    value_Action_Search_ArtistName = config.GetString(key_Action_Search_ArtistName);
                }
                return value_Action_Search_ArtistName;
            }
            set
            {
                value_Action_Search_ArtistName = value;
                if (onlineMode)
                {
                    config.Set(key_Action_Search_ArtistName, value_Action_Search_ArtistName);
                }
            }
        }

        public string Action_Search_TrackUID
        {
            get
            {
                if (onlineMode)
                {
                    value_Action_Search_TrackUID = config.GetString(key_Action_Search_TrackUID);
                }
                return value_Action_Search_TrackUID;
            }
            set
            {
                value_Action_Search_TrackUID = value;
                if (onlineMode)
                {
                    config.Set(key_Action_Search_TrackUID, value_Action_Search_TrackUID);
                }
            }
        }

        public string Action_Search_TrackName
        {
            get
            {
                if (onlineMode)
                {
                    value_Action_Search_TrackName = config.GetString(key_Action_Search_TrackName);
                }
                return value_Action_Search_TrackName;
            }
            set
            {
                value_Action_Search_TrackName = value;
                if (onlineMode)
                {
                    config.Set(key_Action_Search_TrackName, value_Action_Search_TrackName);
                }
            }
        }

        public string Action_Search_CompilationUID
        {
            get
            {
                if (onlineMode)
                {
                    value_Action_Search_CompilationUID = config.GetString(key_Action_Search_CompilationUID);
                }
                return value_Action_Search_CompilationUID;
            }
            set
            {
                value_Action_Search_CompilationUID = value;
                if (onlineMode)
                {
                    config.Set(key_Action_Search_CompilationUID, value_Action_Search_CompilationUID);
                }
            }
        }

        public string Action_Search_CompilationName
        {
            get
            {
                if (onlineMode)
                {
                    value_Action_Search_CompilationName = config.GetString(key_Action_Search_CompilationName);
                }
                return value_Action_Search_CompilationName;
            }
            set
            {
                value_Action_Search_CompilationName = value;
                if (onlineMode)
                {
                    config.Set(key_Action_Search_CompilationName, value_Action_Search_CompilationName);
                }
            }
        }

        /// <summary>
        /// Copies all nine stored values into the fields; it is called only from the constructor,
        /// in offline mode.
        /// </summary>
        private void LoadFromConfig()
        {
            value_Action_TabType = config.GetInt(key_Action_TabType);
            value_Action_RadioNavigationUrl = config.GetString(key_Action_RadioNavigationUrl);
            value_Action_SearchTabType = config.GetInt(key_Action_SearchTabType);
            value_Action_Search_ArtistUID = config.GetString(key_Action_Search_ArtistUID);
            value_Action_Search_ArtistName = config.GetString(key_Action_Search_ArtistName);
            value_Action_Search_TrackUID = config.GetString(key_Action_Search_TrackUID);
            value_Action_Search_TrackName = config.GetString(key_Action_Search_TrackName);
            value_Action_Search_CompilationUID = config.GetString(key_Action_Search_CompilationUID);
            value_Action_Search_CompilationName = config.GetString(key_Action_Search_CompilationName);
        }

        /// <summary>
        /// Writes every field back whatever the mode. In online mode a field holds only the last
        /// value this object read or wrote, and that is the value written.
        /// </summary>
        public void SaveToConfig()
        {
            config.Set(key_Action_TabType, value_Action_TabType);
            config.Set(key_Action_RadioNavigationUrl, value_Action_RadioNavigationUrl);
            config.Set(key_Action_SearchTabType, value_Action_SearchTabType);
            config.Set(key_Action_Search_ArtistUID, value_Action_Search_ArtistUID);
            config.Set(key_Action_Search_ArtistName, value_Action_Search_ArtistName);
            config.Set(key_Action_Search_TrackUID, value_Action_Search_TrackUID);
            config.Set(key_Action_Search_TrackName, value_Action_Search_TrackName);
            config.Set(key_Action_Search_CompilationUID, value_Action_Search_CompilationUID);
            config.Set(key_Action_Search_CompilationName, value_Action_Search_CompilationName);
        }

        /// <summary>
        /// Goes through the property setters, so in online mode the defaults reach the store at
        /// once, while in offline mode they stay local until SaveToConfig.
        /// </summary>
        public void ResetToDefaults()
        {
            Action_TabType = -1;
            Action_RadioNavigationUrl = "";
            Action_SearchTabType = -1;
            Action_Search_ArtistUID = "";
            Action_Search_ArtistName = "";
            Action_Search_TrackUID = "";
            Action_Search_TrackName = "";
            Action_Search_CompilationUID = "";
            Action_Search_CompilationName = "";
        }

        /// <summary>
        /// Only a key that SplitKey accepts adds its section. A rejected key leaves no entry and so
        /// is not matched by IsKeyMine. The HashSet ignores repeats, so registering twice adds no
        /// duplicate sections.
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
        /// Matches case-insensitively by upper-casing the key and testing each recorded section as
        /// a prefix. Null or empty keys give false. Example: with a recorded section "ABC", the key
        /// "abc.x" becomes "ABC.X" and matches, while "AB.X" does not.
        /// </summary>
        public bool IsKeyMine(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }
            string theKey = key.ToUpper();
            // Both the sections and the key are upper-cased with the current culture, and
            // StartsWith with a string argument also compares culture-sensitively.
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
