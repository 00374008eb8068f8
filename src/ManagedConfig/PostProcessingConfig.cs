/*
 * Maps thirty-two post-processing settings onto USER.PostProcessing_Settings keys. They are an int
 * limit, fade switches each paired with int durations, track filters with int tolerances, and a
 * minimum length. RegisterConfigValues must run first: it registers each key with its default and
 * collects the uppercased sections that IsKeyMine matches. Booleans are read with Is and integers
 * with GetInt, both from the store taken in the constructor. The static Instance reads on every
 * get and writes on every set, while other instances are snapshots loaded once, changed in memory
 * and written back whole by SaveToConfig.
 */
using System;
using System.Collections.Generic;
using BelsaTra.BaseServicesNet;

namespace ManagedConfig
{
    /// <summary>
    /// Typed view over the USER.PostProcessing_Settings keys: download limit, fading and the filters
    /// that decide which recorded tracks are kept; live through Instance or a loaded snapshot
    /// otherwise. Times are milliseconds, MinSongLength is seconds.
    /// </summary>
    public class PostProcessingConfig
    {
        /// <summary>
        /// Taken from Config.Instance in the constructor. The properties, LoadFromConfig and
        /// SaveToConfig use it, whereas RegisterConfigValues sends its defaults to Config.Instance
        /// directly.
        /// </summary>
        private IConfig config;
        /// <summary>
        /// Set once by the constructor. The static constructor passes true, and any construction
        /// without an argument gets false and becomes a snapshot.
        /// </summary>
        private bool onlineMode;

        public const string key_MaxDownloadLimit = "USER.PostProcessing_Settings.MaxDownloadLimit";
        public const string key_FadeUserDefined = "USER.PostProcessing_Settings.FadeUserDefined";
        /// <summary>
        /// Each FadingOn* border setting is a boolean switch key followed by a Value key holding
        /// its duration. The switch and the duration are stored and read independently, so turning
        /// a switch off leaves its duration untouched.
        /// </summary>
        public const string key_FadingOnCompleteTrackBordersBegin = "USER.PostProcessing_Settings.FadingOnCompleteTrackBordersBegin";
        public const string key_FadingOnCompleteTrackBordersBeginValue = "USER.PostProcessing_Settings.FadingOnCompleteTrackBordersBeginValue";
        public const string key_FadingOnCompleteTrackBordersEnd = "USER.PostProcessing_Settings.FadingOnCompleteTrackBordersEnd";
        public const string key_FadingOnCompleteTrackBordersEndValue = "USER.PostProcessing_Settings.FadingOnCompleteTrackBordersEndValue";
        public const string key_FadingOnIncompleteTrackBordersBegin = "USER.PostProcessing_Settings.FadingOnIncompleteTrackBordersBegin";
        public const string key_FadingOnIncompleteTrackBordersBeginValue = "USER.PostProcessing_Settings.FadingOnIncompleteTrackBordersBeginValue";
        public const string key_FadingOnIncompleteTrackBordersEnd = "USER.PostProcessing_Settings.FadingOnIncompleteTrackBordersEnd";
        public const string key_FadingOnIncompleteTrackBordersEndValue = "USER.PostProcessing_Settings.FadingOnIncompleteTrackBordersEndValue";
        public const string key_FadingOnUnknownTrackAtSilencePointsBegin = "USER.PostProcessing_Settings.FadingOnUnknownTrackAtSilencePointsBegin";
        public const string key_FadingOnUnknownTrackAtSilencePointsBeginValue = "USER.PostProcessing_Settings.FadingOnUnknownTrackAtSilencePointsBeginValue";
        public const string key_FadingOnUnknownTrackAtSilencePointsEnd = "USER.PostProcessing_Settings.FadingOnUnknownTrackAtSilencePointsEnd";
        public const string key_FadingOnUnknownTrackAtSilencePointsEndValue = "USER.PostProcessing_Settings.FadingOnUnknownTrackAtSilencePointsEndValue";
        /// <summary>
        /// Cut-quality fading uses a different layout: one switch per quality, followed by separate
        /// Begin and End duration keys ending in FadingMillisec rather than a single Value key.
        /// </summary>
        public const string key_FadePerfectCuts = "USER.PostProcessing_Settings.FadePerfectCuts";
        public const string key_PerfectCutsBeginFadingMillisec = "USER.PostProcessing_Settings.PerfectCutsBeginFadingMillisec";
        public const string key_PerfectCutsEndFadingMillisec = "USER.PostProcessing_Settings.PerfectCutsEndFadingMillisec";
        public const string key_FadeBadCuts = "USER.PostProcessing_Settings.FadeBadCuts";
        public const string key_BadCutsBeginFadingMillisec = "USER.PostProcessing_Settings.BadCutsBeginFadingMillisec";
        public const string key_BadCutsEndFadingMillisec = "USER.PostProcessing_Settings.BadCutsEndFadingMillisec";
        /// <summary>
        /// The track tolerances come as an Incomplete pair and a Perfect pair, each with a Begin
        /// limit and an End limit, plus the KeepIncompleteTracks switch that heads them.
        /// </summary>
        public const string key_KeepIncompleteTracks = "USER.PostProcessing_Settings.KeepIncompleteTracks";
        public const string key_IncompleteTracksMaxBeginMissingMillisec = "USER.PostProcessing_Settings.IncompleteTracksMaxBeginMissingMillisec";
        public const string key_IncompleteTracksMaxEndMissingMillisec = "USER.PostProcessing_Settings.IncompleteTracksMaxEndMissingMillisec";
        public const string key_PerfectTrackMaxBeginMissingMillisec = "USER.PostProcessing_Settings.PerfectTrackMaxBeginMissingMillisec";
        public const string key_PerfectTrackMaxEndMissingMillisec = "USER.PostProcessing_Settings.PerfectTrackMaxEndMissingMillisec";
        public const string key_KeepTracksWhichCouldOnlyRoughlyBeCut = "USER.PostProcessing_Settings.KeepTracksWhichCouldOnlyRoughlyBeCut";
        public const string key_FilterTheNewCopiesOfReviewed = "USER.PostProcessing_Settings.FilterTheNewCopiesOfReviewed";
        public const string key_FilterToAvoidArtists = "USER.PostProcessing_Settings.FilterToAvoidArtists";
        public const string key_SaveJingles = "USER.PostProcessing_Settings.SaveJingles";
        /// <summary>
        /// Unlike the durations above, MinSongLength carries no Millisec suffix. Its registered
        /// default is 60.
        /// </summary>
        public const string key_MinSongLength = "USER.PostProcessing_Settings.MinSongLength";
        public const string key_DontSaveUnknownTracks = "USER.PostProcessing_Settings.DontSaveUnknownTracks";
        public const string key_SaveDamagedTracks = "USER.PostProcessing_Settings.SaveDamagedTracks";

