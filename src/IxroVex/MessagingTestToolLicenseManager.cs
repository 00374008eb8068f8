/*
 * Acts as the license manager for a messaging test tool: it holds a chosen view, product and
 * registration type instead of checking real keys. It stores these three in CommonConfig and
 * derives feature levels and the buy-now button state from them. Feature levels come from the
 * nested matrix, which maps product and registration type to one of four buy-now groups and looks
 * the feature up in a small table. The start-up and exit features are the exception, since
 * OverrideStartupAndExitFlags can override them. Static helpers list which views, products and
 * registration types fit together.
 */
using Dialog_API;
using ManagedConfig;
using ManagedInterfaces;
using BelsaTra.Utils;
using System.Collections.Generic;

namespace IxroVex
{
    public class MessagingTestToolLicenseManager : ILicenseManager
    {
        private TormeraViewType _view = TormeraViewType.TormeraOne;
        public TormeraViewType tormeraView
        {
            get { return _view; }
            // Setting the view also sets the active and preferred view in DialogAPIStatics, so the
            // dialog layer follows it.
            set { _view = value; DialogAPIStatics.ActiveTormeraView = DialogAPIStatics.PreferredTormeraView = value; }
        }
        /// <summary>
        /// Defaults are the Classic product with Demo registration; together with the view, these
        /// decide every feature level and button state below.
        /// </summary>
        public TormeraProductId productId = TormeraProductId.TormeraProductIdClassic;
        public TormeraRegistrationType regType = TormeraRegistrationType.TormeraRegistrationTypeDemo;

        /// <summary>
        /// Created eagerly; with the private constructor, Instance is the only object of this
        /// class.
        /// </summary>
        public static MessagingTestToolLicenseManager Instance { get; private set; } = new MessagingTestToolLicenseManager();

        private MessagingTestToolLicenseManager()
        {
        }

        public void saveToRegistry()
        {
            // Writes the app version and the three selections as ints; loadFromRegistry reads the
            // same four settings back.
            CommonConfig.Instance.MessagingTestTool_AppVersion = TormeraInfo.Instance.AppVersion;
            CommonConfig.Instance.MessagingTestTool_TormeraView = (int)tormeraView;
            CommonConfig.Instance.MessagingTestTool_ProductId = (int)productId;
            CommonConfig.Instance.MessagingTestTool_RegistrationType = (int)regType;
        }

        public void loadFromRegistry()
        {
            // Replaces the running app version with the stored one.
            TormeraInfo.Instance.AppVersion = CommonConfig.Instance.MessagingTestTool_AppVersion;
            // Goes through the tormeraView setter, so loading also switches the active and
            // preferred view. The stored ints are cast without a range check.
            tormeraView = (TormeraViewType)CommonConfig.Instance.MessagingTestTool_TormeraView;
            productId = (TormeraProductId)CommonConfig.Instance.MessagingTestTool_ProductId;
            regType = (TormeraRegistrationType)CommonConfig.Instance.MessagingTestTool_RegistrationType;
        }

        #region Licensing

        /// <summary>
        /// Most ILicenseManager members are fixed: no key, every license string reported valid,
        /// empty product names and actions that do nothing.
        /// </summary>
        public string CurrentLicenseKey { get { return string.Empty; } }

        public void ChangeView(int newView) { }
        public LicenseError CheckLicense(string license) { return LicenseError.ValidLicense; }
        public List<LicenseDetailedInfo> getLicensesDetailedListSorted()
        {
            List<LicenseDetailedInfo> retArray = new List<LicenseDetailedInfo>();

            // Demo gives an empty list; any other type gives one entry holding the current product
            // and registration type as ints.
            if (regType != TormeraRegistrationType.TormeraRegistrationTypeDemo)
            {
                LicenseDetailedInfo info = new LicenseDetailedInfo();
                info.productid = (int)productId;
                info.regtype = (int)regType;
                retArray.Add(info);
            }

            return retArray;
        }
        public List<LicenseData> getLicensesDisplayList()
        {
            // Always returns a single fixed display entry.
            return new List<LicenseData>() { new LicenseData { DisplayString = " - MESSAGING TEST TOOL - " } };
        }
        public string GetProductNameForLicense(string key) { return string.Empty; }
        public string GetProductVersionForLicense(string key) { return string.Empty; }
        public bool IsDemoLicense() { return regType == TormeraRegistrationType.TormeraRegistrationTypeDemo; }
        public bool IsLicenseContainingAbo() { return false; }
        public void openEditLicenseDlg(LicenseEditDialogParams dialogParams) { }
        public void RegisterLicense(string license, ManagedInterfaces.EnumActionAfterLicenseOk managedAction, string productName) { }
        public void removeLicense(int serialNumberIndex) { }

