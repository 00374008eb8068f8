/*
 * Keeps four media player subtitle and encoding settings as typed properties over keys in the
 * shared Config store. In online mode, which the static Instance uses, getters re-read the store
 * and setters write to it at once. In the default offline mode the constructor snapshots the
 * values, setters stay local, and SaveToConfig writes them back. The two enums are stored as their
 * int values and cast back on read. RegisterConfigValues records the key sections used by
 * IsKeyMine.
 */
using System;
using System.Collections.Generic;
using BelsaTra.BaseServicesNet;

namespace ManagedConfig
{
    public class PlayerConfig
    {
        private IConfig config;
        private bool onlineMode;

        public const string key_ShowDefaultSubtitle = "USER.MediaPlayer.ShowDefaultSubtitle";
        public const string key_SubtitleSize = "USER.MediaPlayer.SubtitleSize";
        public const string key_SubtitlePosition = "USER.MediaPlayer.SubtitlePosition";
        public const string key_DefaultEncodingCode = "USER.MediaPlayer.DefaultEncodingCode";

        private bool value_ShowDefaultSubtitle;
        private SubtitleSizes value_SubtitleSize;
        private SubtitlePositions value_SubtitlePosition;
        private int value_DefaultEncodingCode;

        /// <summary>
        /// Built once before the type is first used, in online mode, so Instance never holds a
        /// snapshot.
        /// </summary>
        static PlayerConfig()
        {
            Instance = new PlayerConfig(true);
        }

        public static PlayerConfig Instance { get; private set; }

        /// <summary>
        /// Empty until RegisterConfigValues runs on this object, so IsKeyMine returns false for
        /// every key before that.
        /// </summary>
        private HashSet<string> mySections = new HashSet<string>();

        public PlayerConfig(bool onlineMode = false)
        {
            config = Config.Instance;
            this.onlineMode = onlineMode;

            // Offline instances read all four values once here and do not see later changes made
            // in the store.
            if (!onlineMode)
            {
                LoadFromConfig();
            }
        }

        /// <summary>
        /// Enum defaults are registered as ints, Medium as 1 and Bottom as 4, matching what
        /// ResetToDefaults sets through the properties. The encoding code defaults to -1.
        /// </summary>
        public void RegisterConfigValues()
        {
            Config.Instance.Register(key_ShowDefaultSubtitle, true);
            AddMyKey(key_ShowDefaultSubtitle);
            Config.Instance.Register(key_SubtitleSize, (int)SubtitleSizes.Medium);
            AddMyKey(key_SubtitleSize);
            Config.Instance.Register(key_SubtitlePosition, (int)SubtitlePositions.Bottom);
            AddMyKey(key_SubtitlePosition);
            Config.Instance.Register(key_DefaultEncodingCode, -1);
            AddMyKey(key_DefaultEncodingCode);
        }

        /// <summary>
        /// Member order fixes the stored numbers, from Center = 0 to BottomRight = 8, so reordering
        /// or inserting members changes the meaning of values already saved.
        /// </summary>
        public enum SubtitlePositions : int
        {
            Center,
            Left,
            Right,
            Top,
            Bottom,
            TopLeft,
            TopRight,
            BottomLeft,
            BottomRight
        }

        /// <summary>
        /// Stored as Large = 0, Medium = 1 and Small = 2; the same ordering rule applies.
        /// </summary>
        public enum SubtitleSizes : int
        {
            Large,
            Medium,
            Small
        }

        public bool ShowDefaultSubtitle
        {
            get
            {
                if (onlineMode)
                {
                    value_ShowDefaultSubtitle = config.Is(key_ShowDefaultSubtitle);
                }
                return value_ShowDefaultSubtitle;
            }
            set
            {
                value_ShowDefaultSubtitle = value;
                if (onlineMode)
                {
                    config.Set(key_ShowDefaultSubtitle, value_ShowDefaultSubtitle);
                }
            }
        }

        public SubtitleSizes SubtitleSize
        {
            get
            {
                if (onlineMode)
                {
                    // The cast keeps any stored int as it is, so a value outside 0 to 2 comes back
                    // as an unnamed SubtitleSizes value rather than failing.
                    value_SubtitleSize = (SubtitleSizes)config.GetInt(key_SubtitleSize);
                }
                return value_SubtitleSize;
            }
            set
            {
                value_SubtitleSize = value;
                if (onlineMode)
                {
                    // Written as int so the store keeps the same form Register gave it.
                    config.Set(key_SubtitleSize, (int)value_SubtitleSize);
                }
            }
        }

        public SubtitlePositions SubtitlePosition
        {
            get
            {
                if (onlineMode)
                {
                    value_SubtitlePosition = (SubtitlePositions)config.GetInt(key_SubtitlePosition);
                }
                return value_SubtitlePosition;
            }
            set
            {
                value_SubtitlePosition = value;
                if (onlineMode)
                {
                    config.Set(key_SubtitlePosition, (int)value_SubtitlePosition);
                }
            }
        }

        public int DefaultEncodingCode
        {
            get
            {
                if (onlineMode)
                {
                    value_DefaultEncodingCode = config.GetInt(key_DefaultEncodingCode);
                }
                return value_DefaultEncodingCode;
            }
            set
            {
                value_DefaultEncodingCode = value;
                if (onlineMode)
                {
                    config.Set(key_DefaultEncodingCode, value_DefaultEncodingCode);
                }
            }
        }

        private void LoadFromConfig()
        {
            value_ShowDefaultSubtitle = config.Is(key_ShowDefaultSubtitle);
            // Same int-to-enum casts as the getters, done once for the offline snapshot.
            value_SubtitleSize = (SubtitleSizes)config.GetInt(key_SubtitleSize);
            value_SubtitlePosition = (SubtitlePositions)config.GetInt(key_SubtitlePosition);
            value_DefaultEncodingCode = config.GetInt(key_DefaultEncodingCode);
        }

        /// <summary>
        /// Writes all four fields whatever the mode. In online mode they hold only the last value
        /// this object read or wrote.
        /// </summary>
        public void SaveToConfig()
        {
            config.Set(key_ShowDefaultSubtitle, value_ShowDefaultSubtitle);
            config.Set(key_SubtitleSize, (int)value_SubtitleSize);
            config.Set(key_SubtitlePosition, (int)value_SubtitlePosition);
            config.Set(key_DefaultEncodingCode, value_DefaultEncodingCode);
        }

        /// <summary>
        /// Uses the setters, so defaults reach the store at once in online mode and only after
        /// SaveToConfig otherwise.
        /// </summary>
        public void ResetToDefaults()
        {
            ShowDefaultSubtitle = true;
            SubtitleSize = SubtitleSizes.Medium;
            SubtitlePosition = SubtitlePositions.Bottom;
            DefaultEncodingCode = -1;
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
        /// Case-insensitive prefix match of the upper-cased key against each recorded section; a
        /// null or empty key gives false.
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
