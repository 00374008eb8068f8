// Replaces the server's data model library (jData.media): the music catalogue objects of the Tormera
// server (artists, albums, tracks, compilations, genres, result sets, search proposals, search results,
// track tags, templist items).
using System;
using System.Collections.Generic;
using System.Linq;

namespace jData.media
{
	public class Artist : CommonDataListItem
	{
		public string artist;
		public string artistUID;
		public string coverUrl;
		/// <summary>Relevance of the artist for the request (0..1).</summary>
		public double weight;
		/// <summary>Relevance as a hit (0..1).</summary>
		public double importance;
		/// <summary>True when the server has more results in this artist's group than it sent.</summary>
		public bool moreAvailable;
	}

	public class Album : CommonDataListItem
	{
		public string album;
		public string name;
		public string albumUID;
		public string artist;
		public string artistUID;
		public string albumArtist;
		public string coverUrl;
		public string year;
		public double importance;
	}

	public class Compilation : CommonDataListItem
	{
		public string compilation;
		public string compilationUID;
		public string coverUrl;
		public string year;
		public double importance;
	}

	public class Track : CommonDataListItem
	{
		public string track;
		public string title;
		public string trackUID;
		public string artist;
		public string artistUID;
		public string album;
		public string albumUID;
		public string coverURL;
		/// <summary>Length in seconds.</summary>
		public int duration;
		public string trackNr;
		public int year;
		/// <summary>Hit relevance (0..1).</summary>
		public double importance;
		public bool moreAvailable;
		public bool wasExpanded;
	}

	public class Genre : CommonDataListItem
	{
		public string genre;
		public string genreUID;
		public string superGenre;
		public bool isSuperGenre;
		public string coverUrl;
	}

	/// <summary>Artist and title as tags of a track.</summary>
	public class TrackTags
	{
		public string artist;
		public string title;
	}

	/// <summary>How often one genre occurs for an artist.</summary>
	public class GenreCount
	{
		public string genre;
		public int count;

		public GenreCount()
		{
		}

		public GenreCount(string genre, int count)
		{
			this.genre = genre;
			this.count = count;
		}
	}

	/// <summary>An artist of the user's collection with its genres and how often each occurs.</summary>
	public class ArtistGenreCount
	{
		public string artist;
		/// <summary>Number of the artist's files in the own collection.</summary>
		public int countFilesInOwnColl;
		public List<GenreCount> genreCountList = new List<GenreCount>();
	}

	/// <summary>Where a search plugin found a result, so that it can be fetched again.</summary>
	public class ResolvingInformation
	{
		public string urlOfSourcePage;
	}

	/// <summary>One track of a temporary list (templist), as shown and sent to the server.</summary>
	public class TemplistItem : ListItem
	{
		public string conceptUID;
		public string artist;
		public string title;
		/// <summary>Length as text, "hh:mm:ss".</summary>
		public string duration;
		public bool isVideo;
		public string source;
		public ResolvingInformation resolvingInformation;
	}

	/// <summary>A track asked for by artist and title.</summary>
	public class MediaAPITrackQuery
	{
		public string artist;
		public string title;
	}

	/// <summary>One artist/title pair of a batch lookup with the catalogue track found for it.</summary>
	public class TrackQueryResult
	{
		public string artist;
		public string title;
		public Track track;
	}

	/// <summary>The answer to a batch lookup of catalogue tracks by artist and title (one entry per pair found).</summary>
	public class TrackQueryResultSet
	{
		public List<TrackQueryResult> data;
	}

	/// <summary>One result of a search plugin for a track group.</summary>
	public class TrackSearchResult : CommonDataListItem
	{
		public string title;
		public string artist;
		/// <summary>"audio" or "video".</summary>
		public string av;
		/// <summary>Length in seconds, when known.</summary>
		public int? duration;
		/// <summary>0..100</summary>
		public int? rating;
		/// <summary>0..5</summary>
		public int? starRating;
		/// <summary>Name of the search plugin that found it.</summary>
		public string source;
		public ResolvingInformation resolvingInformation;
	}

	/// <summary>The answer to a track search: groups (tracks/artists), their results, albums, accumulation state.</summary>
	public class TrackSearchResults
	{
		public string resource;
		public int revision;
		public List<ListItem> groups;
		public List<ListItem> searchresults;
		public List<ListItem> albums;
		public List<ListItem> tracks;
		public jData.events.Entity.TrackSearchResultsAccumulationInformationEntityItem accumulationInformation;

		/// <summary>Replaces missing lists by empty ones, so callers can count and enumerate them.</summary>
		public void FixNullProperties()
		{
			if (groups == null) groups = new List<ListItem>();
			if (searchresults == null) searchresults = new List<ListItem>();
			if (albums == null) albums = new List<ListItem>();
			if (tracks == null) tracks = new List<ListItem>();
		}
	}

	/// <summary>A track of the user's own collection.</summary>
	public class LocalTrack : ListItem
	{
		public string artist;
		public string title;
		public string path;
		/// <summary>Length in seconds.</summary>
		public int duration;
		public bool reviewed;
		public bool IsVideo;
	}

	public class TopHitsAlbum : Album
	{
	}

	public class ArtistResultSet
	{
		public List<Artist> data;
	}

	public class AlbumResultSet
	{
		public List<Album> data;
	}

	public class TrackResultSet
	{
		public List<Track> data;
	}

	public class CompilationResultSet
	{
		public List<Compilation> data;
	}

	public class GenreResultSet
	{
		public List<Genre> data;
	}

	public class SearchProposalResults
	{
		public List<Artist> artists = new List<Artist>();
		public List<Compilation> compilations = new List<Compilation>();
		public List<Track> tracks = new List<Track>();
		public List<Track> tracksForAnyArtist = new List<Track>();
		public List<Album> albums = new List<Album>();
		public List<jData.broadcast.radio.StreamListItem> stations = new List<jData.broadcast.radio.StreamListItem>();
		public List<Genre> genres = new List<Genre>();
		/// <summary>Styles to choose from; the user's matching favourite lists are added to them.</summary>
		public List<jData.favorites.Favlist> styles = new List<jData.favorites.Favlist>();
		/// <summary>True when the typed text matches the "my music" entry.</summary>
		public bool hasMyMusic;
		/// <summary>True when the typed text matches the "top charts" entry.</summary>
		public bool hasTopCharts;
		/// <summary>itemID of the item whose name completes the typed text; -1 for none.</summary>
		public int autocompleteItem = -1;
		public string autocompleteSuffix;
	}
}
