/*
 * Decides, for the product edition held in currentView, which features, dashboard panels, logo,
 * icon, splash screen, skins and tabs the program shows, and writes most of these decisions as
 * flags on the TormeraInfo singleton. A derived class sets its partner flags and the Stash skin
 * display name, then calls initCurrentView, which stores the edition, builds the skin list and
 * sets per-edition defaults. Later, initializeTabSelectionModel stores the features validator,
 * refreshes the licence-dependent flags and adds the tabs, and some tab choices read those
 * refreshed flags. The MusicRecorder edition also derives its trial or registration state from the
 * Ellemex registry values, trying the machine hive before the user hive.
 */
using System;
using log4net;
using System.Collections.Generic;
using ManagedConfig;
using ManagedInterfaces;
using BelsaTra.Utils;
using System.Windows;
using System.Linq;

namespace IxroVex
{
    /// <summary>
    /// Abstract base for one edition. It cannot be created directly. A subclass supplies the
    /// partner flags and STASH_SKIN_DISPLAY_NAME, assigns Instance and chooses the edition through
    /// initCurrentView. The resource getters below depend on that call, because they switch on
    /// currentView.
    /// </summary>
    public abstract class TormeraView
    {
        // this must be done in the constructor of the derived classes!
        protected string STASH_SKIN_DISPLAY_NAME = string.Empty;
        /// <summary>
        /// Partner flags. They are false here, and only derived classes can set them. The
        /// light-version and radio-grabber flags pick alternate logo and splash names. The two
        /// Lanvenex flags are copied into TormeraInfo only by
        /// updateLicenseDependentFlagsInTormeraView, and only when the licence is standard.
        /// </summary>
        protected bool isSpecialLightVersionPartnerId = false;
        protected bool isRadioGrabberPartnerId = false;
        /// <summary>
        /// Holds the enum's default value until initCurrentView assigns it. Every getter and the
        /// tab switch read it, so calling them before initCurrentView gives results for that
        /// default value.
        /// </summary>
        private TormeraViewType currentView;
        protected bool isLanvenexPrintPartnerId = false;
        protected bool isLanvenexOnlinePartnerId = false;

        /// <summary>
        /// The HKLM key is read first and the HKCU key only as a fallback. See
        /// readEllemexRegistration for why that order matters.
        /// </summary>
        const string EllemexRegistryKey_HKLM = @"HKEY_LOCAL_MACHINE\SOFTWARE\Ellemex\Shared\ProductType";
        /// <summary>
        /// Same value name as the HKLM key. It is read only when the HKLM read returns null.
        /// </summary>
        const string EllemexRegistryKey_HKCU = @"HKEY_CURRENT_USER\SOFTWARE\Ellemex\Shared\ProductType";

        // values of our EllemexRegistryKey according to MR ByEllemex mail from 2015-02-18
        const int EllemexRegistryValue_NoProductsInstalled = 0;
        const int EllemexRegistryValue_TrialExpired = 1;
        const int EllemexRegistryValue_TrialVersion = 2;
        const int EllemexRegistryValue_OtherProducts = 3;
        const int EllemexRegistryValue_PlatinumProduct = 4;

        /// <summary>
        /// Returns the same field as ActiveTormeraView.
        /// </summary>
        public TormeraViewType getCurrentView()
        {
            return currentView;
        }
        /// <summary>
        /// The edition view of this process; set by the derived class's constructor.
        /// </summary>
        public static TormeraView Instance { get; protected set; }

        /// <summary>
        /// The edition the program runs as now.
        /// </summary>
        public TormeraViewType ActiveTormeraView => currentView;

        /// <summary>
        /// The edition the installer set up (Undefined when it said none).
        /// </summary>
        public TormeraViewType InstalledTormeraView { get; set; } = TormeraViewType.Undefined;

        /// <summary>
        /// Light skins have "light" in their name (e.g. a14light01); the others are dark.
        /// </summary>
        public bool isSkinLight(string skinName)
        {
            // The match is a case-insensitive substring test, so "A14LIGHT01" counts as light and
            // "a2017dark02" does not. A null or empty name returns false without calling IndexOf.
            return !string.IsNullOrEmpty(skinName) && skinName.IndexOf("light", StringComparison.OrdinalIgnoreCase) >= 0;
        }