        /// <summary>
        /// One backing field per key: int for keys read with GetInt, bool for keys read with Is. In
        /// a snapshot they are the only copy until SaveToConfig, and in live mode each getter
        /// overwrites its field before returning.
        /// </summary>
        private int value_MaxDownloadLimit;
        private bool value_FadeUserDefined;
        private bool value_FadingOnCompleteTrackBordersBegin;
        private int value_FadingOnCompleteTrackBordersBeginValue;
        private bool value_FadingOnCompleteTrackBordersEnd;
        private int value_FadingOnCompleteTrackBordersEndValue;
        private bool value_FadingOnIncompleteTrackBordersBegin;
        private int value_FadingOnIncompleteTrackBordersBeginValue;
        private bool value_FadingOnIncompleteTrackBordersEnd;
        private int value_FadingOnIncompleteTrackBordersEndValue;
        private bool value_FadingOnUnknownTrackAtSilencePointsBegin;
        private int value_FadingOnUnknownTrackAtSilencePointsBeginValue;
        private bool value_FadingOnUnknownTrackAtSilencePointsEnd;
        private int value_FadingOnUnknownTrackAtSilencePointsEndValue;
        private bool value_FadePerfectCuts;
        private int value_PerfectCutsBeginFadingMillisec;
        private int value_PerfectCutsEndFadingMillisec;
        private bool value_FadeBadCuts;
        private int value_BadCutsBeginFadingMillisec;
        private int value_BadCutsEndFadingMillisec;
        private bool value_KeepIncompleteTracks;
        private int value_IncompleteTracksMaxBeginMissingMillisec;
        private int value_IncompleteTracksMaxEndMissingMillisec;
        private int value_PerfectTrackMaxBeginMissingMillisec;
        private int value_PerfectTrackMaxEndMissingMillisec;
        private bool value_KeepTracksWhichCouldOnlyRoughlyBeCut;
        private bool value_FilterTheNewCopiesOfReviewed;
        private bool value_FilterToAvoidArtists;
        private bool value_SaveJingles;
        private int value_MinSongLength;
        private bool value_DontSaveUnknownTracks;
        private bool value_SaveDamagedTracks;

        /// <summary>
        /// Runs before the first use of the type and builds the live instance without loading, so
        /// Instance is usable even before RegisterConfigValues has been called.
        /// </summary>
        static PostProcessingConfig()
        {
            Instance = new PostProcessingConfig(true);
        }

        /// <summary>
        /// Only the static constructor assigns this, and the private setter stops callers from
        /// swapping out the live instance.
        /// </summary>
        public static PostProcessingConfig Instance { get; private set; }

        /// <summary>
        /// Filled by AddMyKey during RegisterConfigValues, and until then IsKeyMine returns false
        /// for any key. Being a set, it collapses duplicate sections, so a second call to
        /// RegisterConfigValues adds no new entries.
        /// </summary>
        private HashSet<string> mySections = new HashSet<string>();

