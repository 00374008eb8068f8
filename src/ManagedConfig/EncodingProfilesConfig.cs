/*
 * Maps nine string settings onto store keys, each through a typed property: the chosen audio,
 * high-quality audio and video profile names, their desired licensed counterparts, and their
 * fallbacks. RegisterConfigValues must run first. It registers every key with its default and
 * records the uppercased key sections that IsKeyMine later matches. The static Instance is live:
 * each getter rereads the store and each setter writes straight through. Every other instance is a
 * snapshot, filled once by LoadFromConfig, edited in memory and written back in one pass by
 * SaveToConfig.
 */
using System;
using System.Collections.Generic;
using BelsaTra.BaseServicesNet;

namespace ManagedConfig
{
    /// <summary>
    /// Typed view over the EncodingProfiles keys: the names of the selected audio, high-quality audio
    /// and video profiles, the fallbacks used when a selected profile is not valid or not licensed,
    /// and the licensed profiles to restore once the licence allows them again.
    /// </summary>
    public class EncodingProfilesConfig
    {
        /// <summary>
        /// Taken from Config.Instance at construction. The properties, LoadFromConfig and
        /// SaveToConfig all go through this reference, while RegisterConfigValues calls
        /// Config.Instance directly.
        /// </summary>
        private IConfig config;
        /// <summary>
        /// Fixed once by the constructor. The static constructor passes true, and a call without an
        /// argument gets false, which makes that instance a snapshot.
        /// </summary>
        private bool onlineMode;

        /// <summary>
        /// The six user-chosen profile keys begin with USER and the three fallback keys with
        /// MACHINE. IsKeyMine works on whatever sections SplitKey derives from these full strings,
        /// so renaming a key can change which keys count as mine.
        /// </summary>
        public const string key_AudioProfile = "USER.EncodingProfiles.AudioProfile";
        public const string key_AudioHqProfile = "USER.EncodingProfiles.AudioHqProfile";
        public const string key_VideoProfile = "USER.EncodingProfiles.VideoProfile";
        /// <summary>
        /// These three keys register an empty string as their default, while the other six register
        /// a profile name.
        /// </summary>
        public const string key_DesiredLicensedAudioProfile = "USER.EncodingProfiles.DesiredLicensedAudioProfile";
        public const string key_DesiredLicensedAudioHqProfile = "USER.EncodingProfiles.DesiredLicensedAudioHqProfile";
        public const string key_DesiredLicensedVideoProfile = "USER.EncodingProfiles.DesiredLicensedVideoProfile";
        public const string key_FallbackAudioProfile = "MACHINE.EncodingProfiles.FallbackAudioProfile";
        public const string key_FallbackAudioHqProfile = "MACHINE.EncodingProfiles.FallbackAudioHqProfile";
        public const string key_FallbackVideoProfile = "MACHINE.EncodingProfiles.FallbackVideoProfile";

        /// <summary>
        /// Backing fields. In a snapshot they are the only copy of the values until SaveToConfig.
        /// In live mode each getter overwrites its field with the stored value before returning, so
        /// the field holds whatever was last read or written.
        /// </summary>
        private string value_AudioProfile;
        private string value_AudioHqProfile;
        private string value_VideoProfile;
        private string value_DesiredLicensedAudioProfile;
        private string value_DesiredLicensedAudioHqProfile;
        private string value_DesiredLicensedVideoProfile;
        private string value_FallbackAudioProfile;
        private string value_FallbackAudioHqProfile;
        private string value_FallbackVideoProfile;

        /// <summary>
        /// Runs once, before the first use of the type, so Instance exists before any caller can
        /// reach it. It loads nothing, which lets it be built before RegisterConfigValues has run.
        /// </summary>
        static EncodingProfilesConfig()
        {
            Instance = new EncodingProfilesConfig(true);
        }

        /// <summary>
        /// Only the static constructor assigns this, and the private setter stops callers from
        /// replacing the live instance.
        /// </summary>
        public static EncodingProfilesConfig Instance { get; private set; }

        /// <summary>
        /// Filled by AddMyKey during RegisterConfigValues and empty before then, so an instance
        /// that has not registered answers false for every key in IsKeyMine. Because it is a set, a
        /// section shared by several keys is stored once.
        /// </summary>
        private HashSet<string> mySections = new HashSet<string>();