        /// <summary>
        /// Stores the edition and derives the feature flags from it. STASH_SKIN_DISPLAY_NAME must
        /// already be set, because initAllSkins copies its value here. For example, Light gives
        /// HasConvert false, HasRadio true, HasWishes false and IsTormeraLight true. Each call also
        /// appends the skins to allSkins again.
        /// </summary>
        protected void initCurrentView(TormeraViewType viewType)
        {
            currentView = viewType;
            initAllSkins();
            // Convert is off only for Radiotracker, Light and Stash. Radio is off only for
            // Tunebite and Moviebox.
            TormeraInfo.Instance.HasConvert = currentView != TormeraViewType.Radiotracker && currentView != TormeraViewType.Light && currentView != TormeraViewType.Stash;
            TormeraInfo.Instance.HasRadio = currentView != TormeraViewType.Tunebite && currentView != TormeraViewType.Moviebox;
            TormeraInfo.Instance.HasWishes = currentView != TormeraViewType.Light;
            // Only TormeraOne and MusicRocket start in this wishes job mode.
            // updateLicenseDependentFlagsInTormeraView may turn it on for TormeraStandard.
            TormeraInfo.Instance.WishesJobSettings_TormeraOneMode = currentView == TormeraViewType.TormeraOne || currentView == TormeraViewType.MusicRocket;
            TormeraInfo.Instance.IsTormeraLight = currentView == TormeraViewType.Light;
            TormeraInfo.Instance.IsTormeraUniverse = currentView == TormeraViewType.Universe;

            // Only MusicRecorder gets these flags set here. For other editions the flags keep
            // whatever value TormeraInfo already held.
            if (currentView == TormeraViewType.MusicRecorder)
            {
                TormeraInfo.Instance.IsTormeraMusicRecorderView = true;
                // Search in this edition offers links but no recording. For TormeraStandard the
                // same flag is set later from the online partner flag.
                TormeraInfo.Instance.SearchHasOnlyLinksButNoRecord = true;
                // This registry read runs only for the MusicRecorder edition; other editions never
                // touch the Ellemex keys.
                TormeraInfo.Instance.MusicRecorder_EllemexRegistration = readEllemexRegistration();

                // if we have any other license then trial or platinum we don't want any unlock button anywhere (-20370, #76947:13)
                TormeraInfo.Instance.IsEnterLicenceButtonVisible = false;
            }

            // order in #74.347:36 and -18276 mandates that there is no unlock button
            if (TormeraInfo.Instance.IsWindowsStore)
            {
                // This runs after the MusicRecorder branch and applies to every edition. Nothing
                // in this class sets the button back to visible.
                TormeraInfo.Instance.IsEnterLicenceButtonVisible = false;
            }

            // These dashboard flags are the defaults per edition.
            // updateLicenseDependentFlagsInTormeraView and the Radiotracker tab setup overwrite
            // some of them later, so their final value depends on call order.
            TormeraInfo.Instance.HasDashboard = currentView == TormeraViewType.TormeraOne
                || currentView == TormeraViewType.Radiotracker
                || currentView == TormeraViewType.Light
                || currentView == TormeraViewType.TormeraStandard
                || currentView == TormeraViewType.MusicRocket
                || currentView == TormeraViewType.MusicRecorder;
            // Dashboard search appears only for TormeraOne, Light and MusicRocket. TormeraStandard
            // turns it on later when its licence is standard.
            TormeraInfo.Instance.HasDashboardSearch = currentView == TormeraViewType.TormeraOne
                || currentView == TormeraViewType.Light
                || currentView == TormeraViewType.MusicRocket;
            // Dashboard wishes are on only for TormeraOne and MusicRocket at this point. The
            // Radiotracker branch of the tab setup can turn them on.
            TormeraInfo.Instance.HasDashboardWishes = currentView == TormeraViewType.TormeraOne
                || currentView == TormeraViewType.MusicRocket;
            TormeraInfo.Instance.HasDashboardTopArtists = currentView == TormeraViewType.TormeraOne
                || currentView == TormeraViewType.Light
                || currentView == TormeraViewType.MusicRocket;
            // Capture audio and convert appear on the dashboard only for TormeraOne. Capture video
            // also appears for Light, so Light's dashboard shows search, top artists and capture
            // video.
            TormeraInfo.Instance.HasDashboardCaptureAudio = currentView == TormeraViewType.TormeraOne;
            TormeraInfo.Instance.HasDashboardCaptureVideo = currentView == TormeraViewType.TormeraOne || currentView == TormeraViewType.Light;
            TormeraInfo.Instance.HasDashboardConvert = currentView == TormeraViewType.TormeraOne;
        }

