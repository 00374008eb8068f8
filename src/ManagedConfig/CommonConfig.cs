/*
 * Wraps the shared Config store in one typed property per USER.Common or MACHINE.Common key, each
 * backed by a private field. In live mode a getter reloads its field from the store on every read
 * and a setter writes through at once. A snapshot instead fills all fields in its constructor and
 * writes them back only in SaveToConfig. RegisterConfigValues registers every key with its default
 * and records the key's section for IsKeyMine to match against, and ResetToDefaults sets the same
 * defaults through the setters. The ICommonConfig methods map onto the properties and turn null
 * text into empty strings on the setters.
 */
using System;
using System.Collections.Generic;
using BelsaTra.BaseServicesNet;
using ManagedInterfaces;

namespace ManagedConfig
{
    /// <summary>
    /// Typed view over the USER.Common and MACHINE.Common keys: the server address, sign-in, skin,
    /// language and other settings every part of the program shares; live through Instance or a
    /// loaded snapshot otherwise. It is also the ICommonConfig that RSConfigWrapper hands out.
    /// </summary>
    public class CommonConfig : ICommonConfig
    {
        /// <summary>
        /// Taken from Config.Instance once, in the constructor. Every other read and write of this
        /// object goes through it; RegisterConfigValues alone calls Config.Instance directly.
        /// </summary>
        private IConfig config;
        /// <summary>
        /// Fixed at construction: true for Instance, false for snapshots. Every accessor uses it to
        /// decide whether the store or the field is the source.
        /// </summary>
        private bool onlineMode;

        /// <summary>
        /// These full strings are what the store and IsKeyMine see, so renaming one means the value
        /// kept under the old name is no longer read. All 31 keys follow the USER or MACHINE plus
        /// Common pattern.
        /// </summary>
        public const string key_TormeraServerAddress = "MACHINE.Common.TormeraServerAddress";
        public const string key_TormeraServerEnableEncryption = "MACHINE.Common.TormeraServerEnableEncryption";
        public const string key_StashBuyNowURL = "MACHINE.Common.StashBuyNowURL";
        public const string key_MarketingTormeraFooter = "USER.Common.MarketingTormeraFooter";
        public const string key_AppGuiTab = "USER.Common.AppGuiTab";
        public const string key_CurrentSkinName = "USER.Common.CurrentSkinName";
        public const string key_Language = "USER.Common.Language";
        public const string key_ShowCoverPicture = "USER.Common.ShowCoverPicture";
        public const string key_ShowPinCategoriesWarningMessage = "USER.Common.ShowPinCategoriesWarningMessage";
        public const string key_BroadcastViewsCurrentTilesMode = "USER.Common.BroadcastViewsCurrentTilesMode";
        public const string key_LastUsedArtists = "USER.Common.LastUsedArtists";
        public const string key_CountryCodeFromServer = "USER.Common.CountryCodeFromServer";
        public const string key_LatitudeFromServer = "USER.Common.LatitudeFromServer";
        public const string key_LongitudeFromServer = "USER.Common.LongitudeFromServer";
        public const string key_LoginUsername = "USER.Common.LoginUsername";
        public const string key_LastLoginUsername = "USER.Common.LastLoginUsername";
        public const string key_LoginPassword = "USER.Common.LoginPassword";
        public const string key_AnonymousLoginUsername = "USER.Common.AnonymousLoginUsername";
        public const string key_FbAuthToken = "USER.Common.FbAuthToken";
        public const string key_ProductExpiredTime = "USER.Common.ProductExpiredTime";
        public const string key_PreviousVersion_RippedBuffersFolder = "USER.Common.PreviousVersion_RippedBuffersFolder";
        public const string key_IsRestartInProgress = "USER.Common.IsRestartInProgress";
        public const string key_TormeraSetupSettings = "MACHINE.Common.TormeraSetupSettings";
        public const string key_StartTormeraNotifier = "MACHINE.Common.StartTormeraNotifier";
        public const string key_IsInMessagingTestToolMode = "MACHINE.Common.IsInMessagingTestToolMode";
        public const string key_MessagingTestTool_AppVersion = "USER.Common.MessagingTestTool_AppVersion";
        public const string key_MessagingTestTool_TormeraView = "USER.Common.MessagingTestTool_TormeraView";
        public const string key_MessagingTestTool_ProductId = "USER.Common.MessagingTestTool_ProductId";
        public const string key_MessagingTestTool_RegistrationType = "USER.Common.MessagingTestTool_RegistrationType";
        public const string key_DebugShowUnfilteredWishlistState = "MACHINE.Common.DebugShowUnfilteredWishlistState";
        public const string key_Debug_UseOldMFCTranslations = "MACHINE.Common.Debug_UseOldMFCTranslations";

