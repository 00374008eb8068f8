using System;
using System.Collections.Generic;
using ManagedInterfaces;
using Xunit;

namespace IxroVex.Tests
{
    /// <summary>
    /// The licence staying in force: licence manager and the features validator's decisions (FeatureRules; the
    /// validator class itself has a WPF member and does not load under Mono), and the FeatureLimitations matrix.
    /// </summary>
    public class LicenceTests : IDisposable
    {
        readonly LicensesManager before = LicensesManager.Instance;
        readonly TormeraLicenseManager manager;

        public LicenceTests()
        {
            LicensesManager.Instance = null;
            manager = TormeraLicenseManager.Initialize(); // as IxroVexKernel.prepare
        }

        public void Dispose()
        {
            LicensesManager.Instance = before;
        }

        class Listener : ITelveToLicenseManagerListener
        {
            public int Changes;
            public void onLicenseWasChanged(TormeraViewType newView) => Changes++;
            public void restartTormeraOnActiveViewChanged() { }
        }

        static List<Tuple<TormeraProductId, TormeraRegistrationType>> Licensed(params TormeraProductId[] products)
        {
            var list = new List<Tuple<TormeraProductId, TormeraRegistrationType>>();
            foreach (var p in products) list.Add(Tuple.Create(p, TormeraRegistrationType.Platinum));
            return list;
        }

        [Fact]
        public void AKeyTheLicenceServerRefusesIsNotRegisteredSoTheProgramStaysTheDemoWithItsBuyNowPrompts()
        {
            var listener = new Listener();
            manager.addListener(listener);
            manager.RegisterLicense("TONE-2018-ABCD-EFGH"); // the options dialog's licence key form
            Assert.Equal(0, listener.Changes);
            Assert.True(manager.IsDemoLicense());
            Assert.Empty(manager.getLicensesDetailedListSorted());
            Assert.False(manager.IsGenericPlatinumLicense());
            Assert.False(manager.IsGenericPremiumLicense());

            Assert.Equal(EnumBuyNowButtonStateType.BUY_BUTTON_TYPE_CLOSE, manager.AdjustBuyNowStateByLicense(EnumBuyNowButtonStateType.eNever)); // no server state: the licence decides
            var limits = FeatureLimitations.Instance;
            try
            {
                // the server's client-info answer may override the start and exit buy-now dialogs: 1 advertised, 2 enabled
                manager.OverrideStartupAndExitFlags(2, 1);
                Assert.Equal(FeatureLimitationType.Enabled, limits.getCurrentFeatureLimitation(EnumTormeraFeatures.FEATURE_AOS));
                Assert.Equal(FeatureLimitationType.Advertised, limits.getCurrentFeatureLimitation(EnumTormeraFeatures.FEATURE_AOE));
                manager.OverrideStartupAndExitFlags(0, 0); // back to the matrix: the demo advertises both
                Assert.Equal(FeatureLimitationType.Advertised, limits.getCurrentFeatureLimitation(EnumTormeraFeatures.FEATURE_AOS));

                limits.overrideFeatureLimitation(EnumTormeraFeatures.FEATURE_BTNSET, FeatureLimitationType.Invisible);
                Assert.Equal(EnumBuyNowButtonStateType.BUY_BUTTON_TYPE_NONE, manager.AdjustBuyNowStateByLicense(EnumBuyNowButtonStateType.BUY_BUTTON_TYPE_CLOSE));
            }
            finally
            {
                manager.OverrideStartupAndExitFlags(0, 0);
                limits.overrideFeatureLimitation(EnumTormeraFeatures.FEATURE_BTNSET, null);
            }
        }

        [Fact]
        public void DemoCountersOutlastARestartSoTheLimitRefusesAndOthersFollowTheirMatrixCell()
        {
            // the radio's RipperManager counts each recording through the validator, which does not load under Mono:
            // the counters it keeps in FeatureLimitations are read again at the next start
            var recording = EnumTormeraFeatures.RecordAndRipping; // 25 in the demo
            BelsaTra.BaseServicesNet.Config.FilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());
            try
            {
                FeatureLimitations.Instance.setDemoCounter(recording, 24);
                Assert.True(FeatureRules.IsAllowed(recording));
                FeatureLimitations.Instance.setDemoCounter(recording, 25);
                Assert.False(FeatureRules.IsAllowed(recording)); // the radio's gates refuse
                var restarted = (FeatureLimitations)Activator.CreateInstance(typeof(FeatureLimitations), true); // the next start's
                uint counted = 0;
                Assert.True(restarted.getDemoCounter(recording, ref counted));
                Assert.Equal(restarted.getDemoLimit(recording), counted);
            }
            finally
            {
                FeatureLimitations.Instance.setDemoCounter(recording, 0);
            }