        /// <summary>
        /// Reads featuresValidator, so it must run after that field is assigned. Called earlier,
        /// the field is null and the validator calls throw. initializeTabSelectionModel assigns the
        /// field right before calling this method.
        /// </summary>
        public void updateLicenseDependentFlagsInTormeraView()
        {
            // Only the Stash edition touches this flag. It equals the generic-platinum answer from
            // the validator at the time of the call.
            if (currentView == TormeraViewType.Stash)
            {
                // para from #74.68:1065 "Ergo handelt es sich hier um ein armes, jungfräuliches Flag, das "write 
                // once, never change" schreit." w/r/t IsStashUnlimitedRipping:
                TormeraInfo.Instance.IsStashUnlimitedRipping = featuresValidator.IsGenericPlatinumLicense();
            }
            // The Lanvenex flags below are only assigned when the licence is standard. Otherwise
            // they keep their previous value, which is false unless set elsewhere.
            TormeraInfo.Instance.IsRegType_Standard = featuresValidator.IsStandard();
            if(TormeraInfo.Instance.IsRegType_Standard)
            {
                // TormeraStandard with a standard licence: the online partner gets search with
                // links only and the TormeraOne wishes mode, and the print partner gets both
                // false. Both partners get dashboard search on and dashboard wishes off.
                if (currentView == TormeraViewType.TormeraStandard)
                {
                    TormeraInfo.Instance.IsLANVENEX_2018_PrintVersion = isLanvenexPrintPartnerId;
                    TormeraInfo.Instance.IsLANVENEX_2018_OnlineVersion = isLanvenexOnlinePartnerId;

                    //Dashboard Search
                    TormeraInfo.Instance.HasDashboardSearch = true;
                    // Online partners get search that only shows links and the TormeraOne wishes
                    // job mode. The print partner gets neither.
                    TormeraInfo.Instance.SearchHasOnlyLinksButNoRecord = isLanvenexOnlinePartnerId;

                    //Dashboard Wishes
                    TormeraInfo.Instance.HasDashboardWishes = false;

                    // This overrides the value initCurrentView derived from the edition, which was
                    // false for TormeraStandard.
                    TormeraInfo.Instance.WishesJobSettings_TormeraOneMode = isLanvenexOnlinePartnerId;
                }
                else if (currentView == TormeraViewType.Radiotracker)
                {
                    // For Radiotracker only the online flag is copied. The print flag keeps its
                    // earlier value.
                    TormeraInfo.Instance.IsLANVENEX_2018_OnlineVersion = isLanvenexOnlinePartnerId;
                }
            }
        }

        /// <summary>
        /// Maps the Ellemex ProductState registry value to a registration state. The result starts
        /// as TrialEnded. A ProductState outside 0 to 4, or any exception while reading or
        /// converting, leaves TrialEnded or whatever was set before the failure. The outcome is
        /// logged at important level every time.
        /// </summary>
        private EllemexRegistration readEllemexRegistration()
        {
            EllemexRegistration retval = EllemexRegistration.TrialEnded;
            try
            {
                // try with HKEY_LOCAL_MACHINE first since otherwise we'd miss keys of ProductState == EllemexRegistryValue_PlatinumProduct
                object productState = Microsoft.Win32.Registry.GetValue(EllemexRegistryKey_HKLM, "ProductState", null);
                // Registry.GetValue returns null when the key is missing, or when the value is
                // missing and the default is null. Only a null from HKLM triggers the HKCU read.
                if (productState == null)
                {
                    // did not find key in HKLM, try with HKCU
                    productState = Microsoft.Win32.Registry.GetValue(EllemexRegistryKey_HKCU, "ProductState", (object)EllemexRegistryValue_NoProductsInstalled);
                }
                // Convert.ToInt32(null) gives 0, so a key missing from both hives ends as
                // NoProductsInstalled and TrialEnded. A non-numeric string throws, and the outer
                // catch logs it.
                int nProductState = Convert.ToInt32(productState);

                switch (nProductState)
                {
                    case EllemexRegistryValue_NoProductsInstalled:
                        // Mr. ByEllemex told me (-17124) to use this value to track if the user actually went trough the installation wizard and had the chance to use the trial
                    case EllemexRegistryValue_TrialExpired:
                        retval = EllemexRegistration.TrialEnded;
                        break;

                    case EllemexRegistryValue_TrialVersion:
                        // try reading expiration date from HKEY_LOCAL_MACHINE first since otherwise we'd miss its presence in our package of platinum
                        object productExpiredTime = Microsoft.Win32.Registry.GetValue(EllemexRegistryKey_HKLM, "ProductExpiredTime", null);
                        if (productExpiredTime == null)
                        {
                            // this key is not present in HKLM, try with HKCU
                            productExpiredTime = Microsoft.Win32.Registry.GetValue(EllemexRegistryKey_HKCU, "ProductExpiredTime", 0);
                        }
                        // Treats the value as seconds since 1970-01-01. That date is converted to
                        // local time so it can be compared with the local DateTime.Now. A value of
                        // 0 or below leaves the epoch itself, which is in the past, so the result
                        // is TrialEnded.
                        DateTime dtTrial = new DateTime(1970, 1, 1).ToLocalTime();
                        int nProductExpiredTime = Convert.ToInt32(productExpiredTime);
                        if (nProductExpiredTime > 0)
                        {
                            dtTrial = dtTrial.AddSeconds(nProductExpiredTime);
                        }
                        // Example: a stored expiry one day in the future yields InTrial, and one
                        // second in the past yields TrialEnded.
                        retval = dtTrial > DateTime.Now ? EllemexRegistration.InTrial : EllemexRegistration.TrialEnded;
                        break;

                    case EllemexRegistryValue_OtherProducts:
                        // buying the Bandicut OEM SDK will trigger an installation of Ellemex which will set its EllemexRegistryKey value to OtherProducts
                        // we treat this as if our trial period is active, and then the user will experience our trial period of two weeks (-19378)
                        if (string.IsNullOrEmpty(CommonConfig.Instance.ProductExpiredTime))
                        {
                            // The first time OtherProducts is seen with no stored date, the trial
                            // ends 15 days from now. The date is stored as the ToBinary string of
                            // a local DateTime.
                            DateTime expire = DateTime.Now + new TimeSpan(15, 0, 0, 0);
                            CommonConfig.Instance.ProductExpiredTime = expire.ToBinary().ToString();
                            retval = EllemexRegistration.InTrial;
                        }
                        else
                        {
                            // A stored date that does not parse is logged and counts as expired.
                            // The stored date is never moved forward here, so the trial ends once
                            // DateTime.Now passes it.
                            bool inTrial = false;
                            try
                            {
                                DateTime expire = DateTime.FromBinary(long.Parse(CommonConfig.Instance.ProductExpiredTime));
                                inTrial = expire > DateTime.Now;
                            }
                            catch (Exception exc)
                            {
                                Logger.Instance().WriteLog(LogLevels.LOGLEVEL_ERROR, "ERROR reading our ProductExpiredTime registry value: " + exc.Message);
                            }
                            retval = inTrial ? EllemexRegistration.InTrial : EllemexRegistration.TrialEnded;
                        }
                        break;

                    // Only this value gives Registered.
                    case EllemexRegistryValue_PlatinumProduct:
                        retval = EllemexRegistration.Registered;
                        break;
                }
            }
            catch (Exception exc)
            {
                Logger.Instance().WriteLog(LogLevels.LOGLEVEL_ERROR, "ERROR reading Ellemex registry value: " + exc.Message);
            }
            Logger.Instance().WriteLog(LogLevels.LOGLEVEL_IMPORTANT, "Ellemex registration = " + retval);
            return retval;
        }