        public static List<TormeraViewType> getValidViewsForVersion(string version)
        {
            // Any version string gets the same eight views.
            return new List<TormeraViewType> {
                TormeraViewType.TormeraOne, TormeraViewType.Tunebite, TormeraViewType.Radiotracker,
                TormeraViewType.Light, TormeraViewType.Moviebox, TormeraViewType.TormeraStandard,
                TormeraViewType.MusicRocket, TormeraViewType.MusicRecorder
            };
        }

        /// <summary>
        /// Each view maps to one product, and TormeraStandard shares the Classic product with
        /// TormeraOne. Any unlisted view returns null, so callers have to handle null.
        /// </summary>
        public static List<TormeraProductId> getValidProductsForView(TormeraViewType viewType)
        {
            switch (viewType)
            {
                case TormeraViewType.TormeraOne: return new List<TormeraProductId> { TormeraProductId.TormeraProductIdClassic };
                case TormeraViewType.Tunebite: return new List<TormeraProductId> { TormeraProductId.TormeraProductIdTunbite };
                case TormeraViewType.Radiotracker: return new List<TormeraProductId> { TormeraProductId.TormeraProductIdRadiotracker };
                case TormeraViewType.Light: return new List<TormeraProductId> { TormeraProductId.TormeraProductIdLight };
                case TormeraViewType.Moviebox: return new List<TormeraProductId> { TormeraProductId.TormeraProductIdMoviebox };
                case TormeraViewType.TormeraStandard: return new List<TormeraProductId> { TormeraProductId.TormeraProductIdClassic };
                case TormeraViewType.MusicRocket: return new List<TormeraProductId> { TormeraProductId.TormeraProductIdMusicRocket };
                case TormeraViewType.MusicRecorder: return new List<TormeraProductId> { TormeraProductId.TormeraProductIdMusicRecorder };
                default: break;
            }
            return null;
        }

        /// <summary>
        /// The allowed registration types differ per view. Light, TormeraStandard and
        /// MusicRecorder allow only Retail. An unlisted view returns null.
        /// </summary>
        public static List<TormeraRegistrationType> getValidRegistrationTypes(TormeraViewType viewType)
        {
            switch (viewType)
            {
                case TormeraViewType.TormeraOne: return new List<TormeraRegistrationType> {
                    TormeraRegistrationType.TormeraRegistrationTypeDemo,
                    TormeraRegistrationType.TormeraRegistrationTypeRetailTormera
                };
                // Tunebite and Radiotracker are the only views that also allow RetailSubProduct.
                case TormeraViewType.Tunebite:
                case TormeraViewType.Radiotracker: return new List<TormeraRegistrationType> {
                    TormeraRegistrationType.TormeraRegistrationTypeDemo,
                    TormeraRegistrationType.TormeraRegistrationTypeRetail,
                    TormeraRegistrationType.TormeraRegistrationTypeRetailSubProduct,
                    TormeraRegistrationType.TormeraRegistrationTypeRetailTormera
                };
                case TormeraViewType.Light:
                case TormeraViewType.TormeraStandard: return new List<TormeraRegistrationType> {
                    TormeraRegistrationType.TormeraRegistrationTypeRetail
                };
                case TormeraViewType.Moviebox:
                case TormeraViewType.MusicRocket: return new List<TormeraRegistrationType> {
                    TormeraRegistrationType.TormeraRegistrationTypeDemo,
                    TormeraRegistrationType.TormeraRegistrationTypeRetail,
                    TormeraRegistrationType.TormeraRegistrationTypeRetailTormera
                };
                case TormeraViewType.MusicRecorder: return new List<TormeraRegistrationType> {
                    TormeraRegistrationType.TormeraRegistrationTypeRetail
                };
                default: break;
            }
            return null;
        }

        public int GetBestFeatureLevel(int _feature)
        {
            EnumTormeraFeatures feature = (EnumTormeraFeatures)_feature;
            // Overrides count only for the start-up and exit features. Other features, or these
            // two without an override, take the matrix level for the current product and
            // registration type.
            if (feature == EnumTormeraFeatures.FEATURE_AOS || feature == EnumTormeraFeatures.FEATURE_AOE)
            {
                if (featureLimitationOverrides.ContainsKey(feature))
                {
                    // The override's enum value is returned as its int.
                    return (int)featureLimitationOverrides[feature];
                }
            }
            return matrix.getBestFeatureLevel(feature, productId, regType);
        }

