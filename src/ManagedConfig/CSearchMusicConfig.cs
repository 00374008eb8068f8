/*
 * Exposes the music search and record settings as typed properties over the shared Config store,
 * with one string key, one backing field and one property per setting. RegisterConfigValues
 * declares each key with its default and records the key's section, which IsKeyMine later matches
 * against incoming keys. Each instance works in one of two modes, fixed when it is constructed.
 * Online, every getter re-reads the store and every setter writes straight through. Offline,
 * LoadFromConfig takes a snapshot in the constructor and changes stay in the fields until
 * SaveToConfig copies them back. The static Instance is online, and an instance built with the
 * default argument is offline.
 */
using System;
using BelsaTra.BaseServicesNet;
using System.Collections.Generic;

namespace ManagedConfig {
    /// <summary>
    /// Defaults appear twice, in RegisterConfigValues and in ResetToDefaults. A new setting needs a
    /// key constant, a field, a property and a line in each of RegisterConfigValues,
    /// LoadFromConfig, SaveToConfig and ResetToDefaults.
    /// </summary>
    public class CSearchMusicConfig {
        /// <summary>
        /// Taken from Config.Instance at construction; every read and write except registration
        /// goes through this reference.
        /// </summary>
        private IConfig config;
        /// <summary>
        /// The constructor always assigns this and nothing changes it afterwards, so the
        /// initializer's false never survives construction.
        /// </summary>
        bool onlineMode = false;

        #region Keys
        //config files
        public const string key_MaxDownloadRetryCount      = "USER.MVR_Settings.MaxDownloadRetryCount";
        /// <summary>
        /// Each key string is used for registration, reads, writes and, through AddMyKey, for
        /// section ownership. Renaming one changes which stored value the setting is bound to.
        /// </summary>
        public const string key_MusicClipsTypeFilter       = "USER.MVR_Settings.MusicClipsTypeFilter";
        public const string key_IsDownloadConfDlgEnabled   = "USER.MVR_Settings.IsDownloadConfDlgEnabled";
		public const string key_IsRankedViewAutoplayEnabled= "USER.MVR_Settings.IsRankedViewAutoplayEnabled";
        public const string key_IsSearchVABVisible         = "USER.MVR_Settings.IsSearchVABVisible";
        public const string key_IsSearchVABInitialized     = "USER.MVR_Settings.IsSearchVABInitialized";
        public const string key_IsBestOnly                 = "USER.MVR_Settings.IsBestOnly";
        public const string key_IsHitOrder                 = "USER.MVR_Settings.IsHitOrder";
        public const string key_RecordChoice               = "USER.MVR_Settings.RecordChoice";
        public const string key_MinimumStarsRating         = "USER.MVR_Settings.MinimumStarsRating";
        public const string key_SearchSimilarTopHeight     = "USER.MVR_Settings.SearchSimilarTopHeight";
        public const string key_SearchSimilarBottomHeight  = "USER.MVR_Settings.SearchSimilarBottomHeight";
        public const string key_SearchListViewTopHeight    = "USER.MVR_Settings.SearchListViewTopHeight";
        public const string key_SearchListViewBottomHeight = "USER.MVR_Settings.SearchListViewBottomHeight";
        public const string key_SearchMusicZoomTopHeight   = "USER.MVR_Settings.SearchMusicZoomTopHeight";
        public const string key_SearchMusicZoomBottomHeight= "USER.MVR_Settings.SearchMusicZoomBottomHeight";
        public const string key_WishesSimilarTopHeight     = "USER.MVR_Settings.WishesSimilarTopHeight";
        public const string key_WishesSimilarBottomHeight  = "USER.MVR_Settings.WishesSimilarBottomHeight";
        public const string key_WishesListViewTopHeight    = "USER.MVR_Settings.WishesListViewTopHeight";
        public const string key_WishesListViewBottomHeight = "USER.MVR_Settings.WishesListViewBottomHeight";
        public const string key_WishesMusicZoomTopHeight   = "USER.MVR_Settings.WishesMusicZoomTopHeight";
        public const string key_WishesMusicZoomBottomHeight= "USER.MVR_Settings.WishesMusicZoomBottomHeight";
        /// <summary>
        /// The last four keys start with MACHINE. instead of USER.; AddMyKey records whatever
        /// primary part SplitKey returns for each, so the sections IsKeyMine accepts follow from
        /// both prefixes.
        /// </summary>
        public const string key_UserSearchAndRecordForumUrl= "MACHINE.MVR_Settings.UserSearchAndRecordForumUrl";
        public const string key_CacheServerUrl             = "MACHINE.MVR_Settings.CacheServerUrl";
        public const string key_IsCacheComNoCompressionForced= "MACHINE.MVR_Settings.IsCacheComNoCompressionForced";
        public const string key_MaxManualSearchDurationSec = "MACHINE.MVR_Settings.MaxManualSearchDurationSec";
        #endregion