        // #0: icon name, #1: alternative logo, #2: color StaticResource name, #3+#4+#5: logo text parts
        public string[] getTormeraInAppLogo()
        {
            // Precedence is: generation check, then DvdNext, then Beta, then the edition. Each
            // array has six entries, and null marks a part that is absent. For example,
            // Radiotracker with the radio-grabber partner returns the RadioGrabber icon, the rg
            // color and the text "tormera ", "radiograbber", " 2018".
            if (GenUtils.GetTormeraAppGeneration() == "2099")
            {
                // Trunk builds use the one logo with a trunk suffix and their own color, whatever
                // the edition.
                return new string[] { "ic_TormeraLogo_TormeraOne", null, "Brush_productLogoColor_aotrunk", "tormera one ", "trunk", null };
            }
            if (TormeraInfo.Instance.IsDvdNextVersion)
            {
                // DvdNext supplies only an icon and an image logo. It has no color and no text
                // parts.
                return new string[] { "ic_TormeraLogo_DNC", "im_TormeraLogo_DNC", null, null, null, null };
            }
            if (TormeraInfo.Instance.IsBeta)
            {
                return new string[] { "ic_TormeraLogo_TormeraOne", null, "Brush_productLogoColor_aobeta", "tormera one ", "beta", null };
            }
            switch (currentView)
            {
                case TormeraViewType.TormeraOne:
                    return new string[] { "ic_TormeraLogo_TormeraOne", null, "Brush_productLogoColor_ao", "tormera ", "one", " 2018" };
                case TormeraViewType.TormeraStandard:
                    return new string[] { "ic_TormeraLogo_TormeraOne", null, "Brush_productLogoColor_ao", "tormera ", "one", " charts edition" };
                case TormeraViewType.Tunebite:
                    return new string[] { "ic_TormeraLogo_Tunebite", null, "Brush_productLogoColor_tb", "tormera ", "tunebite", " 2018" };
                case TormeraViewType.Radiotracker:
                {
                    // The partner flag swaps the whole entry: icon, color and middle text all
                    // change together.
                    if (!isRadioGrabberPartnerId)
                        return new string[] { "ic_TormeraLogo_RadioTracker", null, "Brush_productLogoColor_rt", "tormera ", "radiotracker", " 2018" };
                    else
                        return new string[] { "ic_TormeraLogo_RadioGrabber", null, "Brush_productLogoColor_rg", "tormera ", "radiograbber", " 2018" };
                }
                case TormeraViewType.Light:
                {
                    // The special light partner is shown with the TormeraOne text and a standard
                    // suffix, not the light text.
                    if (!isSpecialLightVersionPartnerId)
                        return new string[] { "ic_TormeraLogo_TormeraLight", null, "Brush_productLogoColor_light", "tormera ", "light", " 2018" };
                    else
                        return new string[] { "ic_TormeraLogo_TormeraLight_SE", null, "Brush_productLogoColor_aostandard", "tormera ", "one", " 2018 standard" };
                }
                case TormeraViewType.Moviebox:
                    return new string[] { "ic_TormeraLogo_MovieBox", null, "Brush_productLogoColor_mb", "tormera ", "moviebox", " 2018" };
                case TormeraViewType.Stash:
                    // Stash uses only the alternative image logo. The icon, color and text entries
                    // are all null.
                    return new string[] { null, "im_TormeraLogo_Stash", null, null, null, null };
                case TormeraViewType.MusicRocket:
                    return new string[] { "ic_TormeraLogo_Music", null, "Brush_productLogoColor_mrocket", "tormera ", "musicrocket", " 2018" };
                case TormeraViewType.Universe:
                    return new string[] { "ic_TormeraLogo_Universe", null, "Brush_productLogoColor_mzoom", "tormera ", "music zoom", null };
                case TormeraViewType.MusicRecorder:
                    return new string[] { "ic_TormeraLogo_TormeraOne", null, "Brush_productLogoColor_mrByEllemex", "tormera ", "music recorder ", null };
            }
            // Reached only for an edition not listed in the switch, and matches TormeraOne.
            return new string[] { "ic_TormeraLogo_TormeraOne", null, "Brush_productLogoColor_ao", "tormera ", "one", " 2018" };
        }

