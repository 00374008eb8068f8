// Part of the Tormera server stand-in (see Program.cs): the broadcast resources (radio, podcast, tvtab, and the
// wish lists as "wishlists"/"wishes"), their views, navigation (home, search, current, refresh, back, links),
// actions (favourite, pin, recently heard, favourite lists), stream reports and playable episode addresses.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace TormeraServer
{
	public static class Broadcast
	{
		private static Catalogue Cat { get { return Program.Cat; } }

		/// <summary>Query parameters that belong to a view and are kept with it for refresh and back.</summary>
		private static readonly string[] ViewParams = { "query", "genre", "filtercountry", "tvcountry", "favlist", "wishlist" };

		/// <summary>The tabs of a radio station's page, resources of their own (station/{stream}), in the client's spelling.</summary>
		private static readonly string[] StationTabs = { "suggestion", "artist", "songHistory", "showsAndPodcats" };

		public static JToken Answer(Req req)
		{
			if (req.Seg.Length < 2)
			{
				throw new ServerException(404, 404, "no resource given");
			}
			string res = req.Seg[1].ToLowerInvariant();
			res = StationTabs.FirstOrDefault(t => Catalogue.Eq(t, res)) ?? res;
			string rest = string.Join("/", req.Seg.Skip(2));
			if (res == "radio" && req.Seg.Length == 5 && Catalogue.Eq(req.Seg[2], "browse") && Catalogue.Eq(req.Seg[3], "HomeView"))
			{
				// The artist item's own path (RTBusinessLogic.navigateFromArtistItem): the artist's stations.
				rest = "artist/" + req.Seg[4];
			}

			if (req.Method == "POST")
			{
				return Action(req, res, rest);
			}
			if (res == "radio" && Catalogue.Eq(req.Seg.ElementAtOrDefault(2), "count"))
			{
				List<CatStation> filtered = Filter(req.Session, "massripping", req);
				return J.O("jData.broadcast.radio.StreamCount", "total_count", Cat.stations.Count, "filtered_count", filtered.Count);
			}
			if (res == "radio" && Catalogue.Eq(req.Seg.ElementAtOrDefault(2), "massripping"))
			{
				// A view of the stations to record at once; it does not change what the radio view shows.
				return View(req, res, "massripping" + KeptQuery(req), false);
			}
			if (res == "tvtab" && Catalogue.Eq(req.Seg.ElementAtOrDefault(4), "episodes"))
			{
				// A programme's episode list, asked for after each programme or episode view: it does not navigate.
				return View(req, res, rest + KeptQuery(req), false);
			}

			ResourceState state = req.Session.Resource(res);
			string view;
			bool push = true;
			switch (rest.ToLowerInvariant())
			{
				case "":
				case "home":
					view = "home";
					break;
				case "search":
					view = "search" + KeptQuery(req);
					break;
				case "current":
				case "refresh":
					view = state.Current ?? "home";
					push = false;
					break;
				case "back":
					lock (state)
					{
						view = state.History.Count > 0 ? state.History.Pop() : "home";
					}
					push = false;
					break;
				default:
					view = rest + KeptQuery(req);
					break;
			}
			lock (state)
			{
				if (push && state.Current != null && state.Current != view)
				{
					state.History.Push(state.Current);
				}
				state.Current = view;
			}
			return View(req, res, view, true);
		}

		private static string KeptQuery(Req req)
		{
			var kept = ViewParams.Where(k => !string.IsNullOrEmpty(req.Query[k])).Select(k => k + "=" + Uri.EscapeDataString(req.Query[k])).ToList();
			return kept.Count == 0 ? string.Empty : "?" + string.Join("&", kept);
		}

		/// <summary>Builds the view for a view key ("genre/g-rock", "search?query=x" ...) and stamps resource, revision, base path.</summary>
		private static JObject View(Req req, string res, string view, bool countRevision)
		{
			string path = view;
			int q = view.IndexOf('?');
			if (q >= 0)
			{
				foreach (string kv in view.Substring(q + 1).Split('&'))
				{
					string[] p = kv.Split(new[] { '=' }, 2);
					if (p.Length == 2 && req.Query[p[0]] == null) req.Query[p[0]] = Uri.UnescapeDataString(p[1]);
				}
				path = view.Substring(0, q);
			}
			string[] seg = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			JObject o;
			switch (res)
			{
				case "radio": o = RadioView(req, seg); break;
				case "podcast": o = PodcastView(req, seg); break;
				case "tvtab": o = TvView(req, seg); break;
				case "wishlists": o = WishlistsView(req); break;
				case "wishes": o = WishesView(req); break;
				case "suggestion":
				case "artist":
				case "songHistory":
				case "showsAndPodcats": o = StationTabView(req, res, seg); break;
				default: throw new ServerException(404, 404, "unknown resource: " + res);
			}
			ResourceState state = req.Session.Resource(res);
			lock (state)
			{
				if (countRevision) state.Revision++;
				o["resource"] = res;
				o["revision"] = state.Revision;
				o["basePath"] = "/broadcast/" + res + "/" + path;
				if (o.Property("isBackEnabled") == null) o["isBackEnabled"] = state.History.Count > 0;
			}
			return o;
		}

		private static JArray Page(Req req, IEnumerable<JToken> items)
		{
			int offset = Math.Max(0, req.I("offset", 0));
			int count = req.I("count", int.MaxValue);
			return J.A(items.Skip(offset).Take(count <= 0 ? int.MaxValue : count));
		}

		private static JArray Crumbs(JData jd, params Tuple<string, string, string>[] items)
		{
			return J.A(items.Select(i => (JToken)jd.Label("jData.broadcast.Label", i.Item1, i.Item2, 0, i.Item3, "list", "radio")));
		}

		#region radio

		/// <summary>Stations of a radio view, filtered by the view and its parameters, sorted by "sort".</summary>
		public static List<CatStation> Filter(Session s, string kind, Req req, string arg = null)
		{
			IEnumerable<CatStation> list = Cat.stations.Where(x => x.owner == null || x.owner == s.Id);
			string genre = kind == "genre" ? arg : req.Query["genre"];
			// ("country" is the listener's own country the client always sends, not a filter)
			string country = kind == "country" ? arg : req.Query["filtercountry"];
			string favlist = kind == "favlist" ? arg : req.Query["favlist"];
			string query = req.Query["query"];
			if (!string.IsNullOrEmpty(genre)) list = list.Where(x => x.genres.Any(g => Catalogue.Eq(g, genre)));
			if (!string.IsNullOrEmpty(country)) list = list.Where(x => Catalogue.Eq(x.country, country));
			if (!string.IsNullOrEmpty(favlist))
			{
				CatFavlist f = s.Favlists.FirstOrDefault(x => Catalogue.Eq(x.uid, favlist));
				list = f == null ? Enumerable.Empty<CatStation>() : f.stations.Select(Cat.Station).Where(x => x != null);
			}
			if (kind == "artist")
			{
				list = list.Where(x => Cat.TracksOfStation(x).Any(t => Catalogue.Eq(t.artist, arg)));
			}
			if (kind == "search" || !string.IsNullOrEmpty(query))
			{
				list = list.Where(x => Catalogue.Matches(query, new[] { x.name, x.country, Cat.Country(x.country)?.name }
					.Concat(x.genres.Select(g => Cat.Genre(g)?.name))
					.Concat(Cat.TracksOfStation(x).SelectMany(t => new[] { t.title, Cat.Artist(t.artist)?.name })).ToArray()));
			}
			if (kind == "recording") list = list.Where(x => s.Recording.Contains(x.stream) || s.Recording.Contains(x.uid));
			if (kind == "banned") list = list.Where(x => s.Banned.Contains(x.uid));
			else if (kind != "favlist") list = list.Where(x => !s.Banned.Contains(x.uid));
			if (kind == "wishhunting")
			{
				HashSet<string> wishedArtists = new HashSet<string>(s.Wishlists.SelectMany(w => w.wishes).Where(w => w.kind == "artist").Select(w => w.uid));
				HashSet<string> wishedTracks = new HashSet<string>(s.Wishlists.SelectMany(w => w.wishes).Where(w => w.kind == "track").Select(w => w.uid));
				list = list.Where(x => Cat.TracksOfStation(x).Any(t => wishedArtists.Contains(t.artist) || wishedTracks.Contains(t.uid)));
			}
			switch ((req.Query["sort"] ?? "ranking").ToLowerInvariant())
			{
				case "name": list = list.OrderBy(x => x.name); break;
				case "bitrate": list = list.OrderByDescending(x => x.bitrate).ThenBy(x => x.ranking); break;
				case "country": list = list.OrderBy(x => x.country).ThenBy(x => x.ranking); break;
				default: list = kind == "favlist" ? list : list.OrderBy(x => x.ranking); break;
			}
			return list.ToList();
		}

		private static JObject RadioView(Req req, string[] seg)
		{
			Session s = req.Session;
			JData jd = new JData(Cat, s);
			string kind = seg.Length > 0 ? seg[0].ToLowerInvariant() : "home";
			string arg = seg.Length > 1 ? seg[1] : null;

			if (kind == "station")
			{
				CatStation st = Cat.Station(arg);
				if (st == null) throw new ServerException(404, 10, "unknown station: " + arg);
				JObject v = J.O("jData.broadcast.radio.SingleStationView");
				v["stationDetails"] = jd.StreamListItem(st);
				// The station's history: its rotation, the one playing now first.
				var tracks = Cat.TracksOfStation(st).ToList();
				int now = tracks.IndexOf(jd.NowPlaying(st));
				v["data"] = J.A(Enumerable.Range(0, tracks.Count).Select(i => (JToken)jd.TrackHistoryItem(st, tracks[(now + i + tracks.Count) % tracks.Count], i * 4)));
				v["allStationsCount"] = Cat.stations.Count;
				v["filteredStationsCount"] = 1;
				v["isPinned"] = s.Pinned.Contains(st.uid) ? 1 : 0;
				v["query"] = null;
				v["isDeleteFavListEnabled"] = false;
				v["activeFavList"] = s.Favlists.FirstOrDefault(f => f.active)?.uid;
				v["favListName"] = null;
				v["data_dropTargetForTypes"] = new JArray();
				v["breadcrumbs"] = Crumbs(jd, Tuple.Create("home", "Radio", "/broadcast/radio/home"), Tuple.Create(st.uid, st.name, "/broadcast/radio/station/" + st.stream));
				return v;
			}
			if (kind == "favorites")
			{
				JObject v = J.O("jData.broadcast.radio.FavoritesListView");
				v["data"] = J.A(s.Favlists.Select(f => (JToken)FavListLabel(jd, f)));
				RadioCommon(req, jd, v, kind, null, new List<CatStation>());
				return v;
			}

			List<CatStation> stations = Filter(s, kind, req, arg);
			string type;
			switch (kind)
			{
				case "home": type = "HomeListView"; break;
				case "favlist": type = "FavoriteListView"; break;
				case "search": type = "SearchListView"; break;
				case "recording": type = "RecordingListView"; break;
				case "wishhunting": type = "WishListView"; break;
				case "banned": type = "BlackListView"; break;
				case "genre":
				case "country":
				case "artist":
				case "massripping": type = "BrowseListView"; break;
				default: throw new ServerException(404, 404, "unknown radio view: " + kind);
			}
			JObject view = J.O("jData.broadcast.radio." + type);
			IEnumerable<JToken> items = stations.Select(x => (JToken)jd.StreamListItem(x));
			if (kind == "home")
			{
				// Pinned views and recently heard stations come first.
				var pinned = s.Pinned.Select(uid => PinnedLabel(jd, uid)).Where(x => x != null).Cast<JToken>().ToList();
				var lru = s.Lru.Select(Cat.Station).Where(x => x != null && !s.Banned.Contains(x.uid)).Select(x => (JToken)jd.StreamListItem(x)).ToList();
				var lruIds = new HashSet<string>(s.Lru, StringComparer.OrdinalIgnoreCase);
				items = pinned.Concat(lru).Concat(stations.Where(x => !lruIds.Contains(x.uid)).Select(x => (JToken)jd.StreamListItem(x)));
			}
			view["data"] = Page(req, items);
			if (kind == "favlist")
			{
				CatFavlist f = s.Favlists.FirstOrDefault(x => Catalogue.Eq(x.uid, arg));
				view["artists"] = J.A((f?.artists ?? new List<string>()).Select(Cat.Artist).Where(a => a != null)
					.Select(a => (JToken)jd.Label("jData.broadcast.Artist", a.uid, a.name, 0, "/broadcast/radio/artist/" + a.uid, "artist", "radio")));
				foreach (JObject a in view["artists"]) a["artistUID"] = Cat.Uid(a["itemID"].ToString());
			}
			RadioCommon(req, jd, view, kind, arg, stations);
			return view;
		}

		/// <summary>
		/// A tab of a station's page (station/{stream}) as a simple list: similar stations (sharing a genre), the artists
		/// its rotation plays most, its song history (the one playing now first) or the podcasts of its genres.
		/// </summary>
		private static JObject StationTabView(Req req, string res, string[] seg)
		{
			if (seg.Length < 2 || !Catalogue.Eq(seg[0], "station")) throw new ServerException(404, 404, "unknown " + res + " view: " + string.Join("/", seg));
			CatStation st = Cat.Station(seg[1]);
			if (st == null) throw new ServerException(404, 10, "unknown station: " + seg[1]);
			Session s = req.Session;
			JData jd = new JData(Cat, s);
			List<CatTrack> tracks = Cat.TracksOfStation(st).ToList();
			IEnumerable<JToken> items;
			switch (res)
			{
				case "suggestion":
					items = Cat.stations.Where(x => x != st && !s.Banned.Contains(x.uid) && x.genres.Intersect(st.genres).Any())
						.OrderBy(x => x.ranking).Select(x => (JToken)jd.StreamListItem(x));
					break;
				case "artist":
					items = tracks.GroupBy(t => t.artist).OrderByDescending(g => g.Count()).Select(g => Cat.Artist(g.Key)).Where(a => a != null).Select(a =>
					{
						JObject o = jd.Label("jData.broadcast.Artist", a.uid, a.name, tracks.Count(t => t.artist == a.uid), "/broadcast/radio/artist/" + a.uid, "artist", "radio");
						o["artistUID"] = a.uid;
						return (JToken)o;
					});
					break;
				case "songHistory":
					int now = tracks.IndexOf(jd.NowPlaying(st));
					items = Enumerable.Range(0, tracks.Count).Select(i => (JToken)jd.TrackHistoryItem(st, tracks[(now + i + tracks.Count) % tracks.Count], i * 4));
					break;
				default:
					items = Cat.podcasts.Where(p => st.genres.Any(g => Catalogue.Eq(g, p.genre))).Select(p => (JToken)jd.PodcastListItem(p));
					break;
			}
			JObject v = J.O("jData.broadcast.radio.SimpleListView");
			v["data"] = Page(req, items);
			v["data_dropTargetForTypes"] = new JArray();
			v["isHome"] = false;
			v["isPinned"] = null;
			return v;
		}

		private static JObject FavListLabel(JData jd, CatFavlist f)
		{
			JObject o = jd.Label("jData.broadcast.FavList", f.uid, f.name, f.stations.Count, "/broadcast/radio/favlist/" + f.uid, "favlist", "radio");
			o["favListUID"] = f.uid;
			return o;
		}

		private static JObject PinnedLabel(JData jd, string uid)
		{
			CatGenre g = Cat.Genre(uid);
			if (g != null) return jd.Label("jData.broadcast.PinnedItem", g.uid, g.name, 0, "/broadcast/radio/genre/" + g.uid, "genre", "radio");
			CatCountry c = Cat.Country(uid);
			if (c != null) return jd.Label("jData.broadcast.PinnedItem", c.uid, c.name, 0, "/broadcast/radio/country/" + c.uid, "country", "radio");
			CatStation st = Cat.Station(uid);
			if (st != null) return jd.Label("jData.broadcast.PinnedItem", st.uid, st.name, 0, "/broadcast/radio/station/" + st.stream, "station", "radio");
			return null;
		}

		/// <summary>The left side (genres, countries, own favourite lists), counts, mass recording link and breadcrumbs of a radio browse view.</summary>
		private static void RadioCommon(Req req, JData jd, JObject v, string kind, string arg, List<CatStation> stations)
		{
			Session s = req.Session;
			// The left side lists the kind the client asks for (genres, countries; the catalogue has no languages).
			string mode = req.Query["leftSideMode"] ?? (kind == "country" ? "country" : "genre");
			v["leftSideMode"] = mode;
			v["leftSideItems"] = J.A(Cat.genres.Where(g => mode == "genre").Select(g => (JToken)jd.Label("jData.broadcast.Genre", g.uid, g.name,
					Cat.stations.Count(x => x.genres.Contains(g.uid)), "/broadcast/radio/genre/" + g.uid, "genre", "radio"))
				.Concat(Cat.countries.Where(c => mode == "country").Select(c => (JToken)jd.Label("jData.broadcast.Country", c.uid, c.name,
					Cat.stations.Count(x => x.country == c.uid), "/broadcast/radio/country/" + c.uid, "country", "radio"))));
			v["leftSideOwnItems"] = J.A(s.Favlists.Select(f => (JToken)FavListLabel(jd, f)));
			v["leftSideSelectedItems"] = J.A(arg != null && (kind == "genre" || kind == "country") ? new[] { (JToken)Cat.Id(arg) } : new JToken[0]);
			v["leftSideOwnSelectedItems"] = J.A(kind == "favlist" && arg != null ? new[] { arg } : new string[0]);
			v["allStationsCount"] = Cat.stations.Count;
			v["filteredStationsCount"] = stations.Count;
			string filterQuery = kind == "genre" || kind == "country" || kind == "favlist" ? "?" + (kind == "country" ? "filtercountry" : kind) + "=" + Uri.EscapeDataString(arg ?? "")
				: !string.IsNullOrEmpty(req.Query["query"]) ? "?query=" + Uri.EscapeDataString(req.Query["query"]) : string.Empty;
			v["massrippingTitle"] = stations.Count > 0 ? "Record all " + stations.Count + " stations" : null;
			v["massrippingNavigationURL"] = stations.Count > 0 ? "/broadcast/radio/massripping" + filterQuery : null;
			v["suitableForMassripping"] = stations.Count > 0;
			v["recordingStationsNavigationURL"] = "/broadcast/radio/recording";
			CatFavlist active = s.Favlists.FirstOrDefault(f => f.active);
			CatFavlist shown = kind == "favlist" ? s.Favlists.FirstOrDefault(f => Catalogue.Eq(f.uid, arg)) : null;
			v["activeFavList"] = active?.uid;
			v["favListName"] = shown?.name;
			v["isDeleteFavListEnabled"] = shown != null && s.Favlists.Count > 1;
			v["isHome"] = kind == "home";
			v["isPinned"] = arg != null && (kind == "genre" || kind == "country") ? (s.Pinned.Contains(arg) ? 1 : 0) : (int?)null;
			v["query"] = req.Query["query"];
			v["Genre"] = kind == "genre" ? Cat.Genre(arg)?.name : null;
			v["filters"] = J.A(new[] { (JToken)J.O("jData.broadcast.radio.filter.Filter", "name", "massrippingTrackFilter",
				"values", J.A(stations.SelectMany(x => x.genres).Distinct().Select(g => Cat.Genre(g)?.name ?? g))) });
			v["data_dropTargetForTypes"] = J.A(kind == "favlist" ? new[] { JData.NS_RADIO + "StreamListItem" } : new string[0]);
			string title = kind == "genre" ? Cat.Genre(arg)?.name : kind == "country" ? Cat.Country(arg)?.name
				: kind == "favlist" ? shown?.name : kind == "artist" ? Cat.Artist(arg)?.name : kind;
			v["breadcrumbs"] = kind == "home"
				? Crumbs(jd, Tuple.Create("home", "Radio", "/broadcast/radio/home"))
				: Crumbs(jd, Tuple.Create("home", "Radio", "/broadcast/radio/home"), Tuple.Create(arg ?? kind, title ?? kind, "/broadcast/radio/" + kind + (arg == null ? "" : "/" + arg)));
		}

		#endregion

		#region podcast

		private static JObject PodcastView(Req req, string[] seg)
		{
			JData jd = new JData(Cat, req.Session);
			string kind = seg.Length > 0 ? seg[0].ToLowerInvariant() : "home";
			string arg = seg.Length > 1 ? seg[1] : null;
			if (kind == "podcast")
			{
				CatPodcast p = Cat.Podcast(arg);
				if (p == null) throw new ServerException(404, 11, "unknown podcast: " + arg);
				JObject ev = J.O("jData.broadcast.podcast.EpisodeListView");
				ev["data"] = Page(req, p.episodes.Select(e => (JToken)jd.PodcastEpisodeItem(p, e)));
				ev["breadcrumbs"] = J.A(new[] { (JToken)jd.Label("jData.broadcast.Label", "home", "Podcasts", 0, "/broadcast/podcast/home", "list", "podcast") });
				ev["isPinned"] = null;
				ev["isHome"] = false;
				return ev;
			}
			string genre = kind == "genre" ? arg : req.Query["genre"];
			string query = req.Query["query"];
			var podcasts = Cat.podcasts.Where(p => string.IsNullOrEmpty(genre) || Catalogue.Eq(p.genre, genre))
				.Where(p => Catalogue.Matches(query, new[] { p.name, p.author }.Concat(p.episodes.Select(e => e.name)).ToArray()))
				.OrderBy(p => p.name).ToList();
			JObject v = J.O("jData.broadcast.BrowseListView");
			v["data"] = Page(req, podcasts.Select(p => (JToken)jd.PodcastListItem(p)));
			v["leftSideMode"] = "genre";
			v["leftSideItems"] = J.A(Cat.genres.Select(g => (JToken)jd.Label("jData.broadcast.Genre", g.uid, g.name,
				Cat.podcasts.Count(p => p.genre == g.uid), "/broadcast/podcast/genre/" + g.uid, "genre", "podcast")));
			v["leftSideSelectedItems"] = J.A(genre != null ? new[] { (JToken)Cat.Id(genre) } : new JToken[0]);
			v["query"] = query;
			v["isHome"] = kind == "home";
			v["isPinned"] = null;
			v["breadcrumbs"] = J.A(new[] { (JToken)jd.Label("jData.broadcast.Label", "home", "Podcasts", 0, "/broadcast/podcast/home", "list", "podcast") });
			return v;
		}

		#endregion

		#region tv

		private static JObject TvView(Req req, string[] seg)
		{
			JData jd = new JData(Cat, req.Session);
			string kind = seg.Length > 0 ? seg[0].ToLowerInvariant() : "home";
			string arg = seg.Length > 1 ? seg[1] : null;
			JArray crumbs = J.A(new[] { (JToken)jd.Label("jData.broadcast.Label", "home", "TV", 0, "/broadcast/tvtab/home", "list", "tv") });
			if (kind == "program")
			{
				CatProgram p = Cat.Program(arg);
				if (p == null) throw new ServerException(404, 12, "unknown programme: " + arg);
				if (seg.Length > 2 && Catalogue.Eq(seg[2], "episodes"))
				{
					JObject el = J.O("jData.broadcast.tv.EpisodeListView");
					el["data"] = Page(req, p.episodes.Select(e => (JToken)jd.TvEpisodeItem(p, e, "EpisodeDetailListItem")));
					el["breadcrumbs"] = crumbs;
					return el;
				}
				return J.O("jData.broadcast.tv.SingleProgramView", "data", jd.TvProgramItem(p), "breadcrumbs", crumbs, "isHome", false);
			}
			if (kind == "episode")
			{
				CatProgram p = Cat.ProgramOfEpisode(arg);
				if (p == null) throw new ServerException(404, 13, "unknown episode: " + arg);
				CatEpisode e = p.episodes.First(x => Catalogue.Eq(x.uid, arg));
				return J.O("jData.broadcast.tv.SingleEpisodeView", "data", jd.TvEpisodeItem(p, e, "EpisodeDetailListItem"), "breadcrumbs", crumbs, "isHome", false);
			}
			if (kind == "countries")
			{
				JObject cv = J.O("jData.broadcast.ListView");
				cv["data"] = J.A(Cat.countries.Select(c =>
				{
					JObject o = jd.Label("jData.broadcast.tv.TvCountry", "tv-" + c.uid, c.name, Cat.tv.channels.Count(ch => ch.country == c.uid), "/broadcast/tvtab/home?tvcountry=" + c.uid, "list", "tv");
					o["country"] = c.uid; o["countryUID"] = "/country/" + c.uid; o["name"] = c.name; o["flag"] = c.flag;
					o["richcontent"] = Cat.tv.channels.Any(ch => ch.country == c.uid);
					return (JToken)o;
				}));
				return cv;
			}

			// Browse (home, search, genre): programmes filtered by the left side selection, text, country and minimum duration.
			string leftside = (req.Query["leftside"] ?? "channels").ToLowerInvariant();
			List<string> selection = (req.Query["leftselection"] ?? string.Empty).Split(',').Where(x => x.Length > 0).Select(x => Cat.Uid(x) ?? x).ToList();
			if (kind == "genre" && arg != null) { leftside = "genres"; selection.Add(arg); }
			string query = req.Query["query"];
			string country = req.Query["tvcountry"];
			int minDuration = req.I("minduration", 0);
			var programs = Cat.tv.programs.Where(p =>
				(string.IsNullOrEmpty(country) || Catalogue.Eq(Cat.Channel(p.channel)?.country, country))
				&& (selection.Count == 0
					|| (leftside == "genres" && selection.Any(x => Catalogue.Eq(x, p.genre)))
					|| (leftside == "channels" && selection.Any(x => Catalogue.Eq(x, p.channel)))
					|| (leftside == "time" && p.episodes.Any(e => selection.Any(x => Catalogue.Eq(x, "day-" + e.date) || Catalogue.Eq(x, e.date.Replace("-", ""))))))
				&& Catalogue.Matches(query, new[] { p.name, Cat.Channel(p.channel)?.name }.Concat(p.episodes.Select(e => e.name)).ToArray())
				&& p.episodes.Any(e => e.duration >= minDuration));
			switch ((req.Query["order"] ?? "ranking").ToLowerInvariant())
			{
				case "alphabetical":
				case "name": programs = programs.OrderBy(p => p.name); break;
				case "date":
				case "recentness": programs = programs.OrderByDescending(p => p.episodes.Max(e => e.date + e.time)); break;
			}
			JObject v = J.O("jData.broadcast.tv.BrowseListView");
			v["data"] = Page(req, programs.Select(p => (JToken)jd.TvProgramItem(p)));
			v["leftSideMode"] = leftside;
			IEnumerable<JToken> left;
			if (leftside == "genres")
				left = Cat.genres.Where(g => Cat.tv.programs.Any(p => p.genre == g.uid)).Select(g => (JToken)TvLeft(jd, "Genre", g.uid, g.name, Cat.tv.programs.Count(p => p.genre == g.uid)));
			else if (leftside == "time")
				left = Cat.tv.programs.SelectMany(p => p.episodes).Select(e => e.date).Distinct().OrderByDescending(d => d)
					.Select(d => (JToken)TvLeft(jd, "Date", "day-" + d, d.Replace("-", ""), Cat.tv.programs.Count(p => p.episodes.Any(e => e.date == d))));
			else
				left = Cat.tv.channels.Select(c => (JToken)TvLeft(jd, "Channel", c.uid, c.name, Cat.tv.programs.Count(p => p.channel == c.uid)));
			v["leftSideItems"] = J.A(left);
			v["leftSideSelectedItems"] = J.A(selection.Select(x => (JToken)Cat.Id(leftside == "time" && !x.StartsWith("day-") ? "day-" + x : x)));
			v["query"] = query;
			v["isHome"] = kind == "home";
			v["isPinned"] = null;
			v["breadcrumbs"] = crumbs;
			return v;
		}

		private static JObject TvLeft(JData jd, string type, string uid, string text, int count)
		{
			JObject o = J.O("jData.broadcast.tv." + type);
			jd.Item(o, uid, null, type.ToLowerInvariant(), "tv");
			o["text"] = text;
			o["count"] = count;
			if (type != "Date")
			{
				o["logo"] = "tv/" + uid + ".png";
				o["h"] = 32;
				o["w"] = 32;
			}
			return o;
		}

		#endregion

		#region wishes

		private static JObject WishlistsView(Req req)
		{
			JObject v = J.O("jData.broadcast.ListView");
			v["data"] = J.A(req.Session.Wishlists.Select(w => (JToken)Wishes.WishlistItem(req.Session, w)));
			return v;
		}

		/// <summary>The wishes of one wish list (parameter "wishlist", default the first) with the tracks found for them.</summary>
		private static JObject WishesView(Req req)
		{
			string uid = req.Query["wishlist"];
			CatWishlist wl = req.Session.Wishlists.FirstOrDefault(w => Catalogue.Eq(w.uid, uid)) ?? req.Session.Wishlists.FirstOrDefault();
			JObject v = J.O("jData.broadcast.ListView");
			v["data"] = Page(req, wl == null ? new List<JToken>() : Wishes.WishItems(wl, wl.wishes));
			return v;
		}

		#endregion

		#region actions

		private static JToken Action(Req req, string res, string rest)
		{
			Session s = req.Session;
			switch (rest.ToLowerInvariant())
			{
				case "favorite":
				{
					bool fav = req.B("favorite", true);
					List<string> uids = req.L("items").Select(Cat.Uid).Where(u => u != null).ToList();
					CatFavlist active = s.Favlists.FirstOrDefault(f => f.active) ?? s.Favlists.FirstOrDefault();
					foreach (string uid in uids)
					{
						if (fav) s.Favorites.Add(uid); else s.Favorites.Remove(uid);
						if (Cat.Station(uid) != null && active != null)
						{
							if (fav && !active.stations.Contains(uid)) active.stations.Add(uid);
							if (!fav) foreach (CatFavlist f in s.Favlists) f.stations.Remove(uid);
						}
					}
					Refresh(s, res);
					return J.O(null, "ok", true, "items", J.A(uids), "favorite", fav);
				}
				case "pin":
				case "unpin":
				{
					// With no item, the view shown now is pinned: its genre, country or station.
					string[] current = (s.Resource(res).Current ?? string.Empty).Split('?')[0].Split('/');
					string uid = req.P("item") != null ? Cat.Uid(req.P("item")) : current.Length > 1 ? Cat.Station(current[1])?.uid ?? current[1] : null;
					if (uid == null) throw new ServerException(400, 20, "unknown item: " + req.P("item"));
					if (rest == "pin") s.Pinned.Add(uid); else s.Pinned.Remove(uid);
					Refresh(s, res);
					return J.O(null, "ok", true, "item", uid, "pinned", rest == "pin");
				}
				case "pause":
				case "resume":
					return J.O(null, "ok", true, "resource", res, "state", rest);
				case "lru":
				{
					CatStation st = Cat.Station(req.P("stream"));
					if (st == null) throw new ServerException(404, 10, "unknown stream: " + req.P("stream"));
					s.Lru.Remove(st.uid);
					s.Lru.Insert(0, st.uid);
					if (s.Lru.Count > 5) s.Lru.RemoveAt(5);
					return J.O(null, "ok", true, "lru", J.A(s.Lru));
				}
				case "recording":
				{
					// The client reports the streams it records; they make the "recording" view.
					s.Recording.Clear();
					foreach (string x in req.L("items").Concat(req.L("streams")).Concat(req.L("recording"))) s.Recording.Add(x);
					return J.O(null, "ok", true, "recording", J.A(s.Recording));
				}
				case "resolverecordingjob":
				{
					var streams = req.L("items").Select(Cat.Station).Where(x => x != null).Select(x => (JToken)new JData(Cat, s).Stream(x));
					return J.O("jData.broadcast.radio.StreamsList", "streams", J.A(streams));
				}
				case "favorites/addmanual":
				{
					CatStation st = Cat.Station(req.P("stream") ?? req.P("station") ?? req.P("streamUID") ?? string.Empty)
						?? Cat.stations.FirstOrDefault(x => Catalogue.Eq(x.name, req.P("name")) && (x.owner == null || x.owner == s.Id));
					CatFavlist active = s.Favlists.FirstOrDefault(f => f.active) ?? s.Favlists.FirstOrDefault();
					if (active == null || (st == null && string.IsNullOrEmpty(req.P("url")))) throw new ServerException(400, 21, "no station to add");
					if (st == null)
					{
						// A new station built from the request (the catalogue list is replaced, not changed, while others read it).
						string n = Guid.NewGuid().ToString("N").Substring(0, 8);
						st = new CatStation { uid = "st-own" + n, stream = "sr-own" + n, name = req.P("name") ?? req.P("url"), country = req.P("country"), bitrate = req.I("bitrate", 0),
							format = req.I("streamType", 1) == 2 ? "AAC" : "MP3", ranking = int.MaxValue, url = req.P("url"), owner = s.Id };
						Cat.stations = new List<CatStation>(Cat.stations) { st };
					}
					if (!active.stations.Contains(st.uid)) active.stations.Add(st.uid);
					s.Favorites.Add(st.uid);
					Refresh(s, res);
					return J.O(null, "ok", true, "favlist", active.uid, "station", st.uid);
				}
				case "favorites/drop":
				{
					CatStation st = Cat.Station(Cat.Uid(req.P("sourceItem") ?? string.Empty) ?? string.Empty);
					string dest = Cat.Uid(req.P("destinationItem") ?? string.Empty);
					CatFavlist f = s.Favlists.FirstOrDefault(x => Catalogue.Eq(x.uid, dest)) ?? s.Favlists.FirstOrDefault(x => x.active);
					if (st == null || f == null) throw new ServerException(400, 22, "cannot drop there");
					if (!f.stations.Contains(st.uid)) f.stations.Add(st.uid);
					s.Favorites.Add(st.uid);
					Refresh(s, res);
					return J.O(null, "ok", true, "favlist", f.uid, "station", st.uid);
				}
				case "favorites/move":
				{
					string uid = Cat.Uid(req.P("sourceItem") ?? string.Empty);
					bool up = Catalogue.Eq(req.P("direction"), "up");
					foreach (CatFavlist f in s.Favlists)
					{
						int i = f.stations.IndexOf(uid);
						int j = up ? i - 1 : i + 1;
						if (i >= 0 && j >= 0 && j < f.stations.Count)
						{
							f.stations[i] = f.stations[j];
							f.stations[j] = uid;
						}
					}
					Refresh(s, res);
					return J.O(null, "ok", true);
				}
			}
			throw new ServerException(404, 404, "unknown broadcast action: " + rest);
		}

		/// <summary>Tells the client that the resource's list changed (it reloads the view).</summary>
		public static void Refresh(Session s, string res)
		{
			ResourceState state = s.Resource(res);
			s.Queue(J.O("jData.events.List.RefreshList", "functionality", "broadcast", "resource", res, "revision", state.Revision));
		}

		/// <summary>
		/// Wish hunting: while a wish list's fulfilment with radio recording runs, a station that now plays a wished
		/// track (or a track of a wished artist) is handed to the client to listen to (StartListen); when it no
		/// longer does, StopListen follows.
		/// </summary>
		private static void PushWishHunting(Session s)
		{
			var lists = s.Wishlists.Where(w => s.Fulfillments.TryGetValue(w.uid, out Fulfillment f) && f.State == "ongoing"
				&& f.Job != null && f.Job["recordRadio"] != null && f.Job["recordRadio"].Type == JTokenType.Object).ToList();
			HashSet<string> wished = new HashSet<string>(lists.SelectMany(w => w.wishes).Select(w => w.uid).Where(u => !string.IsNullOrEmpty(u)), StringComparer.OrdinalIgnoreCase);
			JData jd = new JData(Cat, s);
			HashSet<string> now = new HashSet<string>(Cat.stations.Where(st =>
			{
				CatTrack t = jd.NowPlaying(st);
				return t != null && (wished.Contains(t.uid) || wished.Contains(t.artist) || wished.Contains(t.album));
			}).Select(st => st.stream), StringComparer.OrdinalIgnoreCase);
			foreach (string stream in now.Where(x => !s.Listening.Contains(x)).ToList())
			{
				s.Listening.Add(stream);
				s.Queue(J.O("jData.events.StartListen", "functionality", "broadcaststream", "stream", jd.ExtendedStream(Cat.Station(stream))));
			}
			foreach (string stream in s.Listening.Where(x => !now.Contains(x)).ToList())
			{
				s.Listening.Remove(stream);
				s.Queue(J.O("jData.events.StopListen", "functionality", "broadcaststream", "streamUID", stream));
			}
		}

		/// <summary>Every 30 s: the stations of each session's radio view with what they play now (ReplaceItems), and wish hunting.</summary>
		public static void PushNowPlaying()
		{
			foreach (Session s in Program.AllSessions())
			{
				lock (s)
				{
					try
					{
						PushWishHunting(s);
					}
					catch (Exception ex)
					{
						Console.WriteLine("wish hunting update failed: " + ex.Message);
					}
				}
				ResourceState state = s.Resource("radio");
				if (state.Current == null) continue;
				lock (s)
				try
				{
					Req req = new Req { Method = "GET", Path = "broadcast/radio", Seg = new[] { "broadcast", "radio" }, Query = new System.Collections.Specialized.NameValueCollection(), Session = s };
					string view = state.Current;
					int q = view.IndexOf('?');
					string[] seg = (q >= 0 ? view.Substring(0, q) : view).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
					if (q >= 0)
						foreach (string kv in view.Substring(q + 1).Split('&'))
						{
							string[] p = kv.Split(new[] { '=' }, 2);
							if (p.Length == 2) req.Query[p[0]] = Uri.UnescapeDataString(p[1]);
						}
					if (seg.Length > 0 && (seg[0] == "station" || seg[0] == "favorites")) continue;
					JData jd = new JData(Cat, s);
					var items = Filter(s, seg.Length > 0 ? seg[0] : "home", req, seg.Length > 1 ? seg[1] : null)
						.Where(x => x.nowPlaying.Count > 1).Select(x => (JToken)jd.StreamListItem(x)).ToList();
					if (items.Count == 0) continue;
					s.Queue(J.O("jData.events.List.ReplaceItems", "functionality", "broadcast", "resource", "radio", "revision", state.Revision, "data", J.A(items)));
				}
				catch (Exception ex)
				{
					Console.WriteLine("now-playing update failed: " + ex.Message);
				}
			}
		}

		#endregion

		#region streams and episodes

		/// <summary>/broadcaststream/{stream}/mirrors gives the stream's recording data; the other calls are reports the server takes note of.</summary>
		public static JToken StreamCall(Req req)
		{
			string uid = req.Seg.ElementAtOrDefault(1);
			string call = (req.Seg.ElementAtOrDefault(2) ?? string.Empty).ToLowerInvariant();
			CatStation st = Cat.Station(uid);
			if (st == null) throw new ServerException(404, 10, "unknown stream: " + uid);
			if (call == "mirrors")
			{
				return new JData(Cat, req.Session).ExtendedStream(st);
			}
			switch (call)
			{
				case "connectionsucceeded":
				case "connectionended":
				case "connectionfailed":
				case "connectiontype":
				case "tagchanged":
				case "trackcutbegin":
				case "trackcutend":
				case "trackcutrealignment":
					return J.O(null, "ok", true, "streamUID", st.stream, "report", call, "requestNumber", req.I("requestNumber", 0), "result", req.P("result"));
			}
			throw new ServerException(404, 404, "unknown stream call: " + call);
		}

		/// <summary>/broadcastepisode/{episode}/playableurl: where a podcast or TV episode can be played.</summary>
		public static JToken EpisodeCall(Req req)
		{
			string uid = req.Seg.ElementAtOrDefault(1);
			CatPodcast p = Cat.PodcastOfEpisode(uid);
			if (p != null)
			{
				return J.O(null, "url", p.episodes.First(e => Catalogue.Eq(e.uid, uid)).url);
			}
			CatProgram prog = Cat.ProgramOfEpisode(uid);
			if (prog != null)
			{
				return J.O(null, "url", "http://" + Program.OwnAddress + "/media/tv/" + uid + ".m3u8");
			}
			throw new ServerException(404, 13, "unknown episode: " + uid);
		}

		#endregion
	}
}