        #region Values
        // [values] config files (keep key names synchronized with above declarations)
        int                         value_MaxDownloadRetryCount;
        /// <summary>
        /// These value_ fields hold one value per key, typed to match the accessor used for it:
        /// GetInt for int, Is for bool and GetString for string. Offline they are the snapshot plus
        /// any pending edits; online each getter refreshes its field before returning it.
        /// </summary>
        int                         value_MusicClipsTypeFilter;
        bool                        value_IsDownloadConfDlgEnabled;
		bool                        value_IsRankedViewAutoplayEnabled;
        bool                        value_IsSearchVABVisible;
        bool                        value_IsSearchVABInitialized;
        bool                        value_IsBestOnly;
        bool                        value_IsHitOrder;
        int                         value_RecordChoice;
        int                         value_MinimumStarsRating;
        string                      value_SearchSimilarTopHeight;
        string                      value_SearchSimilarBottomHeight;
        string                      value_SearchListViewTopHeight;
        string                      value_SearchListViewBottomHeight;
        string                      value_SearchMusicZoomTopHeight;
        string                      value_SearchMusicZoomBottomHeight;
        string                      value_WishesSimilarTopHeight;
        string                      value_WishesSimilarBottomHeight;
        string                      value_WishesListViewTopHeight;
        string                      value_WishesListViewBottomHeight;
        string                      value_WishesMusicZoomTopHeight;
        string                      value_WishesMusicZoomBottomHeight;
        string                      value_UserSearchAndRecordForumUrl;
        string                      value_CacheServerUrl;
        bool                        value_IsCacheComNoCompressionForced;
        int                         value_MaxManualSearchDurationSec;
        #endregion

        /// <summary>
        /// Runs once, before Instance is first used or any instance is created, and builds the
        /// shared instance in online mode, so that instance skips LoadFromConfig and never holds a
        /// snapshot.
        /// </summary>
        static CSearchMusicConfig() {
            Instance = new CSearchMusicConfig(true);
        }

        /// <summary>
        /// Assigned only in the static constructor; because it is online, every read through it
        /// returns the store's current value.
        /// </summary>
        public static CSearchMusicConfig Instance { get; private set; }

        /// <summary>
        /// Upper-cased section prefixes filled by AddMyKey. The set stays empty until
        /// RegisterConfigValues runs, so IsKeyMine returns false for every key before then, and a
        /// section shared by several keys is held once.
        /// </summary>
        HashSet<string> mySections = new HashSet<string>();
	    /// <summary>
	    /// The default argument makes the instance offline. It reads all values now and does not
	    /// see later changes in the store, and its setters touch only the fields. For example,
	    /// after new CSearchMusicConfig() and IsBestOnly = false, the stored value stays as it was
	    /// until SaveToConfig is called.
	    /// </summary>
	    public CSearchMusicConfig(bool onlineMode = false) {
		    this.config = Config.Instance;
			this.onlineMode = onlineMode;
            // Offline getters never read the store, so the snapshot must be taken here; online
            // getters read on demand, so loading is skipped.
            if (!onlineMode) LoadFromConfig();
	    }