        public void overrideFeatureLimitation(EnumTormeraFeatures feature, FeatureLimitationType? newFeatureLimitation)
        {
            // A value sets or replaces the override; null removes it, so the matrix level applies
            // again.
            if (newFeatureLimitation.HasValue)
            {
                featureLimitationOverrides[feature] = newFeatureLimitation.Value;

            }
            else
            {
                featureLimitationOverrides.Remove(feature);
            }
        }

        /// <summary>
        /// Holds at most one entry per feature and is filled only through
        /// overrideFeatureLimitation.
        /// </summary>
        private Dictionary<EnumTormeraFeatures, FeatureLimitationType> featureLimitationOverrides = new Dictionary<EnumTormeraFeatures, FeatureLimitationType>();
        public void OverrideStartupAndExitFlags(int overrideValueForStartup, int overrideValueForExit)
        {

            FeatureLimitationType? newFeatureLimitationForStartup = null;
            // Input 1 means Advertised, 2 means Enabled, and any other number, such as 0, clears
            // the override. For example, (2, 0) enables start-up and drops any exit override.
            if (overrideValueForStartup == 1)
            {
                newFeatureLimitationForStartup = FeatureLimitationType.FeatLimAdvertised;
            }
            else if (overrideValueForStartup == 2)
            {
                newFeatureLimitationForStartup = FeatureLimitationType.FeatLimEnabled;
            }
            overrideFeatureLimitation(EnumTormeraFeatures.FEATURE_AOS, newFeatureLimitationForStartup);

            FeatureLimitationType? newFeatureLimitationForExit = null;
            if (overrideValueForExit == 1)
            {
                newFeatureLimitationForExit = FeatureLimitationType.FeatLimAdvertised;
            }
            else if (overrideValueForExit == 2)
            {
                newFeatureLimitationForExit = FeatureLimitationType.FeatLimEnabled;
            }
            overrideFeatureLimitation(EnumTormeraFeatures.FEATURE_AOE, newFeatureLimitationForExit);
        }
        #endregion License

        #region Buy-Now-Dialog

        /// <summary>
        /// Table of feature levels per buy-now group. Column 0 holds the feature id, and columns 1
        /// to 4 hold the level for Demo, Standard, SubProduct and Tormera.
        /// </summary>
        internal class FeatureLimitations_GroupedFeatures_Matrix
        {
            /// <summary>
            /// Values start at 1, so each member is the table column to read; column 0 holds the
            /// feature id.
            /// </summary>
            private enum BuyNowGroupIndex { B_Demo = 1, B_Standard, B_SubProduct, B_Tormera };

            /// <summary>
            /// Level codes as stored in the table; undefined is returned for a feature with no row.
            /// </summary>
            private const int undefined = 0;
            private const int invisible = 1;
            private const int advertised = 2;
            private const int excluded = 3;
            private const int limited = 4;
            private const int timelimit = 5;
            private const int sizelimit = 6;
            private const int licOnDem = 7;
            private const int enabled = 8;

            /// <summary>
            /// The row ids and the levels must match the int values of EnumTormeraFeatures and
            /// FeatureLimitationType, because they are compared as raw ints. For example, row
            /// {1,2,8,8,8} gives feature 1 level 2 (advertised) in Demo and level 8 (enabled) in
            /// the other groups.
            /// </summary>
            private int[][] FeatureGroup_BuyNow = new[] {
                new[] { 1, 2, 8, 8, 8},   		// TORMERA_START-UP
                new[] { 2, 2, 8, 8, 8},   		// TORMERA_CLOSE-DOWN
                new[] { 3, 2, 2, 2, 1},
                new[] { 4, 8, 3, 8, 1}
            };

