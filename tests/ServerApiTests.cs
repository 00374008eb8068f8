/*
 * Integration tests that start the program against a local test server and check, through the
 * client API classes, discovery, sessions and sign-in, recovery after a lost session, navigation
 * parameters, the answer types of each area, JSON type hints and event delivery. Most tests call
 * StartProgram, which returns the server's host:port. They then send requests either through
 * Answer, which runs one request synchronously and requires a typed response with no error, or by
 * calling Request and inspecting Error themselves. Several tests change shared singletons
 * (CommonConfig, TormeraSession, TormeraEventsFacade) and restore them in finally blocks. This
 * relies on tests running one at a time, which SettingsTests.cs sets for the whole assembly.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;
using BelsaTra.BaseServicesNet;
using BelsaTra.Utils;
using IxroVex.AutoRipContext;
using IxroVex.TormeraEvents;
using IxroVex.TormeraServerAPI;
using IxroVex.TormeraSessions;
using ManagedConfig;
using jData.broadcast.radio;
using jData.events;
using jData.media;
using Xunit;
using static IxroVex.Tests.ProgramStart;

namespace IxroVex.Tests
{
    public class ServerApiTests : ProgramDataTests
    {
        /// <summary>
        /// Runs the request on the calling thread, fails the test if the API recorded an error, and
        /// returns Response as T. IsAssignableFrom also accepts subclasses, so callers may ask for
        /// a base jData view type.
        /// </summary>
        static T Answer<T>(TormeraServerBaseAPI api) where T : class
        {
            api.Request();
            Assert.Null(api.Error);
            return Assert.IsAssignableFrom<T>(api.Response);
        }

        /// <summary>
        /// Keeps only the station rows of a list view, skipping other items such as pinned entries,
        /// and yields their stream names in list order.
        /// </summary>
        static IEnumerable<string> StationNames(jData.ListView view) =>
            view.data.OfType<StreamListItem>().Select(s => s.stream.name);

        /// <summary>
        /// Builds a query from alternating name/value arguments, so it expects an even count:
        /// Query("sort", "name", "offset", "1") gives sort=name and offset=1.
        /// </summary>
        static NameValueCollection Query(params string[] pairs)
        {
            var q = HttpUtility.ParseQueryString(string.Empty);
            for (int i = 0; i < pairs.Length; i += 2) q.Add(pairs[i], pairs[i + 1]);
            return q;
        }

        [Fact]
        public void StartedProgramDiscoversTheServerOpensASessionAndGetsRadioBrowseAndSearchAnswers()
        {
            // StartProgram returns the host:port the program was pointed at, and discovery must
            // report exactly that one server.
            string server = StartProgram();
            Assert.Equal(new[] { server }, DiscoveryAPI.DiscoverServers());
            // The start is expected to have already opened an anonymous session on that host, so
            // no login happens here.
            SessionData session = TormeraServerBaseAPI.GetCurrentSession();
            Assert.Equal(server, session.Host);
            Assert.False(string.IsNullOrEmpty(session.TormeraSessionID));
            Assert.True(TormeraSession.Instance.CurrentAccount.IsAnonymous);

            var answers = new BlockingCollection<BroadcastAPI>();
            // Each answer is handed to the callback, here the collection's Add, so the test waits
            // on the collection with a ten-second timeout instead of blocking inside navigation.
            var navigation = new RT_Navigation(new QueryBuilder(null, null, null, null), new ServerRequestResurceRevisionHelper(true), answers.Add);
            navigation.navigateHome(false);
            Assert.True(answers.TryTake(out BroadcastAPI home, 10000));
            var homeView = Assert.IsType<HomeListView>(home.Response);
            Assert.Equal("radio", homeView.resource);
            Assert.Equal(6, StationNames(homeView).Count());
            Assert.Equal("Rockwave FM", StationNames(homeView).First()); // ranking order

            // The search answer arrives through the same collection; the home answer was already
            // taken, so the next item must be the search result.
            navigation.navigateSearch("jazz");
            Assert.True(answers.TryTake(out BroadcastAPI search, 10000));
            var searchView = Assert.IsType<SearchListView>(search.Response);
            Assert.Equal(new[] { "Jazz Lounge" }, StationNames(searchView));
            Assert.Equal(BroadcastAPI.eRequestType.searchRequest, search.RequestType);
        }

        [Fact]
        public void DiscoveryReadsTheAddressSettingAsHostPortOrUrlAndFallsBackToIt()
        {
            string server = StartProgram();
            try
            {
                // The setting may hold a full URL with scheme and slash; discovery is expected to
                // reduce it to host:port.
                CommonConfig.Instance.TormeraServerAddress = "http://" + server + "/";
                Assert.Equal(new[] { server }, DiscoveryAPI.DiscoverServers());
                // ClosedPort gives a loopback port with nothing listening on it, so no discovery
                // answer can come from there.
                string closed = ClosedPort();
                CommonConfig.Instance.TormeraServerAddress = closed;
                Assert.Equal(new[] { closed }, DiscoveryAPI.DiscoverServers()); // no discovery answer: the address itself is tried
            }
            finally
            {
                // The address setting is shared by all tests, so it is set back to the running
                // server even when an assertion fails.
                CommonConfig.Instance.TormeraServerAddress = server;
            }
        }

        /// <summary>
        /// Binding port 0 lets the OS pick a free loopback port; the listener is stopped at once,
        /// so connections there are refused unless another process takes the port in between.
        /// </summary>
        static string ClosedPort()
        {
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return "127.0.0.1:" + port;
        }

        [Fact]
        public void SignInOpensASessionOfTheAccountAndARefusedAccountKeepsTheOldOne()
        {
            StartProgram();
            // Null means no TormeraSessionChanged event has arrived since the last reset; the
            // handler stores the flag the event carries.
            bool? accountChanged = null;
            Action<bool> onChange = changed => accountChanged = changed;
            TormeraSession.Instance.TormeraSessionChanged += onChange;
            try
            {
                string anonymousSession = TormeraServerBaseAPI.GetCurrentSession().TormeraSessionID;
                // A successful account change must replace the anonymous session with one that has
                // a new ID, and it must raise the event with true.
                Assert.Equal(SessionAPI.InitSessionResponseType.OK, TormeraSession.Instance.createNewSession(
                    new TormeraLoginAccount("alice", "secret"), true, null, TormeraSessionBase.NewSessionRequestReason.AccountChange));
                Assert.Equal("alice", TormeraSession.Instance.CurrentAccount.Username);
                Assert.True(accountChanged);
                string aliceSession = TormeraServerBaseAPI.GetCurrentSession().TormeraSessionID;
                Assert.NotEqual(anonymousSession, aliceSession);

                // Reset so that an event raised by the refused attempt would be noticed.
                accountChanged = null;
                // An empty password must be refused with AuthenticationFailure, leaving the
                // account, its session ID and the event flag unchanged.
                Assert.Equal(SessionAPI.InitSessionResponseType.AuthenticationFailure, TormeraSession.Instance.createNewSession(
                    new TormeraLoginAccount("bob", ""), true, null, TormeraSessionBase.NewSessionRequestReason.AccountChange));
                Assert.Equal("alice", TormeraSession.Instance.CurrentAccount.Username);
                Assert.Equal(aliceSession, TormeraServerBaseAPI.GetCurrentSession().TormeraSessionID);
                Assert.Null(accountChanged);

                // initSession against a port with no listener must report ConnectionFailure in its
                // result rather than throw.
                Assert.Equal(SessionAPI.InitSessionResponseType.ConnectionFailure,
                    SessionAPI.initSession(ClosedPort(), new TormeraLoginAccount("alice", "secret"), null).type);
            }
            finally
            {
                // The session object is a singleton, so the handler is detached; otherwise it
                // would keep writing into this test's local after the test ends.
                TormeraSession.Instance.TormeraSessionChanged -= onChange;
            }
        }

        [Fact]
        public void AFacebookTokenIsExchangedForTheAccountToSignInWithAndAnEmptyOneIsRefused()
        {
            StartProgram();
            // An empty token is refused as InvalidToken. A non-empty one yields a username and
            // password that createNewSession then accepts like any login.
            Assert.Equal(FacebookAPI.UpdateAccountResponseType.InvalidToken, FacebookAPI.updateAccount("", false).type);
            var linked = FacebookAPI.updateAccount("token-of-alice", false); // TormeraLogin then signs in with the answer
            Assert.Equal(FacebookAPI.UpdateAccountResponseType.Success, linked.type);
            Assert.Equal(SessionAPI.InitSessionResponseType.OK, TormeraSession.Instance.createNewSession(
                new TormeraLoginAccount(linked.tormeraUsername, linked.password), true, null, TormeraSessionBase.NewSessionRequestReason.AccountChange));
            Assert.Equal(linked.tormeraUsername, TormeraSession.Instance.CurrentAccount.Username);
            // Unlinking the account again is expected to return true.
            Assert.True(FacebookAPI.disconnectAccount());
        }

        [Fact]
        public void ALostSessionLeadsToRediscoveryAndOtherErrorsDoNot()
        {
            string server = StartProgram();
            string first = TormeraServerBaseAPI.GetCurrentSession().TormeraSessionID;
            TormeraSession.Instance.CloseTormeraSessions(); // the server forgets the session

            // The first request carrying the forgotten session ID is answered with 401 and the
            // action "rediscovery", which opens a new session on the same host.
            var lost = BroadcastAPI.navigateHome("radio", null);
            lost.Request();
            if (lost.Error != null) // (another thread may have met the lost session first)
            {
                Assert.Equal(HttpStatusCode.Unauthorized, lost.Error.HttpStatusCode);
                Assert.Equal("rediscovery", lost.Error.Action);
                Assert.Null(lost.Response);
            }
            // Whichever thread met the 401, a session with a different ID on the same server must
            // exist by now.
            SessionData renewed = TormeraServerBaseAPI.GetCurrentSession();
            Assert.Equal(server, renewed.Host);
            Assert.NotEqual(first, renewed.TormeraSessionID);
            // FileShare.ReadWrite lets the log be read while another handle still has it open for
            // writing; without it, opening could fail with a sharing error.
            using (var log = new StreamReader(new FileStream(Logger.LogFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                Assert.Contains("Failed request requires rediscovery", log.ReadToEnd());
            Answer<HomeListView>(BroadcastAPI.navigateHome("radio", null));

            // UrlProbe lets the test build a URL on one session and send it after that session has
            // been replaced.
            var stale = new UrlProbe(BroadcastAPI.navigateHome("radio", null));
            Uri staleUrl = stale.Url(); // built on the renewed session, which then ends while another one opens
            TormeraSession.Instance.CloseTormeraSessions();
            // firstLogin opens the newer session while staleUrl still carries the ID of the ended
            // one.
            TormeraLoginManager.Instance.firstLogin();
            SessionData newer = TormeraServerBaseAPI.GetCurrentSession();
            stale.Request(staleUrl);
            Assert.Equal("rediscovery", stale.Error.Action);
            Assert.Same(newer, TormeraServerBaseAPI.GetCurrentSession()); // a failure of an older session starts none

            // A view path the server does not know gives 404 in both HttpStatusCode and
            // ErrorNumber. It is not a reason to rediscover, so the current session object stays
            // the same instance.
            var unknownView = BroadcastAPI.navigate("radio", "/broadcast/radio/nosuchview", null, null);
            unknownView.Request();
            Assert.Equal(HttpStatusCode.NotFound, unknownView.Error.HttpStatusCode);
            Assert.Equal(404, unknownView.Error.ErrorNumber);
            Assert.False(TormeraServerBaseAPI.requestErrorNeedsRediscovery(unknownView.Error));
            Assert.Same(newer, TormeraServerBaseAPI.GetCurrentSession());

            // A refused connection counts as needing rediscovery; a timeout alone does not, so a
            // slow server keeps its session.
            Assert.True(TormeraServerBaseAPI.requestErrorNeedsRediscovery(
                TormeraServerBaseAPI.ServerError.From(new WebException("down", WebExceptionStatus.ConnectFailure))));
            Assert.False(TormeraServerBaseAPI.requestErrorNeedsRediscovery(
                TormeraServerBaseAPI.ServerError.From(new WebException("slow", WebExceptionStatus.Timeout))));
        }

        /// <summary>
        /// Wraps an existing BroadcastAPI so that its request URL can be built now and a request
        /// sent to that exact URL later.
        /// </summary>
        class UrlProbe : BroadcastAPI
        {
            public UrlProbe(TormeraServerBaseAPI api) : base(api) { }
            public Uri Url() => getRequestUrl();
        }

        [Fact]
        public void NavigationUrlsFiltersSortAndPagingReachTheServer()
        {
            StartProgram();
            // a server URL with its own query replaces the base path; the caller's parameters join it and win on the same name
            var rockInGermany = Answer<BrowseListView>(BroadcastAPI.navigate("radio",
                "/broadcast/radio/genre/g-rock?filtercountry=DE&sort=ranking", "broadcast/radio/home", Query("sort", "name")));
            // Only stations of the genre with country DE remain. They are sorted by name because
            // the caller's sort=name overrode the URL's sort=ranking, and basePath is the URL's
            // path without its query.
            Assert.Equal(new[] { "Mix Berlin", "Rockwave FM" }, StationNames(rockInGermany));
            Assert.Equal("/broadcast/radio/genre/g-rock", rockInGermany.basePath);

            // one segment is taken relative to the base path; offset/count page the list
            var page = Answer<BrowseListView>(BroadcastAPI.navigate("radio", "g-pop", "broadcast/radio/genre",
                Query("sort", "name", "offset", "1", "count", "1")));
            // Sorted by name, the genre's list is cut by offset=1 and count=1 to its second
            // station alone.
            Assert.Equal(new[] { "Pop Now" }, StationNames(page));

            // POST parameters built from a query (recently heard station) reach the server
            var lru = BroadcastAPI.AddStationLRU("sr-jazzlounge", Query("resource", "radio"));
            lru.Request();
            Assert.Null(lru.Error);
            // After the POST, home puts the recently heard station first, ahead of the ranking
            // order seen in the first test, which shows the parameters arrived.
            var home = Answer<HomeListView>(BroadcastAPI.navigateHome("radio", null));
            Assert.Equal("Jazz Lounge", StationNames(home).First());
        }

        [Fact]
        public void EachAreasClientGetsItsAnswerAsTheJDataClassItsUsersCastTo()
        {
            StartProgram();
            // TV home with the left filter set to Genres; the answer's leftSideMode string must
            // map back to Genres through convertFilterStringToType.
            var tv = Answer<jData.broadcast.tv.BrowseListView>(TVProgramsAPI.navigateHome(new TVProgramsAPI_ParametersData
                { useLeftFilterData = true, leftFilterType = TVPrograms.LeftViewFilterType.Genres }));
            Assert.Equal("tvtab", tv.resource);
            Assert.NotEmpty(tv.data);
            Assert.Equal(TVPrograms.LeftViewFilterType.Genres, TVProgramsAPI_ParametersData.convertFilterStringToType(tv.leftSideMode));
            var podcasts = Answer<jData.broadcast.BrowseListView>(BroadcastAPI.navigateHome("podcast", null));
            Assert.NotEmpty(podcasts.data);
            Answer<jData.dashboard.StartView>(DashboardAPI.getDashboard(null));
            var known = ArtistBrowserAPI.getArtistTracks(new List<MediaAPITrackQuery> { // a gzipped POST body
                new MediaAPITrackQuery { artist = "Queen", title = "Bohemian Rhapsody" }, new MediaAPITrackQuery { artist = "Queen", title = "Nothing" } });
            // Of the two queries, only the track the server knows comes back, so the unknown title
            // is dropped rather than returned as an empty row.
            Assert.Equal("Bohemian Rhapsody", Assert.Single(known.data).title);
            // Assert.All passes on an empty list, so this checks the element type only of the
            // wishlists that come back.
            Assert.All(WishlistAPI.getWishlists().data, w => Assert.IsType<jData.wishlist.Wishlist>(w));
        }

        [Fact]
        public void TvBackLeavesAProgrammeViewAndItsRefreshShowsTheFavouriteState()
        {
            StartProgram();
            // The same parameters object goes to every TV call below, refresh and back included.
            var data = new TVProgramsAPI_ParametersData();
            Answer<jData.broadcast.tv.BrowseListView>(TVProgramsAPI.navigateHome(data));
            var program = Answer<jData.broadcast.tv.SingleProgramView>(TVProgramsAPI.navigate("/broadcast/tvtab/program/pr-tagesschau", data));
            // TVProgramsBusinessLogic.updateData asks for the episodes after each programme view, refresh included
            Assert.Equal(2, Answer<jData.broadcast.tv.EpisodeListView>(TVProgramsAPI.programEpisodeList("pr-tagesschau", data)).data.OfType<jData.broadcast.tv.EpisodeDetailListItem>().Count()); // the rows updateEpisodeListView keeps
            // Sets the favourite on, then off. After each change the refreshed programme view must
            // report 1 or 0 in isFavorite, and the episode list is fetched again as after every
            // programme view.
            foreach (int favourite in new[] { 1, 0 })
            {
                // The itemID from the programme view names the programme to the favourite call.
                Assert.True(BroadcastAPI.setFavoriteStatus(TormeraServerBaseAPI.ResourceType.TV, new List<int> { program.data.itemID }, favourite == 1));
                Assert.Equal(favourite, Answer<jData.broadcast.tv.SingleProgramView>(TVProgramsAPI.refresh(data)).data.isFavorite);
                Answer<jData.broadcast.tv.EpisodeListView>(TVProgramsAPI.programEpisodeList("pr-tagesschau", data));
            }
            // Back from the programme view must return a browse list with items, not an empty
            // view.
            Assert.NotEmpty(Answer<jData.broadcast.tv.BrowseListView>(TVProgramsAPI.navigateBack(data)).data);
        }

        /// <summary>
        /// Gives access to ProcessJSON without sending anything: the base constructor needs an API
        /// call, so a GET with test arguments is built, and only Read is ever used.
        /// </summary>
        class JsonReader : TormeraServerBaseAPI
        {
            public JsonReader() : base(GET("test", "test")) { }
            public object Read(string json) => ProcessJSON(json);
        }

        [Fact]
        public void ServerJsonBecomesTheJDataClassesItsTypeHintsName()
        {
            // The $type hint picks the jData class. A hint may carry an assembly name after a
            // comma, and the key "Revision" fills the field revision despite the different case.
            var reader = new JsonReader();
            var home = Assert.IsType<HomeListView>(reader.Read(@"{""$type"":""jData.broadcast.radio.HomeListView"",""resource"":""radio"",""Revision"":3,
                ""isPinned"":null,""data"":[{""$type"":""jData.broadcast.PinnedItem"",""itemID"":7,""text"":""Rock""},
                {""$type"":""jData.broadcast.radio.StreamListItem, IxroVex"",""itemID"":8,""stream"":{""$type"":""jData.broadcast.radio.Stream"",""name"":""Rockwave FM""}}]}"));
            Assert.Equal(3, home.revision);
            // A JSON null stays null in the nullable field.
            Assert.Null(home.isPinned);
            Assert.Equal("Rock", Assert.IsType<jData.broadcast.PinnedItem>(home.data[0]).text);
            Assert.Equal("Rockwave FM", Assert.IsType<StreamListItem>(home.data[1]).stream.name);

            var state = Assert.IsType<jData.wishlist.FulfillmentState>(reader.Read(
                @"{""$type"":""jData.wishlist.FulfillmentState"",""state"":""stoppedByUser"",""fulfilledReason"":1}"));
            // An enum value may arrive as its member name or as a number; the number 1 must give
            // FulfilledReason.fulfilled.
            Assert.Equal(jData.wishlist.FulfillmentState.State.stoppedByUser, state.state);
            Assert.Equal(jData.wishlist.FulfillmentState.FulfilledReason.fulfilled, state.fulfilledReason);

            // answers without type hint (discovery, session/new) stay plain values
            var plain = Assert.IsType<Dictionary<string, object>>(reader.Read(@"{""servers"":[""127.0.0.1:1""],""n"":2,""ok"":true}"));
            // Without a hint, arrays become List<object>, integers long and booleans bool, as the
            // comparisons here expect.
            Assert.Equal(new List<object> { "127.0.0.1:1" }, plain["servers"]);
            Assert.Equal(2L, plain["n"]);
            Assert.Equal(true, plain["ok"]);
        }

        /// <summary>The next event of the type (now-playing updates of the shown view may come in between).</summary>
        static T Next<T>(BlockingCollection<TormeraAPIEventBase> events) where T : class
        {
            // Waits up to 30 s for each event and skips events of other types. Null means none
            // arrived in time, and callers turn that into a failed assertion.
            while (events.TryTake(out TormeraAPIEventBase e, 30000))
                if (e is T wanted) return wanted;
            return null;
        }

        [Fact]
        public void ServerEventsReachTheListenersOfTheirFunctionalityAndResource()
        {
            var facade = TormeraEventsFacade.Instance;
            var radio = new BlockingCollection<TormeraAPIEventBase>();
            var podcast = new BlockingCollection<TormeraAPIEventBase>();
            var allBroadcast = new BlockingCollection<TormeraAPIEventBase>();
            var localTracks = new BlockingCollection<GetMultipleLocalTracks>();
            // The delegates are kept in locals so that the same instances can be removed in
            // finally. A null resource subscribes to every resource of the broadcast
            // functionality.
            MessageEventDelegate onRadio = radio.Add, onPodcast = podcast.Add, onAll = allBroadcast.Add;
            facade.AddMessageListener("broadcast", "radio", onRadio);
            facade.AddMessageListener("broadcast", "podcast", onPodcast);
            facade.AddMessageListener("broadcast", null, onAll);
            facade.setGetLocalTracksEventsListener(localTracks.Add);
            int pollTimeout = facade.PollTimeoutSeconds;
            // A one-second poll timeout makes polls return quickly. The facade is a singleton, so
            // the old value is restored in finally.
            facade.PollTimeoutSeconds = 1;
            try
            {
                // The listeners are registered before the program starts, so the request the
                // server sends to a new session can reach localTracks.
                StartProgram();
                facade.Start();
                // the server asks each new session for the wished tracks it holds
                Assert.True(localTracks.TryTake(out GetMultipleLocalTracks asked, 30000)); // (a poll of another start may still be open)
                Assert.NotEmpty(asked.trackQueries);

                // Making the first home station a favourite must raise a RefreshList for radio,
                // reach the all-resources listener, and leave the podcast listener empty.
                int station = Answer<HomeListView>(BroadcastAPI.navigateHome("radio", null)).data.OfType<StreamListItem>().First().itemID;
                Assert.True(BroadcastAPI.setFavoriteStatus(TormeraServerBaseAPI.ResourceType.Radio, new List<int> { station }, true));
                Assert.Equal("radio", Next<jData.events.List.RefreshList>(radio)?.resource);
                Assert.True(allBroadcast.TryTake(out _, 1000));
                Assert.Empty(podcast);

                // the poll itself notices a lost session, rediscovers and goes on with the new one
                string lost = TormeraServerBaseAPI.GetCurrentSession().TormeraSessionID;
                TormeraSession.Instance.CloseTormeraSessions();
                // Checks every 100 ms for up to about 10 s. The wait ends once the current session
                // is null or its ID differs from the lost one.
                for (int i = 0; i < 100 && TormeraServerBaseAPI.GetCurrentSession()?.TormeraSessionID is string id && id == lost; i++) Thread.Sleep(100);
                Assert.NotEqual(lost, TormeraServerBaseAPI.GetCurrentSession()?.TormeraSessionID);
                // A change made on the new session must still reach the radio listener, which
                // shows polling went on with it.
                Assert.True(BroadcastAPI.setFavoriteStatus(TormeraServerBaseAPI.ResourceType.Radio, new List<int> { station }, false));
                Assert.NotNull(Next<jData.events.List.RefreshList>(radio));
            }
            finally
            {
                // Each listener is removed with the same delegate instance it was added with.
                facade.RemoveMessageListener("broadcast", "radio", onRadio);
                facade.RemoveMessageListener("broadcast", "podcast", onPodcast);
                facade.RemoveMessageListener("broadcast", null, onAll);
                facade.setGetLocalTracksEventsListener(null);
                facade.Stop();
                facade.PollTimeoutSeconds = pollTimeout;
            }
        }

        [Fact]
        public void EventsOfAResourceWaitForTheRevisionItShows()
        {
            var delivered = new BlockingCollection<int>();
            var manager = new EventsManager("tserver-events");
            // The listener records the revision of each event this manager delivers.
            manager.AddMessageListener("list", e => delivered.Add(((LivingAPIEventBase)e).revision));
            // Revision 3 is what the resource shows now. Events at 3 are delivered at once, later
            // ones wait until their revision is set and Process runs, and older ones are never
            // delivered.
            manager.SetRevision("list", 3);
            Func<int, TormeraAPIEventBase> at = r => new jData.events.List.ReplaceItems { functionality = "tserver-events", resource = "list", revision = r };
            // The events are dispatched through the facade singleton and must be routed by
            // functionality to this manager.
            TormeraEventsFacade.Instance.dispatch(new EventList { events = { at(3), at(4), at(2) } });

            Assert.True(delivered.TryTake(out int now, 5000)); // the current revision at once (on the UI dispatcher)
            Assert.Equal(3, now);
            // While the revision is still 3, Process releases neither the waiting 4 nor the stale
            // 2.
            manager.Process("list");
            Assert.Empty(delivered);

            // After SetRevision 4, the first Process delivers the event at 4 and the second finds
            // nothing; the sleep gives any extra delivery on the dispatcher time to show.
            manager.SetRevision("list", 4);
            manager.Process("list");
            manager.Process("list");
            Thread.Sleep(200);
            Assert.Equal(new[] { 4 }, delivered.ToArray()); // once; the older one never
        }
    }
}