        /// <summary>
        /// Declares all 26 keys with their defaults on Config.Instance and records each key's
        /// section for IsKeyMine. No constructor calls it, not even the one behind the static
        /// Instance, so the owner has to call it. Its defaults must match ResetToDefaults.
        /// </summary>
        public void RegisterConfigValues()
        {
            // Each Register is paired with AddMyKey for the same key. A key registered without
            // that second call would still be stored, but IsKeyMine would not recognise its
            // section through it.
            Config.Instance.Register(key_MaxDownloadRetryCount,      1);
            AddMyKey(key_MaxDownloadRetryCount);
            Config.Instance.Register(key_MusicClipsTypeFilter,       0);
            AddMyKey(key_MusicClipsTypeFilter);
            Config.Instance.Register(key_IsDownloadConfDlgEnabled,   true);
            AddMyKey(key_IsDownloadConfDlgEnabled);
            Config.Instance.Register(key_IsRankedViewAutoplayEnabled,false);
            AddMyKey(key_IsRankedViewAutoplayEnabled);
            Config.Instance.Register(key_IsSearchVABVisible,         false);
            AddMyKey(key_IsSearchVABVisible);
            Config.Instance.Register(key_IsSearchVABInitialized,     false);
            AddMyKey(key_IsSearchVABInitialized);
            Config.Instance.Register(key_IsBestOnly,                 true);
            AddMyKey(key_IsBestOnly);
            Config.Instance.Register(key_IsHitOrder,                 true);
            AddMyKey(key_IsHitOrder);
            Config.Instance.Register(key_RecordChoice,               0);
            AddMyKey(key_RecordChoice);
            Config.Instance.Register(key_MinimumStarsRating,         2);
            AddMyKey(key_MinimumStarsRating);
            // The twelve height settings are strings that default in pairs, "*" for each top and
            // "2*" for each bottom. They are kept as text and not parsed anywhere in this class.
            Config.Instance.Register(key_SearchSimilarTopHeight,     "*");
            AddMyKey(key_SearchSimilarTopHeight);
            Config.Instance.Register(key_SearchSimilarBottomHeight,  "2*");
            AddMyKey(key_SearchSimilarBottomHeight);
            Config.Instance.Register(key_SearchListViewTopHeight,    "*");
            AddMyKey(key_SearchListViewTopHeight);
            Config.Instance.Register(key_SearchListViewBottomHeight, "2*");
            AddMyKey(key_SearchListViewBottomHeight);
            Config.Instance.Register(key_SearchMusicZoomTopHeight,   "*");
            AddMyKey(key_SearchMusicZoomTopHeight);
            Config.Instance.Register(key_SearchMusicZoomBottomHeight,"2*");
            AddMyKey(key_SearchMusicZoomBottomHeight);
            Config.Instance.Register(key_WishesSimilarTopHeight,     "*");
            AddMyKey(key_WishesSimilarTopHeight);
            Config.Instance.Register(key_WishesSimilarBottomHeight,  "2*");
            AddMyKey(key_WishesSimilarBottomHeight);
            Config.Instance.Register(key_WishesListViewTopHeight,    "*");
            AddMyKey(key_WishesListViewTopHeight);
            Config.Instance.Register(key_WishesListViewBottomHeight, "2*");
            AddMyKey(key_WishesListViewBottomHeight);
            Config.Instance.Register(key_WishesMusicZoomTopHeight,   "*");
            AddMyKey(key_WishesMusicZoomTopHeight);
            Config.Instance.Register(key_WishesMusicZoomBottomHeight,"2*");
            AddMyKey(key_WishesMusicZoomBottomHeight);
            Config.Instance.Register(key_UserSearchAndRecordForumUrl,"http://forum.example/audioplugins");
            AddMyKey(key_UserSearchAndRecordForumUrl);
            Config.Instance.Register(key_CacheServerUrl,             "http://cache.example/vrcache/");
            AddMyKey(key_CacheServerUrl);
            Config.Instance.Register(key_IsCacheComNoCompressionForced,false);
            AddMyKey(key_IsCacheComNoCompressionForced);
            // Last registration; the 26 keys here appear in the same order in LoadFromConfig and
            // SaveToConfig.
            Config.Instance.Register(key_MaxManualSearchDurationSec, 240);
            AddMyKey(key_MaxManualSearchDurationSec);
        }

