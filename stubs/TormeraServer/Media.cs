// Part of the Tormera server stand-in (see Program.cs): the music catalogue (media/kind/music/...), the track
// search (media/tracksearch/...) and its results' pages (pages/...), the dashboard, favourite lists, static
// artist info, templists, the client's plugin search reports and fingerprint uploads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace TormeraServer
{
	/// <summary>
	/// Answers the music, search, dashboard, favourite-list, artist-info, templist and fingerprint
	/// requests from the shared Program.Cat catalogue and the caller's Session, and builds each
	/// reply as a JObject through J and JData. The track search is the one flow that spans several
	/// calls. TrackSearch keeps the first limit results of each track group, stores the rest under
	/// the group's id in the resource's HeldBack, and may queue a DoSearch event that it records in
	/// Session.Searches. ClientSearchResults then files the plugin results the client posts into
	/// that record, and the "more" call later releases a group's held-back results as queued
	/// ReplaceItems and InsertItems events.
	/// </summary>
	public static class Media
	{
		private static Catalogue Cat { get { return Program.Cat; } }

		private static JObject ResultSet(string type, IEnumerable<JToken> items)
		{
			return J.O("jData.media." + type, "data", J.A(items));
		}

		private static int Limit(Req req, int def = 100)
		{
			int l = req.I("limit", def);
			return l <= 0 ? def : l;
		}

		/// <summary>Tracks of a time period: "year_all" all, "year_now" this year, "1970" one year, "1970-1979" a range.</summary>
		private static IEnumerable<CatTrack> InPeriod(IEnumerable<CatTrack> tracks, string period) => InPeriod(tracks, period, t => t.year);

		private static IEnumerable<CatCompilation> InPeriod(IEnumerable<CatCompilation> comps, string period) =>
			InPeriod(comps, period, c => int.TryParse(c.year, out int y) ? y : 0);

		private static IEnumerable<T> InPeriod<T>(IEnumerable<T> items, string period, Func<T, int> year)
		{
			if (Catalogue.IsAll(period)) return items;
			if (Catalogue.Eq(period, "year_now")) return items.Where(t => year(t) == DateTime.UtcNow.Year);
			Match m = Regex.Match(period ?? string.Empty, @"(\d{4})(?:\D+(\d{4}))?");
			if (!m.Success) return items;
			int from = int.Parse(m.Groups[1].Value);
			int to = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : from;
			return items.Where(t => year(t) >= from && year(t) <= to);
		}

		private static IEnumerable<CatTrack> Ordered(IEnumerable<CatTrack> tracks, string order)
		{
			switch ((order ?? "importance").ToLowerInvariant())
			{
				case "alphabetical": return tracks.OrderBy(t => t.title);
				case "tracknumber": return tracks.OrderBy(t => t.album).ThenBy(t => int.TryParse(t.nr, out int n) ? n : 999);
				case "recentness": return tracks.OrderByDescending(t => t.year).ThenByDescending(t => t.importance);
				default: return tracks.OrderByDescending(t => t.importance);
			}
		}

		#region media/kind/music

		public static JToken Music(Req req)
		{
			// media/kind/music/<rest>
			string[] s = req.Seg.Skip(3).ToArray();
			if (req.Seg.Length < 4 || !Catalogue.Eq(req.Seg[1], "kind") || !Catalogue.Eq(req.Seg[2], "music"))
			{
				throw new ServerException(404, 404, "unknown media path: /" + req.Path);
			}
			JData jd = new JData(Cat, req.Session);
			string last = s[s.Length - 1].ToLowerInvariant();
			switch (s.Length == 1 ? last : string.Empty)
			{
				case "proposalsbyname": return Proposals(req, jd);
				case "artistsbyname":
				{
					string name = req.P("name");
					var artists = Cat.artists.Where(a => Catalogue.Matches(name, a.name)).OrderByDescending(a => a.name.StartsWith(name ?? "", StringComparison.OrdinalIgnoreCase)).ThenByDescending(a => a.weight);
					return ResultSet("ArtistResultSet", artists.Take(Limit(req)).Select(a => (JToken)jd.Artist(a)));
				}
				case "albumsbynames":
				{
					CatArtist a = Cat.ArtistByName(req.P("artistname"));
					string album = req.P("albumname");
					string track = req.P("trackname");
					var albums = Cat.albums.Where(al => a != null && al.artist == a.uid
						&& (album == null || Catalogue.Matches(album, al.name))
						&& (track == null || Cat.TracksOfAlbum(al.uid).Any(t => Catalogue.Eq(t.title, track))));
					return ResultSet("AlbumResultSet", albums.Take(Limit(req)).Select(al => (JToken)jd.Album(al)));
				}
				case "tracksbynames":
				{
					string artist = req.P("artistname");
					string title = req.P("trackname");
					var tracks = Cat.tracks.Where(t => Catalogue.Matches(artist, Cat.Artist(t.artist)?.name) && Catalogue.Matches(title, t.title))
						.OrderByDescending(t => Catalogue.Eq(t.title, title)).ThenByDescending(t => t.importance);
					return ResultSet("TrackResultSet", tracks.Take(Limit(req)).Select(t => (JToken)jd.Track(t)));
				}
				case "genres":
					return ResultSet("GenreResultSet", Cat.genres.Select(g => (JToken)jd.Genre(g)));
				case "close":
					return J.O(null, "ok", true, "resource", req.P("resource"));
				case "ismusic":
				{
					// "Artist - Title" of a catalogue track is music; anything else is not (null).
					string full = req.P("fullName") ?? string.Empty;
					CatTrack t = Cat.tracks.FirstOrDefault(x => Catalogue.Eq(Cat.Artist(x.artist)?.name + " - " + x.title, full.Trim()));
					return t == null ? null : J.O("jData.media.TrackTags", "artist", Cat.Artist(t.artist)?.name, "title", t.title);
				}
				case "tracksbyname":
				{
					// batch lookup: one entry for every artist/title pair that names a catalogue track
					var found = new List<JToken>();
					foreach (JObject pair in (req.Body?["tracks"] as JArray ?? new JArray()).OfType<JObject>())
					{
						string artist = (string)pair["artist"], title = (string)pair["title"];
						CatTrack t = Cat.tracks.FirstOrDefault(x => Catalogue.Eq(x.title, title) && Catalogue.Eq(Cat.Artist(x.artist)?.name, artist));
						if (t != null) found.Add(J.O("jData.media.TrackQueryResult", "artist", artist, "title", title, "track", jd.Track(t)));
					}
					return J.O("jData.media.TrackQueryResultSet", "data", J.A(found));
				}
				case "usecollection":
					// The client expects no answer object.
					return null;
				case "startartists":
				{
					List<string> names = req.L("collection");
					var start = Cat.artists.Where(a => names.Any(n => Catalogue.Eq(n, a.name)))
						.SelectMany(a => new[] { a }.Concat(a.similar.Select(Cat.Artist))).Where(a => a != null).Distinct();
					return ResultSet("ArtistResultSet", start.Take(Limit(req)).Select(a => (JToken)jd.Artist(a)));
				}
			}

			if (s.Length == 2)
			{
				string x = s[0];
				switch (last)
				{
					case "tracks":
					{
						CatStation st = Cat.Station(x);
						if (st == null) throw new ServerException(404, 10, "unknown station: " + x);
						return ResultSet("TrackResultSet", Ordered(Cat.TracksOfStation(st), req.P("order")).Take(Limit(req)).Select(t => (JToken)jd.Track(t)));
					}
					case "artists":
						return ResultSet("ArtistResultSet", Cat.artists.Where(a => Catalogue.IsAll(x) || Catalogue.Eq(a.genre, x)).OrderByDescending(a => a.weight)
							.Take(Limit(req)).Select(a => (JToken)jd.Artist(a)));
					case "similar":
					{
						CatArtist a = Cat.Artist(x);
						if (a == null) throw new ServerException(404, 14, "unknown artist: " + x);
						double minWeight = double.TryParse(req.P("importance"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double w) && w <= 1 ? w : 0;
						return ResultSet("ArtistResultSet", a.similar.Select(Cat.Artist).Where(b => b != null && b.weight >= minWeight)
							.Take(Limit(req)).Select(b => (JToken)jd.Artist(b)));
					}
					case "similartracks":
					{
						string genre = Cat.Artist(x)?.genre ?? Cat.Artist(Cat.Track(x)?.artist)?.genre;
						var tracks = Cat.tracks.Where(t => Cat.Artist(t.artist)?.genre == genre && t.uid != x && t.artist != x);
						return ResultSet("TrackResultSet", Ordered(InPeriod(tracks, req.P("timeperiod")), "importance").Take(Limit(req)).Select(t => (JToken)jd.Track(t)));
					}
					case "similarcompilations":
					{
						List<string> trackUids = Cat.Artist(x) != null ? Cat.TracksOfArtist(x).Select(t => t.uid).ToList() : new List<string> { x };
						string genre = Cat.Artist(x)?.genre ?? Cat.Artist(Cat.Track(x)?.artist)?.genre;
						var comps = InPeriod(Cat.compilations.Where(c => c.tracks.Intersect(trackUids).Any() || Catalogue.Eq(c.genre, genre)), req.P("timeperiod"));
						return ResultSet("CompilationResultSet", comps.Take(Limit(req)).Select(c => (JToken)jd.Compilation(c)));
					}
					case "charts":
					{
						var charts = InPeriod(Cat.compilations.Where(c => c.chart), x);
						return ResultSet("CompilationResultSet", charts.Select(c => (JToken)jd.Compilation(c)));
					}
				}
			}
			if (s.Length == 3)
			{
				string genre = s[0], second = s[1];
				switch (last)
				{
					case "albums":
						return ResultSet("AlbumResultSet", Cat.albums.Where(al => Catalogue.Eq(al.artist, second)).OrderBy(al => al.year).Select(al => (JToken)jd.Album(al)));
					case "tracks":
					{
						var tracks = InPeriod(Cat.TracksOfGenre(genre), second);
						return ResultSet("TrackResultSet", Ordered(tracks, req.P("order")).Take(Limit(req)).Select(t => (JToken)jd.Track(t)));
					}
					case "albumtracks":
					{
						// The artist's tracks grouped by album; with top hits, the three most important come first.
						var tracks = Cat.TracksOfArtist(second).OrderBy(t => Cat.Album(t.album)?.year).ThenBy(t => int.TryParse(t.nr, out int n) ? n : 999).ToList();
						if (req.B("withTopHits", false))
						{
							var top = tracks.OrderByDescending(t => t.importance).Take(3).ToList();
							tracks = top.Concat(tracks.Except(top)).ToList();
						}
						return ResultSet("TrackResultSet", tracks.Select(t => (JToken)jd.Track(t)));
					}
					case "compilations":
						return ResultSet("CompilationResultSet", InPeriod(Cat.compilations.Where(c => Catalogue.IsAll(genre) || Catalogue.Eq(c.genre, genre)),
							second).Take(Limit(req)).Select(c => (JToken)jd.Compilation(c)));
				}
			}
			if (s.Length == 4 && last == "tracks")
			{
				CatCompilation c = Cat.Compilation(s[2]);
				if (c != null)
				{
					return ResultSet("TrackResultSet", c.tracks.Select(Cat.Track).Where(t => t != null).Select(t => (JToken)jd.Track(t)));
				}
				var tracks = Catalogue.IsAll(s[2]) ? Cat.TracksOfArtist(s[1]) : Cat.TracksOfAlbum(s[2]);
				return ResultSet("TrackResultSet", Ordered(tracks, req.P("order")).Select(t => (JToken)jd.Track(t)));
			}
			throw new ServerException(404, 404, "unknown music path: /" + req.Path);
		}

		/// <summary>Search proposals for typed text: artists, tracks, compilations, stations whose names contain it.</summary>
		private static JToken Proposals(Req req, JData jd)
		{
			string name = req.P("name") ?? string.Empty;
			int limit = Limit(req, 10);
			bool only = req.B("onlyMatchingConcepts", false);
			Func<string, bool> match = text => text != null && text.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0;
			Func<string, int> rank = text => text.StartsWith(name, StringComparison.OrdinalIgnoreCase) ? 0 : 1;
			var artists = req.B("artists", false) ? Cat.artists.Where(a => match(a.name)).OrderBy(a => rank(a.name)).ThenByDescending(a => a.weight).Take(limit).ToList() : new List<CatArtist>();
			var tracks = req.B("tracks", false) ? Cat.tracks.Where(t => match(t.title) || match(Cat.Artist(t.artist)?.name)).OrderBy(t => rank(t.title)).ThenByDescending(t => t.importance).Take(limit).ToList() : new List<CatTrack>();
			var anyArtist = req.B("tracksForAnyArtist", false) ? Cat.tracks.Where(t => match(t.title)).OrderByDescending(t => t.importance).Take(limit).ToList() : new List<CatTrack>();
			var comps = req.B("compilations", false) ? Cat.compilations.Where(c => match(c.name)).Take(limit).ToList() : new List<CatCompilation>();
			var stations = req.B("stations", false) ? Cat.stations.Where(st => match(st.name)).OrderBy(st => st.ranking).Take(limit).ToList() : new List<CatStation>();
			var albums = Cat.albums.Where(al => match(al.name)).Take(only ? 0 : limit).ToList();

			// The first item whose name starts with the text completes it.
			int autocompleteItem = -1;
			string suffix = null;
			foreach (var cand in artists.Select(a => Tuple.Create(a.uid, a.name)).Concat(tracks.Select(t => Tuple.Create(t.uid, t.title)))
				.Concat(comps.Select(c => Tuple.Create(c.uid, c.name))).Concat(stations.Select(st => Tuple.Create(st.uid, st.name))))
			{
				if (name.Length > 0 && cand.Item2.StartsWith(name, StringComparison.OrdinalIgnoreCase))
				{
					autocompleteItem = Cat.Id(cand.Item1);
					suffix = cand.Item2.Substring(name.Length);
					break;
				}
			}
			return J.O("jData.media.SearchProposalResults",
				"artists", J.A(artists.Select(a => (JToken)jd.Artist(a))),
				"tracks", J.A(tracks.Select(t => (JToken)jd.Track(t))),
				"tracksForAnyArtist", J.A(anyArtist.Select(t => (JToken)jd.Track(t))),
				"compilations", J.A(comps.Select(c => (JToken)jd.Compilation(c))),
				"albums", J.A(albums.Select(al => (JToken)jd.Album(al))),
				"stations", J.A(stations.Select(st => (JToken)jd.StreamListItem(st))),
				"genres", new JArray(),
				"styles", new JArray(),
				"hasMyMusic", false,
				"hasTopCharts", false,
				"autocompleteItem", autocompleteItem,
				"autocompleteSuffix", suffix);
		}

		#endregion

		#region track search

		/// <summary>media/tracksearch/{kind}/{uid}[/...]: the tracks of the concept as groups, with search results per track.</summary>
		public static JToken TrackSearch(Req req)
		{
			string kind = (req.Seg.ElementAtOrDefault(2) ?? string.Empty).ToLowerInvariant();
			string uid = req.Seg.ElementAtOrDefault(3);
			string resource = req.P("resource") ?? "search";
			Session s = req.Session;
			JData jd = new JData(Cat, s);
			if (kind == "cancel")
			{
				return J.O(null, "ok", true, "resource", resource);
			}

			ResourceState state = s.Resource(resource);
			List<CatTrack> tracks;
			List<CatAlbum> albums = new List<CatAlbum>();
			switch (kind)
			{
				case "artist":
					tracks = Cat.TracksOfArtist(uid).ToList();
					string album = req.P("album");
					if (!string.IsNullOrEmpty(album)) tracks = tracks.Where(t => Catalogue.Eq(t.album, album)).ToList();
					if (req.Seg.ElementAtOrDefault(4) == null || !string.IsNullOrEmpty(album))
						albums = tracks.Select(t => Cat.Album(t.album)).Where(a => a != null).Distinct().ToList();
					break;
				case "track":
					tracks = new[] { Cat.Track(uid) }.Where(t => t != null).ToList();
					break;
				case "similar":
				{
					string genre = Cat.Artist(uid)?.genre ?? Cat.Artist(Cat.Track(uid)?.artist)?.genre;
					tracks = InPeriod(Cat.tracks.Where(t => Cat.Artist(t.artist)?.genre == genre && t.uid != uid), req.P("timeperiod")).ToList();
					break;
				}
				case "genre":
					tracks = InPeriod(Cat.TracksOfGenre(uid), req.P("timeperiod")).ToList();
					break;
				case "station":
				{
					CatStation st = Cat.Station(uid);
					tracks = st == null ? new List<CatTrack>() : Cat.TracksOfStation(st).ToList();
					break;
				}
				case "compilation":
					tracks = (Cat.Compilation(uid)?.tracks ?? new List<string>()).Select(Cat.Track).Where(t => t != null).ToList();
					break;
				case "templist":
				{
					string content;
					tracks = s.Templists.TryGetValue(uid ?? string.Empty, out content)
						? Cat.tracks.Where(t => content.IndexOf(t.title, StringComparison.OrdinalIgnoreCase) >= 0 || content.Contains(t.uid)).ToList()
						: new List<CatTrack>();
					break;
				}
				case "more":
				{
					// "show all": the group comes back expanded (the client puts its header back), then the results
					// its search held back follow the group's shown row
					int groupId = req.I("groupItemID", 0);
					CatTrack group = Cat.Track(Cat.Uid(groupId.ToString()));
					List<JToken> held;
					if (group == null || !state.HeldBack.TryGetValue(groupId, out held)) throw new ServerException(404, 404, "no more results of group " + groupId);
					List<JToken> more = held.Skip(1).Take(req.I("limit", int.MaxValue)).ToList();
					held.RemoveRange(1, more.Count);
					JObject expanded = jd.Track(group, moreAvailable: held.Count > 1);
					expanded["wasExpanded"] = true;
					s.Queue(J.O("jData.events.List.ReplaceItems", "functionality", "media", "resource", resource, "revision", state.Revision, "data", J.A(new JToken[] { expanded })));
					s.Queue(J.O("jData.events.List.InsertItems", "functionality", "media", "resource", resource, "revision", state.Revision,
						"data", J.A(more), "predecessorItemID", held[0]["itemID"]));
					return J.O(null, "ok", true, "resource", resource, "revision", state.Revision);
				}
				default:
					throw new ServerException(404, 404, "unknown track search: " + kind);
			}

			// the request's filter: text and minimum star rating
			JObject filter = req.Body?["filter"] as JObject;
			string text = (string)filter?["text"];
			int minStars = (int?)filter?["minimumStarRating"] ?? 0;
			tracks = tracks.Where(t => Catalogue.Matches(text, t.title, Cat.Artist(t.artist)?.name, Cat.Album(t.album)?.name)).ToList();
			tracks = Ordered(tracks, req.P("order")).ToList();

			List<string> sources = req.L("searchSources");
			if (sources.Count == 0) sources = new List<string> { "TormeraCloud", "WebRadioArchive" };
			// limitPerSource caps the results of each source in a group: here a source finds one a track
			string av = req.P("target") ?? "audio";
			int limit = req.I("limit", int.MaxValue);
			state.HeldBack.Clear();
			List<JToken> results = new List<JToken>();
			foreach (CatTrack t in tracks)
			{
				int rating = (int)Math.Round(t.importance * 100);
				List<JToken> found = new List<JToken>();
				foreach (string source in sources)
				{
					int stars = Math.Max(1, Math.Min(5, (int)Math.Round(t.importance * 5) - sources.IndexOf(source)));
					if (stars < minStars) continue;
					JObject r = J.O("jData.media.TrackSearchResult");
					jd.Item(r, t.uid + "@" + source, null, null, null);
					r["groupID"] = Cat.Id(t.uid);
					r["title"] = t.title;
					r["artist"] = Cat.Artist(t.artist)?.name;
					r["av"] = av;
					r["duration"] = t.duration;
					r["rating"] = rating;
					r["starRating"] = stars;
					r["source"] = source;
					r["resolvingInformation"] = J.O("jData.media.ResolvingInformation", "urlOfSourcePage", PageUrl(source, t));
					found.Add(r);
				}
				// a group sends at most limit results; the rest wait for "show all"
				results.AddRange(found.Take(limit));
				if (found.Count > limit) state.HeldBack[Cat.Id(t.uid)] = found.Take(1).Concat(found.Skip(limit)).ToList();
			}

			int revision;
			lock (state)
			{
				revision = ++state.Revision;
				state.Current = req.Path;
			}
			// A client that can search with its plugins is asked to (DoSearch); its results come back
			// through search/{id}/results and reach the list as InsertItems events.
			bool clientSearch = req.B("dosearch", false) && s.CanSearch && s.SearchSources.Count > 0 && tracks.Count > 0;
			if (clientSearch)
			{
				string searchId = "ds-" + s.Id + "-" + revision;
				List<string> wanted = req.L("searchSources");
				List<string> plugins = wanted.Count == 0 ? s.SearchSources : s.SearchSources.Where(x => wanted.Any(w => Catalogue.Eq(w, x))).ToList();
				if (plugins.Count == 0) plugins = s.SearchSources;
				s.Searches[searchId] = new ClientSearch { Resource = resource, Revision = revision, Tracks = tracks, Limit = limit, Shown = results };
				CatTrack first = tracks[0];
				string searchString = tracks.Count == 1 || kind == "artist" ? (Cat.Artist(first.artist)?.name + (tracks.Count == 1 ? " " + first.title : "")) : (text ?? first.title);
				s.Queue(J.O("jData.events.Search.DoSearch", "functionality", "media", "searchId", searchId, "searchString", searchString.Trim(),
					"plugins", J.A(plugins), "maximumSearchDuration", 20, "maximumNumberOfResultPagesToVisit", 2));
			}
			JObject accumulation = J.O("jData.events.Entity.TrackSearchResultsAccumulationInformationEntityItem",
				"resultsAvailable", results.Count + state.HeldBackCount, "resultsDisplayed", results.Count, "searchState", clientSearch ? "ongoing" : "finished");
			JArray groups = J.A(tracks.Select(t => (JToken)jd.Track(t, moreAvailable: state.HeldBack.ContainsKey(Cat.Id(t.uid)))));
			JObject answer = J.O("jData.media.TrackSearchResults",
				"resource", resource,
				"revision", revision,
				"groups", groups,
				"tracks", groups.DeepClone(),
				"albums", J.A(albums.Select(a => (JToken)jd.Album(a))),
				"searchresults", J.A(results),
				"accumulationInformation", accumulation);
			// The search is complete at once; the client learns that by the accumulation event too.
			s.Queue(J.O("jData.events.Entity.ReplaceEntity", "functionality", "media", "resource", resource, "revision", revision,
				"livingobject", "accumulationInformation", "data", accumulation.DeepClone()));
			return answer;
		}

		/// <summary>The address of the track's page at the source (served by Page).</summary>
		private static string PageUrl(string source, CatTrack t)
		{
			return "http://" + Program.OwnAddress + "/pages/" + source + "/" + t.uid;
		}

		/// <summary>What the track's page at the source lists: the track, its page and its media address.</summary>
		private static JObject PageContent(string source, CatTrack t)
		{
			return J.O(null, "source", source, "artist", Cat.Artist(t.artist)?.name, "title", t.title, "album", Cat.Album(t.album)?.name, "duration", t.duration,
				"url", PageUrl(source, t), "mediaUrl", "http://" + Program.OwnAddress + "/media/tracks/" + t.uid + ".mp3");
		}

		/// <summary>pages/{source}/{track uid}: the page a search result names, which its plugin opens to play or record it; only the catalogue's tracks have one.
		/// pages/{source}?text=: the source's site search, the pages of the tracks whose title, artist or album hold every word.</summary>
		public static JToken Page(Req req)
		{
			if (req.Seg.Length == 2)
			{
				string[] words = (req.P("text") ?? string.Empty).Split(new[] { ' ', '\t', '-' }, StringSplitOptions.RemoveEmptyEntries);
				return J.A(Cat.tracks.Where(t => words.Length > 0 && words.All(w => Catalogue.Matches(w, t.title, Cat.Artist(t.artist)?.name, Cat.Album(t.album)?.name)))
					.Select(t => (JToken)PageContent(req.Seg[1], t)));
			}
			CatTrack track = req.Seg.Length == 3 ? Cat.Track(req.Seg[2]) : null;
			if (track == null) throw new ServerException(404, 404, "no such page: /" + req.Path);
			return PageContent(req.Seg[1], track);
		}

		/// <summary>media/localtracks: the client's answer to a GetMultipleLocalTracks event (tracks of the own collection).</summary>
		public static JToken LocalTracks(Req req)
		{
			var tracks = (req.Body?["tracks"] as JArray ?? new JArray()).OfType<JObject>().ToList();
			int known = tracks.Count(t => Cat.tracks.Any(x => Catalogue.Eq(x.title, (string)t["title"])));
			return J.O(null, "ok", true, "deviceId", req.P("deviceId"), "received", tracks.Count, "matchingCatalogue", known);
		}

		/// <summary>search/{id}/results and search/{id}/status: the client's plugin search reports.</summary>
		public static JToken ClientSearchResults(Req req)
		{
			string id = req.Seg.ElementAtOrDefault(1);
			string call = (req.Seg.ElementAtOrDefault(2) ?? string.Empty).ToLowerInvariant();
			ClientSearch search;
			req.Session.Searches.TryGetValue(id ?? string.Empty, out search);
			if (call == "results")
			{
				var posted = (req.Body?["results"] as JArray ?? new JArray()).OfType<JObject>().ToList();
				if (search != null && posted.Count > 0)
				{
					// each result joins the group (track) whose title it names; a group that shows its limit holds it back for "show all"
					JData jd = new JData(Cat, req.Session);
					var items = new List<JToken>();
					var full = new List<CatTrack>();
					foreach (JObject r in posted)
					{
						string title = (string)r["title"] ?? string.Empty;
						CatTrack t = search.Tracks.FirstOrDefault(x => title.IndexOf(x.title, StringComparison.OrdinalIgnoreCase) >= 0) ?? (search.Tracks.Count == 1 ? search.Tracks[0] : null);
						if (t == null) continue;
						JObject o = J.O("jData.media.TrackSearchResult");
						jd.Item(o, t.uid + "@" + (string)r["plugin"] + "#" + search.Received++, null, null, null);
						o["groupID"] = Cat.Id(t.uid);
						o["title"] = title;
						o["artist"] = (string)r["artist"];
						o["av"] = (bool?)r["isVideo"] == true ? "video" : "audio";
						o["duration"] = (int?)r["durationInSeconds"];
						o["rating"] = 50;
						o["starRating"] = 3;
						o["source"] = (string)r["plugin"];
						o["resolvingInformation"] = J.O("jData.media.ResolvingInformation", "urlOfSourcePage", (string)r["url"]);
						List<JToken> shown = search.Shown.Where(x => (int)x["groupID"] == Cat.Id(t.uid)).ToList(), held;
						if (shown.Count < search.Limit)
						{
							items.Add(o);
							search.Shown.Add(o);
							continue;
						}
						ResourceState state = req.Session.Resource(search.Resource);
						if (!state.HeldBack.TryGetValue(Cat.Id(t.uid), out held)) state.HeldBack[Cat.Id(t.uid)] = held = new List<JToken> { shown[0] };
						// only a group that first holds something back is sent again, with moreAvailable
						if (held.Count == 1) full.Add(t);
						held.Add(o);
					}
					if (items.Count > 0)
					{
						req.Session.Queue(J.O("jData.events.List.InsertItems", "functionality", "media", "resource", search.Resource,
							"revision", search.Revision, "data", J.A(items), "predecessorItemID", null));
					}
					if (full.Count > 0)
					{
						req.Session.Queue(J.O("jData.events.List.ReplaceItems", "functionality", "media", "resource", search.Resource, "revision", search.Revision,
							"data", J.A(full.Distinct().Select(t => (JToken)jd.Track(t, moreAvailable: true)))));
					}
				}
				return J.O(null, "ok", true, "searchID", id, "received", posted.Count);
			}
			if (call == "status")
			{
				// when no plugin runs any more, the search is finished
				JObject status = req.Body?["status"] as JObject;
				bool running = status != null && status.Properties().Any(p => ((string)p.Value ?? "").IndexOf("start", StringComparison.OrdinalIgnoreCase) >= 0
					|| ((string)p.Value ?? "").IndexOf("run", StringComparison.OrdinalIgnoreCase) >= 0);
				if (search != null)
				{
					// as the search's first status: the results sent to the client and those held back for "show all"
					req.Session.Queue(J.O("jData.events.Entity.ReplaceEntity", "functionality", "media", "resource", search.Resource, "revision", search.Revision,
						"livingobject", "accumulationInformation", "data", J.O("jData.events.Entity.TrackSearchResultsAccumulationInformationEntityItem",
							"resultsAvailable", search.Shown.Count + req.Session.Resource(search.Resource).HeldBackCount, "resultsDisplayed", search.Shown.Count, "searchState", running ? "ongoing" : "finished")));
				}
				return J.O(null, "ok", true, "searchID", id, "status", status, "finished", !running);
			}
			throw new ServerException(404, 404, "unknown search call: " + call);
		}

		#endregion

		#region dashboard

		/// <summary>dashboard/home (start view) and dashboard/search?query= (search over all areas), sized by the count parameters.</summary>
		public static JToken Dashboard(Req req)
		{
			string call = (req.Seg.ElementAtOrDefault(1) ?? "home").ToLowerInvariant();
			bool search = call == "search";
			string query = search ? req.P("query") ?? string.Empty : null;
			JData jd = new JData(Cat, req.Session);
			int nBroadcast = req.I("broadcastitems", 4), nArtists = req.I("artists", 4), nArtistTracks = req.I("artisttracks", 2);
			int nAny = req.I("tracksforanyartist", 2), nComps = req.I("compilations", 4);

			var stations = Cat.stations.Where(st => !req.Session.Banned.Contains(st.uid)
				&& Catalogue.Matches(query, new[] { st.name }.Concat(st.genres.Select(g => Cat.Genre(g)?.name)).ToArray())).OrderBy(st => st.ranking);
			var podcasts = Cat.podcasts.Where(p => Catalogue.Matches(query, p.name, p.author));
			var programs = Cat.tv.programs.Where(p => Catalogue.Matches(query, p.name, Cat.Channel(p.channel)?.name));
			// the broadcast items take turns: station, podcast, programme ...
			var lists = new List<List<JToken>> {
				stations.Select(st => (JToken)jd.StreamListItem(st)).ToList(),
				podcasts.Select(p => (JToken)jd.PodcastListItem(p)).ToList(),
				programs.Select(p => (JToken)jd.TvProgramItem(p)).ToList() };
			List<JToken> broadcast = new List<JToken>();
			for (int i = 0; broadcast.Count < nBroadcast && lists.Any(l => l.Count > i); i++)
				foreach (var l in lists)
					if (l.Count > i && broadcast.Count < nBroadcast) broadcast.Add(l[i]);

			var artists = Cat.artists.Where(a => Catalogue.Matches(query, a.name, Cat.Genre(a.genre)?.name)).OrderByDescending(a => a.weight).Take(nArtists).ToList();
			var comps = Cat.compilations.Where(c => Catalogue.Matches(query, c.name) || (search && c.tracks.Any(t => Catalogue.Matches(query, Cat.Track(t)?.title))))
				.OrderByDescending(c => c.chart).Take(nComps);

			ResourceState state = req.Session.Resource("dashboard");
			int revision;
			lock (state) { revision = ++state.Revision; state.Current = req.Path; }
			JObject v = J.O(search ? "jData.globalsearch.ListView" : "jData.dashboard.StartView");
			v["resource"] = "dashboard";
			v["revision"] = revision;
			v["basePath"] = "/dashboard/" + call;
			v["data"] = J.A(broadcast);
			v["isBackEnabled"] = false;
			v["isHome"] = !search;
			v["isPinned"] = null;
			v["query"] = query;
			v["artists"] = J.A(artists.Select(a => (JToken)jd.Artist(a)));
			v["compilations"] = J.A(comps.Select(c => (JToken)jd.Compilation(c)));
			if (search)
			{
				v["tracks"] = J.A(artists.SelectMany(a => Cat.TracksOfArtist(a.uid).OrderByDescending(t => t.importance).Take(nArtistTracks)).Select(t => (JToken)jd.Track(t)));
				v["tracksForAnyArtist"] = J.A(Cat.tracks.Where(t => Catalogue.Matches(query, t.title)).OrderByDescending(t => t.importance).Take(nAny).Select(t => (JToken)jd.Track(t)));
			}
			return v;
		}

		#endregion

		#region favourites

		/// <summary>favorites/favlists, favorites/new, favorites/{uid}/(favorites|activate|delete|rename|setColor|favorites/add|favorites/remove|{class}/moveAfter).</summary>
		public static JToken Favorites(Req req)
		{
			Session s = req.Session;
			JData jd = new JData(Cat, s);
			string a = req.Seg.ElementAtOrDefault(1) ?? string.Empty;
			if (Catalogue.Eq(a, "favlists"))
			{
				return J.O("jData.ListView", "resource", req.P("resource") ?? "favorites", "revision", 1, "basePath", "/favorites/favlists",
					"data", J.A(s.Favlists.Select(f => (JToken)jd.Favlist(f))));
			}
			if (Catalogue.Eq(a, "new"))
			{
				string name = req.P("name");
				if (string.IsNullOrWhiteSpace(name)) throw new ServerException(400, 25, "a favourite list needs a name");
				if (s.Favlists.Any(f => Catalogue.Eq(f.name, name))) throw new ServerException(400, 6, "a favourite list of that name exists");
				CatFavlist nf = new CatFavlist { uid = "fl-" + Guid.NewGuid().ToString("N").Substring(0, 8), name = name.Trim(), color = req.I("colorIndex", s.Favlists.Count % 8) };
				s.Favlists.Add(nf);
				Broadcast.Refresh(s, "radio");
				return jd.Favlist(nf);
			}
			CatFavlist fl = s.Favlists.FirstOrDefault(f => Catalogue.Eq(f.uid, a));
			if (fl == null) throw new ServerException(404, 4, "unknown favourite list: " + a);
			string call = string.Join("/", req.Seg.Skip(2)).ToLowerInvariant();
			switch (call)
			{
				case "favorites":
				{
					var items = fl.stations.Select(Cat.Station).Where(x => x != null).Select(x => (JToken)jd.StreamListItem(x))
						.Concat(fl.artists.Select(Cat.Artist).Where(x => x != null).Select(x => (JToken)jd.Artist(x)));
					return J.O("jData.ListView", "resource", req.P("resource") ?? "favorites", "revision", 1, "basePath", "/favorites/" + fl.uid + "/favorites", "data", J.A(items));
				}
				case "activate":
					foreach (CatFavlist f in s.Favlists) f.active = f == fl;
					break;
				case "delete":
					if (s.Favlists.Count <= 1) throw new ServerException(400, 5, "the last favourite list cannot be deleted");
					s.Favlists.Remove(fl);
					if (fl.active) s.Favlists[0].active = true;
					break;
				case "rename":
				{
					string name = req.P("name");
					if (string.IsNullOrWhiteSpace(name)) throw new ServerException(400, 25, "a favourite list needs a name");
					fl.name = name.Trim();
					break;
				}
				case "setcolor":
					fl.color = req.I("colorIndex", req.I("color", fl.color));
					break;
				case "favorites/add":
				case "favorites/remove":
				{
					bool add = call.EndsWith("add");
					foreach (string x in req.L("favoriteUIDs").Concat(req.L("items")).Select(i => Cat.Uid(i) ?? i))
					{
						CatStation st = Cat.Station(x);
						List<string> target = st != null ? fl.stations : Cat.Artist(x) != null ? fl.artists : null;
						string id = st != null ? st.uid : x;
						if (target == null) continue;
						if (add && !target.Contains(id)) target.Add(id);
						if (!add) target.Remove(id);
						if (st != null) { if (add) s.Favorites.Add(st.uid); else if (!s.Favlists.Any(f => f.stations.Contains(st.uid))) s.Favorites.Remove(st.uid); }
					}
					break;
				}
				default:
					if (call.EndsWith("/moveafter"))
					{
						// the items (itemIDs) move, in their order, behind the predecessor (no predecessor: to the front)
						string after = req.P("predecessorItemID") == null ? null : Cat.Uid(req.P("predecessorItemID"));
						foreach (string item in req.L("itemIDs").Select(Cat.Uid).Where(x => x != null).Reverse())
						{
							List<string> list = fl.stations.Contains(item) ? fl.stations : fl.artists;
							if (list.Remove(item))
							{
								int at = after == null ? -1 : list.IndexOf(after);
								list.Insert(at + 1, item);
							}
						}
						break;
					}
					throw new ServerException(404, 404, "unknown favourites call: " + call);
			}
			Broadcast.Refresh(s, "radio");
			return jd.Favlist(fl);
		}

		#endregion

		#region static info, templists, fingerprints

		public static JToken StaticInfo(Req req)
		{
			// staticinfo/artist/{uid}/social
			CatArtist a = Cat.Artist(req.Seg.ElementAtOrDefault(2));
			if (a == null) throw new ServerException(404, 14, "unknown artist: " + req.Seg.ElementAtOrDefault(2));
			return J.O(null, "twitter", a.twitter ?? string.Empty, "facebook", a.facebook ?? string.Empty);
		}

		/// <summary>templist/createOrUpdate and templist/import: keep the list's content for a later templist search.</summary>
		public static JToken Templist(Req req)
		{
			string call = (req.Seg.ElementAtOrDefault(1) ?? string.Empty).ToLowerInvariant();
			if (call != "createorupdate" && call != "import") throw new ServerException(404, 404, "unknown templist call: " + call);
			string name = req.P("name") ?? "templist";
			string content = req.Body?["content"]?.ToString() ?? string.Empty;
			string uid = "tl-" + Math.Abs((name + content).GetHashCode()).ToString("x");
			req.Session.Templists[uid] = content;
			return J.O(null, "templistUID", uid);
		}

		/// <summary>fingerprint/requestuploadfp and fingerprint/uploadfp: a fingerprint is wanted only for catalogue tracks.</summary>
		public static JToken Fingerprint(Req req)
		{
			string call = (req.Seg.ElementAtOrDefault(1) ?? string.Empty).ToLowerInvariant();
			string artist = req.P("artist"), title = req.P("title");
			bool known = Cat.tracks.Any(t => Catalogue.Eq(t.title, title) && Catalogue.Eq(Cat.Artist(t.artist)?.name, artist));
			if (call == "requestuploadfp") return J.O(null, "action", known ? "upload" : "skip");
			if (call == "uploadfp") return J.O(null, "result", known && !string.IsNullOrEmpty(req.P("fingerprintOverall")) ? "accepted" : "rejected");
			throw new ServerException(404, 404, "unknown fingerprint call: " + call);
		}

		#endregion
	}
}
