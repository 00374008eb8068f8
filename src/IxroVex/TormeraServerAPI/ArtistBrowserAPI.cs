/*
 * Wraps the music-browsing endpoints of the server, most of them under the media/kind/music/ path.
 * Most public static methods build query parameters or a JSON map, wrap the request returned by
 * the base class's GET or POST in a new ArtistBrowserAPI, call Request, and cast Response to the
 * expected result type, so a response of another type comes back as null. Empty genre, album or
 * period identifiers are replaced by placeholder path segments. getProposalsByName also merges
 * locally known genres into the server's proposals, numbering them after the highest item id
 * already present. A fresh instance is made for every call through the private constructor.
 */
using jData.media;
using BelsaTra.ArtistBrowser;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;

namespace IxroVex.TormeraServerAPI {
	// Gets artist info from the server
	public class ArtistBrowserAPI : TormeraServerBaseAPI {
		/// <summary>
		/// Placeholder path segments put in place of an empty album or genre id; YEAR_ALL also
		/// fills an empty time period in getTracksOfCompilationAlbum.
		/// </summary>
		const string ALBUM_ALL = "album_all";
		const string GENRE_ALL = "genre_all";
		public const string YEAR_ALL = "year_all";
		public const string YEAR_NOW = "year_now";

		/// <summary>
		/// Prefix of almost every request path here; sendLocalTracks posts to media/localtracks
		/// instead.
		/// </summary>
		const string BASE_PATH = "media/kind/music/";
		ArtistRequestType artistRequestType = ArtistRequestType.Others;

		/// <summary>
		/// Private, so instances only come from the static methods, each wrapping the request built
		/// by GET or POST and passing it to the base constructor.
		/// </summary>
		ArtistBrowserAPI(TormeraServerBaseAPI apiBase, ArtistRequestType artistRequestType = ArtistRequestType.Others) : base(apiBase) {
			this.artistRequestType = artistRequestType;
		}

