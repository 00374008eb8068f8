// Replaces BelsaTra.BaseServicesNet.IConfig of the maker's BaseServicesNet library: the settings store that every
// ManagedConfig class reads and writes. Keys are "USER.<Section>.<Name>" or "MACHINE.<Section>.<Name>".
using System;

namespace BelsaTra.BaseServicesNet
{
    public interface IConfig
    {
        /// <summary>Raised after one or more values changed; the args are a ConfigChangeEventArgs.</summary>
        event EventHandler Changed;

        /// <summary>Registers a key with its default value; registering again replaces the default.</summary>
        void Register(string key, bool defaultValue);
        void Register(string key, int defaultValue);
        void Register(string key, long defaultValue);
        void Register(string key, double defaultValue);
        void Register(string key, string defaultValue);

        bool IsRegistered(string key);

        /// <summary>Boolean value of the key (stored value, else the registered default, else false).</summary>
        bool Is(string key);
        int GetInt(string key);
        long GetLong(string key);
        double GetDouble(string key);
        string GetString(string key);

        void Set(string key, bool value);
        void Set(string key, int value);
        void Set(string key, long value);
        void Set(string key, double value);
        void Set(string key, string value);

        /// <summary>Drops the stored value, so the key reads its registered default again.</summary>
        void Reset(string key);
    }
}