        /// <summary>
        /// Live mode (Instance) reads and writes the store on every access; a snapshot loads in
        /// the constructor, so it must follow RegisterConfigValues, and keeps changes until
        /// SaveToConfig.
        /// </summary>
        public PostProcessingConfig(bool onlineMode = false)
        {
            // A snapshot writes back through this same reference, so its SaveToConfig lands in the
            // store that the live Instance reads.
            config = Config.Instance;
            this.onlineMode = onlineMode;

            // Only snapshots load at construction, because live getters read each value from the
            // store at the moment they are asked.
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
            // MaxDownloadLimit defaults to 3. Each Register call is followed by AddMyKey for the
            // same key. A new key must also appear in LoadFromConfig, SaveToConfig and
            // ResetToDefaults with the same default, or a reset and a fresh registration will
            // disagree.
            Config.Instance.Register(key_MaxDownloadLimit, 3);
            AddMyKey(key_MaxDownloadLimit);
            // FadeUserDefined starts off. The complete-track border switches just below also start
            // off, with 1000 ms durations that take effect only once a switch is turned on.
            Config.Instance.Register(key_FadeUserDefined, false);
            AddMyKey(key_FadeUserDefined);
            Config.Instance.Register(key_FadingOnCompleteTrackBordersBegin, false);
            AddMyKey(key_FadingOnCompleteTrackBordersBegin);
            Config.Instance.Register(key_FadingOnCompleteTrackBordersBeginValue, 1000);
            AddMyKey(key_FadingOnCompleteTrackBordersBeginValue);
            Config.Instance.Register(key_FadingOnCompleteTrackBordersEnd, false);
            AddMyKey(key_FadingOnCompleteTrackBordersEnd);
            Config.Instance.Register(key_FadingOnCompleteTrackBordersEndValue, 1000);
            AddMyKey(key_FadingOnCompleteTrackBordersEndValue);
            // Incomplete-track borders default to on at both ends, with 2000 ms each, twice the
            // 1000 ms registered for complete-track and unknown-track borders.
            Config.Instance.Register(key_FadingOnIncompleteTrackBordersBegin, true);
            AddMyKey(key_FadingOnIncompleteTrackBordersBegin);
            Config.Instance.Register(key_FadingOnIncompleteTrackBordersBeginValue, 2000);
            AddMyKey(key_FadingOnIncompleteTrackBordersBeginValue);
            Config.Instance.Register(key_FadingOnIncompleteTrackBordersEnd, true);
            AddMyKey(key_FadingOnIncompleteTrackBordersEnd);
            Config.Instance.Register(key_FadingOnIncompleteTrackBordersEndValue, 2000);
            AddMyKey(key_FadingOnIncompleteTrackBordersEndValue);
            // Unknown-track silence-point switches default to on at both ends, with 1000 ms each.
            Config.Instance.Register(key_FadingOnUnknownTrackAtSilencePointsBegin, true);
            AddMyKey(key_FadingOnUnknownTrackAtSilencePointsBegin);
            Config.Instance.Register(key_FadingOnUnknownTrackAtSilencePointsBeginValue, 1000);
            AddMyKey(key_FadingOnUnknownTrackAtSilencePointsBeginValue);
            Config.Instance.Register(key_FadingOnUnknownTrackAtSilencePointsEnd, true);
            AddMyKey(key_FadingOnUnknownTrackAtSilencePointsEnd);
            Config.Instance.Register(key_FadingOnUnknownTrackAtSilencePointsEndValue, 1000);
            AddMyKey(key_FadingOnUnknownTrackAtSilencePointsEndValue);
            // Perfect cuts default to 20 ms at each end and bad cuts to 2000 ms, a hundredfold
            // difference that ResetToDefaults repeats exactly.
            Config.Instance.Register(key_FadePerfectCuts, true);
            AddMyKey(key_FadePerfectCuts);
            Config.Instance.Register(key_PerfectCutsBeginFadingMillisec, 20);
            AddMyKey(key_PerfectCutsBeginFadingMillisec);
            Config.Instance.Register(key_PerfectCutsEndFadingMillisec, 20);
            AddMyKey(key_PerfectCutsEndFadingMillisec);
            Config.Instance.Register(key_FadeBadCuts, true);
            AddMyKey(key_FadeBadCuts);
            Config.Instance.Register(key_BadCutsBeginFadingMillisec, 2000);
            AddMyKey(key_BadCutsBeginFadingMillisec);
            Config.Instance.Register(key_BadCutsEndFadingMillisec, 2000);
            AddMyKey(key_BadCutsEndFadingMillisec);
            // Incomplete tracks are kept by default, with a 10000 ms limit at each end. That is
            // ten times the 1000 ms perfect-track limit registered next.
            Config.Instance.Register(key_KeepIncompleteTracks, true);
            AddMyKey(key_KeepIncompleteTracks);
            Config.Instance.Register(key_IncompleteTracksMaxBeginMissingMillisec, 10000);
            AddMyKey(key_IncompleteTracksMaxBeginMissingMillisec);
            Config.Instance.Register(key_IncompleteTracksMaxEndMissingMillisec, 10000);
            AddMyKey(key_IncompleteTracksMaxEndMissingMillisec);
            Config.Instance.Register(key_PerfectTrackMaxBeginMissingMillisec, 1000);
            AddMyKey(key_PerfectTrackMaxBeginMissingMillisec);
            Config.Instance.Register(key_PerfectTrackMaxEndMissingMillisec, 1000);
            AddMyKey(key_PerfectTrackMaxEndMissingMillisec);
            // The keeping and filtering switches, KeepTracksWhichCouldOnlyRoughlyBeCut,
            // FilterTheNewCopiesOfReviewed and FilterToAvoidArtists, all default to true.
            Config.Instance.Register(key_KeepTracksWhichCouldOnlyRoughlyBeCut, true);
            AddMyKey(key_KeepTracksWhichCouldOnlyRoughlyBeCut);
            Config.Instance.Register(key_FilterTheNewCopiesOfReviewed, true);
            AddMyKey(key_FilterTheNewCopiesOfReviewed);
            Config.Instance.Register(key_FilterToAvoidArtists, true);
            AddMyKey(key_FilterToAvoidArtists);
            // The remaining defaults: SaveJingles, DontSaveUnknownTracks and SaveDamagedTracks
            // off, and MinSongLength 60.
            Config.Instance.Register(key_SaveJingles, false);
            AddMyKey(key_SaveJingles);
            Config.Instance.Register(key_MinSongLength, 60);
            AddMyKey(key_MinSongLength);
            Config.Instance.Register(key_DontSaveUnknownTracks, false);
            AddMyKey(key_DontSaveUnknownTracks);
            Config.Instance.Register(key_SaveDamagedTracks, false);
            AddMyKey(key_SaveDamagedTracks);
        }

        /// <summary>
        /// Number of downloads and post-processing jobs that may run at once.
        /// </summary>
        public int MaxDownloadLimit
        {
            // In live mode the getter rereads the key with GetInt into the field on every call, so
            // changes that reach the store by any other path show up at once. A snapshot returns
            // the value it loaded or was last given.
            get
            {
                if (onlineMode)
                {
                    value_MaxDownloadLimit = config.GetInt(key_MaxDownloadLimit);
                }
                return value_MaxDownloadLimit;
            }
            set
            {
                // The field is updated first in both modes, and only live mode forwards it to the
                // store. No range check is made, so zero or a negative limit is stored as given.
                value_MaxDownloadLimit = value;
                if (onlineMode)
                {
                    config.Set(key_MaxDownloadLimit, value_MaxDownloadLimit);
                }
            }
        }

        /// <summary>
        /// When set, the FadingOn* settings replace the fading by cut quality.
        /// </summary>
        public bool FadeUserDefined
        {
            get
            {
                if (onlineMode)
                {
                    // Boolean keys are read with Is instead of GetInt. Apart from that, the getter
                    // and setter follow the same live-or-snapshot pattern as the integer
                    // properties.
                    value_FadeUserDefined = config.Is(key_FadeUserDefined);
                }
                return value_FadeUserDefined;
            }
            set
            {
                value_FadeUserDefined = value;
                if (onlineMode)
                {
                    config.Set(key_FadeUserDefined, value_FadeUserDefined);
                }
            }
        }

