/*
 * Integration tests for the search side of the program. Most start the program against the test
 * server and drive the real search, templist, proposal, plugin-store, charts and media-organizer
 * classes. The plugin-search test wires a plugin host, the store that reports its plugins to the
 * server, and the server-controlled search manager. It then follows the list events that arrive
 * through the events facade's polling listener. Several tests change process-wide singletons and
 * restore them in finally blocks, so later tests in the same process see them as they were.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BelsaTra.ArtistBrowser;
using BelsaTra.BaseServicesNet;
using BelsaTra.Utils;
using IxroVex.Templist;
using IxroVex.TormeraEvents;
using IxroVex.TormeraServerAPI;
using IxroVex.TormeraSessions;
using IxroVex.Wishes;
using jData.events;
using jData.events.Entity;
using jData.media;
using ManagedConfig;
using SearchMusic;
using SearchPlugins;
using Xunit;
using static IxroVex.Tests.ProgramStart;

namespace IxroVex.Tests
{
    public class SearchTests : ProgramDataTests
    {
        /// <summary>
        /// Registers one video plugin whose info string carries Version=7. The store later turns it
        /// into the name "TestTube:7", which is used as a search source.
        /// </summary>
        static SearchPluginManager PluginHostWithTestTube()
        {
            var host = new SearchPluginManager(false);
            host.RegisterPlugin(new SearchPluginDescription { Name = "TestTube", InfoString = "Manual:1.00;Version=7;SearchTube:1.2;", HasVideo = true });
            return host;
        }

        [Fact]
        public void AnArtistSearchInTheListViewIsRunByTheClientsPluginsAndTheirResultsComeBackAsListEvents()
        {
            StartProgram();
            // what WishesAndSearchBusinessLogicBase sets up: the plugin store and the server-controlled searches (clip filter on)
            var host = PluginHostWithTestTube();
            var store = new EngineSearchPluginsStore(host);
            var clips = new ClipIdFilter();
            // Records the test server's page for one track as a known clip.
            // ClipFilteringBackgroundSearcher then drops a plugin hit for that page, which is why
            // only one track's group appears below.
            clips.AddClipId("http://127.0.0.1:" + ServerFixture.Port + "/pages/TestTube/tr-love", false, "Queen", "Love of My Life", "recorded");
            // The manager gets a factory, not a searcher, so each server-requested search gets a
            // fresh filtering searcher over the same host and clip filter.
            ServerControlledSearchManager.Instance.Initialize(() => new ClipFilteringBackgroundSearcher(new BackgroundSearcher(host), clips));
            // Events for this resource on the "media" channel are queued in a blocking collection,
            // so the test thread can wait for them with timeouts.
            var events = new BlockingCollection<TormeraAPIEventBase>();
            MessageEventDelegate onEvent = events.Add;
            var facade = TormeraEventsFacade.Instance;
            facade.AddMessageListener("media", "tsearch-R1", onEvent);
            // The poll timeout is cut to one second while the facade runs, and the saved value is
            // put back in finally.
            int pollTimeout = facade.PollTimeoutSeconds;
            facade.PollTimeoutSeconds = 1;
            facade.Start();
            try
            {
                store.updateSearchPluginsCollection(); // tells the server which sources the client searches
                Assert.Equal(new[] { "TestTube:7" }, store.PluginsToSearch);

                // SearchOperation's request for an artist proposal in the (default) List view: one result a group
                var request = new SearchRequestData { resource = "tsearch-R1" };
                request.searchSources.AddRange(store.PluginsToSearch);
                request.updateDataForListViewRequest();
                // The synchronous response already holds the catalogue tracks while its
                // searchState is still "ongoing". Plugin results arrive later only as events on
                // the resource.
                var api = SearchResultsAPI.searchByArtist_getAllTracks("ar-queen", request);
                api.Request();
                var answer = Assert.IsType<TrackSearchResults>(api.Response);
                Assert.Equal("tsearch-R1", answer.resource);
                Assert.Contains(answer.tracks, t => ((Track)t).title == "Bohemian Rhapsody");
                Assert.Equal("ongoing", answer.accumulationInformation.searchState);

                // the plugin's hit (its site's page of the track) joins a group that shows its one row: held back, the group offers "show all"
                Track group = null;
                string state = null;
                // The loop ends when a ReplaceEntity reports "finished" or no event comes within
                // 15 seconds. group keeps the last ReplaceItems seen, and Single throws if one
                // carries anything but exactly one item.
                while (state != "finished" && events.TryTake(out TormeraAPIEventBase e, 15000))
                {
                    if (e is jData.events.List.ReplaceItems replaceGroup)
                        group = (Track)replaceGroup.data.Single();
                    if (e is ReplaceEntity replace)
                        state = ((TrackSearchResultsAccumulationInformationEntityItem)replace.data).searchState;
                }
                // Checked first, so a timeout fails here instead of as a null reference on group.
                Assert.Equal("finished", state);
                Assert.True(group.moreAvailable);
                Assert.Equal("Bohemian Rhapsody", group.title); // the clip downloaded once (Love of My Life) is not reported again

                // asked for more, the group comes back expanded, then the hit follows the row shown for it (as SearchOperation places them)
                SearchResultsAPI.additionalSearchResults(group.itemID, "tsearch-R1", null, null).Request();
                jData.events.List.ReplaceItems expanded = null;
                jData.events.List.InsertItems more = null;
                // The first event taken is kept as the expansion. Later events are taken until one
                // is an InsertItems, or until a 15-second gap ends the loop with more still null.
                while (more == null && events.TryTake(out TormeraAPIEventBase e, 15000))
                {
                    if (expanded == null)
                        expanded = e as jData.events.List.ReplaceItems;
                    else
                        more = e as jData.events.List.InsertItems;
                }
                Assert.True(((Track)expanded.data.Single()).wasExpanded);
                // The predecessor must be the row that the first response already showed for this
                // group, found by groupID among answer.searchresults.
                Assert.Equal(answer.searchresults.Single(r => r.groupID == group.itemID).itemID, more.predecessorItemID);
                var hit = Assert.IsType<TrackSearchResult>(more.data.Single());
                // The inserted hit names the versioned plugin as its source and links back to the
                // group it was hidden in.
                Assert.Equal(("TestTube:7", "Bohemian Rhapsody", group.itemID), (hit.source, hit.title, hit.groupID));
            }
            finally
            {
                // Teardown undoes the setup: listener, facade polling, timeout, search manager and
                // plugin store. This leaves the shared singletons as other tests expect them, even
                // after a failed assertion.
                facade.RemoveMessageListener("media", "tsearch-R1", onEvent);
                facade.Stop();
                facade.PollTimeoutSeconds = pollTimeout;
                ServerControlledSearchManager.Instance.Shutdown();
                store.CleanUpPluginsStore();
            }
        }

        /// <summary>A plugin search that runs until it is cancelled.</summary>
        class EndlessSearcher : IBackgroundSearcher
        {
            /// <summary>
            /// One latch per stage lets the test wait for it. StartSearch sets Started,
            /// CancelSearchAsync sets Cancelled, and CleanUpSearch sets Ended.
            /// </summary>
            public readonly ManualResetEventSlim Started = new ManualResetEventSlim(), Cancelled = new ManualResetEventSlim(), Ended = new ManualResetEventSlim();
            public void StartSearch(string text, IEnumerable<string> plugins, int maxSeconds, int maxPages) => Started.Set();
            /// <summary>
            /// Produces no results, so only cancellation ends a run.
            /// </summary>
            public void FetchResults(List<SearchResultToSend> results, Dictionary<string, List<string>> resolving) { }
            /// <summary>
            /// Reports RUNNING until CancelSearchAsync has run and CANCELED afterwards. It never
            /// reaches a finished state on its own.
            /// </summary>
            public PluginPlaylists.EPluginStatus GetPluginStatus(string plugin) =>
                Cancelled.IsSet ? PluginPlaylists.EPluginStatus.CANCELED : PluginPlaylists.EPluginStatus.RUNNING;
            public void CancelSearchAsync() => Cancelled.Set();
            public void CleanUpSearch() => Ended.Set();
        }

        [Fact]
        public void AServerSearchRestartedUnderItsIdReplacesTheRunningOneAndShutdownEndsAll()
        {
            StartProgram();
            var manager = ServerControlledSearchManager.Instance;
            var doSearch = new jData.events.Search.DoSearch { searchId = "tsearch-ds", searchString = "Queen", plugins = { "TestTube:7" }, maximumSearchDuration = 20 };
            Assert.False(manager.startSearch(doSearch)); // not initialised
            var searchers = new List<EndlessSearcher>();
            // Every search the manager starts gets a new searcher, recorded in order. searchers[0]
            // is the first run and searchers[1] its replacement.
            manager.Initialize(() => { var s = new EndlessSearcher(); searchers.Add(s); return s; });
            try
            {
                // Once initialised, the manager still refuses a search with an empty searchId.
                Assert.False(manager.startSearch(new jData.events.Search.DoSearch { searchId = "" }));
                Assert.True(manager.startSearch(doSearch));
                Assert.True(searchers[0].Started.Wait(5000));
                // A second start under the same searchId also returns true. It replaces the
                // running search instead of adding one.
                Assert.True(manager.startSearch(doSearch));
                Assert.True(searchers[0].Ended.Wait(5000)); // the first one is cancelled ...
                // The pause gives the first search's ending time to finish before the count is
                // read, so an end that unregistered the new search would show up as 0.
                Thread.Sleep(200);
                Assert.Equal(1, manager.RunningSearchesCount); // ... and its end does not unregister the new one
                Assert.False(searchers[1].Cancelled.IsSet);
            }
            finally
            {
                // Shutdown sits in finally so the singleton is reset even when an assertion above
                // fails.
                manager.Shutdown();
            }
            // After Shutdown the replacement has been cleaned up and nothing counts as running. A
            // new start is refused as it was before Initialize.
            Assert.True(searchers[1].Ended.Wait(5000));
            Assert.Equal(0, manager.RunningSearchesCount);
            Assert.False(manager.startSearch(doSearch));
        }

        [Fact]
        public async Task ATemplistGetsMissingTrackUidsFromTheCatalogueIsUploadedAndItsTracksAreSearchedByItsUid()
        {
            StartProgram();
            // A templist without tracks gives null instead of a UID.
            Assert.Null(await TemplistBusinessLogic.Instance.CreateOrUpdateAsync(new LogicalTemplist("empty")));
            var trip = new LogicalTemplist("Road trip", new[] {
                new TemplistTrack("Queen", "Bohemian Rhapsody"), new TemplistTrack("Nobody", "Unknown Song"),
                new TemplistTrack("queen", "Love of My Life"), new TemplistTrack("Adele", "Rolling in the Deep", "tr-rollingdeep") });
            // CreateOrUpdateAsync fills each track's TrackUID in place from the catalogue. The
            // artist matches regardless of case, a UID already given is kept, and a track the
            // catalogue lacks stays null.
            string uid = await TemplistBusinessLogic.Instance.CreateOrUpdateAsync(trip);

            Assert.False(string.IsNullOrEmpty(uid));
            Assert.Equal(new[] { "tr-bohemian", null, "tr-love", "tr-rollingdeep" }, trip.Tracks.Select(t => t.TrackUID));
            // The search by templist UID returns only three titles. The track without a UID is not
            // among them.
            var search = SearchResultsAPI.searchByTemplist(uid, new SearchRequestData { resource = "tsearch-T", dosearch = false });
            search.Request();
            var found = Assert.IsType<TrackSearchResults>(search.Response);
            // Sorted, so the check does not depend on result order.
            Assert.Equal(new[] { "Bohemian Rhapsody", "Love of My Life", "Rolling in the Deep" }, found.tracks.Cast<Track>().Select(t => t.title).OrderBy(t => t));

            // a playlist imported from a web page's text
            string imported = await TemplistBusinessLogic.Instance.ImportAsync("Page", "1. Deep Purple - Smoke on the Water\n2. Whatever");
            search = SearchResultsAPI.searchByTemplist(imported, new SearchRequestData { resource = "tsearch-T", dosearch = false });
            search.Request();
            Assert.Equal("Smoke on the Water", ((Track)Assert.IsType<TrackSearchResults>(search.Response).tracks.Single()).title);
        }

        [Fact]
        public void ProposalsLookedUpOnTheServerShowTheirNamesCompareByUidAndBecomeWishes()
        {
            StartProgram();
            // The proposal wraps the track found on the server. Its UID becomes the wish's
            // WishUID, and its display text is artist and title joined by " - ".
            ArtistTrackProposal track = SearchProposalItem.getArtistTrackProposalFromServer("Queen", "Bohemian Rhapsody");
            Assert.Equal("Queen - Bohemian Rhapsody", track.SearchProposal_DisplayText);
            var wish = Assert.IsType<Wishlist.TrackWish>(((Wishlist.IWishableItem)track).getWishItem());
            Assert.Equal("tr-bohemian", wish.WishUID);
            Assert.Equal("Queen - Bohemian Rhapsody", wish.ToString());
            Assert.NotNull(track.getTormeraConcept());

            var titleOnly = new TrackProposal(new Track { trackUID = "tr-bohemian", title = "Bohemian Rhapsody" });
            // Equality needs the same proposal type. Two TrackProposals with one trackUID are
            // equal even with different titles.
            Assert.False(track.Equals(titleOnly)); // another kind of proposal
            Assert.True(titleOnly.Equals(new TrackProposal(new Track { trackUID = "tr-bohemian", title = "other" })));
            // A proposal built locally from a Track has no concept, unlike the one fetched from
            // the server.
            Assert.Null(titleOnly.getTormeraConcept());

            // A name the server does not know gives null instead of a proposal.
            ArtistProposal artist = SearchProposalItem.getArtistProposalFromCacheOrServer("Queen");
            Assert.Equal("ar-queen", artist.ArtistUid);
            Assert.Equal("Queen", artist.SearchProposal_DisplayText);
            Assert.IsType<Wishlist.ArtistWish>(((Wishlist.IWishableItem)artist).getWishItem());
            Assert.Null(SearchProposalItem.getArtistProposalFromCacheOrServer("No Such Band"));
        }

        [Fact]
        public void ThePluginStoreFollowsTheInstalledPluginsAndTheirVersions()
        {
            StartProgram();
            var host = PluginHostWithTestTube();
            // A second plugin, audio-only (HasVideo false), with Version=3.
            host.RegisterPlugin(new SearchPluginDescription { Name = "RadioArchive", InfoString = "Manual:1.00;Version=3;", HasVideo = false });
            var store = new EngineSearchPluginsStore(host);
            try
            {
                store.updateSearchPluginsCollection();
                // Lookup takes either the bare name or the versioned name and returns the same
                // object. An empty name finds nothing.
                Assert.Same(store.FindSearchPlugin("TestTube"), store.FindSearchPlugin("TestTube:7"));
                Assert.Null(store.FindSearchPlugin(""));
                Assert.Equal(new[] { "RadioArchive:3", "TestTube:7" }, store.GetPluginToFilter(true).OrderBy(n => n));
                Assert.Equal(new[] { "TestTube:7" }, store.GetPluginToFilter(false)); // audio plugins only when the media type allows them
                // Hiding a plugin's results removes it from the filter list but not from
                // PluginsToSearch, which still counts both.
                store.FindSearchPlugin("TestTube").IsShowingResults = false;
                Assert.Equal(new[] { "RadioArchive:3" }, store.GetPluginToFilter(true));
                Assert.Equal(2, store.PluginsToSearch.Count);

                // A new version replaces the old entry on the next update, so "TestTube:7" no
                // longer resolves. The unregistered plugin also drops out of PluginsToSearch.
                host.RegisterPlugin(new SearchPluginDescription { Name = "TestTube", InfoString = "Manual:1.00;Version=8;", HasVideo = true });
                host.UnregisterPlugin("RadioArchive");
                store.updateSearchPluginsCollection();
                Assert.Null(store.FindSearchPlugin("TestTube:7"));
                Assert.Equal("8", store.FindSearchPlugin("TestTube").Version);
                Assert.Equal(new[] { "TestTube:8" }, store.PluginsToSearch);

                host.RegisterPlugin(new SearchPluginDescription { Name = "TestTube", InfoString = "Manual:1.00;" }); // no version: kept as it was
                store.updateSearchPluginsCollection();
                Assert.Equal("TestTube:8", store.FindSearchPlugin("TestTube").NameAndVersion);
            }
            finally
            {
                // Runs in finally, so the store is cleaned up even when an assertion fails.
                store.CleanUpPluginsStore();
            }
        }

        [Fact]
        public void TheChartsAreRequestedForTheRecentnessOrPeriodChosenInTheMenu()
        {
            StartProgram();
            RecentnessOptionMenuItem chosen = null;
            // The callback receives the menu entry that was chosen. It stays null when a layout
            // entry is picked.
            var options = new MusicTasteOptionAndRecentnessOptionDataModel(item => chosen = item);
            Assert.Equal("Popular", options.CurrentRecentnessDisplayText);
            options.chooseRecentnessOption(options.RecentnessMenuItems.Single(i => i.ItemType == RecentnessMenuItemType.TimeHeader));
            Assert.Null(chosen); // layout entries are not chosen
            // Choosing the decade entry hands it to the callback. UpdateRecentnessOption returns
            // true the first time, then false for the same entry, since nothing changes.
            options.chooseRecentnessOption(options.RecentnessMenuItems.Single(i => i.RequestParam == "2020-2029"));
            Assert.True(options.UpdateRecentnessOption(chosen));
            Assert.False(options.UpdateRecentnessOption(chosen));
            Assert.Equal("2020-2029", options.CurrentRecentnessDisplayText);

            // what CommonSW's charts worker asks for: CommonSearchAndWishesDataModel.getCurrentTimePeriodOrRecentness
            // gives the chosen entry's period (that model holds WPF pictures and does not load under Mono)
            Func<CompilationResultSet, IEnumerable<string>> names = set => set.data.Select(c => c.compilation).OrderBy(n => n);
            // Builds the request value from the chosen entry's IsTimeperiod flag and RequestParam.
            var decade = new TimePeriodOrRecentness(chosen.IsTimeperiod, chosen.RequestParam);
            // The chart results depend on the period: the decade gives two compilations, the year
            // 2024 one, and 1980-1989 none.
            Assert.Equal(new[] { "All Time Top 5", "Pop Top Hits" }, names(ArtistBrowserAPI.getTopChartsCompilations(decade)));
            Assert.Equal(new[] { "Pop Top Hits" }, names(ArtistBrowserAPI.getTopChartsCompilations(new TimePeriodOrRecentness(true, "2024"))));
            Assert.Empty(names(ArtistBrowserAPI.getTopChartsCompilations(new TimePeriodOrRecentness(true, "1980-1989"))));
            Assert.Equal(2, names(ArtistBrowserAPI.getTopChartsCompilations(new TimePeriodOrRecentness(false, "popular"))).Count()); // a recentness: all years
            // Genre and similar-artist compilations are narrowed by the same period value.
            Assert.Equal(new[] { "Rock Classics" }, names(ArtistBrowserAPI.getGenreCompilations("g-rock", decade)));
            Assert.Empty(names(ArtistBrowserAPI.getGenreCompilations("g-rock", new TimePeriodOrRecentness(true, "2010-2019"))));
            Assert.Contains("Rock Classics", names(ArtistBrowserAPI.getSimilarCompilations("ar-queen", decade)));
            Assert.Empty(names(ArtistBrowserAPI.getSimilarCompilations("ar-queen", new TimePeriodOrRecentness(true, "1980-1989"))));
            // A similar-tracks search with a period that matches nothing returns an empty track
            // list.
            var similar = SearchResultsAPI.searchBySimilarTracks(new SearchRequestData { resource = "tsearch-C", dosearch = false }, "ar-queen", new TimePeriodOrRecentness(true, "1980-1989"));
            similar.Request(); // the charts tab's "Similar to" track list keeps the period too
            Assert.Empty(Assert.IsType<TrackSearchResults>(similar.Response).tracks);
        }

        [Fact]
        public void AnArtistsNewsLinksComeFromTheServerAndAreEmptyWithoutAnArtist()
        {
            StartProgram();
            // The pair holds Twitter first and Facebook second. Missing links, an unknown artist
            // and a null ID all give two empty strings instead of null.
            Assert.Equal(new KeyValuePair<string, string>("QueenWillRock", "Queen"), StaticInfoAPI.GetArtistTwitterAndFacebook("ar-queen"));
            var none = new KeyValuePair<string, string>(string.Empty, string.Empty);
            Assert.Equal(none, StaticInfoAPI.GetArtistTwitterAndFacebook("ar-ledzep")); // an artist without links
            Assert.Equal(none, StaticInfoAPI.GetArtistTwitterAndFacebook("ar-nobody")); // unknown to the server
            Assert.Equal(none, StaticInfoAPI.GetArtistTwitterAndFacebook(null));
        }

        [Fact]
        public void TheMusicTabShowsTheMainItemsOwnFilesAndItsHistoryRestoresItemAndView()
        {
            StartProgram();
            // Saves the holder's manager and the main window's tab so finally can put both
            // process-wide values back.
            var (manager, mainTab) = (IxroVex.MM.MMHolder.MoManager, MainWndStatus.Instance.CurrentTabSelection);
            var media = new MediaManager.MediaManagerImplementation(new MediaDatabase.MediaDatabase(), false);
            IxroVex.MM.MMHolder.MoManager = media; // as SearchTormeraComponent joins it: the Music area's organizer child
            MainWndStatus.Instance.CurrentTabSelection = ManagedInterfaces.TormeraTabViews.MOTab;
            try
            {
                // Three files added 2, 1 and 0 days ago. The news view's ordering later follows
                // DateAdded.
                foreach (var (artist, title, album, genre, age) in new[] { ("Queen", "Bohemian Rhapsody", "A Night at the Opera", "Rock", 2),
                    ("Queen", "Love of My Life", "A Night at the Opera", "Rock", 1), ("Adele", "Hello", "25", "Pop", 0) })
                    media.Database.AddFile(new MediaManager.Model.MediaFile { Artist = artist, Title = title, Album = album, Genre = genre, DateAdded = DateTime.Now.AddDays(-age) });
                // Read after the manager swap. child is used through its interface, and tab
                // through the concrete class for ShownFiles, CurrentView and the proposals.
                var child = IxroVex.MM.MMHolder.MusicTabBusinessLogic;
                var tab = (MediaManager.TabMusic.MusicTabBusinessLogic)child;
                ArtistProposal queen = SearchProposalItem.getArtistProposalFromCacheOrServer("Queen");

                // the proposals the search box offers from the own music
                var proposals = tab.GetCustomSearchProposalResults("qu", 5);
                Assert.Equal(new[] { "Queen" }, proposals.artists.Select(a => a.artist));
                Assert.Empty(proposals.genres);

                // the main item: checked, applied, or reported invalid
                Assert.True(child.IsMainItemValid(queen, out string message) && message == null);
                Assert.False(child.IsMainItemValid(SearchProposalItem.getArtistProposalFromCacheOrServer("Led Zeppelin"), out message));
                Assert.Equal("Led Zeppelin is not in your music collection", message);
                // Applying the artist shows its two files. OnInvalidMainItem then clears the shown
                // files.
                child.OnSelectionDoneInSearchProposals(queen, false);
                Assert.Equal(new[] { "Bohemian Rhapsody", "Love of My Life" }, tab.ShownFiles.Select(f => f.Title).OrderBy(t => t));
                Assert.Equal(Music.MainItemButtonStates.CanPlay, child.MainItemButtonState);
                // the overview's track tiles hold display data with WPF types: not built under Mono
                child.OnInvalidMainItem();
                Assert.Empty(tab.ShownFiles);

                // history: the Music data model keeps the organizer's entry (item and view) when the main item changes
                var music = new Music.MusicDataModel();
                child.ChangeView(MediaManager.TabMusic.ViewDisplayTypes.NEWS);
                music.ChangeMainItemSelection(queen);
                child.ChangeView(MediaManager.TabMusic.ViewDisplayTypes.RICHLIST);
                music.ChangeMainItemSelection(new GenreProposal("g-pop", "Pop"));
                child.OnSelectionDoneInSearchProposals(music.MainItemSelection, false);
                Assert.Equal("Hello", tab.ShownFiles.Single().Title);
                var entry = Assert.IsType<MediaManager.TabMusic.MoHistoryItem>(music.PopFromItemHistory());
                child.SearchByItemFromHistory(entry);
                Assert.Equal(MediaManager.TabMusic.ViewDisplayTypes.NEWS, tab.CurrentView);
                child.RefreshNews(); // the news view: newest first
                Assert.Equal(new[] { "Love of My Life", "Bohemian Rhapsody" }, tab.ShownFiles.Select(f => f.Title));
            }
            finally
            {
                IxroVex.MM.MMHolder.MoManager = manager;
                MainWndStatus.Instance.CurrentTabSelection = mainTab;
            }
        }

        [Fact]
        public void TheResultFilterStoresItsTextTrimmedAndLowerCaseAndResetsOnlyWhatDiffers()
        {
            // Only the server address and the config values are set up here. The filter's rating
            // default comes from CSearchMusicConfig.
            ServerFixture.PointProgramAtServer();
            RSConfigWrapper.RegisterAllConfigValues();
            var filter = new SearchResultFilter();
            int notified = 0;
            filter.PropertyChanged += (s, e) => notified++;
            // A fresh filter already holds its defaults, so reset reports that nothing changed.
            Assert.False(filter.resetValuesToDefault());

            // "  Rock " is stored trimmed and lower-cased as "rock". The second assignment
            // therefore changes nothing and raises no event, leaving one notification in all.
            filter.FilterText = "  Rock ";
            filter.FilterText = "rock";
            Assert.Equal("rock", filter.FilterText);
            Assert.Equal(1, notified);
            filter.ShowTracksFromMusicCollection = false;
            filter.SearchToolbarStarsRating = CSearchMusicConfig.Instance.MinimumStarsRating + 0.7; // truncated: still the default
            // Reset returns true because ShowTracksFromMusicCollection differed. Afterwards the
            // text is empty and a second reset returns false.
            Assert.True(filter.resetValuesToDefault());
            Assert.Equal(string.Empty, filter.FilterText);
            Assert.True(filter.ShowTracksFromMusicCollection);
            Assert.False(filter.resetValuesToDefault());
            // Null is stored as the empty string.
            filter.FilterText = null;
            Assert.Equal(string.Empty, filter.FilterText);
        }

        [Fact]
        public void TheOrganizersViewStateFollowsItsTabAndKeepsFilterAndViewModePerTab()
        {
            var organizer = new MediaManager.MusicOrganizerManaged(new MediaManager.MediaManagerImplementation(new MediaDatabase.MediaDatabase(), false));
            var ui = organizer.UIState;
            var options = ui.ViewOptions;
            // The three ViewOptions values changed below are saved here and restored in finally.
            var (horizontal, musicMode, filesMode) = (options.HorizontalLayout, options.FileViewsModeMusic, options.FileViewsModeFiles);
            try
            {
                options.HorizontalLayout = true;
                // On the search tab the state is the logical tab and follows the stored horizontal
                // layout.
                organizer.setTab(ManagedInterfaces.ETabButtonsSelection.BUTTON_SEARCH);
                Assert.True(ui.IsLogicalTab && ui.HorizontalLayout);
                ui.IsOwnVisualArtistBrowserVisible = true; // the own artist browser forces the vertical layout
                Assert.False(ui.HorizontalLayout || ui.CanSetHorizontalLayout);
                // Filter text and view mode set here belong to the search tab and must come back
                // after the other tabs.
                ui.Filters.FilterText = "queen";
                ui.FileViewsMode = MOP.ViewDisplayType.RichList;

                // The media-files tab has its own empty filter, no horizontal layout and no
                // artists view, and it refuses ImageList as a view mode.
                organizer.setTab(ManagedInterfaces.ETabButtonsSelection.BUTTON_MEDIA_FILES);
                Assert.Equal(MOP.MoTab.TabFiles, ui.MoTab);
                Assert.False(ui.HorizontalLayout || ui.ShowArtistsView);
                Assert.False(ui.Filters.IsFilterActive);
                Assert.False(ui.isValidFileViewsMode(MOP.ViewDisplayType.ImageList));
                // This tab's view mode is stored in FileViewsModeFiles. The Twitter mode set here
                // reads false again on the search tab.
                ui.FileViewsMode = MOP.ViewDisplayType.ColumnTable;
                ui.FileViewsTwitterMode = true; // music only

                // The movies tab is the MAE tab and uses the horizontal layout again.
                organizer.setTab(ManagedInterfaces.ETabButtonsSelection.BUTTON_MOVIES);
                Assert.True(ui.IsMAETab && ui.HorizontalLayout);
                organizer.setTab(ManagedInterfaces.ETabButtonsSelection.BUTTON_SEARCH);
                Assert.Equal("queen", ui.Filters.FilterText);
                Assert.Equal(MOP.ViewDisplayType.RichList, ui.FileViewsMode);
                Assert.Equal(MOP.ViewDisplayType.ColumnTable, options.FileViewsModeFiles);
                Assert.False(ui.FileViewsTwitterMode);

                // Setting second-device-only turns the first device off. The false assignment
                // after it leaves that choice in place.
                ui.IsVisibleSecondDeviceOnly = true;
                ui.IsVisibleBothDevices = false; // a radio option is only ever switched on
                Assert.True(ui.IsVisibleSecondDevice && !ui.IsVisibleFirstDevice);
            }
            finally
            {
                (options.HorizontalLayout, options.FileViewsModeMusic, options.FileViewsModeFiles) = (horizontal, musicMode, filesMode);
            }
        }
    }
}
