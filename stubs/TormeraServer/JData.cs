// Part of the Tormera server stand-in (see Program.cs): builds the JSON of the server's data model (the client's
// jData classes). Every object carries "$type" with the full jData class name first.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace TormeraServer
{
	public static class J
	{
		/// <summary>An object of the given jData type (null: a plain object) with the given name/value pairs.</summary>
		public static JObject O(string type, params object[] kv)
		{
			JObject o = new JObject();
			if (type != null)
			{
				o["$type"] = type;
			}
			for (int i = 0; i + 1 < kv.Length; i += 2)
			{
				o[(string)kv[i]] = Tok(kv[i + 1]);
			}
			return o;
		}

		public static JToken Tok(object value)
		{
			if (value == null) return JValue.CreateNull();
			if (value is JToken) return (JToken)value;
			return JToken.FromObject(value);
		}

		public static JArray A(IEnumerable<JToken> items)
		{
			return new JArray(items.Cast<object>().ToArray());
		}

		public static JArray A(IEnumerable<string> items)
		{
			return new JArray(items.Cast<object>().ToArray());
		}
	}

	/// <summary>Makes jData objects from catalogue entries for one session (favourites, bans and now-playing differ).</summary>
	public class JData
	{
		public const string NS_RADIO = "jData.broadcast.radio.";
		public const string NS_TV = "jData.broadcast.tv.";
		public const string NS_PODCAST = "jData.broadcast.podcast.";
		public const string NS_MEDIA = "jData.media.";
		public const string NS_WISH = "jData.wishlist.";

		private readonly Catalogue cat;
		private readonly Session session;

		public JData(Catalogue cat, Session session)
		{
			this.cat = cat;
			this.session = session;
		}

		/// <summary>Which entry of a station's rotation plays now: it moves on every 30 s of server time.</summary>
		public static int Tick { get { return (int)((DateTime.UtcNow - Program.Started).TotalSeconds / 30); } }

		public static int AgeInTick { get { return (int)((DateTime.UtcNow - Program.Started).TotalSeconds % 30); } }

		public CatTrack NowPlaying(CatStation s)
		{
			if (s.nowPlaying.Count == 0) return null;
			return cat.Track(s.nowPlaying[(Tick + cat.stations.IndexOf(s)) % s.nowPlaying.Count]);
		}

		/// <summary>Fills the common list item fields (itemID, link, favourite flag, drag and drop).</summary>
		public JObject Item(JObject o, string uid, string navigationURL, string targetType, string area)
		{
			o["itemID"] = cat.Id(uid);
			o["navigationURL"] = navigationURL;
			o["navigationTargetType"] = targetType;
			o["navigationTargetArea"] = area;
			o["isFavorite"] = session != null && session.Favorites.Contains(uid) ? 1 : 0;
			return o;
		}

		#region radio

		public JObject Stream(CatStation s)
		{
			var favLists = session == null ? new List<string>() : session.Favlists.Where(f => f.stations.Contains(s.uid)).Select(f => f.uid).ToList();
			var country = cat.Country(s.country);
			return J.O(NS_RADIO + "Stream",
				"streamUID", s.stream,
				"name", s.name,
				"bitrate", s.bitrate,
				"streamType", Catalogue.Eq(s.format, "AAC") ? 2 : 1,
				"stationUID", s.uid,
				"logo", "logos/" + s.uid + ".png",
				"logoDominantColor", "#336699",
				"flag", country?.flag,
				"country", s.country,
				"web", "http://127.0.0.1/stations/" + s.uid,
				"streamDisplayType", s.format + " " + s.bitrate + "k",
				"genreNames", J.A(s.genres.Select(g => cat.Genre(g)?.name ?? g)),
				"ranking", s.ranking,
				"cutQuality", s.cutQuality,
				"perfectCuts", s.cutQuality >= 3 ? 1 : 0,
				"isSimulcast", Catalogue.Eq(s.country, "DE") ? 1 : 0,
				"isBlacklisted", session != null && session.Banned.Contains(s.uid) ? 1 : 0,
				"hasPrerollAds", false,
				"favoriteType", favLists.Count > 0 ? "favored" : "none",
				"favoriteLists", J.A(favLists));
		}

		public JObject NowPlayingTags(CatStation s)
		{
			CatTrack t = NowPlaying(s);
			if (t == null) return null;
			CatArtist a = cat.Artist(t.artist);
			return J.O(NS_RADIO + "TrackTagsPlayingOnStream",
				"artist", a?.name, "artistUID", a?.uid, "title", t.title,
				"coverURL", "covers/" + t.album + ".jpg", "age", AgeInTick, "preciseAge", true);
		}

		public JObject StreamListItem(CatStation s, string type = "StreamListItem")
		{
			JObject o = J.O(NS_RADIO + type);
			Item(o, s.uid, "/broadcast/radio/station/" + s.stream, "station", "radio");
			o["isDragSource"] = true;
			o["dropTargetForTypes"] = J.A(new[] { NS_RADIO + "StreamListItem" });
			o["stream"] = Stream(s);
			o["currentlyPlaying"] = J.Tok(NowPlayingTags(s));
			o["canonicalWebURL"] = "http://127.0.0.1/stations/" + s.uid;
			return o;
		}

		public JObject ExtendedStream(CatStation s)
		{
			return J.O("jData.broadcaststream.radio.ExtendedStreambase",
				"streamUID", s.stream, "name", s.name, "bitrate", s.bitrate, "streamType", Catalogue.Eq(s.format, "AAC") ? 2 : 1,
				"mirrors", J.A(s.url != null ? new[] { s.url } : new[] { "http://127.0.0.1/streams/" + s.stream, "http://127.0.0.1/streams/" + s.stream + "-mirror" }),
				"silenceLength", 300, "offsetFromTagChange", 2000, "preSearchWindowSize", 15000, "postSearchWindowSize", 15000,
				"prePad", 1000, "postPad", 1000);
		}

		public JObject TrackHistoryItem(CatStation s, CatTrack t, int minutesAgo)
		{
			JObject o = J.O(NS_RADIO + "TrackHistoryListItem");
			Item(o, s.uid + "/" + t.uid, null, null, "radio");
			o["track"] = Track(t);
			o["time"] = DateTime.UtcNow.AddMinutes(-minutesAgo).ToString("yyyy-MM-dd HH:mm:ss.fff") + "Z";
			o["trackOccurrenceUID"] = s.stream + ":" + t.uid + ":" + (Tick - minutesAgo);
			return o;
		}

		#endregion

		#region labels

		public JObject Label(string type, string uid, string text, int count, string navigationURL, string targetType, string area)
		{
			JObject o = J.O(type);
			Item(o, uid, navigationURL, targetType, area);
			o["text"] = text;
			o["count"] = count;
			o["logo"] = null;
			o["h"] = 0;
			o["w"] = 0;
			o["customStyle"] = null;
			o["isPinned"] = session != null && navigationURL != null ? (session.Pinned.Contains(uid) || session.Pinned.Contains(navigationURL) ? 1 : 0) : (int?)null;
			return o;
		}

		#endregion

		#region media

		public JObject Artist(CatArtist a, string type = NS_MEDIA + "Artist")
		{
			JObject o = J.O(type);
			Item(o, a.uid, null, "artist", null);
			o["artist"] = a.name;
			o["artistUID"] = a.uid;
			o["coverUrl"] = "artists/" + a.uid + ".jpg";
			o["weight"] = a.weight;
			o["importance"] = a.weight;
			o["moreAvailable"] = false;
			return o;
		}

		public JObject Album(CatAlbum al)
		{
			CatArtist a = cat.Artist(al.artist);
			JObject o = J.O(NS_MEDIA + "Album");
			Item(o, al.uid, null, "album", null);
			o["album"] = al.name;
			o["name"] = al.name;
			o["albumUID"] = al.uid;
			o["artist"] = a?.name;
			o["artistUID"] = a?.uid;
			o["albumArtist"] = a?.name;
			o["coverUrl"] = "covers/" + al.uid + ".jpg";
			o["year"] = al.year;
			return o;
		}

		public JObject Track(CatTrack t, string type = NS_MEDIA + "Track", bool moreAvailable = false)
		{
			CatArtist a = cat.Artist(t.artist);
			CatAlbum al = cat.Album(t.album);
			JObject o = J.O(type);
			Item(o, t.uid, null, "track", null);
			o["track"] = t.title;
			o["title"] = t.title;
			o["trackUID"] = t.uid;
			o["artist"] = a?.name;
			o["artistUID"] = a?.uid;
			o["album"] = al?.name;
			o["albumUID"] = al?.uid;
			o["coverURL"] = "covers/" + t.album + ".jpg";
			o["duration"] = t.duration;
			o["trackNr"] = t.nr;
			o["year"] = t.year;
			o["importance"] = t.importance;
			o["moreAvailable"] = moreAvailable;
			o["wasExpanded"] = false;
			if (al != null) o["groupID"] = cat.Id(al.uid);
			return o;
		}

		public JObject Compilation(CatCompilation c)
		{
			JObject o = J.O(NS_MEDIA + "Compilation");
			Item(o, c.uid, null, "compilation", null);
			o["compilation"] = c.name;
			o["compilationUID"] = c.uid;
			o["coverUrl"] = "covers/" + c.uid + ".jpg";
			o["year"] = c.year;
			o["importance"] = c.chart ? 0.9 : 0.5;
			return o;
		}

		public JObject Genre(CatGenre g)
		{
			JObject o = J.O(NS_MEDIA + "Genre");
			Item(o, g.uid, null, "genre", null);
			o["genre"] = g.name;
			o["genreUID"] = g.uid;
			o["superGenre"] = null;
			o["isSuperGenre"] = true;
			o["coverUrl"] = "genres/" + g.uid + ".jpg";
			return o;
		}

		public JObject Favlist(CatFavlist f)
		{
			JObject o = J.O("jData.favorites.Favlist");
			Item(o, f.uid, "/broadcast/radio/favlist/" + f.uid, "favlist", "radio");
			o["favlistUID"] = f.uid;
			o["name"] = f.name;
			o["colorIndex"] = f.color;
			o["isActive"] = f.active;
			o["countFavorites"] = f.stations.Count + f.artists.Count;
			return o;
		}

		#endregion

		#region podcast and tv

		public JObject Podcast(CatPodcast p)
		{
			return J.O(NS_PODCAST + "Podcast", "podcastUID", p.uid, "podcastName", p.name, "author", p.author,
				"logo", "podcasts/" + p.uid + ".png", "episodeCount", p.episodes.Count, "av", p.av);
		}

		public JObject PodcastEpisode(CatEpisode e)
		{
			return J.O(NS_PODCAST + "PodcastEpisode", "episodeUID", e.uid, "episodeName", e.name,
				"episodeDescription", e.description, "displayPubDate", e.date, "url", e.url);
		}

		public JObject PodcastListItem(CatPodcast p)
		{
			JObject o = J.O(NS_PODCAST + "PodcastListItem");
			Item(o, p.uid, "/broadcast/podcast/podcast/" + p.uid, "podcast", "podcast");
			o["podcast"] = Podcast(p);
			o["latestEpisode"] = J.Tok(p.episodes.Count > 0 ? PodcastEpisode(p.episodes[0]) : null);
			return o;
		}

		public JObject PodcastEpisodeItem(CatPodcast p, CatEpisode e)
		{
			JObject o = J.O(NS_PODCAST + "EpisodeDetailListItem");
			Item(o, e.uid, null, "episode", "podcast");
			o["podcast"] = Podcast(p);
			o["episode"] = PodcastEpisode(e);
			return o;
		}

		public JObject TvProgram(CatProgram p)
		{
			return J.O(NS_TV + "Program", "programUID", p.uid, "programName", p.name,
				"channelName", cat.Channel(p.channel)?.name, "episodeCount", p.episodes.Count);
		}

		public JObject TvEpisode(CatEpisode e)
		{
			DateTime d;
			string displayDate = DateTime.TryParse(e.date, out d) ? d.ToString("ddd dd.MM.", System.Globalization.CultureInfo.InvariantCulture) : e.date;
			return J.O(NS_TV + "ProgramEpisode", "programEpisodeUID", e.uid, "episodeName", e.name, "time", e.time,
				"displayDate", displayDate, "durationMins", e.duration, "thumbnailUrl", "tv/" + e.uid + ".jpg", "description", e.description);
		}

		public JObject TvProgramItem(CatProgram p)
		{
			JObject o = J.O(NS_TV + "ProgramListItem");
			Item(o, p.uid, "/broadcast/tvtab/program/" + p.uid, "program", "tv");
			o["program"] = TvProgram(p);
			o["latestEpisode"] = J.Tok(p.episodes.Count > 0 ? TvEpisode(p.episodes[0]) : null);
			return o;
		}

		public JObject TvEpisodeItem(CatProgram p, CatEpisode e, string type = "EpisodeListItem")
		{
			JObject o = J.O(NS_TV + type);
			Item(o, e.uid, "/broadcast/tvtab/episode/" + e.uid, "episode", "tv");
			o["program"] = TvProgram(p);
			o["episode"] = TvEpisode(e);
			return o;
		}

		#endregion
	}
}