        /// <summary>
        /// Begin-side switch for complete-track borders, registered as false. Its duration is kept
        /// separately in FadingOnCompleteTrackBordersBeginValue.
        /// </summary>
        public bool FadingOnCompleteTrackBordersBegin
        {
            get
            {
                if (onlineMode)
                {
                    value_FadingOnCompleteTrackBordersBegin = config.Is(key_FadingOnCompleteTrackBordersBegin);
                }
                return value_FadingOnCompleteTrackBordersBegin;
            }
            set
            {
                value_FadingOnCompleteTrackBordersBegin = value;
                if (onlineMode)
                {
                    config.Set(key_FadingOnCompleteTrackBordersBegin, value_FadingOnCompleteTrackBordersBegin);
                }
            }
        }

        /// <summary>
        /// Duration paired with the switch above, registered as 1000. It is stored even while the
        /// switch is off, so switching back on brings back the earlier duration.
        /// </summary>
        public int FadingOnCompleteTrackBordersBeginValue
        {
            get
            {
                if (onlineMode)
                {
                    value_FadingOnCompleteTrackBordersBeginValue = config.GetInt(key_FadingOnCompleteTrackBordersBeginValue);
                }
                return value_FadingOnCompleteTrackBordersBeginValue;
            }
            set
            {
                value_FadingOnCompleteTrackBordersBeginValue = value;
                if (onlineMode)
                {
                    config.Set(key_FadingOnCompleteTrackBordersBeginValue, value_FadingOnCompleteTrackBordersBeginValue);
                }
            }
        }

        /// <summary>
        /// End-side counterpart of FadingOnCompleteTrackBordersBegin, registered as false. The
        /// Begin and End pairs are independent, so one end can be switched on without the other.
        /// </summary>
        public bool FadingOnCompleteTrackBordersEnd
        {
            get
            {
                if (onlineMode)
                {
                    value_FadingOnCompleteTrackBordersEnd = config.Is(key_FadingOnCompleteTrackBordersEnd);
                }
                return value_FadingOnCompleteTrackBordersEnd;
            }
            set
            {
                value_FadingOnCompleteTrackBordersEnd = value;
                if (onlineMode)
                {
                    config.Set(key_FadingOnCompleteTrackBordersEnd, value_FadingOnCompleteTrackBordersEnd);
                }
            }
        }

        /// <summary>
        /// End duration for complete-track borders, registered as 1000, the same as the begin
        /// value.
        /// </summary>
        public int FadingOnCompleteTrackBordersEndValue
        {
            get
            {
                if (onlineMode)
                {
                    value_FadingOnCompleteTrackBordersEndValue = config.GetInt(key_FadingOnCompleteTrackBordersEndValue);
                }
                return value_FadingOnCompleteTrackBordersEndValue;
            }
            set
            {
                value_FadingOnCompleteTrackBordersEndValue = value;
                if (onlineMode)
                {
                    config.Set(key_FadingOnCompleteTrackBordersEndValue, value_FadingOnCompleteTrackBordersEndValue);
                }
            }
        }

        /// <summary>
        /// Begin-side switch for incomplete-track borders, registered as true, the opposite of the
        /// complete-track switches.
        /// </summary>
        public bool FadingOnIncompleteTrackBordersBegin
        {
            get
            {
                if (onlineMode)
                {
                    value_FadingOnIncompleteTrackBordersBegin = config.Is(key_FadingOnIncompleteTrackBordersBegin);
                }
                return value_FadingOnIncompleteTrackBordersBegin;
            }
            set
            {
                value_FadingOnIncompleteTrackBordersBegin = value;
                if (onlineMode)
                {
                    config.Set(key_FadingOnIncompleteTrackBordersBegin, value_FadingOnIncompleteTrackBordersBegin);
                }
            }
        }

        /// <summary>
        /// Begin duration for incomplete-track borders, registered as 2000.
        /// </summary>
        public int FadingOnIncompleteTrackBordersBeginValue
        {
            get
            {
                if (onlineMode)
                {
                    value_FadingOnIncompleteTrackBordersBeginValue = config.GetInt(key_FadingOnIncompleteTrackBordersBeginValue);
                }
                return value_FadingOnIncompleteTrackBordersBeginValue;
            }
            set
            {
                value_FadingOnIncompleteTrackBordersBeginValue = value;
                if (onlineMode)
                {
                    config.Set(key_FadingOnIncompleteTrackBordersBeginValue, value_FadingOnIncompleteTrackBordersBeginValue);
                }
            }
        }

        /// <summary>
        /// End-side switch for incomplete-track borders, registered as true.
        /// </summary>
        public bool FadingOnIncompleteTrackBordersEnd
        {
            get
            {
                if (onlineMode)
                {
                    value_FadingOnIncompleteTrackBordersEnd = config.Is(key_FadingOnIncompleteTrackBordersEnd);
                }
                return value_FadingOnIncompleteTrackBordersEnd;
            }
            set
            {
                value_FadingOnIncompleteTrackBordersEnd = value;
                if (onlineMode)
                {
                    config.Set(key_FadingOnIncompleteTrackBordersEnd, value_FadingOnIncompleteTrackBordersEnd);
                }
            }
        }

        /// <summary>
        /// End duration for incomplete-track borders, registered as 2000, matching the begin value.
        /// </summary>
        public int FadingOnIncompleteTrackBordersEndValue
        {
            get
            {
                if (onlineMode)
                {
                    value_FadingOnIncompleteTrackBordersEndValue = config.GetInt(key_FadingOnIncompleteTrackBordersEndValue);
                }
                return value_FadingOnIncompleteTrackBordersEndValue;
            }
            set
            {
                value_FadingOnIncompleteTrackBordersEndValue = value;
                if (onlineMode)
                {
                    config.Set(key_FadingOnIncompleteTrackBordersEndValue, value_FadingOnIncompleteTrackBordersEndValue);
                }
            }
        }

        /// <summary>
        /// Begin-side switch for unknown tracks at silence points, registered as true.
        /// </summary>
        public bool FadingOnUnknownTrackAtSilencePointsBegin
        {
            get
            {
                if (onlineMode)
                {
                    value_FadingOnUnknownTrackAtSilencePointsBegin = config.Is(key_FadingOnUnknownTrackAtSilencePointsBegin);
                }
                return value_FadingOnUnknownTrackAtSilencePointsBegin;
            }
            set
            {
                value_FadingOnUnknownTrackAtSilencePointsBegin = value;
                if (onlineMode)
                {
                    config.Set(key_FadingOnUnknownTrackAtSilencePointsBegin, value_FadingOnUnknownTrackAtSilencePointsBegin);
                }
            }
        }

