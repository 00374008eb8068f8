// Replaces BelsaTra.BaseServicesNet.Config of the maker's BaseServicesNet library: the process-wide settings store.
// Keys "USER.<Section>.<Name>" / "MACHINE.<Section>.<Name>" (case-insensitive) get a default by Register, are read
// typed (Is/GetInt/GetLong/GetDouble/GetString) and written by Set. Every change raises Changed (ConfigChangeEventArgs)
// and is written at once to a JSON file, so the values outlive the process. The file is
// settings.json in GenUtils.LocalAppDataRoot (<local app data>/BelsaTra/Tormera); FilePath redirects it (tests),
// Reload() reads it again.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace BelsaTra.BaseServicesNet
{
    public class Config : IConfig
    {
        private static readonly object instanceLock = new object();
        private static Config instance;
        private static string filePath;

        /// <summary>The shared store.</summary>
        public static Config Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                        instance = new Config();
                    return instance;
                }
            }
        }

        /// <summary>
        /// The file the values are kept in. Setting it makes the shared store read the new file
        /// (registered defaults stay).
        /// </summary>
        public static string FilePath
        {
            get
            {
                lock (instanceLock)
                {
                    if (string.IsNullOrEmpty(filePath))
                        filePath = Path.Combine(BelsaTra.Utils.GenUtils.LocalAppDataRoot, "settings.json");
                    return filePath;
                }
            }
            set
            {
                Config current;
                lock (instanceLock)
                {
                    filePath = value;
                    current = instance;
                }
                if (current != null)
                    current.Reload();
            }
        }

        private readonly object sync = new object();
        private readonly Dictionary<string, object> defaults = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public event EventHandler Changed;

        private Config()
        {
            Reload();
        }

        /// <summary>Drops the values in memory and reads them again from FilePath.</summary>
        public void Reload()
        {
            var loaded = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string path = FilePath;
            try
            {
                if (File.Exists(path))
                {
                    var read = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path));
                    if (read != null)
                        foreach (var kv in read)
                            loaded[kv.Key] = kv.Value;
                }
            }
            catch (Exception ex)
            {
                // a damaged file must not stop the program: it starts with the defaults
                System.Diagnostics.Trace.WriteLine("Config: cannot read " + path + ": " + ex.Message);
            }
            lock (sync)
            {
                values = loaded;
            }
        }

        #region Register

        public void Register(string key, bool defaultValue) { RegisterValue(key, defaultValue); }
        public void Register(string key, int defaultValue) { RegisterValue(key, defaultValue); }
        public void Register(string key, long defaultValue) { RegisterValue(key, defaultValue); }
        public void Register(string key, double defaultValue) { RegisterValue(key, defaultValue); }
        public void Register(string key, string defaultValue) { RegisterValue(key, defaultValue); }

        private void RegisterValue(string key, object defaultValue)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException("key");
            lock (sync)
            {
                defaults[key] = defaultValue;
            }
        }

        public bool IsRegistered(string key)
        {
            if (string.IsNullOrEmpty(key))
                return false;
            lock (sync)
            {
                return defaults.ContainsKey(key);
            }
        }

        #endregion

        #region Get

        /// <summary>The stored text of the key, or the registered default as text, or null.</summary>
        private string GetRaw(string key)
        {
            if (string.IsNullOrEmpty(key))
                return null;
            lock (sync)
            {
                string stored;
                if (values.TryGetValue(key, out stored))
                    return stored;
                object def;
                if (defaults.TryGetValue(key, out def))
                    return ToText(def);
            }
            return null;
        }

        public bool Is(string key)
        {
            return ParseBool(GetRaw(key));
        }

        public int GetInt(string key)
        {
            long l = GetLong(key);
            if (l > int.MaxValue) return int.MaxValue;
            if (l < int.MinValue) return int.MinValue;
            return (int)l;
        }

        public long GetLong(string key)
        {
            string raw = GetRaw(key);
            if (string.IsNullOrEmpty(raw))
                return 0;
            long l;
            if (long.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
                return l;
            double d;
            if (double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return (long)d;
            bool b;
            if (bool.TryParse(raw, out b))
                return b ? 1 : 0;
            return 0;
        }

        public double GetDouble(string key)
        {
            string raw = GetRaw(key);
            if (string.IsNullOrEmpty(raw))
                return 0.0;
            double d;
            if (double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return d;
            bool b;
            if (bool.TryParse(raw, out b))
                return b ? 1.0 : 0.0;
            return 0.0;
        }

        public string GetString(string key)
        {
            return GetRaw(key) ?? string.Empty;
        }

        #endregion

        #region Set

        public void Set(string key, bool value) { SetValue(key, value); }
        public void Set(string key, int value) { SetValue(key, value); }
        public void Set(string key, long value) { SetValue(key, value); }
        public void Set(string key, double value) { SetValue(key, value); }
        public void Set(string key, string value) { SetValue(key, value ?? string.Empty); }

        private void SetValue(string key, object value)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException("key");

            string newText = ToText(value);
            string oldText;
            lock (sync)
            {
                string stored;
                if (values.TryGetValue(key, out stored) && stored == newText)
                    return;
                oldText = GetRaw(key);
                values[key] = newText;
                Save();
            }
            if (oldText != newText)
                OnChanged(new ConfigChangeEventArgs(key, oldText, value));
        }

        public void Reset(string key)
        {
            if (string.IsNullOrEmpty(key))
                return;
            string oldText, newText;
            object def;
            lock (sync)
            {
                if (!values.ContainsKey(key))
                    return;
                oldText = values[key];
                values.Remove(key);
                Save();
                defaults.TryGetValue(key, out def);
                newText = def == null ? null : ToText(def);
            }
            if (oldText != newText)
                OnChanged(new ConfigChangeEventArgs(key, oldText, def));
        }

        private void OnChanged(ConfigChangeEventArgs args)
        {
            var handler = Changed;
            if (handler != null)
                handler(this, args);
        }

        /// <summary>Writes all stored values to FilePath (called under the lock).</summary>
        private void Save()
        {
            string path = FilePath;
            try
            {
                string dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir))
                    Directory.CreateDirectory(dir);
                var sorted = new SortedDictionary<string, string>(values, StringComparer.OrdinalIgnoreCase);
                string tmp = path + ".tmp";
                File.WriteAllText(tmp, JsonConvert.SerializeObject(sorted, Formatting.Indented));
                File.Copy(tmp, path, true);
                File.Delete(tmp);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Config: cannot write " + path + ": " + ex.Message);
            }
        }

        #endregion

        private static string ToText(object value)
        {
            if (value == null)
                return null;
            if (value is bool)
                return ((bool)value) ? "True" : "False";
            if (value is double)
                return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            if (value is IFormattable)
                return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
            return value.ToString();
        }

        private static bool ParseBool(string raw)
        {
            if (string.IsNullOrEmpty(raw))
                return false;
            bool b;
            if (bool.TryParse(raw, out b))
                return b;
            double d;
            if (double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return d != 0.0;
            return false;
        }
    }
}