		/// <summary>
		/// True only when every bit of flag is also set in value, e.g. value Artists|Tracks with
		/// flag Tracks gives true, with flag Genres false; a zero flag matches any value.
		/// </summary>
		static bool hasType(SearchMusic.Proposals value, SearchMusic.Proposals flag) {
			return flag == (value & flag);
		}
		/// <summary>
		/// Raises itemId to one past the largest itemID in the list and never lowers it, e.g.
		/// itemId 1 with ids 3, 7, 5 becomes 8; a null list leaves it unchanged, so the calls can
		/// be chained over several lists.
		/// </summary>
		static void updateNextItemId(IEnumerable<jData.ListItem> list, ref int itemId) {
			if (list != null) {
				foreach (jData.ListItem currentItem in list) {
					if (currentItem.itemID >= itemId) {
						itemId = currentItem.itemID + 1;
					}
				}
			}
		}
		/// <summary>
		/// Returns null for a null or empty prefix without contacting the server. The kind flags
		/// are sent as bool.ToString text ("True"/"False"), while onlyMatchingConcepts is
		/// lowercased and inverted from includeEnteredTextInToResults.
		/// </summary>
		public static SearchProposalResults getProposalsByName(string prefixString, int limit, SearchMusic.Proposals requestTypes, bool includeEnteredTextInToResults = true) {
			if (string.IsNullOrEmpty(prefixString)) {
				return null;
			}

			NameValueCollection parms = HttpUtility.ParseQueryString(string.Empty);
			parms.Add("name", HttpUtility.UrlEncode(prefixString));
			parms.Add("limit", limit.ToString());
			parms.Add("artists", hasType(requestTypes, SearchMusic.Proposals.Artists).ToString());
			parms.Add("tracks", hasType(requestTypes, SearchMusic.Proposals.Tracks).ToString());
			parms.Add("tracksForAnyArtist", hasType(requestTypes, SearchMusic.Proposals.TracksForAnyArtist).ToString());
			parms.Add("compilations", hasType(requestTypes, SearchMusic.Proposals.Compilations).ToString());
			parms.Add("stations", hasType(requestTypes, SearchMusic.Proposals.RadioStations).ToString());
			parms.Add("onlyMatchingConcepts", (!includeEnteredTextInToResults).ToString().ToLower());

			// Response is null when the server's answer is missing or is not a
			// SearchProposalResults; the genre step below still runs in that case.
			ArtistBrowserAPI api = new ArtistBrowserAPI(GET("", BASE_PATH + "proposalsbyname", null, parms));
			api.Request();

			SearchProposalResults proposalResults = api.Response as SearchProposalResults;
			// Genres are matched locally against the list from
			// NewArtistBrowser.ArtistsDataProvider by case-insensitive prefix, so a result object
			// is created here when the server returned none.
			if (hasType(requestTypes, SearchMusic.Proposals.Genres)) {
				List<GenreItem> matchingGenres = NewArtistBrowser.ArtistsDataProvider.getAllGenresList().Where(genre => genre.GenreDisplayName.StartsWith(prefixString, StringComparison.InvariantCultureIgnoreCase)).ToList();
				if (matchingGenres.Count > 0) {
					if (proposalResults == null) {
						proposalResults = new SearchProposalResults();
					}
					if (proposalResults.genres == null) {
						proposalResults.genres = new List<Genre>();
					}
					// Genre ids are placed after every id in the other six lists so they cannot
					// collide, e.g. artists 1-3 and tracks 4-6 give genres 7, 8 and onward.
					int nextItemId = 1;
					updateNextItemId(proposalResults.artists, ref nextItemId);
					updateNextItemId(proposalResults.compilations, ref nextItemId);
					updateNextItemId(proposalResults.tracks, ref nextItemId);
					updateNextItemId(proposalResults.tracksForAnyArtist, ref nextItemId);
					updateNextItemId(proposalResults.albums, ref nextItemId);
					updateNextItemId(proposalResults.stations, ref nextItemId);
					foreach (GenreItem matchingGenre in matchingGenres) {
						proposalResults.genres.Add(new Genre() { genre = matchingGenre.GenreDisplayName, genreUID = matchingGenre.GenreUID, itemID = nextItemId++ });
					}
					// When the server chose no autocomplete item (-1), the first genre takes its
					// place and the suffix is the rest of its display name after the typed length,
					// e.g. prefix "ro" and genre "Rock" give "ck".
					if (proposalResults.autocompleteItem == -1 && proposalResults.genres.Count > 0) {
						proposalResults.autocompleteItem = proposalResults.genres[0].itemID;
						proposalResults.autocompleteSuffix = proposalResults.genres[0].genre.Substring(prefixString.Length);
					}
				}
			}

			// return the data
			return proposalResults;
		}
		/// <summary>
		/// Returns null for an empty name without a request; the name is URL-encoded before going
		/// into the parameters.
		/// </summary>
		public static ArtistResultSet getArtistsByNameData(string artistName, int limit, string resource, bool onlyMatchingConcepts) {
			if (string.IsNullOrEmpty(artistName)) {
				return null;
			}

			NameValueCollection parms = HttpUtility.ParseQueryString(string.Empty);
			parms.Add("name", HttpUtility.UrlEncode(artistName));
			parms.Add("onlyMatchingConcepts", onlyMatchingConcepts ? "true" : "false");
			parms.Add("limit", limit.ToString());

			// The resource parameter is only sent when non-empty; the same rule holds in every
			// method here that takes a resource.
			if (!string.IsNullOrEmpty(resource)) {
				parms.Add("resource", resource);
			}

			ArtistBrowserAPI api = new ArtistBrowserAPI(GET("", BASE_PATH + "artistsbyname", null, parms));
			api.Request();

			// return the data
			return api.Response as ArtistResultSet;
		}

		/// <summary>
		/// Asks for one album matching both names and returns its UID, or null when either name is
		/// empty or nothing is found.
		/// </summary>
		public static string getArtistAlbumUID(string artistName, string albumName, string resource) {
			if (string.IsNullOrEmpty(artistName) || string.IsNullOrEmpty(albumName)) {
				return null;
			}

			NameValueCollection parms = HttpUtility.ParseQueryString(string.Empty);
			parms.Add("artistname", HttpUtility.UrlEncode(artistName));
			parms.Add("albumname", HttpUtility.UrlEncode(albumName));
			parms.Add("limit", "1");

			if (!string.IsNullOrEmpty(resource)) {
				parms.Add("resource", resource);
			}

			ArtistBrowserAPI api = new ArtistBrowserAPI(GET("", BASE_PATH + "albumsbynames", null, parms));
			api.Request();

			// get the data
			AlbumResultSet albumResultSet = api.Response as AlbumResultSet;
			if (albumResultSet != null && albumResultSet.data != null && albumResultSet.data.Count > 0) {
				return albumResultSet.data[0].albumUID;
			} else {
				return null;
			}
		}