        /// <summary>
        /// Begin duration for the unknown-track case, registered as 1000, the same figure as the
        /// complete-track durations.
        /// </summary>
        public int FadingOnUnknownTrackAtSilencePointsBeginValue
        {
            get
            {
                if (onlineMode)
                {
                    value_FadingOnUnknownTrackAtSilencePointsBeginValue = config.GetInt(key_FadingOnUnknownTrackAtSilencePointsBeginValue);
                }
                return value_FadingOnUnknownTrackAtSilencePointsBeginValue;
            }
            set
            {
                value_FadingOnUnknownTrackAtSilencePointsBeginValue = value;
                if (onlineMode)
                {
                    config.Set(key_FadingOnUnknownTrackAtSilencePointsBeginValue, value_FadingOnUnknownTrackAtSilencePointsBeginValue);
                }
            }
        }

        /// <summary>
        /// End-side switch for unknown tracks at silence points, registered as true.
        /// </summary>
        public bool FadingOnUnknownTrackAtSilencePointsEnd
        {
            get
            {
                if (onlineMode)
                {
                    value_FadingOnUnknownTrackAtSilencePointsEnd = config.Is(key_FadingOnUnknownTrackAtSilencePointsEnd);
                }
                return value_FadingOnUnknownTrackAtSilencePointsEnd;
            }
            set
            {
                value_FadingOnUnknownTrackAtSilencePointsEnd = value;
                if (onlineMode)
                {
                    config.Set(key_FadingOnUnknownTrackAtSilencePointsEnd, value_FadingOnUnknownTrackAtSilencePointsEnd);
                }
            }
        }

        /// <summary>
        /// End duration for the unknown-track case, registered as 1000.
        /// </summary>
        public int FadingOnUnknownTrackAtSilencePointsEndValue
        {
            get
            {
                if (onlineMode)
                {
                    value_FadingOnUnknownTrackAtSilencePointsEndValue = config.GetInt(key_FadingOnUnknownTrackAtSilencePointsEndValue);
                }
                return value_FadingOnUnknownTrackAtSilencePointsEndValue;
            }
            set
            {
                value_FadingOnUnknownTrackAtSilencePointsEndValue = value;
                if (onlineMode)
                {
                    config.Set(key_FadingOnUnknownTrackAtSilencePointsEndValue, value_FadingOnUnknownTrackAtSilencePointsEndValue);
                }
            }
        }

        /// <summary>
        /// Switch for perfect cuts, registered as true. Its two durations follow as
        /// PerfectCutsBeginFadingMillisec and PerfectCutsEndFadingMillisec.
        /// </summary>
        public bool FadePerfectCuts
        {
            get
            {
                if (onlineMode)
                {
                    value_FadePerfectCuts = config.Is(key_FadePerfectCuts);
                }
                return value_FadePerfectCuts;
            }
            set
            {
                value_FadePerfectCuts = value;
                if (onlineMode)
                {
                    config.Set(key_FadePerfectCuts, value_FadePerfectCuts);
                }
            }
        }

        /// <summary>
        /// Registered as 20, the smallest duration default in this type.
        /// </summary>
        public int PerfectCutsBeginFadingMillisec
        {
            get
            {
                if (onlineMode)
                {
                    value_PerfectCutsBeginFadingMillisec = config.GetInt(key_PerfectCutsBeginFadingMillisec);
                }
                return value_PerfectCutsBeginFadingMillisec;
            }
            set
            {
                value_PerfectCutsBeginFadingMillisec = value;
                if (onlineMode)
                {
                    config.Set(key_PerfectCutsBeginFadingMillisec, value_PerfectCutsBeginFadingMillisec);
                }
            }
        }

        /// <summary>
        /// End duration for perfect cuts, registered as 20, like the begin value.
        /// </summary>
        public int PerfectCutsEndFadingMillisec
        {
            get
            {
                if (onlineMode)
                {
                    value_PerfectCutsEndFadingMillisec = config.GetInt(key_PerfectCutsEndFadingMillisec);
                }
                return value_PerfectCutsEndFadingMillisec;
            }
            set
            {
                value_PerfectCutsEndFadingMillisec = value;
                if (onlineMode)
                {
                    config.Set(key_PerfectCutsEndFadingMillisec, value_PerfectCutsEndFadingMillisec);
                }
            }
        }

        /// <summary>
        /// Switch for bad cuts, registered as true, with its own Begin and End durations below.
        /// </summary>
        public bool FadeBadCuts
        {
            get
            {
                if (onlineMode)
                {
                    value_FadeBadCuts = config.Is(key_FadeBadCuts);
                }
                return value_FadeBadCuts;
            }
            set
            {
                value_FadeBadCuts = value;
                if (onlineMode)
                {
                    config.Set(key_FadeBadCuts, value_FadeBadCuts);
                }
            }
        }

        /// <summary>
        /// Registered as 2000, a hundred times the 20 used for perfect cuts.
        /// </summary>
        public int BadCutsBeginFadingMillisec
        {
            get
            {
                if (onlineMode)
                {
                    value_BadCutsBeginFadingMillisec = config.GetInt(key_BadCutsBeginFadingMillisec);
                }
                return value_BadCutsBeginFadingMillisec;
            }
            set
            {
                value_BadCutsBeginFadingMillisec = value;
                if (onlineMode)
                {
                    config.Set(key_BadCutsBeginFadingMillisec, value_BadCutsBeginFadingMillisec);
                }
            }
        }

        /// <summary>
        /// End duration for bad cuts, registered as 2000.
        /// </summary>
        public int BadCutsEndFadingMillisec
        {
            get
            {
                if (onlineMode)
                {
                    value_BadCutsEndFadingMillisec = config.GetInt(key_BadCutsEndFadingMillisec);
                }
                return value_BadCutsEndFadingMillisec;
            }
            set
            {
                value_BadCutsEndFadingMillisec = value;
                if (onlineMode)
                {
                    config.Set(key_BadCutsEndFadingMillisec, value_BadCutsEndFadingMillisec);
                }
            }
        }