        /// <summary>
        /// One cached value per key, in the same order as the keys. In live mode each holds only
        /// the last value read or set through this object; in a snapshot it is the working copy.
        /// </summary>
        private string value_TormeraServerAddress;
        private bool value_TormeraServerEnableEncryption;
        private string value_StashBuyNowURL;
        private bool value_MarketingTormeraFooter;
        private int value_AppGuiTab;
        private string value_CurrentSkinName;
        private string value_Language;
        private bool value_ShowCoverPicture;
        private bool value_ShowPinCategoriesWarningMessage;
        private int value_BroadcastViewsCurrentTilesMode;
        private string value_LastUsedArtists;
        private string value_CountryCodeFromServer;
        private string value_LatitudeFromServer;
        private string value_LongitudeFromServer;
        private string value_LoginUsername;
        private string value_LastLoginUsername;
        private string value_LoginPassword;
        private string value_AnonymousLoginUsername;
        private string value_FbAuthToken;
        private string value_ProductExpiredTime;
        private string value_PreviousVersion_RippedBuffersFolder;
        private bool value_IsRestartInProgress;
        private string value_TormeraSetupSettings;
        private bool value_StartTormeraNotifier;
        private bool value_IsInMessagingTestToolMode;
        private string value_MessagingTestTool_AppVersion;
        private int value_MessagingTestTool_TormeraView;
        private int value_MessagingTestTool_ProductId;
        private int value_MessagingTestTool_RegistrationType;
        private bool value_DebugShowUnfilteredWishlistState;
        private bool value_Debug_UseOldMFCTranslations;

        /// <summary>
        /// Runs on first use of the class. A live instance loads nothing here, so it can exist
        /// before any key is registered.
        /// </summary>
        static CommonConfig()
        {
            Instance = new CommonConfig(true);
        }

        /// <summary>
        /// Set only by the static constructor, so it is always the live instance.
        /// </summary>
        public static CommonConfig Instance { get; private set; }

        /// <summary>
        /// Uppercased section names collected by AddMyKey. As a set, it holds each section once
        /// however many keys share it. Each instance has its own set, and only RegisterConfigValues
        /// fills it.
        /// </summary>
        private HashSet<string> mySections = new HashSet<string>();

        /// <summary>
        /// Live mode (Instance) reads and writes the store on every access; a snapshot loads in
        /// the constructor, so it must follow RegisterConfigValues, and keeps changes until
        /// SaveToConfig.
        /// </summary>
        public CommonConfig(bool onlineMode = false)
        {
            // Read once here, so the instance stays tied to the store that was current at its
            // creation.
            config = Config.Instance;
            this.onlineMode = onlineMode;

            if (!onlineMode)
            {
                // Reads all 31 keys at once; the snapshot does not see changes made to the store
                // later.
                LoadFromConfig();
            }
        }

        /// <summary>
        /// Registers every key with its default; ResetToDefaults must be kept in step with these
        /// values.
        /// </summary>
        public void RegisterConfigValues()
        {
            // Each Register call is paired with AddMyKey. A new key also needs a field, a
            // property, a line in LoadFromConfig and in SaveToConfig, and the same default in
            // ResetToDefaults.
            Config.Instance.Register(key_TormeraServerAddress, "127.0.0.1:8123");
            AddMyKey(key_TormeraServerAddress);
            // The type of each default matches the accessor its property uses: text for GetString,
            // bool for Is, int for GetInt.
            Config.Instance.Register(key_TormeraServerEnableEncryption, false);
            AddMyKey(key_TormeraServerEnableEncryption);
            Config.Instance.Register(key_StashBuyNowURL, "");
            AddMyKey(key_StashBuyNowURL);
            Config.Instance.Register(key_MarketingTormeraFooter, true);
            AddMyKey(key_MarketingTormeraFooter);
            Config.Instance.Register(key_AppGuiTab, 0);
            AddMyKey(key_AppGuiTab);
            Config.Instance.Register(key_CurrentSkinName, "a2017dark01");
            AddMyKey(key_CurrentSkinName);
            Config.Instance.Register(key_Language, "");
            AddMyKey(key_Language);
            Config.Instance.Register(key_ShowCoverPicture, true);
            AddMyKey(key_ShowCoverPicture);
            Config.Instance.Register(key_ShowPinCategoriesWarningMessage, true);
            AddMyKey(key_ShowPinCategoriesWarningMessage);
            Config.Instance.Register(key_BroadcastViewsCurrentTilesMode, 0);
            AddMyKey(key_BroadcastViewsCurrentTilesMode);
            Config.Instance.Register(key_LastUsedArtists, "");
            AddMyKey(key_LastUsedArtists);
            Config.Instance.Register(key_CountryCodeFromServer, "");
            AddMyKey(key_CountryCodeFromServer);
            Config.Instance.Register(key_LatitudeFromServer, "");
            AddMyKey(key_LatitudeFromServer);
            Config.Instance.Register(key_LongitudeFromServer, "");
            AddMyKey(key_LongitudeFromServer);
            Config.Instance.Register(key_LoginUsername, "");
            AddMyKey(key_LoginUsername);
            Config.Instance.Register(key_LastLoginUsername, "");
            AddMyKey(key_LastLoginUsername);
            Config.Instance.Register(key_LoginPassword, "");
            AddMyKey(key_LoginPassword);
            Config.Instance.Register(key_AnonymousLoginUsername, "");
            AddMyKey(key_AnonymousLoginUsername);
            Config.Instance.Register(key_FbAuthToken, "");
            AddMyKey(key_FbAuthToken);
            Config.Instance.Register(key_ProductExpiredTime, "");
            AddMyKey(key_ProductExpiredTime);
            Config.Instance.Register(key_PreviousVersion_RippedBuffersFolder, "");
            AddMyKey(key_PreviousVersion_RippedBuffersFolder);
            Config.Instance.Register(key_IsRestartInProgress, false);
            AddMyKey(key_IsRestartInProgress);
            Config.Instance.Register(key_TormeraSetupSettings, "");
            AddMyKey(key_TormeraSetupSettings);
            Config.Instance.Register(key_StartTormeraNotifier, false);
            AddMyKey(key_StartTormeraNotifier);
            Config.Instance.Register(key_IsInMessagingTestToolMode, false);
            AddMyKey(key_IsInMessagingTestToolMode);
            Config.Instance.Register(key_MessagingTestTool_AppVersion, "");
            AddMyKey(key_MessagingTestTool_AppVersion);
            Config.Instance.Register(key_MessagingTestTool_TormeraView, 0);
            AddMyKey(key_MessagingTestTool_TormeraView);
            Config.Instance.Register(key_MessagingTestTool_ProductId, 0);
            AddMyKey(key_MessagingTestTool_ProductId);
            Config.Instance.Register(key_MessagingTestTool_RegistrationType, 0);
            AddMyKey(key_MessagingTestTool_RegistrationType);
            Config.Instance.Register(key_DebugShowUnfilteredWishlistState, false);
            AddMyKey(key_DebugShowUnfilteredWishlistState);
            Config.Instance.Register(key_Debug_UseOldMFCTranslations, false);
            AddMyKey(key_Debug_UseOldMFCTranslations);
        }

