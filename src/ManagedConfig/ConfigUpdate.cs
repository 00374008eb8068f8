/*
 * Exposes eight machine-wide settings as typed properties over the shared configuration store.
 * Each property keeps a backing field, and the fixed onlineMode flag decides how that field
 * relates to the store. In live mode, getters re-read the store and setters write straight
 * through. In snapshot mode, the constructor copies all eight values once and SaveToConfig writes
 * them all back. RegisterConfigValues supplies the defaults and records the key sections that
 * IsKeyMine uses to claim keys, so it has to run before either snapshots or key matching give
 * meaningful results.
 */
using System;
using System.Collections.Generic;
using BelsaTra.BaseServicesNet;

namespace ManagedConfig
{
    /// <summary>
    /// Typed view over the MACHINE.ConfigUpdate keys: the partner, affiliate and product activation
    /// settings that the installer leaves and the start applies; live through Instance or a loaded
    /// snapshot otherwise.
    /// </summary>
    public class ConfigUpdate
    {
        /// <summary>
        /// Captured from Config.Instance at construction and used for all later reads and writes;
        /// RegisterConfigValues bypasses it and calls Config.Instance directly.
        /// </summary>
        private IConfig config;
        /// <summary>
        /// Fixed for the object's lifetime; no member switches it after the constructor.
        /// </summary>
        private bool onlineMode;

        public const string key_PartnerId = "MACHINE.ConfigUpdate.PartnerId";
        public const string key_AffiliateId = "MACHINE.ConfigUpdate.AffiliateId";
        public const string key_IsFreeForAccount = "MACHINE.ConfigUpdate.IsFreeForAccount";
        public const string key_IsProductActivationDialogNeeded = "MACHINE.ConfigUpdate.IsProductActivationDialogNeeded";
        public const string key_AskNameAtProductActivation = "MACHINE.ConfigUpdate.AskNameAtProductActivation";
        public const string key_NeedsRetailKeyExchange = "MACHINE.ConfigUpdate.NeedsRetailKeyExchange";
        public const string key_LoginAtActivationIsOptional = "MACHINE.ConfigUpdate.LoginAtActivationIsOptional";
        public const string key_UsageCounter = "MACHINE.ConfigUpdate.UsageCounter";

        /// <summary>
        /// Backing fields hold the last value read or set; in snapshot mode they are the only copy
        /// until SaveToConfig.
        /// </summary>
        private string value_PartnerId;
        private string value_AffiliateId;
        private bool value_IsFreeForAccount;
        private bool value_IsProductActivationDialogNeeded;
        private bool value_AskNameAtProductActivation;
        private bool value_NeedsRetailKeyExchange;
        private bool value_LoginAtActivationIsOptional;
        private int value_UsageCounter;

        static ConfigUpdate()
        {
            // Built in live mode, so type initialisation loads nothing and Instance can exist
            // before any key is registered.
            Instance = new ConfigUpdate(true);
        }

        public static ConfigUpdate Instance { get; private set; }

        /// <summary>
        /// Filled only by AddMyKey, which only RegisterConfigValues calls, so it is per instance: a
        /// snapshot that never calls RegisterConfigValues has an empty set, and its IsKeyMine
        /// always returns false.
        /// </summary>
        private HashSet<string> mySections = new HashSet<string>();

        /// <summary>
        /// Live mode (Instance) reads and writes the store on every access; a snapshot loads in
        /// the constructor, so it must follow RegisterConfigValues, and keeps changes until
        /// SaveToConfig.
        /// </summary>
        public ConfigUpdate(bool onlineMode = false)
        {
            config = Config.Instance;
            this.onlineMode = onlineMode;

            if (!onlineMode)
            {
                // Reads all eight keys now; changes made to the store afterwards are not seen by
                // this object.
                LoadFromConfig();
            }
        }