        /// <summary>
        /// Keeps tracks that miss at most IncompleteTracksMax*MissingMillisec at their borders;
        /// otherwise only the PerfectTrackMax* tolerance applies.
        /// </summary>
        public bool KeepIncompleteTracks
        {
            get
            {
                if (onlineMode)
                {
                    // Like the other boolean getters, a live read goes through Is each time. The
                    // tolerance values below are stored whether this switch is on or off.
                    value_KeepIncompleteTracks = config.Is(key_KeepIncompleteTracks);
                }
                return value_KeepIncompleteTracks;
            }
            set
            {
                value_KeepIncompleteTracks = value;
                if (onlineMode)
                {
                    config.Set(key_KeepIncompleteTracks, value_KeepIncompleteTracks);
                }
            }
        }

        /// <summary>
        /// Begin limit for incomplete tracks, registered as 10000.
        /// </summary>
        public int IncompleteTracksMaxBeginMissingMillisec
        {
            get
            {
                if (onlineMode)
                {
                    value_IncompleteTracksMaxBeginMissingMillisec = config.GetInt(key_IncompleteTracksMaxBeginMissingMillisec);
                }
                return value_IncompleteTracksMaxBeginMissingMillisec;
            }
            set
            {
                value_IncompleteTracksMaxBeginMissingMillisec = value;
                if (onlineMode)
                {
                    config.Set(key_IncompleteTracksMaxBeginMissingMillisec, value_IncompleteTracksMaxBeginMissingMillisec);
                }
            }
        }

        /// <summary>
        /// End limit for incomplete tracks, registered as 10000.
        /// </summary>
        public int IncompleteTracksMaxEndMissingMillisec
        {
            get
            {
                if (onlineMode)
                {
                    value_IncompleteTracksMaxEndMissingMillisec = config.GetInt(key_IncompleteTracksMaxEndMissingMillisec);
                }
                return value_IncompleteTracksMaxEndMissingMillisec;
            }
            set
            {
                value_IncompleteTracksMaxEndMissingMillisec = value;
                if (onlineMode)
                {
                    config.Set(key_IncompleteTracksMaxEndMissingMillisec, value_IncompleteTracksMaxEndMissingMillisec);
                }
            }
        }

        /// <summary>
        /// Perfect-track begin limit, registered as 1000. Nothing here ties it to the
        /// incomplete-track limits, so either pair can be set to any relation to the other.
        /// </summary>
        public int PerfectTrackMaxBeginMissingMillisec
        {
            get
            {
                if (onlineMode)
                {
                    value_PerfectTrackMaxBeginMissingMillisec = config.GetInt(key_PerfectTrackMaxBeginMissingMillisec);
                }
                return value_PerfectTrackMaxBeginMissingMillisec;
            }
            set
            {
                value_PerfectTrackMaxBeginMissingMillisec = value;
                if (onlineMode)
                {
                    config.Set(key_PerfectTrackMaxBeginMissingMillisec, value_PerfectTrackMaxBeginMissingMillisec);
                }
            }
        }

        /// <summary>
        /// Perfect-track end limit, registered as 1000.
        /// </summary>
        public int PerfectTrackMaxEndMissingMillisec
        {
            get
            {
                if (onlineMode)
                {
                    value_PerfectTrackMaxEndMissingMillisec = config.GetInt(key_PerfectTrackMaxEndMissingMillisec);
                }
                return value_PerfectTrackMaxEndMissingMillisec;
            }
            set
            {
                value_PerfectTrackMaxEndMissingMillisec = value;
                if (onlineMode)
                {
                    config.Set(key_PerfectTrackMaxEndMissingMillisec, value_PerfectTrackMaxEndMissingMillisec);
                }
            }
        }

        /// <summary>
        /// Registered as true and stored independently of the tolerance values above.
        /// </summary>
        public bool KeepTracksWhichCouldOnlyRoughlyBeCut
        {
            get
            {
                if (onlineMode)
                {
                    value_KeepTracksWhichCouldOnlyRoughlyBeCut = config.Is(key_KeepTracksWhichCouldOnlyRoughlyBeCut);
                }
                return value_KeepTracksWhichCouldOnlyRoughlyBeCut;
            }
            set
            {
                value_KeepTracksWhichCouldOnlyRoughlyBeCut = value;
                if (onlineMode)
                {
                    config.Set(key_KeepTracksWhichCouldOnlyRoughlyBeCut, value_KeepTracksWhichCouldOnlyRoughlyBeCut);
                }
            }
        }

        /// <summary>
        /// Registered as true. It is read with Is and written as a bool, like every switch in this
        /// type.
        /// </summary>
        public bool FilterTheNewCopiesOfReviewed
        {
            get
            {
                if (onlineMode)
                {
                    value_FilterTheNewCopiesOfReviewed = config.Is(key_FilterTheNewCopiesOfReviewed);
                }
                return value_FilterTheNewCopiesOfReviewed;
            }
            set
            {
                value_FilterTheNewCopiesOfReviewed = value;
                if (onlineMode)
                {
                    config.Set(key_FilterTheNewCopiesOfReviewed, value_FilterTheNewCopiesOfReviewed);
                }
            }
        }

        /// <summary>
        /// Registered as true.
        /// </summary>
        public bool FilterToAvoidArtists
        {
            get
            {
                if (onlineMode)
                {
                    value_FilterToAvoidArtists = config.Is(key_FilterToAvoidArtists);
                }
                return value_FilterToAvoidArtists;
            }
            set
            {
                value_FilterToAvoidArtists = value;
                if (onlineMode)
                {
                    config.Set(key_FilterToAvoidArtists, value_FilterToAvoidArtists);
                }
            }
        }