        public Uri getCurrentAppIconUri()
        {
            string icon = null;

            if (TormeraInfo.Instance.IsDvdNextVersion)
            {
                icon = "DvdNext.ico";
            }
            else
            {
                switch (currentView)
                {
                    case TormeraViewType.TormeraOne:
                    case TormeraViewType.TormeraStandard:
                        icon = "Tormera.ico";
                        break;
                    case TormeraViewType.Tunebite:
                        icon = "TormeraTunebite.ico";
                        break;
                    case TormeraViewType.Radiotracker:
                        icon = "TormeraRadiotracker.ico";
                        break;
                    case TormeraViewType.Light:
                        icon = "TormeraLight.ico";
                        break;
                    case TormeraViewType.Moviebox:
                        icon = "TormeraMoviebox.ico";
                        break;
                    case TormeraViewType.Stash:
                        icon = "stash.ico";
                        break;
                    case TormeraViewType.MusicRocket:
                        icon = "TormeraMusicRocket.ico";
                        break;
                    case TormeraViewType.Universe:
                        icon = "TormeraMusicZoom.ico";
                        break;
                    case TormeraViewType.MusicRecorder:
                        icon = "TormeraMusicRecorderPoweredByEllemex.ico";
                        break;
                    default:
                        icon = "Tormera.ico";
                        break;
                }
            }
            Uri retval = null;
            if (!String.IsNullOrEmpty(icon))
            {
                try
                {
                    retval = new Uri("pack://application:,,,/TormeraGUI;component/Resources/Icons/" + icon, UriKind.Absolute);
                }
                catch (Exception)
                {
                }
            }
            return retval;
        }

        /// <summary>
        /// Returns the same name whatever the edition or flags.
        /// </summary>
        public string getDefaultSplashFileName()
        {
            return "splash.bmp";
        }

        public string getCurrentSplashFileName()
        {
            // DvdNext is checked before the 2099 generation here, which is the reverse of the
            // order in getTormeraInAppLogo.
            if (TormeraInfo.Instance.IsDvdNextVersion)
            {
                return "splashdvdnext.bmp";
            }
            if (GenUtils.GetTormeraAppGeneration() == "2099")
            {
                return "splashTrunk.bmp";
            }
            // The edition cases follow the logo choice: the radio-grabber and special-light
            // partner flags pick their own bitmaps, and TormeraOne shares its splash with
            // TormeraStandard.
            switch (currentView)
            {
                case TormeraViewType.TormeraOne:
                case TormeraViewType.TormeraStandard:
                    return "splash.bmp";
                case TormeraViewType.Tunebite:
                    return "splashTunebite.bmp";
                case TormeraViewType.Radiotracker:
                {
                    if (!isRadioGrabberPartnerId)
                        return "splashRadiotracker.bmp";
                    else
                        return "splashRadiograbber.bmp";
                }
                case TormeraViewType.Light:
                {
                    if (!isSpecialLightVersionPartnerId)
                        return "splashTormeraLight.bmp";
                    else
                        return "splashTormeraLight_SE.bmp";
                }
                case TormeraViewType.Moviebox:
                    return "splashMovieBox.bmp";
                case TormeraViewType.Stash:
                    return "splashStash.bmp";
                case TormeraViewType.MusicRocket:
                    return "splashMusic.bmp";
                case TormeraViewType.Universe:
                    return "splashMusicZoom.bmp";
                case TormeraViewType.MusicRecorder:
                    return "splashMusicRecorderByEllemex.bmp";
            }
            // Reached only for an edition not listed in the switch.
            return "splash.bmp";
        }

        /// <summary>
        /// Filled by initAllSkins in display order, with the Stash skin first and the newest of the
        /// others next. getAvailableSkinList keeps this order.
        /// </summary>
        private List<SkinFrameStrings> allSkins = new List<SkinFrameStrings>();
        /// <summary>
        /// Compared exactly and case-sensitively in isSkinAllowed. getDefaultSkin returns it for
        /// the Stash edition.
        /// </summary>
        private string STASH_SKIN_NAME = "a14stashimi";