		/// <summary>
		/// Every property follows this pattern. Online, the getter reads the store, caches the
		/// result in the field and returns it, and the setter updates the field and writes through
		/// with config.Set. Offline, both touch only the field. No setter checks its value, so any
		/// int, bool or string, null included, is kept exactly as given.
		/// </summary>
		public int MaxDownloadRetryCount
		{
			get 
			{ 
				if(onlineMode)
				{ 
					// Because the field is refreshed on every online read, SaveToConfig on an
					// online instance writes back the values last read or set.
					value_MaxDownloadRetryCount = config.GetInt(key_MaxDownloadRetryCount); 
				} 
				return value_MaxDownloadRetryCount;
			}
			set 
			{ 
				value_MaxDownloadRetryCount = value; 
				// The field is assigned first, so offline the value is kept for SaveToConfig, and
				// online the same value also reaches the store at once.
				if(onlineMode) config.Set(key_MaxDownloadRetryCount, value_MaxDownloadRetryCount);
			}
		}
		public int MusicClipsTypeFilter
		{
			get 
			{ 
				if(onlineMode)
				{ 
					value_MusicClipsTypeFilter = config.GetInt(key_MusicClipsTypeFilter); 
				} 
				return value_MusicClipsTypeFilter;
			}
			set 
			{ 
				value_MusicClipsTypeFilter = value; 
				if(onlineMode) config.Set(key_MusicClipsTypeFilter, value_MusicClipsTypeFilter);
			}
		}
		/// <summary>
		/// Bool settings are read with config.Is; apart from that the pattern matches
		/// MaxDownloadRetryCount.
		/// </summary>
		public bool IsDownloadConfDlgEnabled
		{
			get 
			{ 
				if(onlineMode)
				{ 
					value_IsDownloadConfDlgEnabled = config.Is(key_IsDownloadConfDlgEnabled); 
				} 
				return value_IsDownloadConfDlgEnabled;
			}
			set 
			{ 
				value_IsDownloadConfDlgEnabled = value; 
				if(onlineMode) config.Set(key_IsDownloadConfDlgEnabled, value_IsDownloadConfDlgEnabled);
			}
		}
		public bool IsRankedViewAutoplayEnabled
		{
			get 
			{ 
				if(onlineMode)
				{ 
					value_IsRankedViewAutoplayEnabled = config.Is(key_IsRankedViewAutoplayEnabled); 
				} 
				return value_IsRankedViewAutoplayEnabled;
			}
			set 
			{ 
				value_IsRankedViewAutoplayEnabled = value; 
				if(onlineMode) config.Set(key_IsRankedViewAutoplayEnabled, value_IsRankedViewAutoplayEnabled);
			}
		}
		/// <summary>
		/// IsSearchVABVisible and IsSearchVABInitialized use separate keys that both default to
		/// false, so setting one leaves the other unchanged.
		/// </summary>
		public bool IsSearchVABVisible
		{
			get 
			{ 
				if(onlineMode)
				{ 
					value_IsSearchVABVisible = config.Is(key_IsSearchVABVisible); 
				} 
				return value_IsSearchVABVisible;
			}
			set 
			{ 
				value_IsSearchVABVisible = value; 
				if(onlineMode) config.Set(key_IsSearchVABVisible, value_IsSearchVABVisible);
			}
		}
		public bool IsSearchVABInitialized
		{
			get 
			{ 
				if(onlineMode)
				{ 
					value_IsSearchVABInitialized = config.Is(key_IsSearchVABInitialized); 
				} 
				return value_IsSearchVABInitialized;
			}
			set 
			{ 
				value_IsSearchVABInitialized = value; 
				if(onlineMode) config.Set(key_IsSearchVABInitialized, value_IsSearchVABInitialized);
			}
		}
		public bool IsBestOnly
		{
			get 
			{ 
				if(onlineMode)
				{ 
					value_IsBestOnly = config.Is(key_IsBestOnly); 
				} 
				return value_IsBestOnly;
			}
			set 
			{ 
				value_IsBestOnly = value; 
				if(onlineMode) config.Set(key_IsBestOnly, value_IsBestOnly);
			}
		}
		public bool IsHitOrder
		{
			get 
			{ 
				if(onlineMode)
				{ 
					value_IsHitOrder = config.Is(key_IsHitOrder); 
				} 
				return value_IsHitOrder;
			}
			set 
			{ 
				value_IsHitOrder = value; 
				if(onlineMode) config.Set(key_IsHitOrder, value_IsHitOrder);
			}
		}
		/// <summary>
		/// An int that defaults to 0; this class gives its values no meaning and passes them
		/// through unchanged.
		/// </summary>
		public int RecordChoice
		{
			get 
			{ 
				if(onlineMode)
				{ 
					value_RecordChoice = config.GetInt(key_RecordChoice); 
				} 
				return value_RecordChoice;
			}
			set 
			{ 
				value_RecordChoice = value; 
				if(onlineMode) config.Set(key_RecordChoice, value_RecordChoice);
			}
		}
		/// <summary>
		/// Registered and reset with 2; nothing here limits it to a rating range.
		/// </summary>
		public int MinimumStarsRating
		{
			get 
			{ 
				if(onlineMode)
				{ 
					value_MinimumStarsRating = config.GetInt(key_MinimumStarsRating); 
				} 
				return value_MinimumStarsRating;
			}
			set 
			{ 
				value_MinimumStarsRating = value; 
				if(onlineMode) config.Set(key_MinimumStarsRating, value_MinimumStarsRating);
			}
		}
		/// <summary>
		/// String settings are read with config.GetString. Search and Wishes each have Similar,
		/// ListView and MusicZoom pairs of top and bottom heights, twelve settings in all, each
		/// with its own key.
		/// </summary>
		public string SearchSimilarTopHeight
		{
			get 
			{ 
				if(onlineMode)
				{ 
					value_SearchSimilarTopHeight = config.GetString(key_SearchSimilarTopHeight); 
				} 
				return value_SearchSimilarTopHeight;
			}
			set 
			{ 
				value_SearchSimilarTopHeight = value; 
				if(onlineMode) config.Set(key_SearchSimilarTopHeight, value_SearchSimilarTopHeight);
			}
		}
		public string SearchSimilarBottomHeight
		{
			get 
			{ 
				if(onlineMode)
				{ 
					value_SearchSimilarBottomHeight = config.GetString(key_SearchSimilarBottomHeight); 
				} 
				return value_SearchSimilarBottomHeight;
			}
			set 
			{ 
				value_SearchSimilarBottomHeight = value; 
				if(onlineMode) config.Set(key_SearchSimilarBottomHeight, value_SearchSimilarBottomHeight);
			}
		}
		public string SearchListViewTopHeight
		{
			get 
			{ 
				if(onlineMode)
				{ 
					value_SearchListViewTopHeight = config.GetString(key_SearchListViewTopHeight); 
				} 
				return value_SearchListViewTopHeight;
			}
			set 
			{ 
				value_SearchListViewTopHeight = value; 
				if(onlineMode) config.Set(key_SearchListViewTopHeight, value_SearchListViewTopHeight);
			}
		}
		public string SearchListViewBottomHeight
		{
			get 
			{ 
				if(onlineMode)
				{ 
					value_SearchListViewBottomHeight = config.GetString(key_SearchListViewBottomHeight); 
				} 
				return value_SearchListViewBottomHeight;
			}
			set 
			{ 
				value_SearchListViewBottomHeight = value; 
				if(onlineMode) config.Set(key_SearchListViewBottomHeight, value_SearchListViewBottomHeight);
			}
		}
		public string SearchMusicZoomTopHeight
		{
			get 
			{ 
				if(onlineMode)
				{ 
					value_SearchMusicZoomTopHeight = config.GetString(key_SearchMusicZoomTopHeight); 
				} 
				return value_SearchMusicZoomTopHeight;
			}
			set 
			{ 
				value_SearchMusicZoomTopHeight = value; 
				if(onlineMode) config.Set(key_SearchMusicZoomTopHeight, value_SearchMusicZoomTopHeight);
			}
		}
		public string SearchMusicZoomBottomHeight
		{
			get 
			{ 
				if(onlineMode)
				{ 
					value_SearchMusicZoomBottomHeight = config.GetString(key_SearchMusicZoomBottomHeight); 
				} 
				return value_SearchMusicZoomBottomHeight;
			}
			set 
			{ 
				value_SearchMusicZoomBottomHeight = value; 
				if(onlineMode) config.Set(key_SearchMusicZoomBottomHeight, value_SearchMusicZoomBottomHeight);
			}
		}
		public string WishesSimilarTopHeight
		{
			get 
			{ 
				if(onlineMode)
				{ 
					value_WishesSimilarTopHeight = config.GetString(key_WishesSimilarTopHeight); 
				} 
				return value_WishesSimilarTopHeight;
			}
			set 
			{ 
				value_WishesSimilarTopHeight = value; 
				if(onlineMode) config.Set(key_WishesSimilarTopHeight, value_WishesSimilarTopHeight);
			}
		}
		public string WishesSimilarBottomHeight
		{
			get 
			{ 
				if(onlineMode)
				{ 
					value_WishesSimilarBottomHeight = config.GetString(key_WishesSimilarBottomHeight); 
				} 
				return value_WishesSimilarBottomHeight;
			}
			set 
			{ 
				value_WishesSimilarBottomHeight = value; 
				if(onlineMode) config.Set(key_WishesSimilarBottomHeight, value_WishesSimilarBottomHeight);
			}
		}
		public string WishesListViewTopHeight
		{
			get 
			{ 
				if(onlineMode)
				{ 
					value_WishesListViewTopHeight = config.GetString(key_WishesListViewTopHeight); 
				} 
				return value_WishesListViewTopHeight;
			}
			set 
			{ 
				value_WishesListViewTopHeight = value; 
				if(onlineMode) config.Set(key_WishesListViewTopHeight, value_WishesListViewTopHeight);
			}
		}
		public string WishesListViewBottomHeight
		{
			get 
			{ 
				if(onlineMode)
				{ 
					value_WishesListViewBottomHeight = config.GetString(key_WishesListViewBottomHeight); 
				} 
				return value_WishesListViewBottomHeight;
			}
			set 
			{ 
				value_WishesListViewBottomHeight = value; 
				if(onlineMode) config.Set(key_WishesListViewBottomHeight, value_WishesListViewBottomHeight);
			}
		}
		public string WishesMusicZoomTopHeight
		{
			get 
			{ 
				if(onlineMode)
				{ 
					value_WishesMusicZoomTopHeight = config.GetString(key_WishesMusicZoomTopHeight); 
				} 
				return value_WishesMusicZoomTopHeight;
			}
			set 
			{ 
				value_WishesMusicZoomTopHeight = value; 
				if(onlineMode) config.Set(key_WishesMusicZoomTopHeight, value_WishesMusicZoomTopHeight);
			}
		}
		public string WishesMusicZoomBottomHeight
		{
			get 
			{ 
				if(onlineMode)
				{ 
					value_WishesMusicZoomBottomHeight = config.GetString(key_WishesMusicZoomBottomHeight); 
				} 
				return value_WishesMusicZoomBottomHeight;
			}
			set 
			{ 
				value_WishesMusicZoomBottomHeight = value; 
				if(onlineMode) config.Set(key_WishesMusicZoomBottomHeight, value_WishesMusicZoomBottomHeight);
			}
		}
		/// <summary>
		/// The URL settings are plain strings like the heights, and neither get nor set checks
		/// their format.
		/// </summary>
		public string UserSearchAndRecordForumUrl
		{
			get 
			{ 
				if(onlineMode)
				{ 
					value_UserSearchAndRecordForumUrl = config.GetString(key_UserSearchAndRecordForumUrl); 
				} 
				return value_UserSearchAndRecordForumUrl;
			}
			set 
			{ 
				value_UserSearchAndRecordForumUrl = value; 
				if(onlineMode) config.Set(key_UserSearchAndRecordForumUrl, value_UserSearchAndRecordForumUrl);
			}
		}
		public string CacheServerUrl
		{
			get 
			{ 
				if(onlineMode)
				{ 
					value_CacheServerUrl = config.GetString(key_CacheServerUrl); 
				} 
				return value_CacheServerUrl;
			}
			set 
			{ 
				value_CacheServerUrl = value; 
				if(onlineMode) config.Set(key_CacheServerUrl, value_CacheServerUrl);
			}
		}
		/// <summary>
		/// A MACHINE. key goes through exactly the same read and write path as the USER. keys; the
		/// class treats both prefixes alike.
		/// </summary>
		public bool IsCacheComNoCompressionForced
		{
			get 
			{ 
				if(onlineMode)
				{ 
					value_IsCacheComNoCompressionForced = config.Is(key_IsCacheComNoCompressionForced); 
				} 
				return value_IsCacheComNoCompressionForced;
			}
			set 
			{ 
				value_IsCacheComNoCompressionForced = value; 
				if(onlineMode) config.Set(key_IsCacheComNoCompressionForced, value_IsCacheComNoCompressionForced);
			}
		}
		/// <summary>
		/// Registered and reset with 240.
		/// </summary>
		public int MaxManualSearchDurationSec
		{
			get 
			{ 
				if(onlineMode)
				{ 
					value_MaxManualSearchDurationSec = config.GetInt(key_MaxManualSearchDurationSec); 
				} 
				return value_MaxManualSearchDurationSec;
			}
			set 
			{ 
				value_MaxManualSearchDurationSec = value; 
				if(onlineMode) config.Set(key_MaxManualSearchDurationSec, value_MaxManualSearchDurationSec);
			}
		}

