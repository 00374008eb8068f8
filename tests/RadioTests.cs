using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BelsaTra.BaseServicesNet;
using BelsaTra.Utils;
using IxroVex.AutoRipContext;
using ManagedConfig;
using Xunit;
using static IxroVex.Tests.ProgramStart;

namespace IxroVex.Tests
{
    public class RadioTests : IDisposable
    {
        readonly string dataDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public RadioTests()
        {
            Directory.CreateDirectory(dataDir);
            GenUtils.LocalAppDataRoot = dataDir;
            UsageStatistics.FilePath = Path.Combine(dataDir, "UsageStatistics.json");
            Logger.LogFilePath = Path.Combine(dataDir, "Tormera.log");
        }

        public void Dispose()
        {
            try { Directory.Delete(dataDir, true); } catch (IOException) { }
        }

        /// <summary>
        /// The radio business logic the radio component creates, with the parts of initializeRTBusinessLogic that the recording
        /// timers use (that method itself registers with TormeraKernelBase, which cannot load under Mono).
        /// </summary>
        static RadioBusinessLogic StartRadio()
        {
            StartProgram();
            var bl = new RadioBusinessLogic();
            var cfg = RSConfigWrapper.Instance.getAutoRipConfig();
            var model = new RTDataModel(cfg, bl.SongHistory);
            const BindingFlags hidden = BindingFlags.Instance | BindingFlags.NonPublic;
            typeof(RTBusinessLogic).GetField("_rtDataModel", hidden).SetValue(bl, model);
            typeof(RTBusinessLogic).GetProperty("QBuilder").SetValue(bl, new QueryBuilder(new RadioStationsRestrictionsDataModel(cfg.getRadioStationsRestrictionsCfg()),
                new LeftSideRestrictions(cfg.getRadioLeftSideRestrictionCfg()), new RippingLimitDataModel(), model.RipDataContext.TilesInfo));
            typeof(RTBusinessLogic).GetProperty("RecordingTimerBusinessLogic").SetValue(bl, new RTRecordingTimerBusinessLogic(cfg, bl));
            return bl;
        }

        /// <summary>Reads the value on the UI thread until it meets the condition (10 s at most).</summary>
        static T Until<T>(Func<T> read, Func<T, bool> ok)
        {
            T value = default(T);
            for (int i = 0; i < 100; i++)
            {
                value = UIDispatcher.Invoke(read);
                if (ok(value)) break;
                Thread.Sleep(100);
            }
            return value;
        }

        static string[] Stations(RTDataModel model) =>
            model.RipDataContext.TheList.OfType<RTListServerItem>().Select(s => s.StreamItem.StreamName).ToArray();

