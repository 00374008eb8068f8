/*
 * Works out, for each feature, how strongly the licensed products limit it. Per-product arrays
 * give a level (FeatLvl) for each feature group, and per-group tables give each feature a demo
 * limit and one limitation per level. The singleton builds both lookups once in its constructor.
 * getCurrentFeatureLimitation then takes the licensed products, keeps the highest level any of
 * them grants for the feature's group, and reads the limitation at that level, with runtime
 * overrides taking precedence. Demo counters are cached in memory and mirrored into Config, and
 * handlePreBuyNowDialog turns a feature, its limitation, level and counter into the dialog type to
 * show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ManagedInterfaces;
using BelsaTra.Utils;
using BelsaTra.BaseServicesNet;

namespace IxroVex
{
    /// <summary>
    /// Each row is laid out as feature id, then demo limit, then one limitation per level, where
    /// the k-th limitation column is the one returned for the FeatLvl whose numeric value is k.
    /// Rows may be shorter than the number of levels, and asking for a level past a row's end
    /// yields Undefined in getFeatureLimitation.
    /// </summary>
    class FeatureLimitations_GroupedFeatures_Matrix
    {
        /// <summary>
        /// addFeaturesGroup casts these numbers straight to FeatureLimitationType, so each must
        /// equal the value of the enum member it is meant to select. undefined (0) is also used in
        /// the demo-limit column, where it simply gives a limit of 0.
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
        /// Row 100 reads demo limit 25, then limited, enabled, enabled for the first three levels;
        /// a level with value 3 or higher falls off the row and gives Undefined.
        /// </summary>
        public UInt32[][] FeatureGroup_Radio = new UInt32[][]
       {
           new UInt32[]{100,25,limited,enabled,enabled},
           new UInt32[]{101,undefined,enabled,excluded,enabled}
       };

        public UInt32[][] FeatureGroup_Wishlist = new UInt32[][]
        {
            new UInt32[]{300,undefined,excluded,enabled,invisible,enabled},
            new UInt32[]{301,undefined,invisible,invisible,enabled,enabled}
        };

        public UInt32[][] FeatureGroup_Search = new UInt32[][]
       {
           new UInt32[]{200,15,limited,enabled,excluded,enabled},
           new UInt32[]{201,15,limited,excluded,excluded,enabled}
       };

        /// <summary>
        /// Rows in this group carry five level columns, so levels up to value 4 resolve here,
        /// against three for Radio.
        /// </summary>
        public UInt32[][] FeatureGroup_CaptureVideo = new UInt32[][]
        {
            new UInt32[]{401,10,enabled,enabled,enabled,enabled,enabled},
            new UInt32[]{402,10,enabled,enabled,excluded,limited,enabled},
            new UInt32[]{409,500,sizelimit,sizelimit,enabled,enabled,enabled},
            new UInt32[]{410,600,timelimit,enabled,enabled,enabled,enabled},
            new UInt32[]{411,1800,enabled,timelimit,enabled,enabled,enabled},
        };

        public UInt32[][] FeatureGroup_ScreenCapturing = new UInt32[][]
        {
            new UInt32[]{407,600,timelimit,enabled,enabled},
            new UInt32[]{408,1800,enabled,timelimit,enabled},
            new UInt32[]{405,0,enabled,enabled,enabled}
        };

        public UInt32[][] FeatureGroup_CaptureAudio = new UInt32[][]
        {
            new UInt32[]{400, 10, limited, enabled, enabled},
            new UInt32[]{406, 10, limited, limited, enabled},
            new UInt32[]{412, 0, enabled, enabled, enabled},
            new UInt32[]{413, 0, excluded, excluded, enabled},
        };

        public UInt32[][] FeatureGroup_Convert = new UInt32[][]
        {
            new UInt32[]{601,120,timelimit,excluded,enabled,enabled},
            new UInt32[]{602,120,timelimit,excluded,enabled,enabled},
            new UInt32[]{600,120,timelimit,excluded,enabled,enabled},
            new UInt32[]{605,600,timelimit,enabled,timelimit,enabled},
            new UInt32[]{604,600,timelimit,excluded,timelimit,enabled},
            new UInt32[]{606,600,timelimit,excluded,timelimit,enabled},
            new UInt32[]{610,120,timelimit,excluded,enabled,enabled},
            new UInt32[]{612,1,limited,limited,limited,limited}
        };

        public UInt32[][] FeatureGroup_DVDrip = new UInt32[][]
        {
            new UInt32[]{611,600,timelimit,enabled}
        };

        /// <summary>
        /// Every demo limit here is 0; the rows differ only in which level first becomes enabled or
        /// licOnDem, which is what getMinLevelToEnableFeature looks for.
        /// </summary>
        public UInt32[][] FeatureGroup_Codecs = new UInt32[][]
        {
            new UInt32[]{700,0, excluded,invisible,invisible, enabled, enabled},
            new UInt32[]{702,0, excluded,invisible,invisible, licOnDem, licOnDem},
            new UInt32[]{701,0, excluded,invisible,invisible, licOnDem, licOnDem},
            new UInt32[]{708,0, excluded,invisible,invisible, enabled, enabled},
            new UInt32[]{709,0, excluded,invisible,invisible, licOnDem, licOnDem},
            new UInt32[]{705,0, excluded,invisible,invisible, excluded, enabled},
            new UInt32[]{706,0, excluded,invisible,invisible, excluded, licOnDem},
            new UInt32[]{710,0, excluded,invisible,invisible, excluded, enabled},
            new UInt32[]{711,0, excluded,invisible,invisible, excluded, licOnDem},
            new UInt32[]{703,0, excluded,invisible,invisible, excluded, enabled},
            new UInt32[]{704,0, excluded,invisible,invisible, excluded, licOnDem},
            new UInt32[]{707,0, enabled,invisible,enabled, enabled, enabled},
            new UInt32[]{800,0, licOnDem,invisible,invisible, licOnDem, licOnDem},
            new UInt32[]{811,0, excluded,invisible,invisible, licOnDem, licOnDem},
        };

        public UInt32[][] FeatureGroup_TV = new UInt32[][]
        {
            new UInt32[]{900,5,limited,enabled},
        };

        public UInt32[][] FeatureGroup_MOP = new UInt32[][]
        {
            new UInt32[]{1000,undefined, excluded,invisible, enabled, enabled},
            new UInt32[]{1001,undefined, excluded,invisible, excluded, enabled},
            new UInt32[]{1002,undefined, enabled, enabled, enabled, enabled},
            new UInt32[]{1003,undefined, excluded,invisible, enabled, enabled}
        };

        /// <summary>
        /// The ids in this group are small raw numbers such as 1 to 4 and 9900/9901. They are cast
        /// to EnumTormeraFeatures like every other feature id, so they must not collide with real
        /// feature ids.
        /// </summary>
        public UInt32[][] FeatureGroup_BuyNow = new UInt32[][]
        {
            new UInt32[]{1,undefined, advertised, enabled, enabled, enabled},
            new UInt32[]{2,undefined, advertised, enabled, enabled, enabled},
            new UInt32[]{3,undefined, advertised, advertised, advertised, invisible},
            new UInt32[]{4,undefined, enabled, excluded, enabled, invisible},
            new UInt32[]{9900,undefined, advertised, advertised, advertised, enabled},
            new UInt32[]{9901,undefined, licOnDem, licOnDem, licOnDem, licOnDem}
        };
    }



    /// <summary>
    /// FeatureLimitations is a set of matrices on different abstraction levels that define
    /// which product has which feature and how it's limited
    /// </summary>
    public class FeatureLimitations
    {
        /// <summary>
        /// Declaration order matters: addProduct reads each group's level from the product array at
        /// the index equal to the group's value, Radio at 0 up to BuyNow at 11. The arrays must
        /// therefore list the groups in this order and hold at least twelve entries.
        /// </summary>
        enum FeatureGroups
        {
            Radio = 0,
            Wishlist,
            Search,
            CaptureVideo,
            ScreenCapturing,
            CaptureAudio,
            Convert,
            DVDrip,
            Codecs,
            TV,
            MOP,
            BuyNow,
        };

        /// <summary>
        /// Filled from the group tables together with mapFeaturesLevels and mapDemoLimits. A
        /// feature id that appears in two rows keeps the values of the row added last, in all three
        /// maps.
        /// </summary>
        private Dictionary<EnumTormeraFeatures, FeatureGroups> mapFeatureToGroup = new Dictionary<EnumTormeraFeatures, FeatureGroups>();
        private Dictionary<EnumTormeraFeatures, FeatureLimitationType[]> mapFeaturesLevels = new Dictionary<EnumTormeraFeatures, FeatureLimitationType[]>();
        /// <summary>
        /// One entry per registered product and registration type; getFeatureGroupLevel scans it
        /// linearly, and the first match wins.
        /// </summary>
        private List<ProductRegTypeFeaturesLevel> m_ProductRegtypeFeatureGroupLevelMap = new List<ProductRegTypeFeaturesLevel>();
        /// <summary>
        /// An override beats the table at every level of a feature. It lives only in this
        /// dictionary, so it is not written to Config.
        /// </summary>
        private Dictionary<EnumTormeraFeatures, FeatureLimitationType> featureLimitationOverrides = new Dictionary<EnumTormeraFeatures, FeatureLimitationType>();
        private Dictionary<EnumTormeraFeatures, UInt32> mapDemoLimits = new Dictionary<EnumTormeraFeatures, UInt32>();
        /// <summary>
        /// Cache in front of the Config-backed counters; getDemoCounter fills it lazily.
        /// </summary>
        private Dictionary<EnumTormeraFeatures, UInt32> demoCounters = new Dictionary<EnumTormeraFeatures, UInt32>();

        /// <summary>
        /// Private, so the static Instance is the only object. The two init steps write separate
        /// collections, so their order does not change the result.
        /// </summary>
        private FeatureLimitations()
        {
            initFeatureGroupLevelsForAllProducts();
            initAllFeatureGroups();
        }

        private void initFeatureGroupLevelsForAllProducts()
        {
            FeatureLimitations_Products_Matrix matrix = new FeatureLimitations_Products_Matrix();

            addProduct(TormeraProductId.Tormera, TormeraRegistrationType.Demo, matrix.Tormera_Demo);
            addProduct(TormeraProductId.Tormera, TormeraRegistrationType.Platinum, matrix.Tormera_Platinum);
            addProduct(TormeraProductId.RadioTrax, TormeraRegistrationType.Platinum, matrix.RT_Platinum);
            addProduct(TormeraProductId.Movie2Me, TormeraRegistrationType.Platinum, matrix.Moviebox_Platinum);
            addProduct(TormeraProductId.Music2Me, TormeraRegistrationType.Platinum, matrix.Music_Platinum);
            addProduct(TormeraProductId.MRecorderStandard, TormeraRegistrationType.Platinum, matrix.M_Rec_Standard);
            addProduct(TormeraProductId.TVRecorder, TormeraRegistrationType.Platinum, matrix.TVRecorder);
            addProduct(TormeraProductId.Music2MeEditionEPH, TormeraRegistrationType.Platinum, matrix.Music_Edition);
            addProduct(TormeraProductId.ZalneTiaEdition, TormeraRegistrationType.Platinum, matrix.ZalneTia);
            addProduct(TormeraProductId.RadioEditionEPH, TormeraRegistrationType.Platinum, matrix.Radio_Edition);
            addProduct(TormeraProductId.TormeraOneEdition, TormeraRegistrationType.Platinum, matrix.TormeraOneEdition);
            addProduct(TormeraProductId.TormeraFreeware, TormeraRegistrationType.Platinum, matrix.TormeraFreeware);

            // Beta reuses the freeware array, so both products resolve every group to the same
            // levels.
            addProduct(TormeraProductId.TormeraBeta, TormeraRegistrationType.Platinum, matrix.TormeraFreeware);
        }

        private void initAllFeatureGroups()
        {
            FeatureLimitations_GroupedFeatures_Matrix matrix = new FeatureLimitations_GroupedFeatures_Matrix();

            addFeaturesGroup(FeatureGroups.Radio, matrix.FeatureGroup_Radio);
            addFeaturesGroup(FeatureGroups.Wishlist, matrix.FeatureGroup_Wishlist);
            addFeaturesGroup(FeatureGroups.Search, matrix.FeatureGroup_Search);
            addFeaturesGroup(FeatureGroups.CaptureVideo, matrix.FeatureGroup_CaptureVideo);
            addFeaturesGroup(FeatureGroups.ScreenCapturing, matrix.FeatureGroup_ScreenCapturing);
            addFeaturesGroup(FeatureGroups.CaptureAudio, matrix.FeatureGroup_CaptureAudio);
            addFeaturesGroup(FeatureGroups.Convert, matrix.FeatureGroup_Convert);
            addFeaturesGroup(FeatureGroups.DVDrip, matrix.FeatureGroup_DVDrip);
            addFeaturesGroup(FeatureGroups.Codecs, matrix.FeatureGroup_Codecs);
            addFeaturesGroup(FeatureGroups.MOP, matrix.FeatureGroup_MOP);
            addFeaturesGroup(FeatureGroups.TV, matrix.FeatureGroup_TV);
            addFeaturesGroup(FeatureGroups.BuyNow, matrix.FeatureGroup_BuyNow);
        }

        private void addProduct(TormeraProductId productId, TormeraRegistrationType regType,
            FeatLvl[] groupLevels)
        {
            ProductRegTypeFeaturesLevel featureLevel = new ProductRegTypeFeaturesLevel(productId, regType);
            // Walks every FeatureGroups value, so each entry ends up with a key for every group. A
            // shorter array throws IndexOutOfRangeException here, while the singleton is being
            // constructed.
            foreach (FeatureGroups g in Enum.GetValues(typeof(FeatureGroups)))
                featureLevel.groupLevels[g] = groupLevels[(int)g];
            m_ProductRegtypeFeatureGroupLevelMap.Add(featureLevel);
        }

        private void addFeaturesGroup(FeatureGroups group, UInt32[][] groupMatrix)
        {
            for (int i = 0; i < groupMatrix.Length; ++i)
            {
                UInt32[] features = groupMatrix[i];
                // Column 0 is the feature id, column 1 the demo limit, and columns 2 onward the
                // level limitations. For example, row {400, 10, limited, enabled, enabled} gives
                // demo limit 10 and three levels: limited, enabled, enabled.
                EnumTormeraFeatures feature = (EnumTormeraFeatures)features[0];
                mapDemoLimits[feature] = features[1];
                mapFeatureToGroup[feature] = group;

                int nLevels = features.Length - 2;
                mapFeaturesLevels[feature] = new FeatureLimitationType[nLevels];
                for (int j = 0; j < nLevels; ++j)
                    mapFeaturesLevels[feature][j] = (FeatureLimitationType)features[2 + j];
            }
        }

        /// <summary>
        /// Finds the level that one product and registration type grants for the group holding the
        /// feature. Every failed lookup (feature in no group, no matching product entry, group
        /// missing) is logged and answered with FeatLvl.Demo, so callers get Demo rather than an
        /// error.
        /// </summary>
        public FeatLvl getFeatureGroupLevel(TormeraProductId productId, EnumTormeraFeatures feature, TormeraRegistrationType regType)
        {
            if (mapFeatureToGroup.ContainsKey(feature))
            {
                // Demo registrations always resolve through the Tormera/Demo row, whatever the
                // product. Only Tormera is registered with Demo in
                // initFeatureGroupLevelsForAllProducts.
                if (regType == TormeraRegistrationType.Demo)
                    productId = TormeraProductId.Tormera;

                // Linear scan in the order addProduct registered the entries; the first entry
                // matching both product and registration type decides.
                foreach (ProductRegTypeFeaturesLevel map in m_ProductRegtypeFeatureGroupLevelMap)
                {
                    if (map.productId == productId && map.regType == regType)
                    {
                        FeatureGroups group = mapFeatureToGroup[feature];
                        if (map.groupLevels.ContainsKey(group))
                            return map.groupLevels[group];
                        else
                        {
                            Logger.licenseManagerLog.ErrorFormat("FeatureLimitations: undefined feature group {0} for given feature", group);
                            return FeatLvl.Demo;
                        }
                    }
                }
                // Reached, for example, for a non-Demo registration type that was never registered
                // for this product.
                Logger.licenseManagerLog.ErrorFormat("FeatureLimitations: no levels specified for product id {0} and registration type {1}", productId, regType);
                return FeatLvl.Demo;
            }
            Logger.licenseManagerLog.ErrorFormat("FeatureLimitations: no group found for feature {0} ", feature);
            return FeatLvl.Demo;
        }

        /// <summary>
        /// Checks overrides first, then column (int)featureLevel of the feature's row. Example:
        /// feature 100 at level value 1 gives enabled; at level value 3 its three-column row is too
        /// short, so the miss is logged and Undefined returned. An unknown feature returns
        /// Undefined without a log entry.
        /// </summary>
        public FeatureLimitationType getFeatureLimitation(EnumTormeraFeatures feature, FeatLvl featureLevel)
        {
            if (featureLimitationOverrides.ContainsKey(feature))
                return featureLimitationOverrides[feature];

            if (mapFeaturesLevels.ContainsKey(feature))
            {
                FeatureLimitationType[] featureLevels = mapFeaturesLevels[feature];
                if ((int)featureLevel < featureLevels.Length)
                    return featureLevels[(int)featureLevel];
                else
                    Logger.licenseManagerLog.ErrorFormat("FeatureLimitations: feature level {0} not found for feature {1}", featureLevel, feature);
            }

            return FeatureLimitationType.Undefined;
        }

        /// <summary>
        /// Asks LicensesManager for the licensed products, reduces them to one level with
        /// getBestFeatureLevel, then reads the limitation at that level. With no licensed product
        /// the level is Demo.
        /// </summary>
        public FeatureLimitationType getCurrentFeatureLimitation(EnumTormeraFeatures feature)
        {
            List<Tuple<TormeraProductId, TormeraRegistrationType>> licensedProducts = LicensesManager.Instance.getLicensedProducts();

            FeatLvl bestFeatureLevel = getBestFeatureLevel(feature, licensedProducts);

            FeatureLimitationType featureLimitation = getFeatureLimitation(feature, bestFeatureLevel);
            return featureLimitation;
        }

        /// <summary>
        /// Takes the highest level over all products, comparing FeatLvl by numeric value. Each
        /// product goes through getFeatureGroupLevel, so a product whose lookup fails still counts,
        /// as Demo.
        /// </summary>
        public FeatLvl getBestFeatureLevel(EnumTormeraFeatures feature, List<Tuple<TormeraProductId, TormeraRegistrationType>> products)
        {
            if (!products.Any())
                return FeatLvl.Demo;

            return products.Max(product => getFeatureGroupLevel(product.Item1, feature, product.Item2));
        }

        /// <summary>
        /// Walks levels upward from Demo to Premium and returns the first level whose limitation is
        /// Enabled or LicenseOnDemand; any other limitation moves on to the next level. Undefined
        /// (past a row's end, or an unknown feature) stops with -1, as does passing Premium.
        /// Overrides count, so overriding a feature to Enabled returns Demo's value. Example: if
        /// Demo is column 0, row 702 (excluded, invisible, invisible, licOnDem, licOnDem) returns
        /// 3.
        /// </summary>
        private int getMinLevelToEnableFeature(EnumTormeraFeatures feature)
        {
            int minLevel = (int)FeatLvl.Demo;
            while (true)
            {
                if (minLevel > (int)FeatLvl.Premium) return -1;
                FeatureLimitationType levelFeatureLimitation = getFeatureLimitation(feature, (FeatLvl)minLevel);
                switch (levelFeatureLimitation)
                {
                    case FeatureLimitationType.Undefined: return -1;
                    case FeatureLimitationType.LicenseOnDemand:
                    case FeatureLimitationType.Enabled:
                        return minLevel;
                }
                ++minLevel;
            }
        }

        /// <summary>
        /// Among features of one group, returns the one that needs the highest level before it
        /// becomes usable. The first entry fixes the group, and entries from other groups are
        /// logged and skipped. Ties keep the earlier feature. Because the comparison is strict
        /// against the starting -1, a feature that can never be enabled never wins, so such a list
        /// yields UNDEFINED, as do an empty list and an unknown first feature.
        /// </summary>
        public EnumTormeraFeatures getMaxFeatureFromVector(List<EnumTormeraFeatures> features)
        {
            EnumTormeraFeatures maxFeature = EnumTormeraFeatures.UNDEFINED;
            if (features.Count > 0)
            {
                if (mapFeatureToGroup.ContainsKey(features[0]))
                {
                    FeatureGroups testGroup = mapFeatureToGroup[features[0]];
                    int maxLevel = -1;
                    foreach (EnumTormeraFeatures feature in features)
                    {
                        // The indexer is used here without a ContainsKey check, so every feature
                        // after the first must already be registered in some group.
                        if (testGroup != mapFeatureToGroup[feature])
                        {
                            Logger.licenseManagerLog.ErrorFormat("FeatureLimitations.getMaxFeatureFromVector: group {0} of feature {1} doesn't match first group {2}", mapFeatureToGroup[feature], feature, testGroup);
                        }
                        else
                        {
                            int minLevel = getMinLevelToEnableFeature(feature);
                            if (minLevel > maxLevel)
                            {
                                maxLevel = minLevel;
                                maxFeature = feature;
                            }
                        }
                    }
                }
            }
            return maxFeature;
        }

        /// <summary>
        /// A value replaces any earlier override for the feature. Null removes the override, so the
        /// table applies again.
        /// </summary>
        public void overrideFeatureLimitation(EnumTormeraFeatures feature, FeatureLimitationType? newFeatureLimitation)
        {
            if (newFeatureLimitation.HasValue)
                featureLimitationOverrides[feature] = (FeatureLimitationType)newFeatureLimitation;
            else
                featureLimitationOverrides.Remove(feature);
        }

        /// <summary>
        /// Returns column 1 of the feature's row. Both a row whose limit is 0 and an unknown
        /// feature give 0; only the unknown feature also writes a log entry.
        /// </summary>
        public UInt32 getDemoLimit(EnumTormeraFeatures feature)
        {
            if (mapDemoLimits.ContainsKey(feature))
                return mapDemoLimits[feature];
            else
                Logger.licenseManagerLog.ErrorFormat("FeatureLimitations: no demo limit specified for feature {0}", feature);

            return 0;
        }

        /// <summary>
        /// The counters are kept in the settings too, so a restart does not reset a demo limit.
        /// </summary>
        private const string key_DemoCounter = "MACHINE.Common.DemoCounter_";

        /// <summary>
        /// Writes the cache and Config together, storing the counter widened to long. The Config
        /// key is the prefix followed by the feature's numeric id, so feature 100 is stored under
        /// the prefix plus "100".
        /// </summary>
        public void setDemoCounter(EnumTormeraFeatures feature, UInt32 counter)
        {
            demoCounters[feature] = counter;
            Config.Instance.Set(key_DemoCounter + (int)feature, (long)counter);
        }

        /// <summary>
        /// Loads the value from Config only when it is not cached and the stored string is
        /// non-empty, then caches it. When neither source has a value it returns false and leaves
        /// counter untouched.
        /// </summary>
        public bool getDemoCounter(EnumTormeraFeatures feature, ref UInt32 counter)
        {
            if (!demoCounters.ContainsKey(feature) && Config.Instance.GetString(key_DemoCounter + (int)feature).Length > 0)
                demoCounters[feature] = (UInt32)Config.Instance.GetLong(key_DemoCounter + (int)feature);
            if (demoCounters.ContainsKey(feature))
            {
                counter = demoCounters[feature];
                return true;
            }

            return false;
        }

        /// <summary>
        /// Chooses the pre-buy dialog from the limitation, best level and counters. Only the block
        /// for the given limitation runs, and inside it a later matching if replaces an earlier
        /// result. If nothing matches, the result stays not_set.
        /// </summary>
        public Dialog_API.preBuyNowFeatures handlePreBuyNowDialog(EnumTormeraFeatures feature, FeatureLimitationType limitation, FeatLvl bestLevel, UInt32 limitCounter, UInt32 demoLimit)
        {
            Dialog_API.preBuyNowFeatures prebuyType = Dialog_API.preBuyNowFeatures.not_set;

            //Download 3 radio streams
            if (limitation == FeatureLimitationType.Limited)
            {
                // The exact counts are tested before the limit. With demoLimit 25, counter 3 gives
                // radio3Downloads, 20 gives radio20Downloads, 25 or more gives radioAllDownloads,
                // and 10 gives nothing. If demoLimit were 3, counter 3 would still give
                // radio3Downloads.
                if (feature == EnumTormeraFeatures.RadioBrowserDownload_Direct)
                {
                    if (limitCounter == 3)
                    {
                        prebuyType = Dialog_API.preBuyNowFeatures.radio3Downloads;
                    }
                    else if (limitCounter == 20)
                    {
                        prebuyType = Dialog_API.preBuyNowFeatures.radio20Downloads;
                    }
                    else if (limitCounter >= demoLimit)
                    {
                        prebuyType = Dialog_API.preBuyNowFeatures.radioAllDownloads;
                    }
                }

                // Same pattern with milestones 3 and 10. With demoLimit 15, counter 15 gives
                // searchAllDownloads and 12 gives nothing.
                if (feature == EnumTormeraFeatures.InternetSearch_Download ||
                    feature == EnumTormeraFeatures.InternetSearch_RadioScan_Secondary)
                {
                    if (limitCounter == 3)
                    {
                        prebuyType = Dialog_API.preBuyNowFeatures.search3Downloads;
                    }
                    else if (limitCounter == 10)
                    {
                        prebuyType = Dialog_API.preBuyNowFeatures.search10Downloads;
                    }
                    else if (limitCounter >= demoLimit)
                    {
                        prebuyType = Dialog_API.preBuyNowFeatures.searchAllDownloads;
                    }
                }

                // No milestone counts here; the dialog appears only once the counter reaches the
                // limit.
                if (feature == EnumTormeraFeatures.TV_ProgramGuideDownloadMax && limitCounter >= demoLimit)
                {
                    prebuyType = Dialog_API.preBuyNowFeatures.tvDirectDownloadMax;
                }

                // Video capture prompts only at Demo level, and only once the limit is reached.
                if ((feature == EnumTormeraFeatures.VideoCapture_VirtualizedCapturing || feature == EnumTormeraFeatures.VideoCapture_StandardCapturing) &&
                    bestLevel == FeatLvl.Demo)
                {
                    if (limitCounter >= demoLimit)
                    {
                        prebuyType = Dialog_API.preBuyNowFeatures.captureAllTracksVideo;
                    }
                }

                // && binds tighter than ||, so each of the two features is paired with its own
                // Demo check. The milestones are 3 and 7, then the limit.
                if (feature == EnumTormeraFeatures.AudioCapture_StandardCapturing && bestLevel == FeatLvl.Demo || feature == EnumTormeraFeatures.AudioCapture_SilenceRemoving && bestLevel == FeatLvl.Demo)
                {
                    if (limitCounter == 3)
                    {
                        prebuyType = Dialog_API.preBuyNowFeatures.capture3Tracks;
                    }
                    else if (limitCounter == 7)
                    {
                        prebuyType = Dialog_API.preBuyNowFeatures.capture20Tracks;
                    }
                    else if (limitCounter >= demoLimit)
                    {
                        prebuyType = Dialog_API.preBuyNowFeatures.captureAllTracksAudio;
                    }
                }
            }

            //Unsupported feature exception
            if (limitation == FeatureLimitationType.Excluded)
            {
                // The mp4 case needs DemoPlus, while the cover case fires at Demo or Platinum; the
                // inner parentheses group only the two cover checks.
                if ((feature == EnumTormeraFeatures.Conversion_mp4 && bestLevel == FeatLvl.DemoPlus) ||
                    (feature == EnumTormeraFeatures.Wishlist_CoverAPI && bestLevel == FeatLvl.Demo ||
                     feature == EnumTormeraFeatures.Wishlist_CoverAPI && bestLevel == FeatLvl.Platinum))
                {
                    prebuyType = Dialog_API.preBuyNowFeatures.T5;
                }
                if (feature == EnumTormeraFeatures.AudioManagement_StationsDownload && bestLevel == FeatLvl.DemoPlus)
                {
                    prebuyType = Dialog_API.preBuyNowFeatures.T6;
                }
                // These codecs give T7 at Demo or Standard. The next list gives the same T7, but
                // only at Demo.
                if ((feature == EnumTormeraFeatures.Codec_WindowsMedia_Audio ||
                    feature == EnumTormeraFeatures.Codec_QuickTime_Audio ||
                    feature == EnumTormeraFeatures.Codec_WindowsMedia_Video ||
                    feature == EnumTormeraFeatures.Codec_QuickTime_Video ||
                    feature == EnumTormeraFeatures.Codec_WindowsMedia_All ||
                    feature == EnumTormeraFeatures.Codec_QuickTime_All) && (bestLevel == FeatLvl.Demo || bestLevel == FeatLvl.Standard))
                {
                    prebuyType = Dialog_API.preBuyNowFeatures.T7;
                }


                if ((feature == EnumTormeraFeatures.Codec_FLAC ||
                    feature == EnumTormeraFeatures.Codec_mp3 ||
                    feature == EnumTormeraFeatures.Codec_AAC ||
                    feature == EnumTormeraFeatures.Codec_OGG ||
                    feature == EnumTormeraFeatures.Codec_wav) && bestLevel == FeatLvl.Demo)
                {
                    prebuyType = Dialog_API.preBuyNowFeatures.T7;
                }

                // Precedence again pairs each conversion with its own DemoPlus check.
                if (feature == EnumTormeraFeatures.Conversion_3GP && bestLevel == FeatLvl.DemoPlus ||
                    feature == EnumTormeraFeatures.Conversion_mov && bestLevel == FeatLvl.DemoPlus ||
                    feature == EnumTormeraFeatures.Conversion_avi && bestLevel == FeatLvl.DemoPlus ||
                    feature == EnumTormeraFeatures.Conversion_wmv && bestLevel == FeatLvl.DemoPlus ||
                    feature == EnumTormeraFeatures.Conversion_flv && bestLevel == FeatLvl.DemoPlus)
                {
                    prebuyType = Dialog_API.preBuyNowFeatures.T8;
                }

                if (feature == EnumTormeraFeatures.VideoCapture_StandardCapturing && bestLevel == FeatLvl.Platinum)
                {
                    prebuyType = Dialog_API.preBuyNowFeatures.T10;
                }
                if (feature == EnumTormeraFeatures.InternetSearch_Download || feature == EnumTormeraFeatures.InternetSearch_RadioScan_Secondary)
                {
                    if (bestLevel == FeatLvl.Platinum)
                    {
                        prebuyType = Dialog_API.preBuyNowFeatures.T11;
                    }
                }
                if (feature == EnumTormeraFeatures.Wishlist_ImportTunegenie || feature == EnumTormeraFeatures.Wishlist_Export)
                {
                    if (bestLevel == FeatLvl.Demo)
                    {
                        // The static IsDemoVersion flag, not the level, chooses between the demo
                        // and standard texts.
                        if (IsDemoVersion)
                            prebuyType = Dialog_API.preBuyNowFeatures.T28_demo;
                        else
                            prebuyType = Dialog_API.preBuyNowFeatures.T28_standard;
                    }
                }
                if (feature == EnumTormeraFeatures.AudioCapture_ID3_Tagging && bestLevel == FeatLvl.Demo)
                {
                    prebuyType = Dialog_API.preBuyNowFeatures.T29;
                }
                if (feature == EnumTormeraFeatures.AudioCapture_AutoSkimming && bestLevel == FeatLvl.Demo)
                {
                    prebuyType = Dialog_API.preBuyNowFeatures.T32;
                }

                if (feature == EnumTormeraFeatures.Command_WriteLineToClipboard && bestLevel == FeatLvl.DemoPlus)
                {
                    prebuyType = Dialog_API.preBuyNowFeatures.Default;
                }
            }
            //Timeout structure
            //translations: T16 - T24
            if (limitation == FeatureLimitationType.Timelimit)
            {
                if (feature == EnumTormeraFeatures.VirtualCapture_Timelimit && bestLevel == FeatLvl.Demo)
                {
                    prebuyType = Dialog_API.preBuyNowFeatures.T24;
                }
                if (feature == EnumTormeraFeatures.VideoCapture_FileStreamCapturing && bestLevel == FeatLvl.Demo)
                {
                    prebuyType = Dialog_API.preBuyNowFeatures.T24;
                }
                // mp4 also appears in the Excluded block; which block runs depends only on the
                // limitation passed in.
                if (feature == EnumTormeraFeatures.Conversion_avi ||
                    feature == EnumTormeraFeatures.Conversion_3GP ||
                    feature == EnumTormeraFeatures.Conversion_mov ||
                    feature == EnumTormeraFeatures.Conversion_mp4
                    )
                {
                    if (bestLevel == FeatLvl.Demo)
                    {
                        prebuyType = Dialog_API.preBuyNowFeatures.T16;
                    }
                }
                if (feature == EnumTormeraFeatures.Conversion_wmv ||
                    feature == EnumTormeraFeatures.Conversion_ogg ||
                    feature == EnumTormeraFeatures.Conversion_flv
                    )
                {
                    // Unlike the group above, this one also fires at Platinum.
                    if (bestLevel == FeatLvl.Demo || bestLevel == FeatLvl.Platinum)
                    {
                        prebuyType = Dialog_API.preBuyNowFeatures.T17;
                    }
                }
                if (feature == EnumTormeraFeatures.Codec_DivX_All)
                {
                    if (bestLevel == FeatLvl.Demo)
                    {
                        prebuyType = Dialog_API.preBuyNowFeatures.T24;
                    }
                }
            }

            //Audio capture upgrade (Silence removing codecs)
            if (limitation == FeatureLimitationType.Invisible)
            {
                // Invisible is handled only for silence removing at Demo level.
                if (feature == EnumTormeraFeatures.AudioCapture_SilenceRemoving && bestLevel == FeatLvl.Demo)
                {
                    prebuyType = Dialog_API.preBuyNowFeatures.T30;
                }
            }
            if (limitation == FeatureLimitationType.Sizelimit)
            {
                // Sizelimit is handled only for this feature at Demo level.
                if (feature == EnumTormeraFeatures.VirtualCapture_FilesizeTimelimit && bestLevel == FeatLvl.Demo)
                {
                    prebuyType = Dialog_API.preBuyNowFeatures.T24_Download;
                }
            }

            return prebuyType;
        }

        /// <summary>
        /// Pairs one product and registration type with the level it grants for each feature group.
        /// addProduct fills groupLevels after construction.
        /// </summary>
        private class ProductRegTypeFeaturesLevel
        {
            public TormeraProductId productId { get; private set; }
            public TormeraRegistrationType regType { get; private set; }
            public Dictionary<FeatureGroups, FeatLvl> groupLevels { get; private set; } = new Dictionary<FeatureGroups, FeatLvl>();

            public ProductRegTypeFeaturesLevel(TormeraProductId productId, TormeraRegistrationType regType)
            {
                this.productId = productId;
                this.regType = regType;
            }
        }

        /// <summary>
        /// Set by the static initializer, so all tables are built when the class's static fields
        /// are initialised. Because the constructor is private, no other instance can be made.
        /// </summary>
        public static FeatureLimitations Instance { get; private set; } = new FeatureLimitations();
        /// <summary>
        /// Starts true. handlePreBuyNowDialog reads it to choose T28_demo over T28_standard.
        /// </summary>
        public static bool IsDemoVersion = true;
    }
}