        /// <summary>
        /// Copies STASH_SKIN_DISPLAY_NAME at call time, so a later change to that field does not
        /// reach the list.
        /// </summary>
        void initAllSkins()
        {
            allSkins.Add(new SkinFrameStrings(STASH_SKIN_NAME, STASH_SKIN_DISPLAY_NAME));
            // insert newer skins before this line
            allSkins.Add(new SkinFrameStrings("a2017dark02", "Media World"));
            allSkins.Add(new SkinFrameStrings("a2017dark01", "Dark"));
            allSkins.Add(new SkinFrameStrings("a14light01", "Snow"));
            allSkins.Add(new SkinFrameStrings("a14dark02", "Skyline"));
            allSkins.Add(new SkinFrameStrings("a14dark03", "In Concert"));
            allSkins.Add(new SkinFrameStrings("a14dark09", "Beach (animated)"));
            allSkins.Add(new SkinFrameStrings("a14dark04", "Nature (animated)"));
            allSkins.Add(new SkinFrameStrings("a14dark07", "Intense Blue"));
            allSkins.Add(new SkinFrameStrings("a12dark01", "Dark Tormera 12"));
            allSkins.Add(new SkinFrameStrings("dark", "Dark Tormera 10"));
        }

        /// <summary>
        /// Filters allSkins through isSkinAllowed and returns new entries with lower-cased names,
        /// so callers cannot alter allSkins through the result. After one initCurrentView call, a
        /// Stash PC gets one entry and any other PC gets the ten others.
        /// </summary>
        public List<SkinFrameStrings> getAvailableSkinList()
        {
            List<SkinFrameStrings> retval = new List<SkinFrameStrings>();
            foreach (SkinFrameStrings s in allSkins)
            {
                if (isSkinAllowed(s.SkinName))
                {
                    retval.Add(new SkinFrameStrings(s.SkinName.ToLower(), s.DisplayedValue));
                }
            }
            return retval;
        }

        /// <summary>
        /// Chooses by edition, while isSkinAllowed chooses by IsStashPC. The two tests are
        /// separate.
        /// </summary>
        public string getDefaultSkin()
        {
            return currentView == TormeraViewType.Stash ? STASH_SKIN_NAME : "a2017dark02";
        }