        /// <summary>
        /// Live mode (Instance) reads and writes the store on every access; a snapshot loads in
        /// the constructor, so it must follow RegisterConfigValues, and keeps changes until
        /// SaveToConfig.
        /// </summary>
        public EncodingProfilesConfig(bool onlineMode = false)
        {
            // Both modes keep this same reference, so a snapshot's SaveToConfig writes into the
            // store that the live Instance reads from.
            config = Config.Instance;
            this.onlineMode = onlineMode;

            // Live mode skips the initial load because its getters fetch each value when asked.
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
            // Every Register call is followed by AddMyKey for the same key, so each key also adds
            // its section to mySections. A new key needs both calls here, plus matching lines in
            // LoadFromConfig, SaveToConfig and ResetToDefaults.
            Config.Instance.Register(key_AudioProfile, "MP3_192");
            AddMyKey(key_AudioProfile);
            Config.Instance.Register(key_AudioHqProfile, "FLAC_44100");
            AddMyKey(key_AudioHqProfile);
            Config.Instance.Register(key_VideoProfile, "MP4_H264");
            AddMyKey(key_VideoProfile);
            Config.Instance.Register(key_DesiredLicensedAudioProfile, "");
            AddMyKey(key_DesiredLicensedAudioProfile);
            Config.Instance.Register(key_DesiredLicensedAudioHqProfile, "");
            AddMyKey(key_DesiredLicensedAudioHqProfile);
            Config.Instance.Register(key_DesiredLicensedVideoProfile, "");
            AddMyKey(key_DesiredLicensedVideoProfile);
            // The fallback defaults MP3_KEEP, WAV_KEEP and VIDEO_KEEP go under the MACHINE keys,
            // and ResetToDefaults must repeat exactly these strings.
            Config.Instance.Register(key_FallbackAudioProfile, "MP3_KEEP");
            AddMyKey(key_FallbackAudioProfile);
            Config.Instance.Register(key_FallbackAudioHqProfile, "WAV_KEEP");
            AddMyKey(key_FallbackAudioHqProfile);
            Config.Instance.Register(key_FallbackVideoProfile, "VIDEO_KEEP");
            AddMyKey(key_FallbackVideoProfile);
        }

        /// <summary>
        /// All nine properties share one pattern. In live mode the getter reads the key with
        /// GetString and caches it in value_AudioProfile before returning it. In snapshot mode it
        /// returns the field as loaded or as last set.
        /// </summary>
        public string AudioProfile
        {
            get
            {
                if (onlineMode)
                {
                    value_AudioProfile = config.GetString(key_AudioProfile);
                }
                return value_AudioProfile;
            }
            set
            {
                // The field is assigned before the mode check, so a live setter also refreshes the
                // cache, while a snapshot setter changes only memory until SaveToConfig.
                value_AudioProfile = value;
                if (onlineMode)
                {
                    config.Set(key_AudioProfile, value_AudioProfile);
                }
            }
        }

        public string AudioHqProfile
        {
            get
            {
                if (onlineMode)
                {
                    value_AudioHqProfile = config.GetString(key_AudioHqProfile);
                }
                return value_AudioHqProfile;
            }
            set
            {
                value_AudioHqProfile = value;
                if (onlineMode)
                {
                    config.Set(key_AudioHqProfile, value_AudioHqProfile);
                }
            }
        }

        public string VideoProfile
        {
            get
            {
                if (onlineMode)
                {
                    value_VideoProfile = config.GetString(key_VideoProfile);
                }
                return value_VideoProfile;
            }
            set
            {
                value_VideoProfile = value;
                if (onlineMode)
                {
                    config.Set(key_VideoProfile, value_VideoProfile);
                }
            }
        }

        /// <summary>
        /// An empty string here is the registered default, not a missing value. Callers comparing
        /// against it should expect that rather than null after a normal registration.
        /// </summary>
        public string DesiredLicensedAudioProfile
        {
            get
            {
                if (onlineMode)
                {
                    value_DesiredLicensedAudioProfile = config.GetString(key_DesiredLicensedAudioProfile);
                }
                return value_DesiredLicensedAudioProfile;
            }
            set
            {
                value_DesiredLicensedAudioProfile = value;
                if (onlineMode)
                {
                    config.Set(key_DesiredLicensedAudioProfile, value_DesiredLicensedAudioProfile);
                }
            }
        }

        public string DesiredLicensedAudioHqProfile
        {
            get
            {
                if (onlineMode)
                {
                    value_DesiredLicensedAudioHqProfile = config.GetString(key_DesiredLicensedAudioHqProfile);
                }
                return value_DesiredLicensedAudioHqProfile;
            }
            set
            {
                value_DesiredLicensedAudioHqProfile = value;
                if (onlineMode)
                {
                    config.Set(key_DesiredLicensedAudioHqProfile, value_DesiredLicensedAudioHqProfile);
                }
            }
        }

        public string DesiredLicensedVideoProfile
        {
            get
            {
                if (onlineMode)
                {
                    value_DesiredLicensedVideoProfile = config.GetString(key_DesiredLicensedVideoProfile);
                }
                return value_DesiredLicensedVideoProfile;
            }
            set
            {
                value_DesiredLicensedVideoProfile = value;
                if (onlineMode)
                {
                    config.Set(key_DesiredLicensedVideoProfile, value_DesiredLicensedVideoProfile);
                }
            }
        }

