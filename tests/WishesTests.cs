/*
 * Runs the program against its server and checks its wishlist and collection features. Each fact
 * starts from the shared program data of ProgramDataTests. One fact follows a wishlist row through
 * the server's fulfillment states. Others fill a small music folder through MediaManagerWith and
 * check how the media manager and music organizer answer the server, pick duplicates and choose
 * tracks. The rest check what is saved and read back: favourite lists, the downloaded-clip filter
 * files, the radio quality settings and the text form of the music-universe thresholds. Facts that
 * replace static hooks such as MMHolder.MoManager or WishlistItem.actionOnFulfilledWishlist put
 * them back in finally.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BelsaTra.BaseServicesNet;
using BelsaTra.Utils;
using IxroVex.Favorites;
using IxroVex.MM;
using IxroVex.TormeraEvents;
using IxroVex.TormeraServerAPI;
using IxroVex.TormeraSessions;
using IxroVex.Wishes;
using ManagedConfig;
using ManagedInterfaces;
using MediaManager;
using Xunit;
using static IxroVex.Tests.ProgramStart;
using W = jData.wishlist;

namespace IxroVex.Tests
{
    public class WishesTests : ProgramDataTests
    {
        /// <summary>The kernel's interfaces as a program without sign-in service or licence manager hands them on.</summary>
        class NoHostServices : ITormeraInterfaces
        {
            /// <summary>
            /// Every getter returns null, so organizer.Start receives no config, login, licence
            /// manager, feature validator or post-processing object.
            /// </summary>
            public ITormeraConfig getTormeraConfig() => null;
            public ITormeraLogin getTormeraLogin() => null;
            public ILicenseManager getLicenseManager() => null;
            public IFeaturesValidator getFeaturesValidator() => null;
            public PostProcessing.IPostProcessing getPostProcessing() => null;
        }

        /// <summary>The media database as the component's start scan fills it: "Artist - Title" files of a music folder.</summary>
        MediaManagerImplementation MediaManagerWith(params string[] fileNames)
        {
            // Files go under dataDir/Music, so each fact writes into its own program data folder.
            string folder = Path.Combine(dataDir, "Music");
            Directory.CreateDirectory(folder);
            foreach (string name in fileNames)
            {
                // A name may hold a subfolder, as "live/..." does, so that directory is created
                // first; for a plain name this is the existing music folder and the call does
                // nothing.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, name)));
                File.WriteAllText(Path.Combine(folder, name), name); // longer name, larger file
            }
            // Each call builds a new MediaDatabase over the folder, so it holds the files written
            // up to this point.
            var database = new MediaDatabase.MediaDatabase();
            database.AddFolder(folder);
            return new MediaManagerImplementation(database, false);
        }

        /// <summary>
        /// Returns the whole log, or an empty string when no log file exists yet;
        /// FileShare.ReadWrite lets it open the file while the logger may still hold it for
        /// writing.
        /// </summary>
        static string ReadLog()
        {
            if (!File.Exists(Logger.LogFilePath))
                return string.Empty;
            using (var log = new StreamReader(new FileStream(Logger.LogFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return log.ReadToEnd();
        }

        /// <summary>
        /// Fetches every wishlist from the server and keeps the one with the given UID; Single
        /// throws if none or several match, which fails the fact.
        /// </summary>
        static W.Wishlist ServerWishlist(string uid) =>
            WishlistAPI.getWishlists().data.OfType<W.Wishlist>().Single(w => w.wishlistUID == uid);

        [Fact]
        public void AWishlistRowFollowsTheFulfillmentThisComputerRunsOnTheServer()
        {
            // The row is bound to this computer's UUID, so only a fulfillment run by that client
            // counts as its own.
            StartProgram();
            string client = TormeraInfo.Instance.GetUUID();
            var row = new WishlistItem(ServerWishlist("wl-jazz"), client);
            Assert.Equal("Jazz to get", row.WishlistName);
            Assert.Equal(1, row.WishesCount);
            Assert.True(row.IsIdle);

            // The job as the server takes it. "2" survives as MaxVersionsPerTrack, but "many" is
            // no number and comes back as an empty string. A null recordRadio turns the radio
            // source off while an empty downloadPortal keeps the search source. limitType
            // sizeOfFilesAdded with 500.0 becomes a DataAmount limit of 500.
            var job = new Dictionary<string, object>
            {
                { "av", "video" }, { "recordRadio", null }, { "downloadPortal", new Dictionary<string, object>() },
                { "keepRunningEvenIfAllWishesAreFulfilled", false },
                { "perWishedConceptTargetLimits", new Dictionary<string, object> { { "maxVersionsPerTrack", "2" }, { "maxTracksPerArtist", "many" }, { "strategyArtistWishes", "tophits" } } },
                { "perFulfillmentSessionLimits", new Dictionary<string, object> { { "limitType", "sizeOfFilesAdded" }, { "sizeOfFilesAdded", 500.0 } } },
            };
            Assert.True(WishlistAPI.startFulfillment("wl-jazz", client, job));
            // The bool chooses start (false) or stop (true), as the later call before stopping
            // shows; a pending request blocks further ones.
            row.onStartStopFulfillingRequest(false);
            Assert.False(row.AreServerRequestsAllowed); // until the server's answer
            row.updateWishlistItem(ServerWishlist("wl-jazz"), client);
            Assert.Equal(WishlistState.Fulfilling, row.FulfillingState);
            Assert.True(row.AreServerRequestsAllowed);
            Assert.Equal(FulfillingJobType.DataAmount, row.JobLimitType);
            Assert.Equal(500, row.MaxMegabytesOrMinutes);
            Assert.Equal(MediaTypes.Video, row.CurrentFulfillmentJob.FulfillmentMediaType);
            Assert.Equal(ArtistWishesSelectionType.TopHitsOnly, row.CurrentFulfillmentJob.ArtistWishesSelection);
            Assert.Equal(new[] { "2", "" }, new[] { row.CurrentFulfillmentJob.MaxVersionsPerTrack, row.CurrentFulfillmentJob.MaxTracksPerArtist });
            Assert.False(row.CurrentFulfillmentJob.UseRadioSource);
            Assert.True(row.CurrentFulfillmentJob.UseSearchMusicSource);

            // The static callback is swapped for one that records "name:reason"; the
            // BlockingCollection lets TryTake wait up to a timeout for a call made on another
            // thread.
            var ended = new BlockingCollection<string>();
            WishlistItem.actionOnFulfilledWishlist = (name, reason) => ended.Add(name + ":" + reason);
            try
            {
                row.onStartStopFulfillingRequest(true);
                Assert.True(WishlistAPI.stopFulfillment("wl-jazz", client, true)); // running recordings end first
                row.updateWishlistItem(ServerWishlist("wl-jazz"), client);
                Assert.Equal(WishlistState.Stopping, row.FulfillingState);
                // The first stop, with true, leaves the wishlist Stopping; this second one ends
                // it. Two updates follow so the second sees Stopped again, which must not raise
                // the callback a second time.
                Assert.True(WishlistAPI.stopFulfillment("wl-jazz", client, false));
                row.updateWishlistItem(ServerWishlist("wl-jazz"), client);
                row.updateWishlistItem(ServerWishlist("wl-jazz"), client);
                Assert.Equal(WishlistState.Stopped, row.FulfillingState);
                Assert.True(ended.TryTake(out string end, 5000));
                Assert.Equal("Jazz to get:Stopped", end);
                Assert.False(ended.TryTake(out _, 300)); // a repeated stopped state stays silent
            }
            finally
            {
                // Restored even when an assert fails, so the hook never outlives this fact.
                WishlistItem.actionOnFulfilledWishlist = null;
            }
            // Seen from another computer's id the fulfillment is not this row's own, so the row
            // shows idle and falls back to the Unlimited limit type.
            row.updateWishlistItem(ServerWishlist("wl-jazz"), "another-computer");
            Assert.True(row.IsIdle);
            Assert.Equal(FulfillingJobType.Unlimited, row.JobLimitType);
        }

        [Fact]
        public void TheServersQueryForWishedTracksIsAnsweredFromTheOwnCollection()
        {
            // Four files, but the asserted count is 2; neither the other song nor the bare
            // lower-case title file is counted.
            var media = MediaManagerWith("Dave Brubeck - Take Five.mp3", "Dave Brubeck - Take Five.mp4", "Queen - Bohemian Rhapsody.mp3", "take five.mp3");
            // Set before StartProgram so the new session's query is answered from this media
            // manager.
            MMHolder.MoManager = media;
            var organizer = new MusicOrganizerManaged(media);
            var facade = TormeraEventsFacade.Instance;
            // The poll timeout is saved and lowered to one second so the facade polls often;
            // finally restores it and detaches the local-tracks listener.
            int pollTimeout = facade.PollTimeoutSeconds;
            try
            {
                StartProgram(); // a new session: the server asks which of the wished tracks (Take Five) are here
                organizer.Start(new NoHostServices());
                Assert.Same(organizer, MOP.MoTabHolder.MusicOrganizerManaged);
                facade.PollTimeoutSeconds = 1;
                facade.Start();
                string log = "";
                // Reads the log every 100 ms, at most 100 times, so it waits about ten seconds for
                // the reporter's line.
                for (int i = 0; i < 100 && !log.Contains("local tracks sent"); i++)
                {
                    Thread.Sleep(100);
                    log = ReadLog();
                }
                Assert.Contains("LocalTracksReporter: 2 local tracks sent", log); // the audio and the video file
            }
            finally
            {
                facade.Stop();
                facade.PollTimeoutSeconds = pollTimeout;
                facade.setGetLocalTracksEventsListener(null);
                organizer.Stop();
                MMHolder.MoManager = null;
            }
        }

        [Fact]
        public void TheBestLocalCopyOfAWishedTrackIsTheReviewedOneElseTheLargest()
        {
            var media = MediaManagerWith("Queen - Bohemian Rhapsody.mp3", "live/Queen - Bohemian Rhapsody.mp3", "Queen - Bohemian Rhapsody.mp4");
            var organizer = new MusicOrganizerManaged(media);
            // With nothing reviewed the largest copy wins, and the "live/" copy's longer name
            // makes it the largest file; artist and title match regardless of case and surrounding
            // spaces.
            Assert.Contains("live", organizer.getBestDuplicate(" queen", "BOHEMIAN RHAPSODY ", false).Path);
            string studio = Path.Combine(dataDir, "Music", "Queen - Bohemian Rhapsody.mp3");
            // A reviewed copy outranks a larger one; a path outside the music folder is refused
            // with false.
            Assert.True(organizer.setReviewedFlag(studio, true));
            Assert.Equal(studio, organizer.getBestDuplicate("Queen", "Bohemian Rhapsody", false).Path);
            // With true the video copy is chosen; a title with no copy at all gives null.
            Assert.EndsWith(".mp4", organizer.getBestDuplicate("Queen", "Bohemian Rhapsody", true).Path);
            Assert.Null(organizer.getBestDuplicate("Queen", "Love of My Life", false));
            Assert.False(organizer.setReviewedFlag(Path.Combine(dataDir, "elsewhere.mp3"), true));
        }

        [Fact]
        public void TheMediaManagerPicksOwnTracksOfSimilarArtistsAndRandomOnesWithinTheLimit()
        {
            StartProgram();
            var media = MediaManagerWith("Queen - Bohemian Rhapsody.mp3", "Queen - Love of My Life.mp3", "Queen - Innuendo.mp3",
                "Led Zeppelin - Whole Lotta Love.mp3", "Led Zeppelin - Kashmir.mp3", "Deep Purple - Smoke on the Water.mp3", "Adele - Hello.mp3", "Adele - Skyfall.mp3");
            // A search result by the same artist is added to the database but has no file on disk.
            media.Database.AddFile(new MediaManager.Model.MediaFile { Artist = "Queen", Title = "Found online", IsSearchResult = true });
            MMHolder.MoManager = media; // as the search component's start sets it
            try
            {
                // With 4 asked the count is capped at 4; with 10 it is 6, which are the three own
                // tracks plus the three of the two similar artists, while the fourth artist's two
                // are left out.
                var similar = MMHolder.MoManager.DataProvider.GetTracksSimilarToArtist("Queen", 4);
                Assert.Equal(4, similar.Count); // never more than asked for
                Assert.All(similar, f => Assert.Contains(f.Artist, new[] { "Queen", "Led Zeppelin", "Deep Purple" }));
                Assert.Equal(6, MMHolder.MoManager.DataProvider.GetTracksSimilarToArtist("Queen", 10).Count);

                // Random picks are distinct; asking for 50 yields the eight files on disk without
                // the search result, and the predicate narrows the pool to the artist's three.
                var random = MMHolder.MoManager.DataProvider.GetRandomTracks(5);
                Assert.Equal(5, random.Count);
                Assert.Equal(random.Count, random.Distinct().Count());
                Assert.Equal(8, MMHolder.MoManager.DataProvider.GetRandomTracks(50).Count); // not the search result
                Assert.Equal(3, MMHolder.MoManager.DataProvider.GetRandomTracks(50, f => f.Artist == "Queen").Count);
                // .Result blocks until the upload finishes and gives its success flag.
                Assert.True(MMHolder.MoManager.DataProvider.UploadOwnCollectionAsync().Result);
            }
            finally
            {
                MMHolder.MoManager = null;
            }
        }

        [Fact]
        public async Task FavouriteListsAreLoadedAndTheChosenOneBecomesActive()
        {
            StartProgram();
            // Awaiting an empty dispatched action after each call waits until the UI thread has
            // worked through what was queued before it.
            Assert.True(await FavoritesBusinessLogic.Instance.RefreshAsync());
            await UIDispatcher.BeginInvoke(() => { }); // the lists are applied on the UI thread
            var lists = FavoritesDataModel.Instance.AllFavLists;
            Assert.Equal(new[] { "Favourites", "Pop" }, lists.Select(l => l.Name).OrderBy(n => n));
            Assert.Equal("Favourites", FavoritesDataModel.Instance.ActiveList.Name);

            Assert.True(await FavoritesBusinessLogic.Instance.SetFavoriteAsync(lists.Single(l => l.Name == "Pop")));
            await UIDispatcher.BeginInvoke(() => { });
            Assert.Equal("Pop", FavoritesDataModel.Instance.ActiveList.Name);
            // A null list is refused with false rather than an exception.
            Assert.False(await FavoritesBusinessLogic.Instance.SetFavoriteAsync(null));
        }

        [Fact]
        public void ClipsDownloadedOnceAreRememberedPerMediaKindAcrossRestarts()
        {
            // Lines are tab-separated with the id first; a1 appears twice and a2 has only an id,
            // so two distinct ids are loaded.
            File.WriteAllLines(Path.Combine(dataDir, "clipIdFilter_Audio.txt"), new[] { "a1\tQueen\tSong\t", "a2", "a1\tagain" });
            var filter = new ClipIdFilter();
            filter.loadFiles(dataDir);
            Assert.Equal(2, filter.SuppressedSearchResults_Audio); // distinct ids
            Assert.True(filter.clipWasDownloadedOnce("a2", true));
            Assert.False(filter.clipWasDownloadedOnce("a2", false)); // video kept apart
            Assert.False(filter.clipWasDownloadedOnce(null, true));

            // v1 is added twice and an empty id is not recorded, leaving one suppressed video
            // result; the tab inside the title still leaves the file with a single line.
            filter.AddClipId("v1", false, null, "Title\twith tab", "recorded");
            filter.AddClipId("v1", false, "Queen", "Again", "recorded");
            filter.AddClipId("", false, "Queen", "No id", "recorded");
            Assert.Equal(1, filter.SuppressedSearchResults_Video);

            // A fresh filter reading the same folder shows that the ids were written to the
            // per-kind files.
            var restarted = new ClipIdFilter();
            restarted.loadFiles(dataDir);
            Assert.True(restarted.clipWasDownloadedOnce("v1", false));
            Assert.Equal(1, File.ReadAllLines(Path.Combine(dataDir, "clipIdFilter_Video.txt")).Length);
            // clearResults(true) empties the audio set and deletes its file.
            restarted.clearResults(true);
            Assert.False(restarted.clipWasDownloadedOnce("a1", true));
            Assert.Equal(0, restarted.SuppressedSearchResults_Audio);
            Assert.False(File.Exists(Path.Combine(dataDir, "clipIdFilter_Audio.txt")));
        }

        [Fact]
        public void TheRadioQualityFilterForWishesIsSavedAndOnlyEnabledFormatsGoIntoTheJob()
        {
            // The program is pointed at the server and all config values are registered before the
            // settings are saved and loaded again.
            ServerFixture.PointProgramAtServer();
            RSConfigWrapper.RegisterAllConfigValues();
            var chosen = new WishesStationsQualityInfos { EnableMP3WishHunting = true, MinMP3Bitrate = 192, EnableAACWishHunting = false,
                MinAACBitrate = 96, EnableWMAWishHunting = true, MinWMABitrate = -5, WishHuntPerfectCutOnly = true };
            chosen.saveToRegistry();
            var loaded = new WishesStationsQualityInfos();
            loaded.loadFromRegistry();
            Assert.Equal(192, loaded.MinMP3Bitrate);
            Assert.True(loaded.WishHuntPerfectCutOnly);
            Assert.False(loaded.EnableAACWishHunting);

            var formats = loaded.formatForFulfillmentJob();
            // Only enabled formats carry a bitrate: MP3 gives 192, disabled AAC gives null, and
            // WMA's minimum of -5 comes out as 0.
            Assert.Equal(new int?[] { 192, null, 0 }, new[] { formats.mp3, formats.aac, formats.wma });
            Assert.False(loaded.allFormatsAreDisabled());
            // AAC is already off, so turning MP3 and WMA off disables every format.
            loaded.EnableMP3WishHunting = loaded.EnableWMAWishHunting = false;
            Assert.True(loaded.allFormatsAreDisabled());
        }

        [Fact]
        public void MusicUniverseThresholdsTypedInTheTuningPanelAreReadBackAsWritten()
        {
            // Zoom level 10 with nine importance values; ToString gives the text that LoadFromText
            // parses back, reporting "OK" as its error on success.
            var points = new MUAlgorithmSuportingPoints(10, new[] { 0.2, 0.11, 0.08, 0.055, 0.045, 0.038, 0.032, 0.025, 0.02 });
            var read = MUAlgorithmSuportingPoints.LoadFromText(points.ToString(), out string error);
            Assert.Equal("OK", error);
            Assert.Equal(10, read.ZoomLevel);
            Assert.Equal(points.ImportanceList, read.ImportanceList);
            // The two smallest values, 0.02 and 0.025, come back as the lowest and second lowest;
            // an item size without an entry gives 0.0.
            Assert.Equal(0.02, read.GetLowest());
            Assert.Equal(0.025, read.Get2ndLowest());
            Assert.Equal(0.0, read.GetImportance(12)); // no such item size

            Assert.NotNull(MUAlgorithmSuportingPoints.LoadFromText("1.2: 1.1; 0.04", out error)); // the two visibility values
            // Three values after zoom level 5 are refused; a negative value fails while parsing,
            // and text without ':' fails to find the separator.
            Assert.Null(MUAlgorithmSuportingPoints.LoadFromText("5: 0.1; 0.2; 0.3", out error));
            Assert.Null(MUAlgorithmSuportingPoints.LoadFromText("5: 0.1; -0.2", out error));
            Assert.Equal("parsing importance number failed", error);
            Assert.Null(MUAlgorithmSuportingPoints.LoadFromText("5 0.1; 0.2", out error));
            Assert.Equal("can not find index of :", error);
        }
    }
}