        /// <summary>
        /// Address of the program's server that discovery starts from: host, host:port or a full http(s)
        /// URL. Defaults to the local server stand-in on the loopback address.
        /// </summary>
        public string TormeraServerAddress
        {
            get
            {
                // Pattern shared by every property: in live mode each read fetches the store
                // again, so a change made elsewhere shows at once and the field is refreshed as a
                // side effect; in a snapshot the field is returned untouched.
                if (onlineMode)
                {
                    // Returned as stored; this class does no parsing of host, port or URL form.
                    value_TormeraServerAddress = config.GetString(key_TormeraServerAddress);
                }
                return value_TormeraServerAddress;
            }
            set
            {
                // The field is set in both modes, but only live mode writes the store; a snapshot
                // keeps the value until SaveToConfig.
                value_TormeraServerAddress = value;
                if (onlineMode)
                {
                    config.Set(key_TormeraServerAddress, value_TormeraServerAddress);
                }
            }
        }

        /// <summary>
        /// Registered default false; read-only through getTormeraServerEnableEncryption.
        /// </summary>
        public bool TormeraServerEnableEncryption
        {
            get
            {
                if (onlineMode)
                {
                    // Read with Is, the store's boolean accessor, like every bool property here.
                    value_TormeraServerEnableEncryption = config.Is(key_TormeraServerEnableEncryption);
                }
                return value_TormeraServerEnableEncryption;
            }
            set
            {
                value_TormeraServerEnableEncryption = value;
                if (onlineMode)
                {
                    config.Set(key_TormeraServerEnableEncryption, value_TormeraServerEnableEncryption);
                }
            }
        }

        /// <summary>
        /// Buy page of the Stash edition; DialogAPI appends the affiliate, feature and registration
        /// type as query parameters.
        /// </summary>
        public string StashBuyNowURL
        {
            get
            {
                if (onlineMode)
                {
                    // Read-only through getStashBuyNowURL; only this property's setter changes it.
                    // The default is empty.
                    value_StashBuyNowURL = config.GetString(key_StashBuyNowURL);
                }
                return value_StashBuyNowURL;
            }
            set
            {
                value_StashBuyNowURL = value;
                if (onlineMode)
                {
                    config.Set(key_StashBuyNowURL, value_StashBuyNowURL);
                }
            }
        }

        /// <summary>
        /// Whether the main window's footer may show the marketing web panel.
        /// </summary>
        public bool MarketingTormeraFooter
        {
            get
            {
                if (onlineMode)
                {
                    // True both as the registered default and after ResetToDefaults.
                    value_MarketingTormeraFooter = config.Is(key_MarketingTormeraFooter);
                }
                return value_MarketingTormeraFooter;
            }
            set
            {
                value_MarketingTormeraFooter = value;
                if (onlineMode)
                {
                    config.Set(key_MarketingTormeraFooter, value_MarketingTormeraFooter);
                }
            }
        }

        /// <summary>
        /// The tab (an ETabButtonsSelection value) that was active when the program was closed.
        /// </summary>
        public int AppGuiTab
        {
            get
            {
                if (onlineMode)
                {
                    // Read with GetInt. The number is not checked against any range here, so any
                    // stored int is passed on.
                    value_AppGuiTab = config.GetInt(key_AppGuiTab);
                }
                return value_AppGuiTab;
            }
            set
            {
                value_AppGuiTab = value;
                if (onlineMode)
                {
                    config.Set(key_AppGuiTab, value_AppGuiTab);
                }
            }
        }

