using System.Collections.Generic;

namespace IxroVex.TormeraServerAPI
{
	/// <summary>
	/// Track searches of the music search: by artist, album, track, genre, similar tracks, radio
	/// station, compilation or templist (answered with a jData.media.TrackSearchResults; further
	/// results arrive as live events of the resource), showing more of one group, and cancelling.
	/// Paths: media/tracksearch/{kind}/{uid}..., media/tracksearch/more, media/tracksearch/cancel.
	/// </summary>
	public class SearchResultsAPI : TormeraServerBaseAPI
	{
		public const string Functionality = "media";
		private const string BASE_PATH = "media/tracksearch/";

		/// <summary>
		/// The resource the results are delivered to.
		/// </summary>
		public string Resource { get; private set; }

		protected SearchResultsAPI(TormeraServerBaseAPI apiBase, string resource) : base(apiBase)
		{
			Resource = resource;
		}

		private static SearchResultsAPI search(string path, SearchRequestData data, Dictionary<string, object> extra)
		{
			if (data == null)
				data = new SearchRequestData();
			Dictionary<string, object> body = data.toPostParams();
			if (extra != null)
			{
				foreach (var kv in extra)
				{
					if (kv.Value != null)
						body[kv.Key] = kv.Value;
				}
			}
			return new SearchResultsAPI(POST(Functionality, BASE_PATH + path, body, false), data.resource);
		}

		public static SearchResultsAPI searchByArtist_getAllTracks(string artistUid, SearchRequestData data)
		{
			return search("artist/" + artistUid + "/alltracks", data, null);
		}

		/// <summary>
		/// Tracks of the artist, of one album when an album UID is given.
		/// </summary>
		public static SearchResultsAPI searchByArtist(string artistUid, string albumUID, SearchRequestData data)
		{
			return search("artist/" + artistUid, data, new Dictionary<string, object> { { "album", string.IsNullOrEmpty(albumUID) ? null : albumUID } });
		}

		/// <summary>
		/// One track, of any artist when no artist is given.
		/// </summary>
		public static SearchResultsAPI searchByTrack(string artistUid, string trackUid, SearchRequestData data)
		{
			return search("track/" + trackUid, data, new Dictionary<string, object> { { "artist", string.IsNullOrEmpty(artistUid) ? null : artistUid } });
		}

		public static SearchResultsAPI searchBySimilarTracks(SearchRequestData data, string artistOrTrackUid, TimePeriodOrRecentness timePeriodOrRecentness)
		{
			return search("similar/" + artistOrTrackUid, data, timeParams(timePeriodOrRecentness));
		}

		public static SearchResultsAPI searchByGenre(string genreUid, SearchRequestData data, TimePeriodOrRecentness timePeriodOrRecentness)
		{
			return search("genre/" + genreUid, data, timeParams(timePeriodOrRecentness));
		}

		public static SearchResultsAPI searchByStationUID(string stationUid, SearchRequestData data, TracksOrder order)
		{
			if (data == null)
				data = new SearchRequestData();
			data.order = ArtistBrowserAPI.TracksOrderToString(order);
			return search("station/" + stationUid, data, null);
		}

		public static SearchResultsAPI searchByCompilation(string compilationUid, SearchRequestData data)
		{
			return search("compilation/" + compilationUid, data, null);
		}

		/// <summary>
		/// Searches every track of a templist (playlist import) with the given sources.
		/// </summary>
		public static SearchResultsAPI searchByTemplist(string templistUID, SearchRequestData data)
		{
			return search("templist/" + templistUID, data, null);
		}

		/// <summary>
		/// Asks for the results already found for a templist, without a new search.
		/// </summary>
		public static SearchResultsAPI searchFromTemplist(string templistUID, string resource)
		{
			SearchRequestData data = new SearchRequestData { resource = resource, dosearch = false, searchKind = "templist" };
			return search("templist/" + templistUID + "/results", data, null);
		}

		/// <summary>
		/// Shows more results of one group; the results arrive as live events.
		/// </summary>
		public static SearchResultsAPI additionalSearchResults(int groupItemId, string resource, int? limit, string source)
		{
			Dictionary<string, object> body = new Dictionary<string, object>
			{
				{ "resource", resource },
				{ "groupItemID", groupItemId }
			};
			if (limit.HasValue)
				body["limit"] = limit.Value;
			if (!string.IsNullOrEmpty(source))
				body["source"] = source;
			return new SearchResultsAPI(POST(Functionality, BASE_PATH + "more", body, false), resource);
		}

		/// <summary>
		/// Stops the search of the resource on the server (at the revision the client knows). The
		/// request is made at once.
		/// </summary>
		public static object cancelSearch(string resource, int revision)
		{
			Dictionary<string, object> body = new Dictionary<string, object>
			{
				{ "resource", resource },
				{ "revision", revision }
			};
			return new SearchResultsAPI(POST(Functionality, BASE_PATH + "cancel", body, false), resource).Request();
		}

		private static Dictionary<string, object> timeParams(TimePeriodOrRecentness t)
		{
			Dictionary<string, object> d = new Dictionary<string, object>();
			if (t != null && !string.IsNullOrEmpty(t.Value))
				d[t.IsTimePeriod ? "timeperiod" : "recentness"] = t.Value;
			return d;
		}
	}
}
