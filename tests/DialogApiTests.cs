/*
 * Drives the dialog API through its client-info report without a main window. It covers the
 * buy-now and update buttons, the context menu's server actions and the navigation they cause, the
 * footer and dashboard web panels, a refused feature's buy-now page, and a pending navigation
 * stored in the settings and handed back once. DialogAPI.Instance is a shared singleton, so each
 * test initializes it again before reading it. Steps that would open a WPF window are checked
 * through the exception they throw or the log line they leave.
 */
using System;
using System.IO;
using System.Linq;
using BelsaTra.BaseServicesNet;
using BelsaTra.Utils;
using Dialog_API;
using ManagedConfig;
using ManagedInterfaces;
using Xunit;
using static IxroVex.Tests.ProgramStart;

namespace IxroVex.Tests
{
    public class DialogApiTests : ProgramDataTests
    {
        /// <summary>IxroVexKernel.initializeDialogAPI without a window, up to its client-info report; the licence is the demo (every key is refused).</summary>
        static void InitializeDialogApi()
        {
            StartProgram();
            // The view type is Undefined and the screen size is a fixed string. The last argument
            // is null.
            DialogAPI.Instance.InitializeDialogAPI((int)TormeraViewType.Undefined, RSConfigWrapper.Instance, TormeraLicenseManager.Initialize(),
                Environment.Is64BitOperatingSystem, "1920x1080", TormeraInfo.Instance.GetUUID(), null);
        }