        /// <summary>
        /// No check is made that the named skin exists; the name is returned as stored, and
        /// ResetToDefaults restores the registered default name.
        /// </summary>
        public string CurrentSkinName
        {
            get
            {
                if (onlineMode)
                {
                    value_CurrentSkinName = config.GetString(key_CurrentSkinName);
                }
                return value_CurrentSkinName;
            }
            set
            {
                value_CurrentSkinName = value;
                if (onlineMode)
                {
                    config.Set(key_CurrentSkinName, value_CurrentSkinName);
                }
            }
        }

        /// <summary>
        /// User interface language (two letters); empty follows the system's language.
        /// </summary>
        public string Language
        {
            get
            {
                if (onlineMode)
                {
                    // Returned as stored; nothing here checks the length, and an empty value is
                    // passed on as empty.
                    value_Language = config.GetString(key_Language);
                }
                return value_Language;
            }
            set
            {
                value_Language = value;
                if (onlineMode)
                {
                    config.Set(key_Language, value_Language);
                }
            }
        }

        /// <summary>
        /// Registered default true, restored as true by ResetToDefaults.
        /// </summary>
        public bool ShowCoverPicture
        {
            get
            {
                if (onlineMode)
                {
                    value_ShowCoverPicture = config.Is(key_ShowCoverPicture);
                }
                return value_ShowCoverPicture;
            }
            set
            {
                value_ShowCoverPicture = value;
                if (onlineMode)
                {
                    config.Set(key_ShowCoverPicture, value_ShowCoverPicture);
                }
            }
        }

        public bool ShowPinCategoriesWarningMessage
        {
            get
            {
                if (onlineMode)
                {
                    // Also read and written through getShowPinCategoriesWarningMessage and
                    // setShowPinCategoriesWarningMessage, which pass the bool straight through.
                    value_ShowPinCategoriesWarningMessage = config.Is(key_ShowPinCategoriesWarningMessage);
                }
                return value_ShowPinCategoriesWarningMessage;
            }
            set
            {
                value_ShowPinCategoriesWarningMessage = value;
                if (onlineMode)
                {
                    config.Set(key_ShowPinCategoriesWarningMessage, value_ShowPinCategoriesWarningMessage);
                }
            }
        }

        /// <summary>
        /// How the broadcast lists are shown (a BroadcastViewsMode.ViewAs value).
        /// </summary>
        public int BroadcastViewsCurrentTilesMode
        {
            get
            {
                if (onlineMode)
                {
                    // An int like AppGuiTab; 0 is both the registered default and the reset value.
                    value_BroadcastViewsCurrentTilesMode = config.GetInt(key_BroadcastViewsCurrentTilesMode);
                }
                return value_BroadcastViewsCurrentTilesMode;
            }
            set
            {
                value_BroadcastViewsCurrentTilesMode = value;
                if (onlineMode)
                {
                    config.Set(key_BroadcastViewsCurrentTilesMode, value_BroadcastViewsCurrentTilesMode);
                }
            }
        }

        /// <summary>
        /// The artists the user used last, one a line.
        /// </summary>
        public string LastUsedArtists
        {
            get
            {
                if (onlineMode)
                {
                    // The whole list is one string; this class neither splits nor trims it.
                    // Through setLastUsedArtists a null list is stored as empty.
                    value_LastUsedArtists = config.GetString(key_LastUsedArtists);
                }
                return value_LastUsedArtists;
            }
            set
            {
                value_LastUsedArtists = value;
                if (onlineMode)
                {
                    config.Set(key_LastUsedArtists, value_LastUsedArtists);
                }
            }
        }

        /// <summary>
        /// Country and position the server reported for this client; they sort radio stations
        /// by nearness.
        /// </summary>
        public string CountryCodeFromServer
        {
            get
            {
                if (onlineMode)
                {
                    // All three location values are kept as text, the coordinates included, so no
                    // number parsing or rounding happens here.
                    value_CountryCodeFromServer = config.GetString(key_CountryCodeFromServer);
                }
                return value_CountryCodeFromServer;
            }
            set
            {
                value_CountryCodeFromServer = value;
                if (onlineMode)
                {
                    config.Set(key_CountryCodeFromServer, value_CountryCodeFromServer);
                }
            }
        }

        public string LatitudeFromServer
        {
            get
            {
                if (onlineMode)
                {
                    value_LatitudeFromServer = config.GetString(key_LatitudeFromServer);
                }
                return value_LatitudeFromServer;
            }
            set
            {
                value_LatitudeFromServer = value;
                if (onlineMode)
                {
                    config.Set(key_LatitudeFromServer, value_LatitudeFromServer);
                }
            }
        }

        /// <summary>
        /// Text like LatitudeFromServer, empty by default and after a reset.
        /// </summary>
        public string LongitudeFromServer
        {
            get
            {
                if (onlineMode)
                {
                    value_LongitudeFromServer = config.GetString(key_LongitudeFromServer);
                }
                return value_LongitudeFromServer;
            }
            set
            {
                value_LongitudeFromServer = value;
                if (onlineMode)
                {
                    config.Set(key_LongitudeFromServer, value_LongitudeFromServer);
                }
            }
        }

