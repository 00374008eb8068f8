/*
 * Tests that drive the radio business logic through browsing, favourites, pinning, recording
 * timers, listening, recording, post-processing and cut realignment, then check what lands in its
 * data model, song history and the media database. Most tests build their own business logic with
 * StartRadio, which starts the program and then fills RTBusinessLogic's members by reflection, in
 * dependency order. Results that arrive asynchronously are polled on the UI thread with Until.
 * Some tests change static settings such as the sort type and the track announcer timings, and set
 * them back in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BelsaTra.BaseServicesNet;
using BelsaTra.Utils;
using IxroVex.AutoRipContext;
using IxroVex.TormeraServerAPI;
using ManagedConfig;
using RippingEngine;
using Xunit;
using static IxroVex.Tests.ProgramStart;

namespace IxroVex.Tests
{
    public class RadioTests : ProgramDataTests
    {
        /// <summary>
        /// The radio business logic the radio component creates, with the parts of initializeRTBusinessLogic that load under Mono
        /// (that method itself registers with TormeraKernelBase, which cannot load there).
        /// </summary>
        static RadioBusinessLogic StartRadio()
        {
            // The program is started before anything below reads RSConfigWrapper.Instance.
            StartProgram();
            var bl = new RadioBusinessLogic();
            var cfg = RSConfigWrapper.Instance.getAutoRipConfig();
            // The data model is built from the same config and from the business logic's
            // SongHistory.
            var model = new RTDataModel(cfg, bl.SongHistory);
            const BindingFlags hidden = BindingFlags.Instance | BindingFlags.NonPublic;
            // Writes a member of RTBusinessLogic by name: a public property if GetProperty finds
            // one, otherwise an instance non-public field. A name that matches neither makes
            // GetField return null, so SetValue throws a NullReferenceException.
            Action<string, object> set = (name, value) =>
            {
                var property = typeof(RTBusinessLogic).GetProperty(name);
                if (property != null) property.SetValue(bl, value);
                else typeof(RTBusinessLogic).GetField(name, hidden).SetValue(bl, value);
            };
            set("_rtDataModel", model);
            set("_autoCfg", cfg);
            set("LeftSideRestrictions", new LeftSideRestrictions(cfg.getRadioLeftSideRestrictionCfg()));
            set("RipManager", new RipperManager(bl, model, null));
            set("QBuilder", new QueryBuilder(new RadioStationsRestrictionsDataModel(cfg.getRadioStationsRestrictionsCfg()), bl.LeftSideRestrictions,
                new RippingLimitDataModel(), model.RipDataContext.TilesInfo));
            set("RadioFavBsLogic", new RadioFavoritesBusinessLogic(bl.QBuilder));
            set("RecordingTimerBusinessLogic", new RTRecordingTimerBusinessLogic(cfg, bl));
            set("navigationAPI", new RT_Navigation(bl.QBuilder, (ServerRequestResurceRevisionHelper)typeof(RTBusinessLogic).GetField("_serverRequestResurceRevisionHelper", hidden).GetValue(bl),
                (Action<BroadcastAPI>)Delegate.CreateDelegate(typeof(Action<BroadcastAPI>), bl, "OnNewApiNavigateDone")));
            // under Mono LoadServerResponse fails to compile once for each WPF model it names (player, item display)
            for (int i = 0; i < 5; i++) try { bl.LoadServerResponse(null, false); break; } catch (TypeLoadException) { }
            // The returned logic has no RadioRippedTracksManager and no postProcessing; tests that
            // need them add them themselves.
            return bl;
        }

        /// <summary>
        /// The kernel's post-processing queue, joined to the media database as the start joins the search component
        /// (under Mono its WPF parts fail, and the start goes on).
        /// </summary>
        static MediaDatabase.MediaDatabase JoinMediaOrganizer(PostProcessing.PostProcessingQueue queue)
        {
            // Each call makes a fresh database, so a test only sees the files that reached it
            // through its own queue.
            var database = new MediaDatabase.MediaDatabase();
            // Only the queue is supplied in TormeraInterfaces; the other interface slots are null,
            // and the host itself is not kept.
            new TormeraComponentsHost(new[] { new SearchMusic.SearchTormeraComponent(SearchPlugins.SearchPluginManager.Instance, database) })
                .initializeAll(new TormeraSettings(RSConfigWrapper.Instance, false), new TormeraInterfaces(RSConfigWrapper.Instance, null, null, null, queue), false);
            return database;
        }

        /// <summary>Reads the value on the UI thread until it meets the condition (10 s at most, or the given seconds).</summary>
        static T Until<T>(Func<T> read, Func<T, bool> ok, int seconds = 10)
        {
            // If seconds is 0 or less the loop never runs, and default(T) is returned unread.
            T value = default(T);
            // This gives seconds × 10 rounds with a 100 ms sleep each, e.g. 10 s gives 100 reads.
            // The time spent inside Invoke adds to this, so the limit is a lower bound.
            for (int i = 0; i < seconds * 10; i++)
            {
                // The read goes through UIDispatcher.Invoke so the lists are read on the UI
                // thread, not on the test thread.
                value = UIDispatcher.Invoke(read);
                if (ok(value)) break;
                Thread.Sleep(100);
            }
            // When the condition never holds, the last value read is still returned, so the
            // caller's assertion reports what was actually seen.
            return value;
        }

        /// <summary>
        /// Only RTListServerItem entries count; other entries of TheList, such as pinbar items, are
        /// skipped. The method reads the list directly, so callers run it through Until or Invoke.
        /// </summary>
        static string[] Stations(RTDataModel model) =>
            model.RipDataContext.TheList.OfType<RTListServerItem>().Select(s => s.StreamItem.StreamName).ToArray();

        [Fact]
        public void RadioNavigationBrowsesSearchesAndOpensTheServersStationsIntoTheDataModel()
        {
            // (under Mono LoadServerResponse stops at the WPF player model after a browse view's list is loaded)
            var bl = StartRadio();
            var model = bl.DataModel;
            bl.NewApiNavigateHome();
            // The wait ends at the first non-empty read, so the count of six assumes the home list
            // arrives in one step.
            var stations = Until(() => Stations(model), s => s.Length > 0);
            Assert.Equal(6, stations.Length);
            Assert.Equal("Rockwave FM", stations[0]);
            // a live update of the shown list: new now-playing
            var first = UIDispatcher.Invoke(() => model.RipDataContext.TheList.OfType<RTListServerItem>().First());
            // This is a ReplaceItems event for the radio resource, with one StreamListItem
            // carrying the same ids but a new currentlyPlaying.
            var update = new jData.events.List.ReplaceItems { resource = "radio", data = new System.Collections.Generic.List<jData.ListItem> {
                new jData.broadcast.radio.StreamListItem { itemID = first.ItemID, stream = new jData.broadcast.radio.Stream { streamUID = first.StreamItem.StreamUID, stationUID = first.StreamItem.StationUID, name = "Rockwave FM" },
                    currentlyPlaying = new jData.broadcast.radio.TrackTagsPlayingOnStream { artist = "Queen", title = "Under Pressure" } } } };
            // The event is converted by the static ReplaceItemsDataToRTListServerItemList and
            // handled on the UI thread. No wait follows, so the entry must already be replaced
            // when Invoke returns.
            UIDispatcher.Invoke(() => bl.ExternalReplaceItemsEventHandler(RTBusinessLogic.ReplaceItemsDataToRTListServerItemList(update), "radio"));
            var replaced = UIDispatcher.Invoke(() => model.RipDataContext.TheList.OfType<RTListServerItem>().First());
            Assert.Equal(new[] { "Queen", "Under Pressure" }, new[] { replaced.ArtistName, replaced.TitleName });
            // First throws if the left side lists no genre named Jazz.
            var genre = UIDispatcher.Invoke(() => model.RipDataContext.LeftListAll.OfType<RTListLeftSideItem>().First(g => g.Name == "Jazz"));

            bl.NewApiNavigateToSelectedItem(genre); // a genre of the left side
            Assert.Equal(new[] { "Jazz Lounge" }, Until(() => Stations(model), s => s.Length == 1));
            // Selecting the genre records its ItemID in LeftSideRestrictions.
            Assert.Equal(new[] { genre.ItemID }, bl.LeftSideRestrictions.SelectedValues);

            // The wait asks for more than one station, which the one-station Jazz view cannot
            // satisfy, so a stale list cannot end it.
            bl.NewApiNavigateSearch("rock");
            Assert.Contains("Rockwave FM", Until(() => Stations(model), s => s.Length > 1));

            // The first station of the search result is the one opened in the single-station view.
            var station = UIDispatcher.Invoke(() => model.RipDataContext.TheList.OfType<RTListServerItem>().First());
            bl.NewApiNavigate2SingleStation(station.StreamItem);
            Assert.True(Until(() => model.RipDataContext.IsSingleStationViewVisible, v => v));
            Assert.Equal(station.StreamItem.StreamUID, UIDispatcher.Invoke(() => model.RipDataContext.CurrentSingleStation.Station.StreamItem.StreamUID));
        }

        [Fact]
        public void TheSingleStationsTabsAreFilledFromTheirOwnResourcesForTheStationShown()
        {
            // LoadServerResponse asks for the tabs of the selected tab (similar stations and artists) once the station page loads
            var bl = StartRadio();
            // The CurrentSingleStation object is taken before navigating and polled afterwards, so
            // the test expects this same object to be filled, not replaced.
            var single = bl.DataModel.RipDataContext.CurrentSingleStation;
            bl.NewApiNavigate2SingleStation(new RTStreamItem("st-rockwave", "sr-rockwave", "Rockwave FM"));
            Assert.Equal(new[] { "Classic Rock Radio", "Mix Berlin" }, Until(() => single.Suggestions.OfType<RTListServerItem>().Select(x => x.StreamItem.StreamName).ToArray(), s => s.Length > 0)); // sharing its genre
            // Artist UIDs are sorted before comparing, so the order in which they arrive does not
            // matter.
            Assert.Equal(new[] { "ar-deeppurple", "ar-ledzep", "ar-queen" }, Until(() => single.Artists.OfType<RTListArtistItem>().Select(a => a.ArtistUID).OrderBy(a => a).ToArray(), a => a.Length > 0));

            // The wait asks for exactly one entry, which the earlier two-entry list cannot meet,
            // so it only ends once the new answer has replaced the old one.
            bl.RequestSimilarStations("sr-popnow"); // another station, another answer
            Assert.Equal(new[] { "Mix Berlin" }, Until(() => single.Suggestions.OfType<RTListServerItem>().Select(x => x.StreamItem.StreamName).ToArray(), s => s.Length == 1));
        }

        [Fact]
        public void AStationAddedByHandJoinsTheActiveFavouriteListAndMovesInIt()
        {
            var bl = StartRadio();
            var model = bl.DataModel;
            bl.NewApiNavigateHome();
            // The user's own Favourites entry is an RTListLeftSideOwnItem, found by its name once
            // home has loaded.
            var favourites = Until(() => model.RipDataContext.LeftListAll.OfType<RTListLeftSideOwnItem>().FirstOrDefault(f => f.Name == "Favourites"), f => f != null);
            // The manually added station gets a country, a bitrate of 192 and an ICY_AAC stream
            // type.
            bl.AddManualFavoriteStation("Own Radio", "http://127.0.0.1/streams/own", "DE", 192, eRadioStreamType.ICY_AAC);
            // Each poll navigates to the favourites again and waits 200 ms before reading, so a
            // list fetched before the add or move is replaced on a later round. Each round takes
            // at least 300 ms, so about 33 rounds fit into the default 10 s.
            Func<Func<string[], bool>, string[]> shown = ok => Until(() => { bl.NewApiNavigateToSelectedItem(favourites); Thread.Sleep(200); return Stations(model); }, ok);
            // The new station is appended at the end of the favourites, at index 2.
            Assert.Equal(new[] { "Rockwave FM", "Jazz Lounge", "Own Radio" }, shown(s => s.Length == 3));

            // Moving index 2 to index 1 puts Own Radio second and shifts Jazz Lounge to third.
            UIDispatcher.Invoke(() => bl.MoveFavoriteStation(2, 1)); // up one place
            Assert.Equal(new[] { "Rockwave FM", "Own Radio", "Jazz Lounge" }, shown(s => s[1] == "Own Radio"));
        }

        [Fact]
        public void TheViewShownIsPinnedToHomeAndTheLeftSideAndSortingAskedForStay()
        {
            var bl = StartRadio();
            var model = bl.DataModel;
            bl.NewApiNavigateHome();
            bl.NewApiNavigateToSelectedItem(Until(() => model.RipDataContext.LeftListAll.OfType<RTListLeftSideItem>().FirstOrDefault(g => g.Name == "Jazz"), g => g != null));
            // The test waits for the one-station genre view before pinning, so that the pinned
            // view is the genre and not home.
            Until(() => Stations(model), s => s.Length == 1);
            bl.PinCurrentView();
            bl.NewApiNavigateHome();
            // Pinned views appear in home's TheList as RTListPinbarItem entries.
            var pinned = Until(() => model.RipDataContext.TheList.OfType<RTListPinbarItem>().ToArray(), p => p.Length > 0);
            Assert.Equal(new[] { "Jazz" }, pinned.Select(p => p.Name));
            bl.UnPinLabel(pinned[0]);
            bl.NewApiNavigateHome();
            // Home is loaded again after unpinning, and the test waits until no pinbar entry is
            // left.
            Assert.Empty(Until(() => model.RipDataContext.TheList.OfType<RTListPinbarItem>().ToArray(), p => p.Length == 0));

            bl.ChangeLeftSideNavigationType(eLeftSideNavigationType.country);
            Assert.Equal(new[] { "Germany", "United Kingdom", "United States" },
                Until(() => model.RipDataContext.LeftListAll.OfType<RTListLeftSideItem>().Where(i => !(i is RTListLeftSideOwnItem)).Select(i => i.Name).ToArray(), n => n.Contains("Germany")));
            Assert.Equal(eLeftSideNavigationType.country, bl.LeftSideRestrictions.NavigationType);
            try
            {
                bl.ChangeStationsSorting(eStationsSortType.name);
                // Under ranking order, Rockwave FM was listed first, so the wait ends once the
                // name sort has changed the first entry.
                var byName = Until(() => Stations(model), s => s[0] != "Rockwave FM");
                // The shown names must already be in ascending ordinal order.
                Assert.Equal(byName.OrderBy(n => n, StringComparer.Ordinal), byName);
            }
            finally
            {
                // SortType is static on QueryBuilder, so it is set back to ranking even when an
                // assertion fails.
                QueryBuilder.SortType = eStationsSortType.ranking;
            }
        }

        [Fact]
        public void RecordingTimersSurviveARestartAndMissedOnesFail()
        {
            // The first instance only writes the timers; a second instance loads them as a restart
            // would.
            var before = StartRadio();
            var now = DateTime.Now;
            var saved = before.RecordingTimerBusinessLogic.RecordingTimerDataModel.RecordingTimerList;
            // This daily job ended two days ago and has no station name yet. With now at 14:00, it
            // ended at 14:00 two days back and must next end at 14:00 tomorrow, which is exactly
            // now plus one day, the upper bound checked below.
            saved.Add(new RecordingTimerJob(new RTStreamItem("st-rockwave", "sr-rockwave", null), now.AddDays(-2).AddHours(-1), now.AddDays(-2), RecordingTimerJob.eRepeat.daily, "daily"));
            // This once-only job lay wholly in the past, so it was missed.
            saved.Add(new RecordingTimerJob(new RTStreamItem("st-popnow", "sr-popnow", "Pop Now"), now.AddHours(-2), now.AddHours(-1), RecordingTimerJob.eRepeat.once, "missed"));
            // This job starts in two minutes; it stays scheduled and makes HasJobsWithinNextTime
            // true.
            saved.Add(new RecordingTimerJob(new RTStreamItem("st-jazzlounge", "sr-jazzlounge", "Jazz Lounge"), now.AddMinutes(2), now.AddMinutes(30), RecordingTimerJob.eRepeat.once, "soon"));
            // This job spans now and is saved with the running status.
            saved.Add(new RecordingTimerJob(new RTStreamItem("st-popnow", "sr-popnow", "Pop Now"), now.AddHours(-1), now.AddHours(1), RecordingTimerJob.eRepeat.once, "cut off") { RecordingStatus = eRecordingTimerStatus.running });
            before.RecordingTimerBusinessLogic.SaveListToXML();
            // The list is cleared after saving, so the first instance keeps no jobs while the
            // second loads them.
            saved.Clear();

            var bl = StartRadio();
            var timers = bl.RecordingTimerBusinessLogic;
            try
            {
                UIDispatcher.Invoke(() => bl.LoadRecordingJobs("Unknown station")); // RadioTormeraComponent.startUp
                // The jobs are keyed by Comment; ToDictionary throws on a duplicate key, so each
                // job above has its own comment.
                var jobs = timers.RecordingTimerDataModel.RecordingTimerList.ToDictionary(j => j.Comment);
                Assert.Equal(eRecordingTimerStatus.scheduled, jobs["daily"].RecordingStatus); // moved to its next day
                Assert.True(jobs["daily"].EndTime > now && jobs["daily"].EndTime <= now.AddDays(1));
                Assert.Equal(now.AddDays(-2).TimeOfDay, jobs["daily"].EndTime.TimeOfDay);
                // The station name arrives later, so it is polled instead of read once.
                Assert.Equal("Rockwave FM", Until(() => jobs["daily"].StationName, n => n != null)); // named by the server
                Assert.Equal(eRecordingTimerStatus.failed, jobs["missed"].RecordingStatus);
                Assert.Equal(eRecordingTimerStatus.failed, jobs["cut off"].RecordingStatus); // left running by the last session
                Assert.Equal(eRecordingTimerStatus.scheduled, jobs["soon"].RecordingStatus);
                Assert.True(timers.HasJobsWithinNextTime());

                string failed = timers.RecordingTimerDataModel.FailedJobsMessage();
                // Both failed jobs belong to Pop Now, so exactly two lines of the message start
                // with that name.
                Assert.Equal(2, failed.Split('\n').Count(l => l.StartsWith("Pop Now")));
                Assert.DoesNotContain("Message_RecordingJobFailed", failed); // a text, not the key
                // A second call returns an empty string.
                Assert.Equal(string.Empty, timers.RecordingTimerDataModel.FailedJobsMessage()); // reported once
            }
            finally
            {
                timers.RecordingTimerDataModel.RecordingTimerList.Clear(); // (its timer checks the jobs every 15 s)
            }
        }

        [Fact]
        public void ListeningConnectsToTheStationsMirrorReportsItAsRecentlyHeardAndStoppingEndsIt()
        {
            var bl = StartRadio();
            // StartRTItemPlay must report true for a listen-only start.
            Assert.True(UIDispatcher.Invoke(() => bl.StartRTItemPlay(new RTStreamItem("st-jazzlounge", "sr-jazzlounge", "Jazz Lounge"))));
            // The ripping thread is looked up by stream UID.
            var ripper = bl.RipManager.GetRippingThread("sr-jazzlounge");
            Assert.True(ripper.IsListening && !ripper.IsDownloading);
            // The casts assume the thread for a radio stream is a RadioRippingThread.
            Assert.True(Until(() => ((RadioRippingThread)ripper).Session.TotalBytes, n => n > 0) > 0); // connected to a mirror the server named
            // A home request is sent through BroadcastAPI directly, not through bl, and its
            // response is read after Request returns.
            var home = BroadcastAPI.navigateHome("radio", null);
            home.Request();
            Assert.Equal("Jazz Lounge", ((jData.broadcast.radio.HomeListView)home.Response).data.OfType<jData.broadcast.radio.StreamListItem>().First().stream.name); // recently heard first
            UIDispatcher.Invoke(() => bl.StopRTItemPlay());
            // The wait returns false once the session has disconnected.
            Assert.False(Until(() => ((RadioRippingThread)ripper).Session.IsConnected, c => !c));
        }

        [Fact]
        public void AManualRecordingCutsEachAnnouncedTrackOfTheStreamAndHandsItToPostProcessing()
        {
            var bl = StartRadio();
            // The manager is created only for what its constructor does; the reference is not
            // kept.
            new RadioRippedTracksManager(bl); // (RadioBusinessLogic.Initialize)
            var pp = PostProcessingConfig.Instance;
            // The two settings are saved here and set back in the finally block.
            bool jingles = pp.SaveJingles, unknown = pp.DontSaveUnknownTracks;
            pp.SaveJingles = true; // the tracks announced here last seconds and have no tags (no station rows under Mono)
            pp.DontSaveUnknownTracks = false;
            // Tracks are announced with a length of two seconds and delays of one second, so a
            // whole track passes through within the 20 s wait below.
            TrackAnnouncer.TrackSeconds = 2; TrackAnnouncer.MinFirstTrackDelaySeconds = TrackAnnouncer.RealignmentDelaySeconds = 1;
            // The using statement wraps the try, so the finally block runs before the queue is
            // disposed.
            using (var queue = new PostProcessing.PostProcessingQueue())
            try
            {
                var media = JoinMediaOrganizer(queue);
                // bl hands tracks to this queue, which the media database was joined to on the
                // previous line.
                bl.postProcessing = queue;
                UIDispatcher.Invoke(() => bl.RipManager.StartItemManual(new RTStreamItem("st-rockwave", "sr-rockwave", "Rockwave FM"), false)); // (below the licence check)
                var ripper = (RadioRippingThread)bl.RipManager.GetRippingThread("sr-rockwave");
                Assert.True(ripper.IsManual && ripper.IsDownloading);
                // The wait here is 20 s instead of the default 10 s.
                var track = Until(() => media.GetFiles().FirstOrDefault(), f => f != null, 20); // begin, end, raw cut, realignment, final cut, media organizer
                Assert.True(File.Exists(track.Path));
                // The song history of that stream must hold an entry with the same file path as
                // the media item.
                Assert.Contains(bl.SongHistory.getLocalList("sr-rockwave", false), h => h.FilePath == track.Path);
                UIDispatcher.Invoke(() => bl.RipManager.StopManual());
                Assert.False(Until(() => ripper.Session.IsConnected, c => !c));
            }
            finally
            {
                UIDispatcher.Invoke(() => bl.RipManager.StopManual()); // also after a failed assertion: no recording (and no lit radio tab) is left to the next test
                // The announcer timings are set to 180, 3 and 3 seconds.
                TrackAnnouncer.TrackSeconds = 180; TrackAnnouncer.MinFirstTrackDelaySeconds = 3; TrackAnnouncer.RealignmentDelaySeconds = 3;
                pp.SaveJingles = jingles; pp.DontSaveUnknownTracks = unknown;
            }
        }

        [Fact]
        public void ARecordingOffersStopAllAndTheKernelsStopAllEndsIt()
        {
            var bl = StartRadio();
            // The stop-all state is read from the shared AllActionsActivityStatesHandler instance.
            var stopAll = AllActionsActivityStatesHandler.Instance;
            try
            {
                UIDispatcher.Invoke(() => bl.RipManager.StartItemManual(new RTStreamItem("st-popnow", "sr-popnow", "Pop Now"), false)); // (below the licence check)
                Assert.True(stopAll.IsStopAllEnabled); // the stop-all button and tray entry are offered, sleep is held off
            }
            finally
            {
                // IxroVexKernel.StopAll sends TormeraClosing, on which RadioTormeraComponent calls this (its handler names the kernel, which Mono cannot load)
                UIDispatcher.Invoke(() => bl.StopAllRipping());
            }
            // This runs only when the try block succeeded, and it polls until stop-all is no
            // longer enabled.
            Assert.False(Until(() => stopAll.IsStopAllEnabled, on => !on));
            // The condition holds only while a RadioRippingThread for the stream stays connected;
            // with no such thread, the pattern fails and counts as ended.
            Assert.False(Until(() => bl.RipManager.GetRippingThread("sr-popnow") is RadioRippingThread r && r.Session.IsConnected, c => !c)); // the recording ends
        }

        [Fact]
        public void AWishHuntOnAListenedStationEndedByTheServerGoesOnPlayingWithoutRecording()
        {
            var bl = StartRadio();
            try
            {
                // The stream data comes from a GetMirrors request for the stream, and its response
                // is cast to ExtendedStreambase.
                var wished = BroadcastStreamAPI.GetMirrors("sr-jazzlounge"); // the stream data that the server's StartListen carries
                wished.Request();
                UIDispatcher.Invoke(() => bl.RipManager.StartListenEventHandler((jData.broadcaststream.radio.ExtendedStreambase)wished.Response)); // (below the licence check)
                // Listening starts on the same station after the wish hunt has begun.
                Assert.True(UIDispatcher.Invoke(() => bl.StartRTItemPlay(new RTStreamItem("st-jazzlounge", "sr-jazzlounge", "Jazz Lounge"))));
                var ripper = bl.RipManager.GetRippingThread("sr-jazzlounge");
                // At this point one thread hunts, records and plays at once.
                Assert.True(ripper.IsWishHunting && ripper.IsDownloading && ripper.IsListening);
                try { UIDispatcher.Invoke(() => bl.RipManager.StopListenEventHandler("sr-jazzlounge")); } // the server's StopListen
                catch (TypeLoadException) { } // (under Mono, once switched: the station list's running item holds WPF display data)
                // After the server's StopListen, the thread must still play and must neither
                // record nor have a stop requested.
                Assert.True(ripper.IsListening && !ripper.IsDownloading && !ripper.StopRippingWasRequested);
            }
            finally
            {
                // Playing is stopped even after a failed assertion.
                UIDispatcher.Invoke(() => bl.StopRTItemPlay());
                // the radio light, as StopDownloading sets it after the station list's update (which Mono cannot load)
                typeof(RipperManager).GetMethod("updateRecordingAction", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(bl.RipManager, null);
            }
        }

        [Fact]
        public void ADoneTrackGoesToTheStationsHistoryAndARecordedOneOnToThePostProcessingQueue()
        {
            var bl = StartRadio();
            using (var queue = new PostProcessing.PostProcessingQueue())
            {
                var media = JoinMediaOrganizer(queue);
                bl.postProcessing = queue;
                // Builds the finished track's data for Rockwave FM with the given title and hands
                // it to onTrackDone. The file path lies in dataDir, but no file is written there.
                Func<string, bool, RippedFileData> done = (title, listenedOnly) =>
                {
                    var file = new RippedFileData { streamUId = "sr-rockwave", songId = title, stationName = "Rockwave FM", rippedFileArtist = "Queen", rippedFileTitle = title,
                        rippedFilePath = Path.Combine(dataDir, title + ".mp3"), songLengthInSeconds = 180 };
                    bl.onTrackDone("sr-rockwave", file, listenedOnly); // (RippedTracksManager, once the final cut is done)
                    return file;
                };
                var recorded = done("Bohemian Rhapsody", false);
                var item = Until(() => media.GetFiles().FirstOrDefault(), f => f != null);
                // The media item's album is the station name.
                Assert.Equal(new[] { recorded.rippedFilePath, "Queen", "Bohemian Rhapsody", "Rockwave FM" }, new[] { item.Path, item.Artist, item.Title, item.Album });
                done("Under Pressure", true); // only listened to: history, no post-processing
                Assert.Equal(new[] { "Bohemian Rhapsody", "Under Pressure" },
                    Until(() => bl.SongHistory.getLocalList("sr-rockwave", false).Select(h => h.Title).OrderBy(t => t).ToArray(), h => h.Length == 2));
                // The one-second wait asks for a second file, so the single file still present
                // after ten polls shows the listened-only track never reached the queue.
                Assert.Single(Until(() => media.GetFiles(), f => f.Count > 1, 1));
            }
        }

        [Fact]
        public void ARawCutIsRealignedToTheServersPositionsCutFinallyAndHandedOn()
        {
            var bl = StartRadio();
            var manager = new RadioRippedTracksManager(bl); // (RadioBusinessLogic.Initialize)
            using (var queue = new PostProcessing.PostProcessingQueue())
            {
                var media = JoinMediaOrganizer(queue);
                bl.postProcessing = queue;
                // A manual RadioRippingThread for a 128 bitrate stream is built directly, without
                // the RipManager.
                var ripper = new RadioRippingThread(bl, new RTStreamItem(new jData.broadcast.radio.Stream
                    { streamUID = "sr-rockwave", stationUID = "st-rockwave", name = "Rockwave FM", bitrate = 128, streamType = 1 }), RippingMode.manual, false, null);
                var engine = ripper.Session;
                // The two out values of Connect are not needed here.
                Assert.True(engine.Connect("http://127.0.0.1/streams/sr-rockwave", out _, out _));
                // Reading before, between and after the two marks leaves stream data on both sides
                // of the track.
                engine.Read();
                string begin = engine.MarkSequence(); // the track's begin and end as the server names them
                engine.Read();
                string end = engine.MarkSequence();
                engine.Read();
                string file = Path.Combine(dataDir, "raw.mp3");
                // The raw cut runs from 10 before the begin position to 10 after the end position,
                // so it is wider than the track.
                Assert.NotNull(engine.CutTrack(engine.FindSequence(begin) - 10, engine.FindSequence(end) + 10, file)); // the raw cut, wider than the track
                long raw = new FileInfo(file).Length;
                // The songID s1 links this cut to the realignment event sent below.
                var info = new CutTrackInfo(ripper, new jData.events.TrackBeginFingerprint { songID = "s1", silenceDetection = 1,
                    trackTags = new jData.media.TrackTags { artist = "Queen", title = "Bohemian Rhapsody" } }, "t1");
                info.Data.rippedFilePath = file;
                info.Data.songLengthInSeconds = 180;

                // The raw cut is reported first, then the realignment with the same songID, keep
                // set to 1, the good cut quality and the marked sequences as positions.
                manager.trackRawCutEnded(info);
                manager.addNewTCREvent(new jData.events.TrackFingerprintRealignment { songID = "s1", streamUID = "sr-rockwave", keep = 1, cutQuality = "good",
                    positionBegin = new jData.broadcaststream.StreamPosition { characteristicSequence = begin },
                    positionEnd = new jData.broadcaststream.StreamPosition { characteristicSequence = end } }, true);
                // The realigned file keeps its path in the media database.
                Assert.Equal(file, Until(() => media.GetFiles().FirstOrDefault(), f => f != null, 20).Path);
                Assert.True(new FileInfo(file).Length < raw); // cut down to the realigned positions
                // The first 16 bytes of the file must equal the Base64-decoded begin sequence, so
                // the final cut starts at the begin position.
                Assert.Equal(Convert.FromBase64String(begin), File.ReadAllBytes(file).Take(16));
                // The manager is stopped before the empty-file case below.
                manager.Stop();

                // a recorded file that is still empty: no positions are found, and the file is left free for its writer
                File.WriteAllBytes(file, new byte[0]);
                var empty = new TrackCutRealignamentTask(file, new jData.events.TrackFingerprintRealignment {
                    positionBegin = new jData.broadcaststream.StreamPosition { characteristicSequence = begin },
                    positionEnd = new jData.broadcaststream.StreamPosition { characteristicSequence = end } });
                // _jobsDone is polled because the task works on its own.
                Assert.True(Until(() => empty._jobsDone, done => done, 10));
                // Both indices stay at -1 when neither sequence is found.
                Assert.Equal(new long[] { -1, -1 }, new[] { empty._startIndex, empty._endIndex });
                // Opening with FileShare.None throws an IOException if the task still holds the
                // file, so this line checks that it let go.
                new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
            }
        }

        [Fact]
        public void TheRealignedCutQualityDecidesTheFadingAndWhetherTheTrackIsKept()
        {
            // The settings are read from a file in dataDir, and all config values are registered
            // before PostProcessingConfig is used.
            Config.FilePath = Path.Combine(dataDir, "settings.json");
            RSConfigWrapper.RegisterAllConfigValues();
            var pp = PostProcessingConfig.Instance;
            // With user-defined fading off, the perfect-cut and bad-cut fade lengths set below
            // apply.
            pp.FadeUserDefined = false;
            pp.FadePerfectCuts = pp.FadeBadCuts = true;
            pp.PerfectCutsBeginFadingMillisec = 100; pp.PerfectCutsEndFadingMillisec = 200;
            pp.BadCutsBeginFadingMillisec = 300; pp.BadCutsEndFadingMillisec = 400;
            pp.KeepIncompleteTracks = false;
            // Up to 500 ms may be missing at the begin or the end.
            pp.PerfectTrackMaxBeginMissingMillisec = pp.PerfectTrackMaxEndMissingMillisec = 500;
            pp.KeepTracksWhichCouldOnlyRoughlyBeCut = false;
            // A bare RadioBusinessLogic is enough here; StartRadio is not used.
            var ripper = new RadioRippingThread(new RadioBusinessLogic(), new RTStreamItem(new jData.broadcast.radio.Stream
                { streamUID = "sr-rockwave", stationUID = "st-rockwave", name = "Rockwave FM", bitrate = 128, streamType = 1 }), RippingMode.manual, false, null);
            // Builds a cut for the given quality and number of begin milliseconds missed, and
            // computes its fading.
            Func<ECutQuality, int, CutTrackInfo> cut = (quality, beginMissed) =>
            {
                var info = new CutTrackInfo(ripper, new jData.events.TrackBeginFingerprint { silenceDetection = 1, songID = "s1", fingerprintStartMissed = beginMissed,
                    trackTags = new jData.media.TrackTags { artist = "Queen", title = "Bohemian Rhapsody" } }, "t1");
                info.setCutQualityAndComputeItemFading(quality);
                return info;
            };

            var good = cut(ECutQuality.Good, 0); // "good" in the realignment event
            Assert.Equal(new[] { 100, 200 }, new[] { good.Data.fadeBeginMilliSec, good.Data.fadeEndMilliSec });
            // A result of false means the track is kept.
            Assert.False(good.checkQualityFilter());
            var bad = cut(ECutQuality.Bad, 800);
            Assert.Equal(new[] { 300, 400 }, new[] { bad.Data.fadeBeginMilliSec, bad.Data.fadeEndMilliSec });
            // 800 ms missed is more than the 500 ms allowed, and incomplete tracks are not kept,
            // so the filter is true.
            Assert.True(bad.checkQualityFilter()); // more of its begin missed than allowed
            // 400 ms missed is within the 500 ms, so the track passes despite the bad quality.
            Assert.False(cut(ECutQuality.Bad, 400).checkQualityFilter());
            var rough = cut(ECutQuality.Unknown, 0);
            // An unknown quality counts as a rough cut, which is filtered out while
            // KeepTracksWhichCouldOnlyRoughlyBeCut is false.
            Assert.True(rough.checkQualityFilter());
            pp.KeepTracksWhichCouldOnlyRoughlyBeCut = true;
            Assert.False(rough.checkQualityFilter());
        }
    }
}