		/// <summary>
		/// Uses the same albumsbynames endpoint as getArtistAlbumUID, but with trackname in place
		/// of albumname, and returns the whole first album.
		/// </summary>
		public static Album getAlbumOfTrack(string artistName, string trackName, string resource) {
			if (string.IsNullOrEmpty(artistName) || string.IsNullOrEmpty(trackName)) {
				return null;
			}

			NameValueCollection parms = HttpUtility.ParseQueryString(string.Empty);
			parms.Add("artistname", HttpUtility.UrlEncode(artistName));
			parms.Add("trackname", HttpUtility.UrlEncode(trackName));
			parms.Add("limit", "1");

			if (!string.IsNullOrEmpty(resource)) {
				parms.Add("resource", resource);
			}

			ArtistBrowserAPI api = new ArtistBrowserAPI(GET("", BASE_PATH + "albumsbynames", null, parms));
			api.Request();

			// get the data
			AlbumResultSet albumResultSet = api.Response as AlbumResultSet;
			if (albumResultSet != null && albumResultSet.data != null && albumResultSet.data.Count > 0) {
				return albumResultSet.data[0];
			} else {
				return null;
			}
		}
		/// <summary>
		/// Returns the first of at most one proposal, or null when there is none or either name is
		/// empty.
		/// </summary>
		public static Track getArtistTrack(string artistName, string trackName, bool onlyMatchingConcepts) {
			TrackResultSet proposalResults = getArtistTrackProposals(artistName, trackName, 1, onlyMatchingConcepts);
			if (proposalResults != null && proposalResults.data != null && proposalResults.data.Count > 0) {
				return proposalResults.data[0];
			}
			return null;
		}

		/// <summary>
		/// Both artist and title are compared ignoring case; a null track never matches.
		/// </summary>
		private static bool matchesExactTrackArtistAndTitle(Track track, string artistName, string trackName) {
			return track != null && string.Compare(artistName, track.artist, true) == 0 && string.Compare(trackName, track.title, true) == 0;
		}