        /// <summary>
        /// The fallbacks are read-write like the chosen profiles, and only their MACHINE prefix
        /// differs. ResetToDefaults sets them back to the *_KEEP defaults along with the rest.
        /// </summary>
        public string FallbackAudioProfile
        {
            get
            {
                if (onlineMode)
                {
                    value_FallbackAudioProfile = config.GetString(key_FallbackAudioProfile);
                }
                return value_FallbackAudioProfile;
            }
            set
            {
                value_FallbackAudioProfile = value;
                if (onlineMode)
                {
                    config.Set(key_FallbackAudioProfile, value_FallbackAudioProfile);
                }
            }
        }

        public string FallbackAudioHqProfile
        {
            get
            {
                if (onlineMode)
                {
                    value_FallbackAudioHqProfile = config.GetString(key_FallbackAudioHqProfile);
                }
                return value_FallbackAudioHqProfile;
            }
            set
            {
                value_FallbackAudioHqProfile = value;
                if (onlineMode)
                {
                    config.Set(key_FallbackAudioHqProfile, value_FallbackAudioHqProfile);
                }
            }
        }

        public string FallbackVideoProfile
        {
            get
            {
                if (onlineMode)
                {
                    value_FallbackVideoProfile = config.GetString(key_FallbackVideoProfile);
                }
                return value_FallbackVideoProfile;
            }
            set
            {
                value_FallbackVideoProfile = value;
                if (onlineMode)
                {
                    config.Set(key_FallbackVideoProfile, value_FallbackVideoProfile);
                }
            }
        }

        /// <summary>
        /// Reads all nine keys in one pass while a snapshot is being built, so the snapshot
        /// reflects the store at that moment and does not see later changes made through other
        /// paths.
        /// </summary>
        private void LoadFromConfig()
        {
            value_AudioProfile = config.GetString(key_AudioProfile);
            value_AudioHqProfile = config.GetString(key_AudioHqProfile);
            value_VideoProfile = config.GetString(key_VideoProfile);
            value_DesiredLicensedAudioProfile = config.GetString(key_DesiredLicensedAudioProfile);
            value_DesiredLicensedAudioHqProfile = config.GetString(key_DesiredLicensedAudioHqProfile);
            value_DesiredLicensedVideoProfile = config.GetString(key_DesiredLicensedVideoProfile);
            value_FallbackAudioProfile = config.GetString(key_FallbackAudioProfile);
            value_FallbackAudioHqProfile = config.GetString(key_FallbackAudioHqProfile);
            value_FallbackVideoProfile = config.GetString(key_FallbackVideoProfile);
        }

        /// <summary>
        /// Writes every field, so a stale snapshot also overwrites values it never touched.
        /// </summary>
        public void SaveToConfig()
        {
            config.Set(key_AudioProfile, value_AudioProfile);
            config.Set(key_AudioHqProfile, value_AudioHqProfile);
            config.Set(key_VideoProfile, value_VideoProfile);
            config.Set(key_DesiredLicensedAudioProfile, value_DesiredLicensedAudioProfile);
            config.Set(key_DesiredLicensedAudioHqProfile, value_DesiredLicensedAudioHqProfile);
            config.Set(key_DesiredLicensedVideoProfile, value_DesiredLicensedVideoProfile);
            config.Set(key_FallbackAudioProfile, value_FallbackAudioProfile);
            config.Set(key_FallbackAudioHqProfile, value_FallbackAudioHqProfile);
            config.Set(key_FallbackVideoProfile, value_FallbackVideoProfile);
        }

        /// <summary>
        /// Setter-based, so live mode persists the reset at once and a snapshot waits for
        /// SaveToConfig.
        /// </summary>
        public void ResetToDefaults()
        {
            AudioProfile = "MP3_192";
            AudioHqProfile = "FLAC_44100";
            VideoProfile = "MP4_H264";
            DesiredLicensedAudioProfile = "";
            DesiredLicensedAudioHqProfile = "";
            DesiredLicensedVideoProfile = "";
            FallbackAudioProfile = "MP3_KEEP";
            FallbackAudioHqProfile = "WAV_KEEP";
            FallbackVideoProfile = "VIDEO_KEEP";
        }

        /// <summary>
        /// Stores the section part that SplitKey returns for the key, uppercased so IsKeyMine can
        /// compare without regard to case. A key that SplitKey cannot split adds nothing.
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
        /// A case-insensitive prefix match against registered sections; null or empty is never
        /// mine.
        /// </summary>
        public bool IsKeyMine(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }
            // Only the key needs uppercasing here, since every stored section is already
            // uppercase, so a lowercase spelling of a registered key still matches. The loop
            // returns at the first section that is a prefix, so the order of the set does not
            // change the result.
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