            Assert.True(FeatureRules.IsAllowed(EnumTormeraFeatures.VideoCapture_VirtualizedCapturing)); // enabled: not counted
            Assert.Equal(600, FeatureRules.TimeLimit(EnumTormeraFeatures.VirtualCapture_Timelimit)); // seconds
            Assert.Equal(500, FeatureRules.SizeLimit(EnumTormeraFeatures.VirtualCapture_FilesizeTimelimit));
            Assert.True(FeatureRules.IsAllowed(EnumTormeraFeatures.VirtualCapture_Timelimit)); // usable, cut at the limit
            Assert.Equal(0, FeatureRules.TimeLimit(EnumTormeraFeatures.VideoCapture_VirtualizedCapturing));

            Assert.False(FeatureRules.IsAllowed(EnumTormeraFeatures.Codec_WindowsMedia_All)); // excluded: shown, refused
            Assert.True(FeatureRules.IsVisible(EnumTormeraFeatures.Codec_WindowsMedia_All));
            Assert.False(FeatureRules.IsVisible(EnumTormeraFeatures.Wishlist_ImportTunegenie)); // invisible in the demo
            Assert.False(FeatureRules.IsAllowed(EnumTormeraFeatures.FEATURE_ONLINE_VIDEO)); // no matrix row: undefined
        }

        [Fact]
        public void TheBestLicensedProductsGroupLevelPicksTheCellAndDemoRegistrationsCountAsTheDemo()
        {
            var limits = FeatureLimitations.Instance;
            var wmv = EnumTormeraFeatures.Codec_WindowsMedia_All;
            Assert.Equal(FeatLvl.Demo, limits.getBestFeatureLevel(wmv, Licensed()));
            Assert.Equal(FeatLvl.Platinum, limits.getBestFeatureLevel(wmv, Licensed(TormeraProductId.RadioTrax)));
            Assert.Equal(FeatLvl.Premium, limits.getBestFeatureLevel(wmv, Licensed(TormeraProductId.RadioTrax, TormeraProductId.TormeraOneEdition)));
            Assert.Equal(FeatLvl.Demo, limits.getBestFeatureLevel(EnumTormeraFeatures.VideoCapture_StandardCapturing, Licensed(TormeraProductId.RadioTrax))); // not sold with it
            Assert.Equal(FeatLvl.Demo, limits.getFeatureGroupLevel(TormeraProductId.TormeraOneEdition, wmv, TormeraRegistrationType.Demo));
            Assert.Equal(FeatLvl.Demo, limits.getFeatureGroupLevel(TormeraProductId.Unknown, wmv, TormeraRegistrationType.Platinum));

            Assert.Equal(FeatureLimitationType.Invisible, limits.getFeatureLimitation(wmv, FeatLvl.Platinum));
            Assert.Equal(FeatureLimitationType.Excluded, limits.getFeatureLimitation(wmv, FeatLvl.Standard));
            Assert.Equal(FeatureLimitationType.Enabled, limits.getFeatureLimitation(wmv, FeatLvl.Premium));
            Assert.Equal(FeatureLimitationType.Limited, limits.getFeatureLimitation(EnumTormeraFeatures.VideoCapture_StandardCapturing, FeatLvl.Standard));
            Assert.Equal(FeatureLimitationType.Undefined, limits.getFeatureLimitation(EnumTormeraFeatures.Codec_DivX_All, FeatLvl.Platinum)); // past its row
        }

        [Fact]
        public void TheBuyNowDialogNamesTheFeatureThatNeedsTheHighestLevelOfItsGroup()
        {
            var limits = FeatureLimitations.Instance;
            var codecs = new List<EnumTormeraFeatures> { EnumTormeraFeatures.Codec_mp3, EnumTormeraFeatures.Codec_WindowsMedia_All, EnumTormeraFeatures.Codec_AAC };
            Assert.Equal(EnumTormeraFeatures.Codec_WindowsMedia_All, limits.getMaxFeatureFromVector(codecs));
            Assert.Equal(EnumTormeraFeatures.Codec_mp3, limits.getMaxFeatureFromVector(new List<EnumTormeraFeatures> { EnumTormeraFeatures.Codec_mp3, EnumTormeraFeatures.Conversion_mp4 })); // other group: skipped
            Assert.Equal(EnumTormeraFeatures.UNDEFINED, limits.getMaxFeatureFromVector(new List<EnumTormeraFeatures>()));
            try
            {
                limits.overrideFeatureLimitation(EnumTormeraFeatures.Codec_WindowsMedia_All, FeatureLimitationType.Excluded); // at every level
                Assert.Equal(EnumTormeraFeatures.Codec_mp3, limits.getMaxFeatureFromVector(codecs));
            }
            finally
            {
                limits.overrideFeatureLimitation(EnumTormeraFeatures.Codec_WindowsMedia_All, null);
            }
        }
    }
}