        /// <summary>
        /// Registers every key with its default; ResetToDefaults must be kept in step with these
        /// values.
        /// </summary>
        public void RegisterConfigValues()
        {
            // Each Register is paired with AddMyKey, so a key added here without that call would
            // be stored but not claimed by IsKeyMine.
            Config.Instance.Register(key_PartnerId, "");
            AddMyKey(key_PartnerId);
            Config.Instance.Register(key_AffiliateId, "");
            AddMyKey(key_AffiliateId);
            Config.Instance.Register(key_IsFreeForAccount, false);
            AddMyKey(key_IsFreeForAccount);
            Config.Instance.Register(key_IsProductActivationDialogNeeded, false);
            AddMyKey(key_IsProductActivationDialogNeeded);
            Config.Instance.Register(key_AskNameAtProductActivation, false);
            AddMyKey(key_AskNameAtProductActivation);
            Config.Instance.Register(key_NeedsRetailKeyExchange, false);
            AddMyKey(key_NeedsRetailKeyExchange);
            Config.Instance.Register(key_LoginAtActivationIsOptional, false);
            AddMyKey(key_LoginAtActivationIsOptional);
            // The counter starts at 0, matching the value ResetToDefaults assigns.
            Config.Instance.Register(key_UsageCounter, 0);
            AddMyKey(key_UsageCounter);
        }

        public string PartnerId
        {
            get
            {
                // Live reads refresh the backing field on every access, so the field always
                // mirrors the latest store value after a get.
                if (onlineMode)
                {
                    value_PartnerId = config.GetString(key_PartnerId);
                }
                return value_PartnerId;
            }
            set
            {
                // The field is updated in both modes, which is what lets a snapshot carry the
                // change until SaveToConfig.
                value_PartnerId = value;
                if (onlineMode)
                {
                    config.Set(key_PartnerId, value_PartnerId);
                }
            }
        }

        public string AffiliateId
        {
            get
            {
                if (onlineMode)
                {
                    value_AffiliateId = config.GetString(key_AffiliateId);
                }
                return value_AffiliateId;
            }
            set
            {
                value_AffiliateId = value;
                if (onlineMode)
                {
                    config.Set(key_AffiliateId, value_AffiliateId);
                }
            }
        }

        public bool IsFreeForAccount
        {
            get
            {
                if (onlineMode)
                {
                    // Boolean keys are read with Is, the same call LoadFromConfig uses, so live
                    // and snapshot reads of a key agree.
                    value_IsFreeForAccount = config.Is(key_IsFreeForAccount);
                }
                return value_IsFreeForAccount;
            }
            set
            {
                value_IsFreeForAccount = value;
                if (onlineMode)
                {
                    config.Set(key_IsFreeForAccount, value_IsFreeForAccount);
                }
            }
        }

        public bool IsProductActivationDialogNeeded
        {
            get
            {
                if (onlineMode)
                {
                    value_IsProductActivationDialogNeeded = config.Is(key_IsProductActivationDialogNeeded);
                }
                return value_IsProductActivationDialogNeeded;
            }
            set
            {
                value_IsProductActivationDialogNeeded = value;
                if (onlineMode)
                {
                    config.Set(key_IsProductActivationDialogNeeded, value_IsProductActivationDialogNeeded);
                }
            }
        }

        public bool AskNameAtProductActivation
        {
            get
            {
                if (onlineMode)
                {
                    value_AskNameAtProductActivation = config.Is(key_AskNameAtProductActivation);
                }
                return value_AskNameAtProductActivation;
            }
            set
            {
                value_AskNameAtProductActivation = value;
                if (onlineMode)
                {
                    config.Set(key_AskNameAtProductActivation, value_AskNameAtProductActivation);
                }
            }
        }

        public bool NeedsRetailKeyExchange
        {
            get
            {
                if (onlineMode)
                {
                    value_NeedsRetailKeyExchange = config.Is(key_NeedsRetailKeyExchange);
                }
                return value_NeedsRetailKeyExchange;
            }
            set
            {
                value_NeedsRetailKeyExchange = value;
                if (onlineMode)
                {
                    config.Set(key_NeedsRetailKeyExchange, value_NeedsRetailKeyExchange);
                }
            }
        }