        /// <summary>
        /// The account signed in at the last run; empty for the anonymous account.
        /// </summary>
        public string LoginUsername
        {
            get
            {
                if (onlineMode)
                {
                    // The property setter stores null as given; only setLoginUsername maps null to
                    // empty.
                    value_LoginUsername = config.GetString(key_LoginUsername);
                }
                return value_LoginUsername;
            }
            set
            {
                value_LoginUsername = value;
                if (onlineMode)
                {
                    config.Set(key_LoginUsername, value_LoginUsername);
                }
            }
        }

        /// <summary>
        /// A separate key from LoginUsername; setting one never changes the other, and
        /// ResetToDefaults empties both.
        /// </summary>
        public string LastLoginUsername
        {
            get
            {
                if (onlineMode)
                {
                    value_LastLoginUsername = config.GetString(key_LastLoginUsername);
                }
                return value_LastLoginUsername;
            }
            set
            {
                value_LastLoginUsername = value;
                if (onlineMode)
                {
                    config.Set(key_LastLoginUsername, value_LastLoginUsername);
                }
            }
        }

        /// <summary>
        /// Written through setLoginPassword, which maps null to empty; reset to empty with the
        /// usernames.
        /// </summary>
        public string LoginPassword
        {
            get
            {
                if (onlineMode)
                {
                    value_LoginPassword = config.GetString(key_LoginPassword);
                }
                return value_LoginPassword;
            }
            set
            {
                value_LoginPassword = value;
                if (onlineMode)
                {
                    config.Set(key_LoginPassword, value_LoginPassword);
                }
            }
        }

        /// <summary>
        /// The id of this installation's anonymous account; created on first use.
        /// </summary>
        public string AnonymousLoginUsername
        {
            get
            {
                if (onlineMode)
                {
                    // Read directly it may be empty; getAnonymousLoginUsername is the accessor
                    // that creates an id when it is.
                    value_AnonymousLoginUsername = config.GetString(key_AnonymousLoginUsername);
                }
                return value_AnonymousLoginUsername;
            }
            set
            {
                value_AnonymousLoginUsername = value;
                if (onlineMode)
                {
                    config.Set(key_AnonymousLoginUsername, value_AnonymousLoginUsername);
                }
            }
        }

        /// <summary>
        /// Facebook token of a Facebook sign-in; empty for other accounts.
        /// </summary>
        public string FbAuthToken
        {
            get
            {
                if (onlineMode)
                {
                    // Has no ICommonConfig method in this class; read and written only through
                    // this property.
                    value_FbAuthToken = config.GetString(key_FbAuthToken);
                }
                return value_FbAuthToken;
            }
            set
            {
                value_FbAuthToken = value;
                if (onlineMode)
                {
                    config.Set(key_FbAuthToken, value_FbAuthToken);
                }
            }
        }

        /// <summary>
        /// End of the trial as DateTime.ToBinary() text; empty until the trial starts.
        /// </summary>
        public string ProductExpiredTime
        {
            get
            {
                if (onlineMode)
                {
                    // Returned as raw text; turning it back into a date is left to the caller,
                    // which must allow for the empty value.
                    value_ProductExpiredTime = config.GetString(key_ProductExpiredTime);
                }
                return value_ProductExpiredTime;
            }
            set
            {
                value_ProductExpiredTime = value;
                if (onlineMode)
                {
                    config.Set(key_ProductExpiredTime, value_ProductExpiredTime);
                }
            }
        }

        /// <summary>
        /// A folder path kept as text; nothing here checks that it exists. Empty by default.
        /// </summary>
        public string PreviousVersion_RippedBuffersFolder
        {
            get
            {
                if (onlineMode)
                {
                    value_PreviousVersion_RippedBuffersFolder = config.GetString(key_PreviousVersion_RippedBuffersFolder);
                }
                return value_PreviousVersion_RippedBuffersFolder;
            }
            set
            {
                value_PreviousVersion_RippedBuffersFolder = value;
                if (onlineMode)
                {
                    config.Set(key_PreviousVersion_RippedBuffersFolder, value_PreviousVersion_RippedBuffersFolder);
                }
            }
        }

        /// <summary>
        /// Set while the program closes to restart.
        /// </summary>
        public bool IsRestartInProgress
        {
            get
            {
                if (onlineMode)
                {
                    // In live mode the flag goes to the store at once instead of being held only
                    // in memory.
                    value_IsRestartInProgress = config.Is(key_IsRestartInProgress);
                }
                return value_IsRestartInProgress;
            }
            set
            {
                value_IsRestartInProgress = value;
                if (onlineMode)
                {
                    config.Set(key_IsRestartInProgress, value_IsRestartInProgress);
                }
            }
        }

        /// <summary>
        /// Settings the installer left for the first start, "Key=Value" pairs separated by commas;
        /// cleared once applied.
        /// </summary>
        public string TormeraSetupSettings
        {
            get
            {
                if (onlineMode)
                {
                    // Kept as one string; parsing the pairs and clearing the value are left to the
                    // code that applies them.
                    value_TormeraSetupSettings = config.GetString(key_TormeraSetupSettings);
                }
                return value_TormeraSetupSettings;
            }
            set
            {
                value_TormeraSetupSettings = value;
                if (onlineMode)
                {
                    config.Set(key_TormeraSetupSettings, value_TormeraSetupSettings);
                }
            }
        }