        static string ReadLog()
        {
            // FileShare.ReadWrite lets the log be read while the logger still has it open for
            // writing; a plain read share would fail on the open file.
            using (var log = new StreamReader(new FileStream(Logger.LogFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return log.ReadToEnd();
        }

        [Fact]
        public void TheClientInfoReportSetsTheUnpaidBuyNowButtonAndTheServersActionsNavigate()
        {
            InitializeDialogApi();
            var early = DialogAPI.Instance.GetBuyNowButtonData(); // nothing from the server yet: the licence decides
            Assert.Null(early.caption);
            Assert.Equal(EnumBuyNowButtonStateType.BUY_BUTTON_TYPE_CLOSE, early.state); // the demo keeps its button
            // The report to the server is what fills the button, menu and panel data read below.
            DialogAPI.Instance.ReportToServer(ciReason.normalStartup);

            var buyNow = DialogAPI.Instance.GetBuyNowButtonData();
            // After the report the caption and tooltip come from the server's answer.
            Assert.Equal("Buy now", buyNow.caption);
            Assert.Equal("Unlock all features", buyNow.tooltip);
            Assert.Equal(EnumBuyNowButtonStateType.BUY_BUTTON_TYPE_CLOSE, buyNow.state); // unpaid
            var update = DialogAPI.Instance.GetUpdateButtonData(); // the catalogue holds a newer version than the client's
            Assert.True(update.IsVisible);
            // The update button carries the catalogue's newer version in its caption.
            Assert.Equal("Update to 1.1.0.0", update.Caption);
            // the buy-now button (and the start, exit and features validator's dialogs) opens the server's page in a window (WPF: not under Mono)
            Assert.Throws<FileNotFoundException>(() => DialogAPI.Instance.ShowBuyNowDialog(EnumTormeraFeatures.BuyNow));

            // a server action of the context menu: a radio genre opens in the radio tab
            var menu = DialogAPI.Instance.GetContextMenu();
            // The menu keeps the entries in the order the server sends them.
            Assert.Equal(new[] { "Top charts", "Rock radio" }, menu.Select(m => m.MenuText1));
            var navigations = new System.Collections.Generic.List<Tuple<ETabButtonsSelection, object>>();
            // NavigateToItemFromOtherTab is static, so the original delegate is kept and restored
            // in finally.
            var navigate = DialogAPI.NavigateToItemFromOtherTab;
            // Instead of switching tabs, each navigation is recorded as its tab and item.
            DialogAPI.NavigateToItemFromOtherTab = (tab, item, text) => navigations.Add(Tuple.Create(tab, item));
            try
            {
                Assert.False(DialogAPI.Instance.GetAction(new ActionIDObject { source = "contextmenu", uid = "-1" })); // no action
                Assert.False(DialogAPI.Instance.GetAction(menu[1].ActionID)); // (the navigation is no answer of its own)
                // After these three calls, Assert.Single below checks that only the Rock radio
                // entry navigated; neither the "-1" nor the "nothing" action added a navigation.
                Assert.True(DialogAPI.Instance.GetAction(new ActionIDObject { source = "contextmenu", uid = "nothing" }));
            }
            finally
            {
                DialogAPI.NavigateToItemFromOtherTab = navigate;
            }
            var radio = Assert.Single(navigations);
            Assert.Equal(ETabButtonsSelection.btnRadio, radio.Item1);
            // The navigation item is a BroadcastNavigation that carries the genre's path.
            Assert.Equal("/broadcast/radio/genre/g-rock", Assert.IsType<BroadcastNavigation>(radio.Item2).NavigationURL);
        }

        [Fact]
        public void ARefusedFeatureShowsTheServersBuyNowPageForThatFeature()
        {
            InitializeDialogApi();
            DialogAPI.Instance.featureUnavailable(EnumTormeraFeatures.Wishlist_ImportTunegenie); // invisible in the demo
            string log = ReadLog();
            // The window cannot open here, so the log line is the proof that the buy-now page was
            // chosen.
            Assert.Contains("FeatureUnavailable shows a BuyNow.", log);
            Assert.Contains("PresentationFramework", log); // its page's window (WPF: not under Mono)
        }

        [Fact]
        public void TheReportFillsTheFooterAndDashboardPanelsAndTheFooterHidesWhenTheMarketingSettingIsOff()
        {
            InitializeDialogApi();
            DialogAPI.Instance.ReportToServer(ciReason.normalStartup);
            var footer = DialogAPI.Instance.mainWndFooterWebCtrlDataModel;
            var dashboard = DialogAPI.Instance.dashboardProposalsWebCtrlDataModel;
            // Both panels take their addresses from the report; the asserts check only how the
            // addresses end.
            Assert.EndsWith("/web/footer", footer.AddressUrl);
            Assert.EndsWith("/web/dashboard", dashboard.AddressUrl);
            Assert.True(footer.IsVisible && dashboard.IsVisible);
            // While it is visible the footer is 60 high. Once hidden its height becomes 0 (see
            // 422).
            Assert.Equal(60, footer.Height);
            string actionID;
            // parseActionUrl takes the id out of an "action:" link.
            Assert.True(DialogAPI.parseActionUrl("action:Radio-Rock", out actionID)); // a link of the footer's page
            Assert.Equal("footer", footer.getActionIDObject(actionID).source);
            // Each panel resolves only its own page's actions: the footer's id gives the footer
            // source, and the dashboard gives null for it.
            Assert.Null(dashboard.getActionIDObject(actionID));

            CommonConfig.Instance.MarketingTormeraFooter = false;
            // Changing the setting alone does not hide the footer; onCfgChanged must be called for
            // the model to read it again.
            footer.onCfgChanged(); // as the kernel's onMarketingSettingsChanged
            Assert.False(footer.IsVisible);
            Assert.Equal(0, footer.Height);
            // The footer setting leaves the dashboard visible.
            Assert.True(dashboard.IsVisible);
        }

        [Fact]
        public void APendingNavigationIsHandedOverOnceAndKeepsItsTab()
        {
            Config.FilePath = Path.Combine(dataDir, "settings.json");
            RSConfigWrapper.RegisterAllConfigValues();
            // Each target area must map to a real tab (not etbsNONE) and come back with the same
            // tab and URL.
            foreach (var area in new[] { "Radio", "Podcast", "Fernsehen" })
            {
                var item = new BroadcastNavigation { NavigationTargetArea = area, NavigationURL = "/broadcast/x/home" };
                Assert.True(ActionSerialization.toRegistry(item));
                var back = Assert.IsType<BroadcastNavigation>(ActionSerialization.fromRegistry());
                Assert.Equal(item.getTormeraTab(), back.getTormeraTab());
                Assert.NotEqual(ETabButtonsSelection.etbsNONE, back.getTormeraTab());
                Assert.Equal(item.NavigationURL, back.NavigationURL);
                // fromRegistry consumes the stored item, so a second read gives null.
                Assert.Null(ActionSerialization.fromRegistry()); // consumed
            }

            Assert.True(ActionSerialization.toRegistry(new MusicSearchArtistTrack
                { OpenTab = "MusicWishesTopSongs", ArtistUID = "a-queen", ArtistName = "Queen", ArtistTrackUID = "tr-bohemian", TrackName = "Bohemian Rhapsody" }));
            var track = Assert.IsType<MusicSearchArtistTrack>(ActionSerialization.fromRegistry());
            // The OpenTab text "MusicWishesTopSongs" is turned into the music-wishes tab with the
            // Charts sub-tab, and the uids survive the round trip.
            Assert.Equal(new object[] { ETabButtonsSelection.btnMusicWishes, SearchMusic.SearchTabType.Charts, "tr-bohemian", "a-queen" },
                new object[] { track.getAudialTab(), track.getSubTab(), track.ArtistTrackUID, track.ArtistUID });

            // A value that is no navigation item is refused, and nothing is stored: the next read
            // gives null.
            Assert.False(ActionSerialization.toRegistry("unknown"));
            Assert.Null(ActionSerialization.fromRegistry());
        }
    }
}