        [Fact]
        public void RadioNavigationBrowsesSearchesAndOpensTheServersStationsIntoTheDataModel()
        {
            // RTBusinessLogic.LoadServerResponse itself touches the WPF player models; these are the steps it takes with an answer
            StartProgram();
            var cfg = RSConfigWrapper.Instance.getAutoRipConfig();
            var model = new RTDataModel(cfg, new SongHistoryHelper());
            var left = new LeftSideRestrictions(cfg.getRadioLeftSideRestrictionCfg());
            var query = new QueryBuilder(new RadioStationsRestrictionsDataModel(cfg.getRadioStationsRestrictionsCfg()), left,
                new RippingLimitDataModel(), model.RipDataContext.TilesInfo);
            var revisions = new ServerRequestResurceRevisionHelper(true);
            var answers = new BlockingCollection<RadioViewServerResponse>();
            var navigation = new RT_Navigation(query, revisions, api =>
            {
                var r = Assert.IsType<RadioViewServerResponse>(AutoRipServerListParser.ParseNewApiResponse(api.Response));
                Assert.True(revisions.IsRevisionValid(r.Resource, r.Revision));
                if (r.StationDetails != null)
                    model.LoadSingleStationView(r.StationDetails, r.RadioNavType, null, false);
                else
                {
                    left.LoadFromServerResponse(r);
                    model.RipDataContext.UpdateLeftSide(left, r.LeftSideList, r.LeftSideOwnList);
                    model.LoadNormalView(r.Data.OfType<RTListItem>().ToList(), r.LeftSideList, r.LeftSideOwnList, r.BreadcrumbList, false);
                }
                revisions.UpdateRevision(r, false);
                answers.Add(r);
            });
            Func<RadioViewServerResponse> next = () => { Assert.True(answers.TryTake(out var r, 10000)); return r; };

            navigation.navigateHome(false);
            var home = next();
            Assert.False(revisions.IsRevisionValid("radio", home.Revision - 1)); // an older answer is dropped
            var stations = UIDispatcher.Invoke(() => Stations(model));
            Assert.Equal(6, stations.Length);
            Assert.Equal("Rockwave FM", stations[0]);
            // a live update of the shown list (RTBusinessLogic.ReplaceEventHandler for the view's revision): new now-playing
            var first = UIDispatcher.Invoke(() => model.RipDataContext.TheList.OfType<RTListServerItem>().First());
            var update = new jData.events.List.ReplaceItems { resource = "radio", revision = home.Revision, data = new System.Collections.Generic.List<jData.ListItem> {
                new jData.broadcast.radio.StreamListItem { itemID = first.ItemID, stream = new jData.broadcast.radio.Stream { streamUID = first.StreamItem.StreamUID, stationUID = first.StreamItem.StationUID, name = "Rockwave FM" },
                    currentlyPlaying = new jData.broadcast.radio.TrackTagsPlayingOnStream { artist = "Queen", title = "Under Pressure" } } } };
            UIDispatcher.Invoke(() => model.ReplaceListHandler(RTBusinessLogic.ReplaceItemsDataToRTListServerItemList(update), "radio"));
            var replaced = UIDispatcher.Invoke(() => model.RipDataContext.TheList.OfType<RTListServerItem>().First());
            Assert.Equal(new[] { "Queen", "Under Pressure" }, new[] { replaced.ArtistName, replaced.TitleName });
            Assert.Equal(6, UIDispatcher.Invoke(() => Stations(model)).Length);
            var genre = UIDispatcher.Invoke(() => model.RipDataContext.LeftListAll.OfType<RTListLeftSideItem>().First(g => g.Name == "Jazz"));

            navigation.navigateTo(genre.NavigationUrl, revisions.GetBasePath("radio")); // a genre of the left side
            next();
            Assert.Equal(new[] { "Jazz Lounge" }, UIDispatcher.Invoke(() => Stations(model)));
            Assert.Equal(new[] { genre.ItemID }, left.SelectedValues);

            navigation.navigateSearch("rock");
            Assert.Equal("rock", next().SearchQuery);
            Assert.Contains("Rockwave FM", UIDispatcher.Invoke(() => Stations(model)));

            var station = UIDispatcher.Invoke(() => model.RipDataContext.TheList.OfType<RTListServerItem>().First());
            navigation.singleStation(station.StreamItem, null);
            Assert.NotNull(next().StationDetails);
            Assert.Equal(station.StreamItem.StreamUID, UIDispatcher.Invoke(() => model.RipDataContext.CurrentSingleStation.Station.StreamItem.StreamUID));
            Assert.True(UIDispatcher.Invoke(() => model.RipDataContext.IsSingleStationViewVisible));
        }