        /// <summary>
        /// Set when the program was started to start the tray notifier (-start_tormeranotifier).
        /// </summary>
        public bool StartTormeraNotifier
        {
            get
            {
                if (onlineMode)
                {
                    // Registered default false, and false again after ResetToDefaults.
                    value_StartTormeraNotifier = config.Is(key_StartTormeraNotifier);
                }
                return value_StartTormeraNotifier;
            }
            set
            {
                value_StartTormeraNotifier = value;
                if (onlineMode)
                {
                    config.Set(key_StartTormeraNotifier, value_StartTormeraNotifier);
                }
            }
        }

        /// <summary>
        /// A MACHINE key, while the MessagingTestTool values below are USER keys.
        /// </summary>
        public bool IsInMessagingTestToolMode
        {
            get
            {
                if (onlineMode)
                {
                    value_IsInMessagingTestToolMode = config.Is(key_IsInMessagingTestToolMode);
                }
                return value_IsInMessagingTestToolMode;
            }
            set
            {
                value_IsInMessagingTestToolMode = value;
                if (onlineMode)
                {
                    config.Set(key_IsInMessagingTestToolMode, value_IsInMessagingTestToolMode);
                }
            }
        }

        /// <summary>
        /// Text, empty by default; the three values that follow are ints defaulting to 0.
        /// </summary>
        public string MessagingTestTool_AppVersion
        {
            get
            {
                if (onlineMode)
                {
                    value_MessagingTestTool_AppVersion = config.GetString(key_MessagingTestTool_AppVersion);
                }
                return value_MessagingTestTool_AppVersion;
            }
            set
            {
                value_MessagingTestTool_AppVersion = value;
                if (onlineMode)
                {
                    config.Set(key_MessagingTestTool_AppVersion, value_MessagingTestTool_AppVersion);
                }
            }
        }

        /// <summary>
        /// Read with GetInt, like the other two MessagingTestTool numbers.
        /// </summary>
        public int MessagingTestTool_TormeraView
        {
            get
            {
                if (onlineMode)
                {
                    value_MessagingTestTool_TormeraView = config.GetInt(key_MessagingTestTool_TormeraView);
                }
                return value_MessagingTestTool_TormeraView;
            }
            set
            {
                value_MessagingTestTool_TormeraView = value;
                if (onlineMode)
                {
                    config.Set(key_MessagingTestTool_TormeraView, value_MessagingTestTool_TormeraView);
                }
            }
        }

        public int MessagingTestTool_ProductId
        {
            get
            {
                if (onlineMode)
                {
                    value_MessagingTestTool_ProductId = config.GetInt(key_MessagingTestTool_ProductId);
                }
                return value_MessagingTestTool_ProductId;
            }
            set
            {
                value_MessagingTestTool_ProductId = value;
                if (onlineMode)
                {
                    config.Set(key_MessagingTestTool_ProductId, value_MessagingTestTool_ProductId);
                }
            }
        }

        public int MessagingTestTool_RegistrationType
        {
            get
            {
                if (onlineMode)
                {
                    value_MessagingTestTool_RegistrationType = config.GetInt(key_MessagingTestTool_RegistrationType);
                }
                return value_MessagingTestTool_RegistrationType;
            }
            set
            {
                value_MessagingTestTool_RegistrationType = value;
                if (onlineMode)
                {
                    config.Set(key_MessagingTestTool_RegistrationType, value_MessagingTestTool_RegistrationType);
                }
            }
        }

        /// <summary>
        /// A MACHINE key with default false, like Debug_UseOldMFCTranslations.
        /// </summary>
        public bool DebugShowUnfilteredWishlistState
        {
            get
            {
                if (onlineMode)
                {
                    value_DebugShowUnfilteredWishlistState = config.Is(key_DebugShowUnfilteredWishlistState);
                }
                return value_DebugShowUnfilteredWishlistState;
            }
            set
            {
                value_DebugShowUnfilteredWishlistState = value;
                if (onlineMode)
                {
                    config.Set(key_DebugShowUnfilteredWishlistState, value_DebugShowUnfilteredWishlistState);
                }
            }
        }

        /// <summary>
        /// Last of the 31 properties; the lists in LoadFromConfig, SaveToConfig and ResetToDefaults
        /// end with it too.
        /// </summary>
        public bool Debug_UseOldMFCTranslations
        {
            get
            {
                if (onlineMode)
                {
                    value_Debug_UseOldMFCTranslations = config.Is(key_Debug_UseOldMFCTranslations);
                }
                return value_Debug_UseOldMFCTranslations;
            }
            set
            {
                value_Debug_UseOldMFCTranslations = value;
                if (onlineMode)
                {
                    config.Set(key_Debug_UseOldMFCTranslations, value_Debug_UseOldMFCTranslations);
                }
            }
        }

        #region ICommonConfig

        public string getLoginUsername() { return LoginUsername; }
        /// <summary>
        /// Null becomes empty before the property stores it, so through this interface the key
        /// never holds null.
        /// </summary>
        public void setLoginUsername(string username) { LoginUsername = username ?? string.Empty; }

        public string getLastLoginUsername() { return LastLoginUsername; }
        /// <summary>
        /// Same null rule as setLoginUsername.
        /// </summary>
        public void setLastLoginUsername(string username) { LastLoginUsername = username ?? string.Empty; }