        /// <summary>
        /// Reads all 26 values into the fields in one pass, using the same accessor per type as the
        /// getters. Only the constructor of an offline instance calls it. The fields keep these
        /// values until a setter or ResetToDefaults changes them.
        /// </summary>
        private void LoadFromConfig()
        {
            value_MaxDownloadRetryCount      = config.GetInt(key_MaxDownloadRetryCount);
            value_MusicClipsTypeFilter       = config.GetInt(key_MusicClipsTypeFilter);
            value_IsDownloadConfDlgEnabled   = config.Is(key_IsDownloadConfDlgEnabled);
            value_IsRankedViewAutoplayEnabled= config.Is(key_IsRankedViewAutoplayEnabled);
            value_IsSearchVABVisible         = config.Is(key_IsSearchVABVisible);
            value_IsSearchVABInitialized     = config.Is(key_IsSearchVABInitialized);
            value_IsBestOnly                 = config.Is(key_IsBestOnly);
            value_IsHitOrder                 = config.Is(key_IsHitOrder);
            value_RecordChoice               = config.GetInt(key_RecordChoice);
            value_MinimumStarsRating         = config.GetInt(key_MinimumStarsRating);
            value_SearchSimilarTopHeight     = config.GetString(key_SearchSimilarTopHeight);
            value_SearchSimilarBottomHeight  = config.GetString(key_SearchSimilarBottomHeight);
            value_SearchListViewTopHeight    = config.GetString(key_SearchListViewTopHeight);
            value_SearchListViewBottomHeight = config.GetString(key_SearchListViewBottomHeight);
            value_SearchMusicZoomTopHeight   = config.GetString(key_SearchMusicZoomTopHeight);
            value_SearchMusicZoomBottomHeight= config.GetString(key_SearchMusicZoomBottomHeight);
            value_WishesSimilarTopHeight     = config.GetString(key_WishesSimilarTopHeight);
            value_WishesSimilarBottomHeight  = config.GetString(key_WishesSimilarBottomHeight);
            value_WishesListViewTopHeight    = config.GetString(key_WishesListViewTopHeight);
            value_WishesListViewBottomHeight = config.GetString(key_WishesListViewBottomHeight);
            value_WishesMusicZoomTopHeight   = config.GetString(key_WishesMusicZoomTopHeight);
            value_WishesMusicZoomBottomHeight= config.GetString(key_WishesMusicZoomBottomHeight);
            value_UserSearchAndRecordForumUrl= config.GetString(key_UserSearchAndRecordForumUrl);
            value_CacheServerUrl             = config.GetString(key_CacheServerUrl);
            value_IsCacheComNoCompressionForced= config.Is(key_IsCacheComNoCompressionForced);
            value_MaxManualSearchDurationSec = config.GetInt(key_MaxManualSearchDurationSec);
        }