        /// <summary>
        /// When false, recorded tracks shorter than MinSongLength seconds are dropped.
        /// </summary>
        public bool SaveJingles
        {
            get
            {
                if (onlineMode)
                {
                    // Registered as false. It is read and written independently of MinSongLength,
                    // so changing one never changes the other.
                    value_SaveJingles = config.Is(key_SaveJingles);
                }
                return value_SaveJingles;
            }
            set
            {
                value_SaveJingles = value;
                if (onlineMode)
                {
                    config.Set(key_SaveJingles, value_SaveJingles);
                }
            }
        }

        /// <summary>
        /// Registered as 60. The setter makes no range check in either mode, so zero or negative
        /// values are stored as given.
        /// </summary>
        public int MinSongLength
        {
            get
            {
                if (onlineMode)
                {
                    value_MinSongLength = config.GetInt(key_MinSongLength);
                }
                return value_MinSongLength;
            }
            set
            {
                value_MinSongLength = value;
                if (onlineMode)
                {
                    config.Set(key_MinSongLength, value_MinSongLength);
                }
            }
        }

        /// <summary>
        /// Registered as false.
        /// </summary>
        public bool DontSaveUnknownTracks
        {
            get
            {
                if (onlineMode)
                {
                    value_DontSaveUnknownTracks = config.Is(key_DontSaveUnknownTracks);
                }
                return value_DontSaveUnknownTracks;
            }
            set
            {
                value_DontSaveUnknownTracks = value;
                if (onlineMode)
                {
                    config.Set(key_DontSaveUnknownTracks, value_DontSaveUnknownTracks);
                }
            }
        }

        /// <summary>
        /// Registered as false.
        /// </summary>
        public bool SaveDamagedTracks
        {
            get
            {
                if (onlineMode)
                {
                    value_SaveDamagedTracks = config.Is(key_SaveDamagedTracks);
                }
                return value_SaveDamagedTracks;
            }
            set
            {
                value_SaveDamagedTracks = value;
                if (onlineMode)
                {
                    config.Set(key_SaveDamagedTracks, value_SaveDamagedTracks);
                }
            }
        }

        /// <summary>
        /// Reads all thirty-two keys once for a snapshot, integers with GetInt and booleans with
        /// Is. The snapshot keeps these values even if the store changes afterwards.
        /// </summary>
        private void LoadFromConfig()
        {
            value_MaxDownloadLimit = config.GetInt(key_MaxDownloadLimit);
            value_FadeUserDefined = config.Is(key_FadeUserDefined);
            value_FadingOnCompleteTrackBordersBegin = config.Is(key_FadingOnCompleteTrackBordersBegin);
            value_FadingOnCompleteTrackBordersBeginValue = config.GetInt(key_FadingOnCompleteTrackBordersBeginValue);
            value_FadingOnCompleteTrackBordersEnd = config.Is(key_FadingOnCompleteTrackBordersEnd);
            value_FadingOnCompleteTrackBordersEndValue = config.GetInt(key_FadingOnCompleteTrackBordersEndValue);
            value_FadingOnIncompleteTrackBordersBegin = config.Is(key_FadingOnIncompleteTrackBordersBegin);
            value_FadingOnIncompleteTrackBordersBeginValue = config.GetInt(key_FadingOnIncompleteTrackBordersBeginValue);
            value_FadingOnIncompleteTrackBordersEnd = config.Is(key_FadingOnIncompleteTrackBordersEnd);
            value_FadingOnIncompleteTrackBordersEndValue = config.GetInt(key_FadingOnIncompleteTrackBordersEndValue);
            value_FadingOnUnknownTrackAtSilencePointsBegin = config.Is(key_FadingOnUnknownTrackAtSilencePointsBegin);
            value_FadingOnUnknownTrackAtSilencePointsBeginValue = config.GetInt(key_FadingOnUnknownTrackAtSilencePointsBeginValue);
            value_FadingOnUnknownTrackAtSilencePointsEnd = config.Is(key_FadingOnUnknownTrackAtSilencePointsEnd);
            value_FadingOnUnknownTrackAtSilencePointsEndValue = config.GetInt(key_FadingOnUnknownTrackAtSilencePointsEndValue);
            value_FadePerfectCuts = config.Is(key_FadePerfectCuts);
            value_PerfectCutsBeginFadingMillisec = config.GetInt(key_PerfectCutsBeginFadingMillisec);
            value_PerfectCutsEndFadingMillisec = config.GetInt(key_PerfectCutsEndFadingMillisec);
            value_FadeBadCuts = config.Is(key_FadeBadCuts);
            value_BadCutsBeginFadingMillisec = config.GetInt(key_BadCutsBeginFadingMillisec);
            value_BadCutsEndFadingMillisec = config.GetInt(key_BadCutsEndFadingMillisec);
            value_KeepIncompleteTracks = config.Is(key_KeepIncompleteTracks);
            value_IncompleteTracksMaxBeginMissingMillisec = config.GetInt(key_IncompleteTracksMaxBeginMissingMillisec);
            value_IncompleteTracksMaxEndMissingMillisec = config.GetInt(key_IncompleteTracksMaxEndMissingMillisec);
            value_PerfectTrackMaxBeginMissingMillisec = config.GetInt(key_PerfectTrackMaxBeginMissingMillisec);
            value_PerfectTrackMaxEndMissingMillisec = config.GetInt(key_PerfectTrackMaxEndMissingMillisec);
            value_KeepTracksWhichCouldOnlyRoughlyBeCut = config.Is(key_KeepTracksWhichCouldOnlyRoughlyBeCut);
            value_FilterTheNewCopiesOfReviewed = config.Is(key_FilterTheNewCopiesOfReviewed);
            value_FilterToAvoidArtists = config.Is(key_FilterToAvoidArtists);
            value_SaveJingles = config.Is(key_SaveJingles);
            value_MinSongLength = config.GetInt(key_MinSongLength);
            value_DontSaveUnknownTracks = config.Is(key_DontSaveUnknownTracks);
            value_SaveDamagedTracks = config.Is(key_SaveDamagedTracks);
        }