        public string getLoginPassword() { return LoginPassword; }
        /// <summary>
        /// Same null rule: a null password is stored as empty.
        /// </summary>
        public void setLoginPassword(string password) { LoginPassword = password ?? string.Empty; }

        /// <summary>
        /// The stored id of the anonymous account. When none is stored yet (no installer wrote
        /// one), a new id is created and kept, so the installation keeps its anonymous account.
        /// </summary>
        public string getAnonymousLoginUsername()
        {
            // Read through the property, so live mode sees the store and a snapshot sees its
            // loaded field.
            string username = AnonymousLoginUsername;
            if (string.IsNullOrEmpty(username))
            {
                // The new id is a fresh GUID in its default 36-character form with hyphens.
                username = Guid.NewGuid().ToString();
                AnonymousLoginUsername = username;
                // The property writes the store only in live mode, so a snapshot writes here as
                // well; the id is kept at once and the snapshot's field already agrees with it.
                if (!onlineMode)
                {
                    config.Set(key_AnonymousLoginUsername, username);
                }
            }
            // Later calls return the stored id; a new one is made only after the value has been
            // emptied, for example by ResetToDefaults.
            return username;
        }

        public string getLastUsedArtists() { return LastUsedArtists; }
        /// <summary>
        /// Null maps to empty, as with the login setters.
        /// </summary>
        public void setLastUsedArtists(string artists) { LastUsedArtists = artists ?? string.Empty; }

        /// <summary>
        /// These three have no setter in the interface, so callers of ICommonConfig can only read
        /// them.
        /// </summary>
        public bool getMarketingTormeraFooter() { return MarketingTormeraFooter; }

        public string getStashBuyNowURL() { return StashBuyNowURL; }

        public bool getTormeraServerEnableEncryption() { return TormeraServerEnableEncryption; }

        public bool getShowPinCategoriesWarningMessage() { return ShowPinCategoriesWarningMessage; }
        /// <summary>
        /// Passes the bool straight to the property, which writes the store only in live mode.
        /// </summary>
        public void setShowPinCategoriesWarningMessage(bool show) { ShowPinCategoriesWarningMessage = show; }

        #endregion

        /// <summary>
        /// Called only from the snapshot constructor. Each key is read with the accessor matching
        /// its type, the same one its property getter uses.
        /// </summary>
        private void LoadFromConfig()
        {
            value_TormeraServerAddress = config.GetString(key_TormeraServerAddress);
            value_TormeraServerEnableEncryption = config.Is(key_TormeraServerEnableEncryption);
            value_StashBuyNowURL = config.GetString(key_StashBuyNowURL);
            value_MarketingTormeraFooter = config.Is(key_MarketingTormeraFooter);
            value_AppGuiTab = config.GetInt(key_AppGuiTab);
            value_CurrentSkinName = config.GetString(key_CurrentSkinName);
            value_Language = config.GetString(key_Language);
            value_ShowCoverPicture = config.Is(key_ShowCoverPicture);
            value_ShowPinCategoriesWarningMessage = config.Is(key_ShowPinCategoriesWarningMessage);
            value_BroadcastViewsCurrentTilesMode = config.GetInt(key_BroadcastViewsCurrentTilesMode);
            value_LastUsedArtists = config.GetString(key_LastUsedArtists);
            value_CountryCodeFromServer = config.GetString(key_CountryCodeFromServer);
            value_LatitudeFromServer = config.GetString(key_LatitudeFromServer);
            value_LongitudeFromServer = config.GetString(key_LongitudeFromServer);
            value_LoginUsername = config.GetString(key_LoginUsername);
            value_LastLoginUsername = config.GetString(key_LastLoginUsername);
            value_LoginPassword = config.GetString(key_LoginPassword);
            value_AnonymousLoginUsername = config.GetString(key_AnonymousLoginUsername);
            value_FbAuthToken = config.GetString(key_FbAuthToken);
            value_ProductExpiredTime = config.GetString(key_ProductExpiredTime);
            value_PreviousVersion_RippedBuffersFolder = config.GetString(key_PreviousVersion_RippedBuffersFolder);
            value_IsRestartInProgress = config.Is(key_IsRestartInProgress);
            value_TormeraSetupSettings = config.GetString(key_TormeraSetupSettings);
            value_StartTormeraNotifier = config.Is(key_StartTormeraNotifier);
            value_IsInMessagingTestToolMode = config.Is(key_IsInMessagingTestToolMode);
            value_MessagingTestTool_AppVersion = config.GetString(key_MessagingTestTool_AppVersion);
            value_MessagingTestTool_TormeraView = config.GetInt(key_MessagingTestTool_TormeraView);
            value_MessagingTestTool_ProductId = config.GetInt(key_MessagingTestTool_ProductId);
            value_MessagingTestTool_RegistrationType = config.GetInt(key_MessagingTestTool_RegistrationType);
            value_DebugShowUnfilteredWishlistState = config.Is(key_DebugShowUnfilteredWishlistState);
            value_Debug_UseOldMFCTranslations = config.Is(key_Debug_UseOldMFCTranslations);
        }