        /// <summary>
        /// Writes all 26 fields to the store in key order. For an offline instance this is the only
        /// way its edits reach the store. For an online instance the setters have already written,
        /// so this rewrites the values last read or set. A store change made after the last read
        /// would be replaced by the older field value.
        /// </summary>
        public void SaveToConfig()
        {
            config.Set(key_MaxDownloadRetryCount,      value_MaxDownloadRetryCount);
            config.Set(key_MusicClipsTypeFilter,       value_MusicClipsTypeFilter);
            config.Set(key_IsDownloadConfDlgEnabled,   value_IsDownloadConfDlgEnabled);
            config.Set(key_IsRankedViewAutoplayEnabled,value_IsRankedViewAutoplayEnabled);
            config.Set(key_IsSearchVABVisible,         value_IsSearchVABVisible);
            config.Set(key_IsSearchVABInitialized,     value_IsSearchVABInitialized);
            config.Set(key_IsBestOnly,                 value_IsBestOnly);
            config.Set(key_IsHitOrder,                 value_IsHitOrder);
            config.Set(key_RecordChoice,               value_RecordChoice);
            config.Set(key_MinimumStarsRating,         value_MinimumStarsRating);
            config.Set(key_SearchSimilarTopHeight,     value_SearchSimilarTopHeight);
            config.Set(key_SearchSimilarBottomHeight,  value_SearchSimilarBottomHeight);
            config.Set(key_SearchListViewTopHeight,    value_SearchListViewTopHeight);
            config.Set(key_SearchListViewBottomHeight, value_SearchListViewBottomHeight);
            config.Set(key_SearchMusicZoomTopHeight,   value_SearchMusicZoomTopHeight);
            config.Set(key_SearchMusicZoomBottomHeight,value_SearchMusicZoomBottomHeight);
            config.Set(key_WishesSimilarTopHeight,     value_WishesSimilarTopHeight);
            config.Set(key_WishesSimilarBottomHeight,  value_WishesSimilarBottomHeight);
            config.Set(key_WishesListViewTopHeight,    value_WishesListViewTopHeight);
            config.Set(key_WishesListViewBottomHeight, value_WishesListViewBottomHeight);
            config.Set(key_WishesMusicZoomTopHeight,   value_WishesMusicZoomTopHeight);
            config.Set(key_WishesMusicZoomBottomHeight,value_WishesMusicZoomBottomHeight);
            config.Set(key_UserSearchAndRecordForumUrl,value_UserSearchAndRecordForumUrl);
            config.Set(key_CacheServerUrl,             value_CacheServerUrl);
            config.Set(key_IsCacheComNoCompressionForced,value_IsCacheComNoCompressionForced);
            config.Set(key_MaxManualSearchDurationSec, value_MaxManualSearchDurationSec);
        }

