// Replaces BelsaTra.BaseServicesNet.ConfigChangeEventArgs of the maker's BaseServicesNet library: the arguments of
// Config.Changed (the changed keys with their new values) and the key splitting helper the config classes use.
using System;
using System.Collections.Generic;

namespace BelsaTra.BaseServicesNet
{
    public class ConfigChangeEventArgs : EventArgs
    {
        /// <summary>Changed keys (full key, e.g. "USER.MediaPlayer.SubtitleSize") with their new values.</summary>
        public Dictionary<string, object> NewValues { get; private set; }

        /// <summary>The values the changed keys had before.</summary>
        public Dictionary<string, object> OldValues { get; private set; }

        public ConfigChangeEventArgs()
        {
            NewValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            OldValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        }

        public ConfigChangeEventArgs(string key, object oldValue, object newValue) : this()
        {
            NewValues[key] = newValue;
            OldValues[key] = oldValue;
        }

        /// <summary>
        /// Splits "USER.MediaPlayer.SubtitleSize" into the section part "USER.MediaPlayer" and the value name
        /// "SubtitleSize". Returns false for a key without a dot, or with an empty part on either side.
        /// </summary>
        public static bool SplitKey(string key, out string section, out string name)
        {
            section = null;
            name = null;
            if (string.IsNullOrEmpty(key))
                return false;
            int dot = key.LastIndexOf('.');
            if (dot <= 0 || dot == key.Length - 1)
                return false;
            section = key.Substring(0, dot);
            name = key.Substring(dot + 1);
            return true;
        }
    }
}