        /// <summary>
        /// Writes every field, so a stale snapshot also overwrites values it never touched.
        /// </summary>
        public void SaveToConfig()
        {
            // Meant for snapshots: on a live instance, fields never read or set through it still
            // hold null, false or 0, and those would be written.
            config.Set(key_TormeraServerAddress, value_TormeraServerAddress);
            config.Set(key_TormeraServerEnableEncryption, value_TormeraServerEnableEncryption);
            config.Set(key_StashBuyNowURL, value_StashBuyNowURL);
            config.Set(key_MarketingTormeraFooter, value_MarketingTormeraFooter);
            config.Set(key_AppGuiTab, value_AppGuiTab);
            config.Set(key_CurrentSkinName, value_CurrentSkinName);
            config.Set(key_Language, value_Language);
            config.Set(key_ShowCoverPicture, value_ShowCoverPicture);
            config.Set(key_ShowPinCategoriesWarningMessage, value_ShowPinCategoriesWarningMessage);
            config.Set(key_BroadcastViewsCurrentTilesMode, value_BroadcastViewsCurrentTilesMode);
            config.Set(key_LastUsedArtists, value_LastUsedArtists);
            config.Set(key_CountryCodeFromServer, value_CountryCodeFromServer);
            config.Set(key_LatitudeFromServer, value_LatitudeFromServer);
            config.Set(key_LongitudeFromServer, value_LongitudeFromServer);
            config.Set(key_LoginUsername, value_LoginUsername);
            config.Set(key_LastLoginUsername, value_LastLoginUsername);
            config.Set(key_LoginPassword, value_LoginPassword);
            config.Set(key_AnonymousLoginUsername, value_AnonymousLoginUsername);
            config.Set(key_FbAuthToken, value_FbAuthToken);
            config.Set(key_ProductExpiredTime, value_ProductExpiredTime);
            config.Set(key_PreviousVersion_RippedBuffersFolder, value_PreviousVersion_RippedBuffersFolder);
            config.Set(key_IsRestartInProgress, value_IsRestartInProgress);
            config.Set(key_TormeraSetupSettings, value_TormeraSetupSettings);
            config.Set(key_StartTormeraNotifier, value_StartTormeraNotifier);
            config.Set(key_IsInMessagingTestToolMode, value_IsInMessagingTestToolMode);
            config.Set(key_MessagingTestTool_AppVersion, value_MessagingTestTool_AppVersion);
            config.Set(key_MessagingTestTool_TormeraView, value_MessagingTestTool_TormeraView);
            config.Set(key_MessagingTestTool_ProductId, value_MessagingTestTool_ProductId);
            config.Set(key_MessagingTestTool_RegistrationType, value_MessagingTestTool_RegistrationType);
            config.Set(key_DebugShowUnfilteredWishlistState, value_DebugShowUnfilteredWishlistState);
            config.Set(key_Debug_UseOldMFCTranslations, value_Debug_UseOldMFCTranslations);
        }

        /// <summary>
        /// Setter-based, so live mode persists the reset at once and a snapshot waits for
        /// SaveToConfig.
        /// </summary>
        public void ResetToDefaults()
        {
            // Keep each value equal to its default in RegisterConfigValues. Emptying
            // AnonymousLoginUsername makes the next getAnonymousLoginUsername create a fresh id.
            TormeraServerAddress = "127.0.0.1:8123";
            TormeraServerEnableEncryption = false;
            StashBuyNowURL = "";
            MarketingTormeraFooter = true;
            AppGuiTab = 0;
            CurrentSkinName = "a2017dark01";
            Language = "";
            ShowCoverPicture = true;
            ShowPinCategoriesWarningMessage = true;
            BroadcastViewsCurrentTilesMode = 0;
            LastUsedArtists = "";
            CountryCodeFromServer = "";
            LatitudeFromServer = "";
            LongitudeFromServer = "";
            LoginUsername = "";
            LastLoginUsername = "";
            LoginPassword = "";
            AnonymousLoginUsername = "";
            FbAuthToken = "";
            ProductExpiredTime = "";
            PreviousVersion_RippedBuffersFolder = "";
            IsRestartInProgress = false;
            TormeraSetupSettings = "";
            StartTormeraNotifier = false;
            IsInMessagingTestToolMode = false;
            MessagingTestTool_AppVersion = "";
            MessagingTestTool_TormeraView = 0;
            MessagingTestTool_ProductId = 0;
            MessagingTestTool_RegistrationType = 0;
            DebugShowUnfilteredWishlistState = false;
            Debug_UseOldMFCTranslations = false;
        }

        private void AddMyKey(string key)
        {
            string section, sub;
            // Only the section part of the key is kept, and uppercased, so that IsKeyMine can
            // compare without regard to case. A key that SplitKey cannot split is skipped.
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
            // An instance on which RegisterConfigValues never ran has no sections, so it answers
            // false for every key.
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }
            // Both sides are uppercase, so a lower-case spelling of a key in a registered section
            // still matches.
            string theKey = key.ToUpper();
            foreach (string startsWithKey in mySections)
            {
                // A prefix test: any key that begins with a registered section counts, whether or
                // not that exact key was registered.
                if (theKey.StartsWith(startsWithKey))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