        [Fact]
        public void TheSingleStationsTabsAreFilledFromTheirOwnResourcesForTheStationShown()
        {
            // RTBusinessLogic.Request* and the LoadServerResponse branches of the station tab resources
            StartProgram();
            var cfg = RSConfigWrapper.Instance.getAutoRipConfig();
            var bl = new RadioBusinessLogic();
            var model = new RTDataModel(cfg, bl.SongHistory);
            var revisions = new ServerRequestResurceRevisionHelper(true);
            var answers = new BlockingCollection<RadioViewServerResponse>();
            var navigation = new RT_Navigation(new QueryBuilder(new RadioStationsRestrictionsDataModel(cfg.getRadioStationsRestrictionsCfg()),
                new LeftSideRestrictions(cfg.getRadioLeftSideRestrictionCfg()), new RippingLimitDataModel(), model.RipDataContext.TilesInfo), revisions, api =>
            {
                var r = (RadioViewServerResponse)AutoRipServerListParser.ParseNewApiResponse(api.Response);
                if (r.StationDetails != null) model.LoadSingleStationView(r.StationDetails, r.RadioNavType, null, false);
                else if (r.Resource == "suggestion") model.LoadSimilarStationsOnSingleView(r.Data, false);
                else if (r.Resource == "artist") model.LoadFrequentlyPlayingArtistsOnSingleView(r.Data);
                else if (r.Resource == "songHistory") // (its display list, SongHistoryHelper.GetDisplayList, needs WPF)
                    bl.SongHistory.SetServerHistoryList(r.Data.OfType<RTHistoryItem>().ToList());
                revisions.UpdateRevision(r, false);
                answers.Add(r);
            });
            Func<Action, RadioViewServerResponse> request = send => { send(); Assert.True(answers.TryTake(out var r, 10000)); return r; };
            var single = model.RipDataContext.CurrentSingleStation;

            request(() => navigation.singleStation(new RTStreamItem("st-rockwave", "sr-rockwave", "Rockwave FM"), null));
            request(() => navigation.SuggestionStations("sr-rockwave"));
            request(() => navigation.FrequentlyPlayingArtists("sr-rockwave"));
            var history = request(() => navigation.TrackHistory("sr-rockwave"));
            UIDispatcher.Invoke(() =>
            {
                Assert.Equal(new[] { "Classic Rock Radio", "Mix Berlin" }, single.Suggestions.OfType<RTListServerItem>().Select(x => x.StreamItem.StreamName)); // sharing its genre
                Assert.Equal(new[] { "ar-deeppurple", "ar-ledzep", "ar-queen" }, single.Artists.OfType<RTListArtistItem>().Select(a => a.ArtistUID).OrderBy(a => a));
                Assert.Equal(new[] { "Bohemian Rhapsody", "Smoke on the Water", "Whole Lotta Love" }, history.Data.OfType<RTHistoryItem>().Select(h => h.Title).OrderBy(t => t));
            });

            request(() => navigation.SuggestionStations("sr-popnow")); // another station, another answer
            Assert.Equal(new[] { "Mix Berlin" }, UIDispatcher.Invoke(() => single.Suggestions.OfType<RTListServerItem>().Select(x => x.StreamItem.StreamName).ToArray()));
        }

        [Fact]
        public void RecordingTimersSurviveARestartMissedOnesFailAndScheduledOnesHoldTheExit()
        {
            var before = StartRadio();
            var now = DateTime.Now;
            var saved = before.RecordingTimerBusinessLogic.RecordingTimerDataModel.RecordingTimerList;
            saved.Add(new RecordingTimerJob(new RTStreamItem("st-rockwave", "sr-rockwave", null), now.AddDays(-2).AddHours(-1), now.AddDays(-2), RecordingTimerJob.eRepeat.daily, "daily"));
            saved.Add(new RecordingTimerJob(new RTStreamItem("st-popnow", "sr-popnow", "Pop Now"), now.AddHours(-2), now.AddHours(-1), RecordingTimerJob.eRepeat.once, "missed"));
            saved.Add(new RecordingTimerJob(new RTStreamItem("st-jazzlounge", "sr-jazzlounge", "Jazz Lounge"), now.AddMinutes(2), now.AddMinutes(30), RecordingTimerJob.eRepeat.once, "soon"));
            saved.Add(new RecordingTimerJob(new RTStreamItem("st-popnow", "sr-popnow", "Pop Now"), now.AddHours(-1), now.AddHours(1), RecordingTimerJob.eRepeat.once, "cut off") { RecordingStatus = eRecordingTimerStatus.running });
            before.RecordingTimerBusinessLogic.SaveListToXML();
            saved.Clear();

            var bl = StartRadio();
            var timers = bl.RecordingTimerBusinessLogic;
            try
            {
                UIDispatcher.Invoke(() => bl.LoadRecordingJobs("Unknown station")); // RadioTormeraComponent.startUp
                var jobs = timers.RecordingTimerDataModel.RecordingTimerList.ToDictionary(j => j.Comment);
                Assert.Equal(eRecordingTimerStatus.scheduled, jobs["daily"].RecordingStatus); // moved to its next day
                Assert.True(jobs["daily"].EndTime > now && jobs["daily"].EndTime <= now.AddDays(1));
                Assert.Equal(now.AddDays(-2).TimeOfDay, jobs["daily"].EndTime.TimeOfDay);
                Assert.Equal("Rockwave FM", Until(() => jobs["daily"].StationName, n => n != null)); // named by the server
                Assert.Equal(eRecordingTimerStatus.failed, jobs["missed"].RecordingStatus);
                Assert.Equal(eRecordingTimerStatus.failed, jobs["cut off"].RecordingStatus); // left running by the last session
                Assert.Equal(eRecordingTimerStatus.scheduled, jobs["soon"].RecordingStatus);
                Assert.True(timers.HasJobsWithinNextTime());

                string failed = timers.RecordingTimerDataModel.FailedJobsMessage();
                Assert.Equal(2, failed.Split('\n').Count(l => l.StartsWith("Pop Now")));
                Assert.Equal(string.Empty, timers.RecordingTimerDataModel.FailedJobsMessage()); // reported once

                var canExit = typeof(RTBusinessLogic).GetMethod("CanExitTormera", BindingFlags.Instance | BindingFlags.NonPublic);
                Assert.True((bool)canExit.Invoke(bl, null)); // nobody asks the user
                bl.SetHandlerForShowingInfoThatTimersAreRunning(() => false); // the user keeps the program open
                Assert.False((bool)canExit.Invoke(bl, null));
                timers.RecordingTimerDataModel.RecordingTimerList.Clear();
                Assert.True((bool)canExit.Invoke(bl, null));
            }
            finally
            {
                timers.RecordingTimerDataModel.RecordingTimerList.Clear(); // (its timer checks the jobs every 15 s)
            }
        }