            /// <summary>
            /// Maps a product and registration type to a column. Moviebox Retail counts as
            /// SubProduct, and RetailTormera is the Tormera group only for Classic. Unknown types
            /// fall back to Demo.
            /// </summary>
            private BuyNowGroupIndex getGroupIndex(TormeraProductId productId, TormeraRegistrationType regType)
            {
                switch (regType)
                {
                    case TormeraRegistrationType.TormeraRegistrationTypeDemo:
                        return BuyNowGroupIndex.B_Demo;

                    case TormeraRegistrationType.TormeraRegistrationTypeRetail:
                        if (productId == TormeraProductId.TormeraProductIdMoviebox)
                            return BuyNowGroupIndex.B_SubProduct;
                        else
                            return BuyNowGroupIndex.B_Standard;

                    case TormeraRegistrationType.TormeraRegistrationTypeRetailSubProduct:
                        return BuyNowGroupIndex.B_SubProduct;

                    // For example, Tunebite with RetailTormera gives B_SubProduct, while Classic
                    // with RetailTormera gives B_Tormera.
                    case TormeraRegistrationType.TormeraRegistrationTypeRetailTormera:
                        if (productId != TormeraProductId.TormeraProductIdClassic)
                            return BuyNowGroupIndex.B_SubProduct;
                        else
                            return BuyNowGroupIndex.B_Tormera;
                    default:
                        return BuyNowGroupIndex.B_Demo;
                }
            }

            public int getBestFeatureLevel(EnumTormeraFeatures feature, TormeraProductId productId, TormeraRegistrationType regType)
            {
                BuyNowGroupIndex groupIdx = getGroupIndex(productId, regType);

                // Linear scan where the first row whose id equals the feature wins, and a feature
                // with no row gives undefined (0). For example, feature id 4 with Retail on
                // Classic reads column B_Standard (2) and returns 3, excluded.
                for (int featureIdx = 0; featureIdx < FeatureGroup_BuyNow.Length; featureIdx++)
                {
                    if (FeatureGroup_BuyNow[featureIdx][0] == (int)feature)
                        return (FeatureGroup_BuyNow[featureIdx][(int)groupIdx]);
                }
                return undefined;
            }

            public EnumBuyNowButtonStateType getBuyButtonState(TormeraProductId productId, TormeraRegistrationType regType)
            {
                // Demo gets a close button, Standard and SubProduct an upgrade button, and Tormera
                // none.
                switch (getGroupIndex(productId, regType))
                {
                    case BuyNowGroupIndex.B_Demo:
                        return EnumBuyNowButtonStateType.BUY_BUTTON_TYPE_CLOSE;
                    case BuyNowGroupIndex.B_Standard:
                        return EnumBuyNowButtonStateType.BUY_BUTTON_TYPE_UPGRADE;
                    case BuyNowGroupIndex.B_SubProduct:
                        return EnumBuyNowButtonStateType.BUY_BUTTON_TYPE_UPGRADE;
                    case BuyNowGroupIndex.B_Tormera:
                        return EnumBuyNowButtonStateType.BUY_BUTTON_TYPE_NONE;
                    default:
                        return EnumBuyNowButtonStateType.BUY_BUTTON_TYPE_CLOSE;
                }
            }
        }

        /// <summary>
        /// Each manager has its own matrix, and the table is fixed when the matrix is created.
        /// </summary>
        private FeatureLimitations_GroupedFeatures_Matrix matrix = new FeatureLimitations_GroupedFeatures_Matrix();

        public EnumBuyNowButtonStateType AdjustBuyNowStateByLicense(EnumBuyNowButtonStateType currentState)
        {
            // Level 1 is the matrix's invisible code. When the button-set feature has that level,
            // the button is hidden whatever the group would give; otherwise, the result depends
            // only on product and registration type.
            if (GetBestFeatureLevel((int)EnumTormeraFeatures.FEATURE_BTNSET) == 1)  //hide buy now button
                return EnumBuyNowButtonStateType.BUY_BUTTON_TYPE_NONE;

            return matrix.getBuyButtonState(productId, regType);
        }

        #endregion

        /// <summary>
        /// Fixed members: no start dialog, and preferred view 0.
        /// </summary>
        public void ShowBuyNowAppStart() { }

        public int GetPreferredView() { return 0; }

        public void showBuyNowForTestTool(bool start)
        {
            // start picks the start-up feature; otherwise the exit feature is used.
            EnumTormeraFeatures feature = start ? EnumTormeraFeatures.FEATURE_AOS : EnumTormeraFeatures.FEATURE_AOE;
            // Any level other than Enabled, including an override to Advertised, shows the buy-now
            // dialog for that feature.
            if ((int)FeatureLimitationType.FeatLimEnabled != GetBestFeatureLevel((int)feature)) // Limited or hidden!
            {
                DialogAPI.Instance.ShowBuyNowDialog(feature);
            }
            
            // The additional dialog is requested in every case, after the buy-now dialog if one
            // was shown.
            DialogAPI.Instance.ShowAdditionalDialog();
        }
    }
}