        /// <summary>
        /// On a Stash PC only "a14stashimi" passes. Elsewhere every name except that one passes,
        /// including names not in allSkins.
        /// </summary>
        public bool isSkinAllowed(string skinName)
        {
            if (!TormeraInfo.Instance.IsStashPC && skinName == STASH_SKIN_NAME)
            {
                return false;
            }
            else if (TormeraInfo.Instance.IsStashPC && skinName != STASH_SKIN_NAME)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The base version reports every tab as disabled, so addTab adds nothing unless a derived
        /// class overrides this method.
        /// </summary>
        protected virtual bool tabIsDisabledByStartupUtils(ETabButtonsSelection tab)
        {
            return true;
        }

        /// <summary>
        /// Null until initializeTabSelectionModel assigns it.
        /// updateLicenseDependentFlagsInTormeraView and the Radiotracker tab branch call through
        /// it.
        /// </summary>
        private IFeaturesValidator featuresValidator;

        /// <summary>
        /// Skips a disabled tab entirely. Otherwise the tab is added to the model and registered as
        /// available even when VisibleTabsConfig marks it hidden, keyed by the enum member's name.
        /// In that case it is only flagged not visible.
        /// </summary>
        private void addTab(TabButtonSelectionModel tabSelectionModel, ETabButtonsSelection tab, TabResNames tabResourceType, TabButtonGroupType groupType)
        {
            if (tabIsDisabledByStartupUtils(tab))
            {
                return;
            }
            TabButtonSelectionData d = new TabButtonSelectionData(tab, tabResourceType, groupType, !VisibleTabsConfig.Instance.GetTabHidden(tab.ToString()));
            tabSelectionModel.LstTabButtonSelectionData.Add(d);
            MainWndStatus.Instance.addAvailableTab(tab);
        }

        /// <summary>
        /// The order here matters. The validator is assigned first, then the licence flags are
        /// refreshed, and only then are the tabs chosen, because the TormeraStandard, Radiotracker
        /// and Tunebite branches read flags set by that refresh.
        /// </summary>
        public void initializeTabSelectionModel(TabButtonSelectionModel tabSelectionModel, IFeaturesValidator fv)
        {
            featuresValidator = fv;
            updateLicenseDependentFlagsInTormeraView();
            bool isCurrentLanguageGerman = LanguageSupport.IsCurrentLanguageGerman;

            // This partner gets a fixed set of six tabs and returns at once. It skips the
            // dashboard tab, the hidden-tab call and the edition switch.
            if (ConfigUpdate.Instance.PartnerId == "MitaLia")
            {
                // See #61.821
                // MUSIC & MORE
                addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_RADIO, TabResNames.radio, TabButtonGroupType.Music_More); //---- Radio
                addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_WISHES, TabResNames.wishes, TabButtonGroupType.Music_More); //---- Media Search
                // MEDIA CENTER
                addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_MUSIC_PLAYER, TabResNames.music, TabButtonGroupType.Media_Center);
                addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_MOVIES, TabResNames.movies_entertainment, TabButtonGroupType.Media_Center);
                addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_MEDIA_FILES, TabResNames.media_files, TabButtonGroupType.Media_Center);
                addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_PLAYLIST, TabResNames.playlist, TabButtonGroupType.Media_Center);
                return;
            }

            // The dashboard tab comes first when it is present. Editions without it, such as
            // Tunebite, Moviebox, Stash and Universe, get it registered as hidden instead.
            if (TormeraInfo.Instance.HasDashboard)
            {
                addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_DASHBOARD, TabResNames.dashboard, TabButtonGroupType.DashboardGroup);
            }
            else
            {
                tabSelectionModel.addHiddenTab(ETabButtonsSelection.BUTTON_DASHBOARD);
            }

            switch (currentView)
            {
                case TormeraViewType.TormeraOne:
                // Any edition not listed below gets the full TormeraOne tab set.
                default:
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_RADIO, TabResNames.radio, TabButtonGroupType.Music_More); //---- Radio
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_SEARCH, TabResNames.search, TabButtonGroupType.Music_More); //---- Search
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_WISHES, TabResNames.wishes, TabButtonGroupType.Music_More); //---- Wishes
                    // The TV tab is offered only when the current language is German. The same
                    // rule appears in the other branches that add BUTTON_VIDEOS.
                    if (isCurrentLanguageGerman)
                        addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_VIDEOS, TabResNames.tv, TabButtonGroupType.Music_More); //---- TV
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_PODCASTS, TabResNames.podcasts, TabButtonGroupType.Music_More); //---- Podcasts
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_AUDIO_VIDEO_STREAMING, TabResNames.music_television, TabButtonGroupType.Music_More); //---- Streaming
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_CAPTURE_AUDIO, TabResNames.capture_audio, TabButtonGroupType.Capture);
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_CAPTURE_VIDEO, TabResNames.capture_video, TabButtonGroupType.Capture);
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_CONVERT, TabResNames.convert, TabButtonGroupType.Convert);
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_DVD_RIP, TabResNames.dvdrip, TabButtonGroupType.Convert);
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_MUSIC_PLAYER, TabResNames.music, TabButtonGroupType.Media_Center);
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_MOVIES, TabResNames.movies_entertainment, TabButtonGroupType.Media_Center);
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_MEDIA_FILES, TabResNames.media_files, TabButtonGroupType.Media_Center);
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_PLAYLIST, TabResNames.playlist, TabButtonGroupType.Media_Center);
                    break;

                case TormeraViewType.TormeraStandard:
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_RADIO, TabResNames.radio, TabButtonGroupType.Music_More); //---- Radio
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_SEARCH, TabResNames.search, TabButtonGroupType.Music_More); //---- Search
                    // The wishes tab appears here only for the online partner, which matches the
                    // flags set in updateLicenseDependentFlagsInTormeraView.
                    if (TormeraInfo.Instance.IsLANVENEX_2018_OnlineVersion)
                        addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_WISHES, TabResNames.wishes, TabButtonGroupType.Music_More); //---- Wishes
                    if (isCurrentLanguageGerman)
                        addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_VIDEOS, TabResNames.tv, TabButtonGroupType.Music_More);
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_PODCASTS, TabResNames.podcasts, TabButtonGroupType.Music_More);
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_AUDIO_VIDEO_STREAMING, TabResNames.music_television, TabButtonGroupType.Music_More);
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_MUSIC_PLAYER, TabResNames.music, TabButtonGroupType.Media_Center);
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_MEDIA_FILES, TabResNames.media_files, TabButtonGroupType.Media_Center);
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_PLAYLIST, TabResNames.playlist, TabButtonGroupType.Media_Center);
                    break;

                case TormeraViewType.Radiotracker:
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_RADIO, TabResNames.radio, TabButtonGroupType.Music_More); //---- Radio
                    // Without a generic premium licence Radiotracker gets the wishes tab, and
                    // dashboard wishes turn on unless the online Lanvenex flag is set. With
                    // premium, dashboard wishes keep their earlier value, which initCurrentView
                    // set to false. This runs after the dashboard tab was added.
                    if (!featuresValidator.IsGenericPremiumLicense())
                    {
                        addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_WISHES, TabResNames.wishes, TabButtonGroupType.Music_More); //---- Wishes
                        TormeraInfo.Instance.HasDashboardWishes = !TormeraInfo.Instance.IsLANVENEX_2018_OnlineVersion;
                    }
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_PODCASTS, TabResNames.podcasts, TabButtonGroupType.Music_More);
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_AUDIO_VIDEO_STREAMING, TabResNames.music_television, TabButtonGroupType.Music_More);
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_MUSIC_PLAYER, TabResNames.music, TabButtonGroupType.Media_Center);
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_MOVIES, TabResNames.movies_entertainment, TabButtonGroupType.Media_Center);
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_MEDIA_FILES, TabResNames.media_files, TabButtonGroupType.Media_Center);
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_PLAYLIST, TabResNames.playlist, TabButtonGroupType.Media_Center);
                    break;

                case TormeraViewType.Tunebite:
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_CAPTURE_AUDIO, TabResNames.capture_audio, TabButtonGroupType.Capture);
                    // IsRegType_Standard was just refreshed by
                    // updateLicenseDependentFlagsInTormeraView. A standard licence drops capture
                    // video and the German TV tab for Tunebite.
                    if (!TormeraInfo.Instance.IsRegType_Standard)
                    {
                        addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_CAPTURE_VIDEO, TabResNames.capture_video, TabButtonGroupType.Capture);
                        if (isCurrentLanguageGerman)
                        {
                            addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_VIDEOS, TabResNames.tv, TabButtonGroupType.Capture);
                        }
                    }
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_CONVERT, TabResNames.convert, TabButtonGroupType.Convert);
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_DVD_RIP, TabResNames.dvdrip, TabButtonGroupType.Convert);
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_MUSIC_PLAYER, TabResNames.music, TabButtonGroupType.Media_Center);
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_MOVIES, TabResNames.movies_entertainment, TabButtonGroupType.Media_Center);
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_MEDIA_FILES, TabResNames.media_files, TabButtonGroupType.Media_Center);
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_PLAYLIST, TabResNames.playlist, TabButtonGroupType.Media_Center);
                    break;

                case TormeraViewType.Light:
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_RADIO, TabResNames.radio, TabButtonGroupType.Music_More); //---- Radio
                    if (isCurrentLanguageGerman)
                    {
                        addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_VIDEOS, TabResNames.tv, TabButtonGroupType.Music_More);
                    }
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_PODCASTS, TabResNames.podcasts, TabButtonGroupType.Music_More);
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_AUDIO_VIDEO_STREAMING, TabResNames.music_television, TabButtonGroupType.Music_More);
                    // Light reuses the capture-video and search buttons with YouTube resource
                    // names in their own group, so the same button ids show different labels here.
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_CAPTURE_VIDEO, TabResNames.capture_youtube, TabButtonGroupType.Youtube_Downloader);
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_SEARCH, TabResNames.youtube_music, TabButtonGroupType.Youtube_Downloader);
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_MUSIC_PLAYER, TabResNames.music, TabButtonGroupType.Media_Center);
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_MOVIES, TabResNames.movies_entertainment, TabButtonGroupType.Media_Center);
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_MEDIA_FILES, TabResNames.media_files, TabButtonGroupType.Media_Center);
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_PLAYLIST, TabResNames.playlist, TabButtonGroupType.Media_Center);
                    break;

                case TormeraViewType.Moviebox:
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_CONVERT, TabResNames.convert, TabButtonGroupType.Convert);
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_DVD_RIP, TabResNames.dvdrip, TabButtonGroupType.Convert);
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_CAPTURE_VIDEO, TabResNames.capture_video, TabButtonGroupType.Capture);
                    if (isCurrentLanguageGerman)
                    {
                        addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_VIDEOS, TabResNames.tv, TabButtonGroupType.Capture);
                    }
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_MOVIES, TabResNames.movies_entertainment, TabButtonGroupType.Media_Center);
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_PLAYLIST, TabResNames.playlist, TabButtonGroupType.Media_Center);
                    break;

                // Stash gets only radio, search, wishes, music player and playlist.
                case TormeraViewType.Stash:
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_RADIO, TabResNames.radio, TabButtonGroupType.Music_More); //---- Radio
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_SEARCH, TabResNames.search, TabButtonGroupType.Music_More); //---- Search
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_WISHES, TabResNames.wishes, TabButtonGroupType.Music_More); //---- Wishes
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_MUSIC_PLAYER, TabResNames.music, TabButtonGroupType.Media_Center);
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_PLAYLIST, TabResNames.playlist, TabButtonGroupType.Media_Center);
                    break;

                // MusicRocket and MusicRecorder share the same tab set. They differ only in the
                // flags set elsewhere.
                case TormeraViewType.MusicRocket:
                case TormeraViewType.MusicRecorder:
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_RADIO, TabResNames.radio, TabButtonGroupType.Music_More); //---- Radio
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_SEARCH, TabResNames.search, TabButtonGroupType.Music_More); //---- Search
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_WISHES, TabResNames.wishes, TabButtonGroupType.Music_More); //---- Wishes
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_PODCASTS, TabResNames.podcasts, TabButtonGroupType.Music_More);
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_AUDIO_VIDEO_STREAMING, TabResNames.music_television, TabButtonGroupType.Music_More); //---- Streaming
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_MUSIC_PLAYER, TabResNames.music, TabButtonGroupType.Media_Center);
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_MOVIES, TabResNames.movies_entertainment, TabButtonGroupType.Media_Center);
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_MEDIA_FILES, TabResNames.media_files, TabButtonGroupType.Media_Center);
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_PLAYLIST, TabResNames.playlist, TabButtonGroupType.Media_Center);
                    break;

                // Universe has no dashboard, which initCurrentView set up, so search is its only
                // visible tab.
                case TormeraViewType.Universe:
                    addTab(tabSelectionModel, ETabButtonsSelection.BUTTON_SEARCH, TabResNames.search, TabButtonGroupType.Music_More);
                    break;
            }
        }
    }
}