		/// <summary>
		/// Fetches two proposals with onlyMatchingConcepts false and returns the first whose artist
		/// and title equal the inputs ignoring case; null when neither of the two matches.
		/// </summary>
		public static Track getArtistTrack_matchEXACT(string artistName, string trackName) {
			TrackResultSet proposalResults = getArtistTrackProposals(artistName, trackName, 2, false);
			if (proposalResults != null && proposalResults.data != null && proposalResults.data.Count > 0) {
				foreach (Track track in proposalResults.data) {
					if (matchesExactTrackArtistAndTitle(track, artistName, trackName)) {
						return track;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Returns null for an empty artist or track name without a request; shared by both
		/// getArtistTrack variants.
		/// </summary>
		public static TrackResultSet getArtistTrackProposals(string artistName, string trackName, int limit, bool onlyMatchingConcepts) {
			if (string.IsNullOrEmpty(artistName) || string.IsNullOrEmpty(trackName)) {
				return null;
			}

			NameValueCollection parms = HttpUtility.ParseQueryString(string.Empty);
			parms.Add("artistname", HttpUtility.UrlEncode(artistName));
			parms.Add("trackname", HttpUtility.UrlEncode(trackName));
			parms.Add("onlyMatchingConcepts", onlyMatchingConcepts ? "true" : "false");
			parms.Add("limit", limit.ToString());

			ArtistBrowserAPI api = new ArtistBrowserAPI(GET("", BASE_PATH + "tracksbynames", null, parms));
			api.Request();

			// return the data
			return api.Response as TrackResultSet;
		}

		// The albums associated to the given artist
		public static AlbumResultSet getAlbumsOfArtist(string artistUID, string genreUID) {
			if (string.IsNullOrEmpty(artistUID)) {
				return null;
			}

			// default page (all albums by all genres, etc.)
			if (string.IsNullOrEmpty(genreUID)) {
				genreUID = GENRE_ALL;
			}

			// The path is genre, artist, then albums, e.g. no genre and artist "a1" give
			// media/kind/music/genre_all/a1/albums.
			ArtistBrowserAPI api = new ArtistBrowserAPI(GET("", BASE_PATH + genreUID + "/" + artistUID + "/albums"));
			api.Request();

			// return the data
			return api.Response as AlbumResultSet;
		}

		/// <summary>
		/// Any value outside the four listed maps to "internal failure", and that text is sent to
		/// the server as the order parameter.
		/// </summary>
		public static string TracksOrderToString(TracksOrder order) {
			switch (order) {
				case TracksOrder.Importance:
					return "importance";
				case TracksOrder.Alphabetical:
					return "alphabetical";
				case TracksOrder.TrackNumber:
					return "tracknumber";
				case TracksOrder.Recentness:
					return "recentness";
				default:
					return "internal failure";
			}
		}
		// The tracks associated to the given radio station
		public static TrackResultSet getTracksOfRadioStation(string stationUId, TracksOrder order, int limit = 100) {
			// Unlike the overload taking only an id, this one has no empty-id check; the limit
			// defaults to 100 and is sent as text.
			NameValueCollection parms = HttpUtility.ParseQueryString(string.Empty);
			parms.Add("order", TracksOrderToString(order));
			parms.Add("limit", string.Format("{0}", limit));
			ArtistBrowserAPI api = new ArtistBrowserAPI(GET("", BASE_PATH + stationUId + "/tracks", null, parms));
			api.Request();

			// return the data
			return api.Response as TrackResultSet;
		}

		/// <summary>
		/// The time period goes into the path as the segment from getTimePeriodOrYearAll, while
		/// addRecentnessToParams adds its recentness part to the query after the limit.
		/// </summary>
		public static TrackResultSet getTracksOfGenre(string genreUId, TimePeriodOrRecentness timePeriodOrRecentness,
			int limit = 100) {
			// default page (all tracks of all genres)
			if (string.IsNullOrEmpty(genreUId)) {
				genreUId = GENRE_ALL;
			}
			string path = BASE_PATH + genreUId + "/" + timePeriodOrRecentness.getTimePeriodOrYearAll() + "/tracks";
			NameValueCollection parms = HttpUtility.ParseQueryString(string.Empty);
			parms.Add("limit", string.Format("{0}", limit));
			timePeriodOrRecentness.addRecentnessToParams(parms);

			ArtistBrowserAPI api = new ArtistBrowserAPI(GET("", path, null, parms));
			api.Request();

			// return the data
			return api.Response as TrackResultSet;
		}

		/// <summary>
		/// An empty album id becomes album_all, e.g. artist "a1" with no album or genre gives
		/// genre_all/a1/album_all/tracks; the artist id is used unchecked.
		/// </summary>
		public static TrackResultSet getTracksOfArtistAlbum(string artistUId, string albumUId, TracksOrder order, string genreUId = null) {
			string genreUID = string.IsNullOrEmpty(genreUId) ? GENRE_ALL : genreUId;
			string albumUID = string.IsNullOrEmpty(albumUId) ? ALBUM_ALL : albumUId;
			string path = BASE_PATH + genreUID + "/" + artistUId + "/" + albumUID + "/tracks";
			NameValueCollection parms = HttpUtility.ParseQueryString(string.Empty);
			parms.Add("order", TracksOrderToString(order));
			ArtistBrowserAPI api = new ArtistBrowserAPI(GET("", path, null, parms));
			api.Request();

			// return the data
			return api.Response as TrackResultSet;
		}

		// The tracks of the given artist grouped by albums
		public static TrackResultSet getTracksOfArtistGroupedByAlbums(string artistUId, bool withTopHits, string genreUId = null) {
			string genreUID = string.IsNullOrEmpty(genreUId) ? GENRE_ALL : genreUId;
			// withTopHits is sent as "True" or "False", the bool.ToString text.
			string path = BASE_PATH + genreUID + "/" + artistUId + "/albumtracks";
			NameValueCollection parms = HttpUtility.ParseQueryString(string.Empty);
			parms.Add("withTopHits", withTopHits.ToString());
			ArtistBrowserAPI api = new ArtistBrowserAPI(GET("", path, null, parms));
			api.Request();

			// return the data
			return api.Response as TrackResultSet;
		}

		// The tracks associated to the given artist/compilation
		public static TrackResultSet getTracksOfCompilationAlbum(string compilationUId, string genreUId, string timePeriod) {
			// default page (all albums by all genres, etc.)
			if (string.IsNullOrEmpty(genreUId)) {
				genreUId = GENRE_ALL;
			}
			if (string.IsNullOrEmpty(timePeriod)) {
				timePeriod = YEAR_ALL;
			}
			// Empty genre and period fall back to placeholders, e.g. compilation "c9" alone gives
			// genre_all/year_all/c9/tracks.
			string path = BASE_PATH + genreUId + "/" + timePeriod + "/" + compilationUId + "/tracks";
			ArtistBrowserAPI api = new ArtistBrowserAPI(GET("", path));
			api.Request();

			// return the data
			return api.Response as TrackResultSet;
		}

		/// <summary>
		/// Returns null for an empty station id without a request; no order or limit is sent.
		/// </summary>
		public static TrackResultSet getTracksOfRadioStation(string stationUId) {
			if (string.IsNullOrEmpty(stationUId)) {
				return null;
			}
			string path = BASE_PATH + stationUId + "/tracks";
			ArtistBrowserAPI api = new ArtistBrowserAPI(GET("", path));
			api.Request();

			// return the data
			return api.Response as TrackResultSet;
		}

		/// <summary>
		/// An empty genre becomes genre_all, but a maxCount of zero or less returns null before any
		/// request.
		/// </summary>
		public static ArtistResultSet getArtistsForGenreUID(string genreUID, string resource, int maxCount) {
			if (string.IsNullOrEmpty(genreUID)) {
				genreUID = GENRE_ALL;
			}
			if (maxCount <= 0) {
				return null;
			}

			NameValueCollection parms = HttpUtility.ParseQueryString(string.Empty);
			parms.Add("limit", maxCount.ToString());
			if (!string.IsNullOrEmpty(resource)) {
				parms.Add("resource", resource);
			}
			ArtistBrowserAPI api = new ArtistBrowserAPI(GET("", BASE_PATH + genreUID + "/artists", null, parms));
			api.Request();

			// return the data
			return api.Response as ArtistResultSet;
		}

		/// <summary>
		/// A maxCount outside 1 to 100 becomes 100, e.g. 0 or 250 give 100; zoomLevel is sent
		/// unchanged as the importance parameter.
		/// </summary>
		public static ArtistResultSet getSimilarArtists(string artistUID, string resource, string zoomLevel, int maxCount) {
			if (string.IsNullOrEmpty(artistUID)) {
				return null;
			} else if (maxCount <= 0 || maxCount > 100) {
				maxCount = 100;
			}

			NameValueCollection parms = HttpUtility.ParseQueryString(string.Empty);
			parms.Add("limit", maxCount.ToString());
			parms.Add("importance", zoomLevel);
			if (!string.IsNullOrEmpty(resource)) {
				parms.Add("resource", resource);
			}
			ArtistBrowserAPI api = new ArtistBrowserAPI(GET("", BASE_PATH + artistUID + "/similar", null, parms));
			api.Request();

			// return the data
			return api.Response as ArtistResultSet;
		}

		// Server genres list
		public static GenreResultSet getAllGenres(string resource) {
			// With no resource the query is empty and the full genre list of the genres endpoint
			// is requested.
			NameValueCollection parms = HttpUtility.ParseQueryString(string.Empty);
			if (!string.IsNullOrEmpty(resource)) {
				parms.Add("resource", resource);
			}
			ArtistBrowserAPI api = new ArtistBrowserAPI(GET("", BASE_PATH + "genres", null, parms));
			api.Request();

			// return the data
			return api.Response as GenreResultSet;
		}

		/// <summary>
		/// Builds one single-key map per artist, from the escaped artist name to a map of escaped
		/// genre to count text. ToDictionary throws when one artist lists the same genre twice, and
		/// a null list fails at the loop. The result is true only when the request had no error and
		/// a current session exists; the response body is ignored.
		/// </summary>
		public static bool useOwnCollection(List<ArtistGenreCount> artists, string resource) {
			Dictionary<string, object> jsonRequestMap = new Dictionary<string, object>();
			List<Dictionary<string, Dictionary<string, string>>> collectionList = new List<Dictionary<string, Dictionary<string, string>>>();
			foreach (ArtistGenreCount artist in artists) {
				Dictionary<string, Dictionary<string, string>> artistGenreAndCountMap = new Dictionary<string, Dictionary<string, string>>();
				artistGenreAndCountMap.Add(
					fastJSON.JsonSerializerUtil.EscapeString(artist.artist),
					artist.genreCountList.ToDictionary(
						genreCount => fastJSON.JsonSerializerUtil.EscapeString(genreCount.genre),
						genreCount => genreCount.count.ToString()));
				collectionList.Add(artistGenreAndCountMap);
			}

			jsonRequestMap.Add("resource", resource);
			jsonRequestMap.Add("collection", collectionList);

			ArtistBrowserAPI api = new ArtistBrowserAPI(POST("", BASE_PATH + "usecollection", jsonRequestMap, true));
			// don't bother with a response
			api.Request();
			return api.Error == null && GetCurrentSession() != null;
		}

		/// <summary>
		/// The artist names are sent as given, without the escaping that useOwnCollection applies,
		/// together with the resource and limit.
		/// </summary>
		public static ArtistResultSet ownCollectionStartArtists(List<string> artists, string resource, int limit) {
			Dictionary<string, object> jsonRequestMap = new Dictionary<string, object>();

			jsonRequestMap.Add("resource", resource);
			jsonRequestMap.Add("limit", limit);
			jsonRequestMap.Add("collection", artists);

			ArtistBrowserAPI api = new ArtistBrowserAPI(POST("", BASE_PATH + "startartists", jsonRequestMap, true));
			api.Request();
			// return the response
			return api.Response as ArtistResultSet;
		}

		// The compilations similar to the given artist or track
		public static CompilationResultSet getSimilarCompilations(string artistOrTrackUID, TimePeriodOrRecentness timePeriodOrRecentness,
				int limit = 100) {
			// A negative limit leaves the parameter out; the time period or recentness is added as
			// query parameters here, not as a path segment.
			NameValueCollection parms = HttpUtility.ParseQueryString(string.Empty);
			if (limit >= 0) {
				parms.Add("limit", string.Format("{0}", limit));
			}
			timePeriodOrRecentness.addTimePeriod_OR_Recentness(parms);
			ArtistBrowserAPI api = new ArtistBrowserAPI(GET("", BASE_PATH + artistOrTrackUID + "/similarcompilations", null, parms));
			api.Request();

			// return the data
			return api.Response as CompilationResultSet;
		}

		public static TrackResultSet getSimilarTracks(string artistOrTrackUID, TimePeriodOrRecentness timePeriodOrRecentness,
				int limit = 100) {
			// Same parameter rules as getSimilarCompilations, but against the similartracks
			// endpoint and returning tracks.
			NameValueCollection parms = HttpUtility.ParseQueryString(string.Empty);
			if (limit >= 0) {
				parms.Add("limit", string.Format("{0}", limit));
			}
			timePeriodOrRecentness.addTimePeriod_OR_Recentness(parms);
			ArtistBrowserAPI api = new ArtistBrowserAPI(GET("", BASE_PATH + artistOrTrackUID + "/similartracks", null, parms));
			api.Request();

			// return the data
			return api.Response as TrackResultSet;
		}

		/// <summary>
		/// Recentness goes into the query while the time period becomes a path segment, e.g.
		/// genre_all/&lt;period segment&gt;/compilations for an empty genre.
		/// </summary>
		public static CompilationResultSet getGenreCompilations(string genreUId, TimePeriodOrRecentness timePeriodOrRecentness) {
			NameValueCollection parms = HttpUtility.ParseQueryString(string.Empty);
			timePeriodOrRecentness.addRecentnessToParams(parms);
			if (string.IsNullOrEmpty(genreUId)) {
				genreUId = GENRE_ALL;
			}
			string timePeriod = timePeriodOrRecentness.getTimePeriodOrYearAll();
			ArtistBrowserAPI api = new ArtistBrowserAPI(GET("", BASE_PATH + genreUId + "/" + timePeriod + "/compilations", null, parms));
			api.Request();

			// return the data
			return api.Response as CompilationResultSet;
		}

		public static CompilationResultSet getTopChartsCompilations(TimePeriodOrRecentness timePeriodOrRecentness) {
			// Only the period segment is used, so the path is the base, that segment, then charts;
			// no genre or limit is sent.
			ArtistBrowserAPI api = new ArtistBrowserAPI(GET("", BASE_PATH + timePeriodOrRecentness.getTimePeriodOrYearAll() + "/charts"));
			api.Request();

			// return the data
			return api.Response as CompilationResultSet;
		}

		// closes the resource
		public static void closeResource(string resource) {
			// The response is never read, so the caller gets no sign of success or failure.
			NameValueCollection parms = HttpUtility.ParseQueryString(string.Empty);
			if (!string.IsNullOrEmpty(resource)) {
				parms.Add("resource", resource);
			}

			ArtistBrowserAPI api = new ArtistBrowserAPI(GET("", BASE_PATH + "close", null, parms));
			api.Request();
		}

		/// <summary>
		/// Looks up the catalogue tracks of several artist/title pairs in one request; the answer
		/// holds one entry for each pair found. Null for no pairs, without calling the server.
		/// </summary>
		public static TrackQueryResultSet getArtistTracks(List<MediaAPITrackQuery> artistTracks) {
			if (artistTracks == null || artistTracks.Count == 0) {
				return null;
			}

			Dictionary<string, object> jsonRequestMap = new Dictionary<string, object>();
			// Each query is reduced to a map of its artist and title; other fields of
			// MediaAPITrackQuery are not sent.
			jsonRequestMap.Add("tracks", artistTracks.Select(t => new Dictionary<string, object> { { "artist", t.artist }, { "title", t.title } }).ToList());

			ArtistBrowserAPI api = new ArtistBrowserAPI(POST("", BASE_PATH + "tracksbyname", jsonRequestMap, true));
			api.Request();
			return api.Response as TrackQueryResultSet;
		}

		/// <summary>
		/// Answers the server's local-tracks query: the tracks of the own collection found for it,
		/// for the given device and time. True when the server took them.
		/// </summary>
		public static bool sendLocalTracks(string deviceId, DateTime timeInfo, List<Dictionary<string, object>> tracks) {
			// A null deviceId is sent as an empty string and null tracks as an empty list; the
			// time is converted to UTC with a trailing Z, e.g. 14:30 local at UTC+2 gives
			// T12:30:00Z. Success means only that Error is null.
			Dictionary<string, object> jsonRequestMap = new Dictionary<string, object>();
			jsonRequestMap.Add("deviceId", deviceId ?? string.Empty);
			jsonRequestMap.Add("time", timeInfo.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"));
			jsonRequestMap.Add("tracks", tracks ?? new List<Dictionary<string, object>>());

			ArtistBrowserAPI api = new ArtistBrowserAPI(POST("", "media/localtracks", jsonRequestMap, true));
			api.Request();
			return api.Error == null;
		}

		/// <summary>
		/// Returns null for an empty file name without a request; both the name and the source are
		/// URL-encoded before being added.
		/// </summary>
		public static TrackTags getMusicTrackTags(string fullName, string source) {
			if (string.IsNullOrEmpty(fullName)) {
				return null;
			}

			NameValueCollection parms = HttpUtility.ParseQueryString(string.Empty);
			parms.Add("fullName", HttpUtility.UrlEncode(fullName));
			parms.Add("source", HttpUtility.UrlEncode(source));
			ArtistBrowserAPI api = new ArtistBrowserAPI(GET("", BASE_PATH + "ismusic", null, parms));
			api.Request();

			return api.Response as TrackTags;
		}
	}
}