        /// <summary>
        /// Writes every field, so a stale snapshot also overwrites values it never touched.
        /// </summary>
        public void SaveToConfig()
        {
            // Each value is passed to Set as its own int or bool type, matching the GetInt or Is
            // that later reads the key back.
            config.Set(key_MaxDownloadLimit, value_MaxDownloadLimit);
            config.Set(key_FadeUserDefined, value_FadeUserDefined);
            config.Set(key_FadingOnCompleteTrackBordersBegin, value_FadingOnCompleteTrackBordersBegin);
            config.Set(key_FadingOnCompleteTrackBordersBeginValue, value_FadingOnCompleteTrackBordersBeginValue);
            config.Set(key_FadingOnCompleteTrackBordersEnd, value_FadingOnCompleteTrackBordersEnd);
            config.Set(key_FadingOnCompleteTrackBordersEndValue, value_FadingOnCompleteTrackBordersEndValue);
            config.Set(key_FadingOnIncompleteTrackBordersBegin, value_FadingOnIncompleteTrackBordersBegin);
            config.Set(key_FadingOnIncompleteTrackBordersBeginValue, value_FadingOnIncompleteTrackBordersBeginValue);
            config.Set(key_FadingOnIncompleteTrackBordersEnd, value_FadingOnIncompleteTrackBordersEnd);
            config.Set(key_FadingOnIncompleteTrackBordersEndValue, value_FadingOnIncompleteTrackBordersEndValue);
            config.Set(key_FadingOnUnknownTrackAtSilencePointsBegin, value_FadingOnUnknownTrackAtSilencePointsBegin);
            config.Set(key_FadingOnUnknownTrackAtSilencePointsBeginValue, value_FadingOnUnknownTrackAtSilencePointsBeginValue);
            config.Set(key_FadingOnUnknownTrackAtSilencePointsEnd, value_FadingOnUnknownTrackAtSilencePointsEnd);
            config.Set(key_FadingOnUnknownTrackAtSilencePointsEndValue, value_FadingOnUnknownTrackAtSilencePointsEndValue);
            config.Set(key_FadePerfectCuts, value_FadePerfectCuts);
            config.Set(key_PerfectCutsBeginFadingMillisec, value_PerfectCutsBeginFadingMillisec);
            config.Set(key_PerfectCutsEndFadingMillisec, value_PerfectCutsEndFadingMillisec);
            config.Set(key_FadeBadCuts, value_FadeBadCuts);
            config.Set(key_BadCutsBeginFadingMillisec, value_BadCutsBeginFadingMillisec);
            config.Set(key_BadCutsEndFadingMillisec, value_BadCutsEndFadingMillisec);
            config.Set(key_KeepIncompleteTracks, value_KeepIncompleteTracks);
            config.Set(key_IncompleteTracksMaxBeginMissingMillisec, value_IncompleteTracksMaxBeginMissingMillisec);
            config.Set(key_IncompleteTracksMaxEndMissingMillisec, value_IncompleteTracksMaxEndMissingMillisec);
            config.Set(key_PerfectTrackMaxBeginMissingMillisec, value_PerfectTrackMaxBeginMissingMillisec);
            config.Set(key_PerfectTrackMaxEndMissingMillisec, value_PerfectTrackMaxEndMissingMillisec);
            config.Set(key_KeepTracksWhichCouldOnlyRoughlyBeCut, value_KeepTracksWhichCouldOnlyRoughlyBeCut);
            config.Set(key_FilterTheNewCopiesOfReviewed, value_FilterTheNewCopiesOfReviewed);
            config.Set(key_FilterToAvoidArtists, value_FilterToAvoidArtists);
            config.Set(key_SaveJingles, value_SaveJingles);
            config.Set(key_MinSongLength, value_MinSongLength);
            config.Set(key_DontSaveUnknownTracks, value_DontSaveUnknownTracks);
            config.Set(key_SaveDamagedTracks, value_SaveDamagedTracks);
        }

        /// <summary>
        /// Setter-based, so live mode persists the reset at once and a snapshot waits for
        /// SaveToConfig.
        /// </summary>
        public void ResetToDefaults()
        {
            // Uses the same values as RegisterConfigValues. Because each line goes through a
            // setter, on the live Instance each line is a separate store write, so readers may
            // briefly see a mix of old and new values.
            MaxDownloadLimit = 3;
            FadeUserDefined = false;
            FadingOnCompleteTrackBordersBegin = false;
            FadingOnCompleteTrackBordersBeginValue = 1000;
            FadingOnCompleteTrackBordersEnd = false;
            FadingOnCompleteTrackBordersEndValue = 1000;
            FadingOnIncompleteTrackBordersBegin = true;
            FadingOnIncompleteTrackBordersBeginValue = 2000;
            FadingOnIncompleteTrackBordersEnd = true;
            FadingOnIncompleteTrackBordersEndValue = 2000;
            FadingOnUnknownTrackAtSilencePointsBegin = true;
            FadingOnUnknownTrackAtSilencePointsBeginValue = 1000;
            FadingOnUnknownTrackAtSilencePointsEnd = true;
            FadingOnUnknownTrackAtSilencePointsEndValue = 1000;
            FadePerfectCuts = true;
            PerfectCutsBeginFadingMillisec = 20;
            PerfectCutsEndFadingMillisec = 20;
            FadeBadCuts = true;
            BadCutsBeginFadingMillisec = 2000;
            BadCutsEndFadingMillisec = 2000;
            KeepIncompleteTracks = true;
            IncompleteTracksMaxBeginMissingMillisec = 10000;
            IncompleteTracksMaxEndMissingMillisec = 10000;
            PerfectTrackMaxBeginMissingMillisec = 1000;
            PerfectTrackMaxEndMissingMillisec = 1000;
            KeepTracksWhichCouldOnlyRoughlyBeCut = true;
            FilterTheNewCopiesOfReviewed = true;
            FilterToAvoidArtists = true;
            SaveJingles = false;
            MinSongLength = 60;
            DontSaveUnknownTracks = false;
            SaveDamagedTracks = false;
        }

        /// <summary>
        /// Stores the uppercased section that SplitKey returns. A key SplitKey cannot split is
        /// skipped without error, and IsKeyMine will then not recognise it.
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
            // Uppercasing the incoming key lets it match the uppercased sections regardless of
            // case. Any key that begins with a stored section counts as mine, even one that was
            // never registered here.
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
