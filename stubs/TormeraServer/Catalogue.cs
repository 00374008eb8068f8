// Part of the Tormera server stand-in (see Program.cs): the catalogue data file (catalogue.json) it answers from.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace TormeraServer
{
	public class CatGenre { public string uid; public string name; }
	public class CatCountry { public string uid; public string name; public string flag; }

	public class CatStation
	{
		public string uid;
		public string stream;
		public string name;
		public List<string> genres = new List<string>();
		public string country;
		public int bitrate;
		public string format;
		public int ranking;
		public int cutQuality;
		public List<string> nowPlaying = new List<string>();
		/// <summary>A station added by hand: its stream address, and the session that added it (it lists it alone).</summary>
		public string url, owner;
	}

	public class CatArtist
	{
		public string uid;
		public string name;
		public string genre;
		public double weight;
		public List<string> similar = new List<string>();
		public string twitter;
		public string facebook;
	}

	public class CatAlbum { public string uid; public string name; public string artist; public string year; }

	public class CatTrack
	{
		public string uid;
		public string title;
		public string artist;
		public string album;
		public string nr;
		public int duration;
		public int year;
		public double importance;
	}

	public class CatCompilation
	{
		public string uid;
		public string name;
		public string year;
		public string genre;
		public bool chart;
		public List<string> tracks = new List<string>();
	}

	public class CatEpisode
	{
		public string uid;
		public string name;
		public string date;
		public string time;
		public int duration;
		public string description;
		public string url;
	}

	public class CatPodcast
	{
		public string uid;
		public string name;
		public string author;
		public string av;
		public string genre;
		public List<CatEpisode> episodes = new List<CatEpisode>();
	}

	/// <summary>The newest client version and the update state (eUpdateAvailableResults) an older client is told.</summary>
	public class CatUpdate { public string version; public int state; }

	public class CatChannel { public string uid; public string name; public string country; }

	public class CatProgram
	{
		public string uid;
		public string name;
		public string channel;
		public string genre;
		public List<CatEpisode> episodes = new List<CatEpisode>();
	}

	public class CatTv
	{
		public List<CatChannel> channels = new List<CatChannel>();
		public List<CatProgram> programs = new List<CatProgram>();
	}

	public class CatWish
	{
		public string kind;
		public string uid;
		/// <summary>Free wishes (no catalogue uid) name their artist and title.</summary>
		public string artist;
		public string title;

		/// <summary>The key of the wish inside its list (uid, or kind and names for a free wish).</summary>
		public string Key { get { return !string.IsNullOrEmpty(uid) ? uid : kind + ":" + artist + "-" + title; } }
	}

	public class CatWishlist
	{
		public string uid;
		public string name;
		public List<CatWish> wishes = new List<CatWish>();
		/// <summary>Tracks already found (recorded) for the list's wishes.</summary>
		public List<string> found = new List<string>();

		public CatWishlist Copy()
		{
			return new CatWishlist { uid = uid, name = name, wishes = wishes.Select(w => new CatWish { kind = w.kind, uid = w.uid, artist = w.artist, title = w.title }).ToList(), found = new List<string>(found) };
		}
	}

	public class CatFavlist
	{
		public string uid;
		public string name;
		public int color;
		public bool active;
		public List<string> stations = new List<string>();
		public List<string> artists = new List<string>();

		public CatFavlist Copy()
		{
			return new CatFavlist { uid = uid, name = name, color = color, active = active, stations = new List<string>(stations), artists = new List<string>(artists) };
		}
	}

	/// <summary>The whole catalogue, with lookups by uid and a stable itemID for every uid.</summary>
	public class Catalogue
	{
		public List<CatGenre> genres = new List<CatGenre>();
		public List<CatCountry> countries = new List<CatCountry>();
		public List<CatStation> stations = new List<CatStation>();
		public List<CatArtist> artists = new List<CatArtist>();
		public List<CatAlbum> albums = new List<CatAlbum>();
		public List<CatTrack> tracks = new List<CatTrack>();
		public List<CatCompilation> compilations = new List<CatCompilation>();
		public List<CatPodcast> podcasts = new List<CatPodcast>();
		public CatTv tv = new CatTv();
		public List<CatWishlist> wishlists = new List<CatWishlist>();
		public List<CatFavlist> favlists = new List<CatFavlist>();
		public CatUpdate update = new CatUpdate();
		/// <summary>The capture sites and methods (served as they are written, JSON for capture/sessions).</summary>
		public Newtonsoft.Json.Linq.JObject capture = new Newtonsoft.Json.Linq.JObject();

		[JsonIgnore] private readonly Dictionary<string, int> ids = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		[JsonIgnore] private readonly Dictionary<int, string> uids = new Dictionary<int, string>();

		public static Catalogue Load(string path)
		{
			Catalogue c = JsonConvert.DeserializeObject<Catalogue>(File.ReadAllText(path));
			c.assignIds();
			return c;
		}

		/// <summary>itemIDs are given in the file's order, so they are the same on every start.</summary>
		private void assignIds()
		{
			IEnumerable<string> all = genres.Select(g => g.uid)
				.Concat(countries.Select(c => c.uid))
				.Concat(stations.Select(s => s.uid))
				.Concat(artists.Select(a => a.uid))
				.Concat(albums.Select(a => a.uid))
				.Concat(tracks.Select(t => t.uid))
				.Concat(compilations.Select(c => c.uid))
				.Concat(podcasts.Select(p => p.uid))
				.Concat(podcasts.SelectMany(p => p.episodes).Select(e => e.uid))
				.Concat(tv.channels.Select(c => c.uid))
				.Concat(tv.programs.Select(p => p.uid))
				.Concat(tv.programs.SelectMany(p => p.episodes).Select(e => e.uid))
				.Concat(wishlists.Select(w => w.uid))
				.Concat(favlists.Select(f => f.uid));
			foreach (string uid in all)
			{
				Id(uid);
			}
		}

		/// <summary>The itemID of a uid; a uid not seen before (e.g. a new favourite list) gets the next free one.</summary>
		public int Id(string uid)
		{
			lock (ids)
			{
				int id;
				if (!ids.TryGetValue(uid ?? string.Empty, out id))
				{
					id = ids.Count + 1;
					ids[uid ?? string.Empty] = id;
					uids[id] = uid;
				}
				return id;
			}
		}

		/// <summary>The uid of an itemID, or the text itself when it is not a number (callers may send uids).</summary>
		public string Uid(string itemIdOrUid)
		{
			int id;
			if (int.TryParse(itemIdOrUid, out id))
			{
				lock (ids)
				{
					string uid;
					return uids.TryGetValue(id, out uid) ? uid : null;
				}
			}
			return itemIdOrUid;
		}

		public CatGenre Genre(string uid) { return genres.FirstOrDefault(g => Eq(g.uid, uid)); }
		public CatCountry Country(string uid) { return countries.FirstOrDefault(c => Eq(c.uid, uid)); }
		/// <summary>A station by its station uid or its stream uid.</summary>
		public CatStation Station(string uid) { return stations.FirstOrDefault(s => Eq(s.uid, uid) || Eq(s.stream, uid)); }
		public CatArtist Artist(string uid) { return artists.FirstOrDefault(a => Eq(a.uid, uid)); }
		public CatArtist ArtistByName(string name) { return artists.FirstOrDefault(a => Eq(a.name, name)); }
		public CatAlbum Album(string uid) { return albums.FirstOrDefault(a => Eq(a.uid, uid)); }
		public CatTrack Track(string uid) { return tracks.FirstOrDefault(t => Eq(t.uid, uid)); }
		public CatCompilation Compilation(string uid) { return compilations.FirstOrDefault(c => Eq(c.uid, uid)); }
		public CatPodcast Podcast(string uid) { return podcasts.FirstOrDefault(p => Eq(p.uid, uid)); }
		public CatChannel Channel(string uid) { return tv.channels.FirstOrDefault(c => Eq(c.uid, uid)); }
		public CatProgram Program(string uid) { return tv.programs.FirstOrDefault(p => Eq(p.uid, uid)); }

		public CatPodcast PodcastOfEpisode(string episodeUid) { return podcasts.FirstOrDefault(p => p.episodes.Any(e => Eq(e.uid, episodeUid))); }
		public CatProgram ProgramOfEpisode(string episodeUid) { return tv.programs.FirstOrDefault(p => p.episodes.Any(e => Eq(e.uid, episodeUid))); }

		public IEnumerable<CatTrack> TracksOfArtist(string artistUid) { return tracks.Where(t => Eq(t.artist, artistUid)); }
		public IEnumerable<CatTrack> TracksOfAlbum(string albumUid) { return tracks.Where(t => Eq(t.album, albumUid)); }
		public IEnumerable<CatTrack> TracksOfGenre(string genreUid)
		{
			return tracks.Where(t => string.IsNullOrEmpty(genreUid) || IsAll(genreUid) || Eq(Artist(t.artist)?.genre, genreUid));
		}
		/// <summary>Tracks a station plays (its now-playing rotation).</summary>
		public IEnumerable<CatTrack> TracksOfStation(CatStation s) { return s.nowPlaying.Select(Track).Where(t => t != null); }

		public static bool Eq(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }

		/// <summary>"genre_all", "all", empty ... stand for "no restriction".</summary>
		public static bool IsAll(string value)
		{
			return string.IsNullOrEmpty(value) || value.EndsWith("_all", StringComparison.OrdinalIgnoreCase) || Eq(value, "all");
		}

		/// <summary>Case-insensitive "contains" of the search text in any of the texts; an empty text matches all.</summary>
		public static bool Matches(string query, params string[] texts)
		{
			if (string.IsNullOrWhiteSpace(query))
			{
				return true;
			}
			string q = query.Trim();
			return texts.Any(t => t != null && t.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0);
		}
	}
}