        /// <summary>
        /// Assigns through the properties rather than the fields. Online, each default is written
        /// to the store at once; offline, the defaults stay in the fields until SaveToConfig. The
        /// values repeat those in RegisterConfigValues and must change together with them.
        /// </summary>
        public void ResetToDefaults()
        {
             MaxDownloadRetryCount     = 1;
             MusicClipsTypeFilter      = 0;
             IsDownloadConfDlgEnabled  = true;
             IsRankedViewAutoplayEnabled = false;
             IsSearchVABVisible        = false;
             IsSearchVABInitialized    = false;
             IsBestOnly                = true;
             IsHitOrder                = true;
             RecordChoice              = 0;
             MinimumStarsRating        = 2;
             SearchSimilarTopHeight    = "*";
             SearchSimilarBottomHeight = "2*";
             SearchListViewTopHeight   = "*";
             SearchListViewBottomHeight= "2*";
             SearchMusicZoomTopHeight  = "*";
             SearchMusicZoomBottomHeight="2*";
             WishesSimilarTopHeight    = "*";
             WishesSimilarBottomHeight = "2*";
             WishesListViewTopHeight   = "*";
             WishesListViewBottomHeight= "2*";
             WishesMusicZoomTopHeight  = "*";
             WishesMusicZoomBottomHeight="2*";
             UserSearchAndRecordForumUrl= "http://forum.example/audioplugins";
             CacheServerUrl            = "http://cache.example/vrcache/";
             IsCacheComNoCompressionForced=false;
             MaxManualSearchDurationSec=240;
        }