        [Fact]
        public void TheRealignedCutQualityDecidesTheFadingAndWhetherTheTrackIsKept()
        {
            Config.FilePath = Path.Combine(dataDir, "settings.json");
            RSConfigWrapper.RegisterAllConfigValues();
            var pp = PostProcessingConfig.Instance;
            pp.FadeUserDefined = false;
            pp.FadePerfectCuts = pp.FadeBadCuts = true;
            pp.PerfectCutsBeginFadingMillisec = 100; pp.PerfectCutsEndFadingMillisec = 200;
            pp.BadCutsBeginFadingMillisec = 300; pp.BadCutsEndFadingMillisec = 400;
            pp.KeepIncompleteTracks = false;
            pp.PerfectTrackMaxBeginMissingMillisec = pp.PerfectTrackMaxEndMissingMillisec = 500;
            pp.KeepTracksWhichCouldOnlyRoughlyBeCut = false;
            var ripper = new RadioRippingThread(new RadioBusinessLogic(), new RTStreamItem(new jData.broadcast.radio.Stream
                { streamUID = "sr-rockwave", stationUID = "st-rockwave", name = "Rockwave FM", bitrate = 128, streamType = 1 }), RippingMode.manual, false, null);
            Func<ECutQuality, int, CutTrackInfo> cut = (quality, beginMissed) =>
            {
                var info = new CutTrackInfo(ripper, new jData.events.TrackBeginFingerprint { silenceDetection = 1, songID = "s1", fingerprintStartMissed = beginMissed,
                    trackTags = new jData.media.TrackTags { artist = "Queen", title = "Bohemian Rhapsody" } }, "t1");
                info.setCutQualityAndComputeItemFading(quality);
                return info;
            };

            var good = cut(ECutQuality.Good, 0); // "good" in the realignment event
            Assert.Equal(new[] { 100, 200 }, new[] { good.Data.fadeBeginMilliSec, good.Data.fadeEndMilliSec });
            Assert.False(good.checkQualityFilter());
            var bad = cut(ECutQuality.Bad, 800);
            Assert.Equal(new[] { 300, 400 }, new[] { bad.Data.fadeBeginMilliSec, bad.Data.fadeEndMilliSec });
            Assert.True(bad.checkQualityFilter()); // more of its begin missed than allowed
            Assert.False(cut(ECutQuality.Bad, 400).checkQualityFilter());
            var rough = cut(ECutQuality.Unknown, 0);
            Assert.True(rough.checkQualityFilter());
            pp.KeepTracksWhichCouldOnlyRoughlyBeCut = true;
            Assert.False(rough.checkQualityFilter());
        }
    }
}