        public bool LoginAtActivationIsOptional
        {
            get
            {
                if (onlineMode)
                {
                    value_LoginAtActivationIsOptional = config.Is(key_LoginAtActivationIsOptional);
                }
                return value_LoginAtActivationIsOptional;
            }
            set
            {
                value_LoginAtActivationIsOptional = value;
                if (onlineMode)
                {
                    config.Set(key_LoginAtActivationIsOptional, value_LoginAtActivationIsOptional);
                }
            }
        }

        /// <summary>
        /// Number of program starts on this machine.
        /// </summary>
        public int UsageCounter
        {
            get
            {
                if (onlineMode)
                {
                    // Read with GetInt; a live increment such as UsageCounter++ does a read then a
                    // separate write, so with a stored 4 it writes 5 through the setter.
                    value_UsageCounter = config.GetInt(key_UsageCounter);
                }
                return value_UsageCounter;
            }
            set
            {
                value_UsageCounter = value;
                if (onlineMode)
                {
                    config.Set(key_UsageCounter, value_UsageCounter);
                }
            }
        }

        private void LoadFromConfig()
        {
            // Uses the same typed accessor per key as the live getters, so a fresh snapshot
            // matches what Instance would return at that moment.
            value_PartnerId = config.GetString(key_PartnerId);
            value_AffiliateId = config.GetString(key_AffiliateId);
            value_IsFreeForAccount = config.Is(key_IsFreeForAccount);
            value_IsProductActivationDialogNeeded = config.Is(key_IsProductActivationDialogNeeded);
            value_AskNameAtProductActivation = config.Is(key_AskNameAtProductActivation);
            value_NeedsRetailKeyExchange = config.Is(key_NeedsRetailKeyExchange);
            value_LoginAtActivationIsOptional = config.Is(key_LoginAtActivationIsOptional);
            value_UsageCounter = config.GetInt(key_UsageCounter);
        }

        /// <summary>
        /// Writes every field, so a stale snapshot also overwrites values it never touched.
        /// </summary>
        public void SaveToConfig()
        {
            // Calling this on Instance is also valid and rewrites the store with the values its
            // getters last cached.
            config.Set(key_PartnerId, value_PartnerId);
            config.Set(key_AffiliateId, value_AffiliateId);
            config.Set(key_IsFreeForAccount, value_IsFreeForAccount);
            config.Set(key_IsProductActivationDialogNeeded, value_IsProductActivationDialogNeeded);
            config.Set(key_AskNameAtProductActivation, value_AskNameAtProductActivation);
            config.Set(key_NeedsRetailKeyExchange, value_NeedsRetailKeyExchange);
            config.Set(key_LoginAtActivationIsOptional, value_LoginAtActivationIsOptional);
            config.Set(key_UsageCounter, value_UsageCounter);
        }

        /// <summary>
        /// Setter-based, so live mode persists the reset at once and a snapshot waits for
        /// SaveToConfig.
        /// </summary>
        public void ResetToDefaults()
        {
            // Goes through the properties rather than the fields so onlineMode decides whether the
            // store is written now.
            PartnerId = "";
            AffiliateId = "";
            IsFreeForAccount = false;
            IsProductActivationDialogNeeded = false;
            AskNameAtProductActivation = false;
            NeedsRetailKeyExchange = false;
            LoginAtActivationIsOptional = false;
            // Resetting here also zeroes the start count, not just the activation flags.
            UsageCounter = 0;
        }

        private void AddMyKey(string key)
        {
            // Keys that SplitKey cannot split add nothing, leaving them unmatched by IsKeyMine.
            string section, sub;
            if (ConfigChangeEventArgs.SplitKey(key, out section, out sub))
            {
                // Stored upper-cased so IsKeyMine can compare against an upper-cased key; the
                // HashSet collapses repeated sections from keys that share one.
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
            // Upper-casing the incoming key mirrors AddMyKey, so for a stored section "ABC", the
            // key "abc.x" becomes "ABC.X" and matches.
            string theKey = key.ToUpper();
            foreach (string startsWithKey in mySections)
            {
                // A plain prefix test: any key beginning with a stored section matches, including
                // keys that this class never registered.
                if (theKey.StartsWith(startsWithKey))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