        /// <summary>
        /// Records the primary part of the key, as split by ConfigChangeEventArgs.SplitKey, in
        /// upper case so that IsKeyMine can compare without regard to case.
        /// </summary>
        private void AddMyKey(string key)
        {
            string primary, secondary;
            // When SplitKey returns false nothing is added, so this call claims no section for
            // that key.
            if (ConfigChangeEventArgs.SplitKey(key, out primary, out secondary))
                mySections.Add(primary.ToUpper());
        }

        /// <summary>
        /// Reports whether the key begins with any recorded section, comparing the upper-cased key
        /// with the upper-cased sections. Because it is a prefix test, a key need not be one of the
        /// constants above, only start with a recorded section. A lower-case spelling of any
        /// registered key also matches.
        /// </summary>
        public bool IsKeyMine(string key)
        {
            // Null or empty keys never belong here, and the check also keeps ToUpper from being
            // called on null.
            if (string.IsNullOrEmpty(key)) return false;
            string up = key.ToUpper();
            foreach (string sect in mySections)
                if (up.StartsWith(sect))
                    return true;
            // This is also the result while mySections is empty, that is, before
            // RegisterConfigValues has run.
            return false;
        }

        /// <summary>
        /// How the albums of an artist are ordered. The values match SearchResultsSortMethod's:
        /// by date is the popularity (release) order, by name is A-Z.
        /// </summary>
        public enum albumOrderTypeEnum
        {
            /// <summary>
            /// The explicit numbers keep each member's integer fixed, even if the members are
            /// reordered, so they stay equal to the values named in the summary.
            /// </summary>
            ALBUMORDER_DATE = 0,
            ALBUMORDER_NAME = 1
        }
    }
}
