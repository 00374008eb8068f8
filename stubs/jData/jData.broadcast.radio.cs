// Replaces the server's data model library (jData.broadcast.radio): radio stations (streams), their list
// items, now-playing tags, history, counts and the radio views of the Tormera server.
using System;
using System.Collections.Generic;

namespace jData.broadcast.radio
{
	/// <summary>The part of a stream the recorder needs.</summary>
	public class StreamBase
	{
		public string streamUID;
		public string name;
		/// <summary>kbit/s</summary>
		public int bitrate;
		/// <summary>Stream type number (the client's eRadioStreamType).</summary>
		public int streamType;
	}

	/// <summary>A radio station's stream with its display data.</summary>
	public class Stream : StreamBase
	{
		public string stationUID;
		public string logo;
		public string logoDominantColor;
		public string flag;
		public string country;
		public string web;
		/// <summary>e.g. "MP3 128k".</summary>
		public string streamDisplayType;
		public List<string> genreNames;
		public int ranking;
		/// <summary>Cut quality class of the station (0 unknown ... 3 best).</summary>
		public int cutQuality;
		/// <summary>1: the station is known to give perfect cuts.</summary>
		public int perfectCuts;
		/// <summary>1: the station also broadcasts on air.</summary>
		public int isSimulcast;
		/// <summary>1: the user banned the station.</summary>
		public int isBlacklisted;
		public bool hasPrerollAds;
		/// <summary>Name of the client's FavoriteType, or empty.</summary>
		public string favoriteType;
		/// <summary>UIDs of the user's favourite lists that hold the station.</summary>
		public List<string> favoriteLists;
	}

	/// <summary>Artist and title now playing on a stream.</summary>
	public class TrackTagsPlayingOnStream
	{
		public string artist;
		public string artistUID;
		public string title;
		public string coverURL;
		/// <summary>Seconds since the track began.</summary>
		public int age;
		/// <summary>True when age was measured, not estimated.</summary>
		public bool preciseAge;
	}

	/// <summary>A station entry of a radio list.</summary>
	public class StreamListItem : CommonDataListItem
	{
		public Stream stream;
		public TrackTagsPlayingOnStream currentlyPlaying;
		public string canonicalWebURL;
	}

	/// <summary>A station entry that is not a link (e.g. in proposals).</summary>
	public class StreamListItemNonNav : StreamListItem
	{
	}

	/// <summary>Streams resolved for recording jobs.</summary>
	public class StreamsList
	{
		public List<Stream> streams;
	}

	/// <summary>Number of stations: all, and those that pass the filters.</summary>
	public class StreamCount
	{
		public int total_count;
		public int filtered_count;
	}

	/// <summary>A track that was played on a station.</summary>
	public class TrackHistoryListItem : ListItem
	{
		public jData.media.Track track;
		/// <summary>UTC, "yyyy-MM-dd HH:mm:ss.fffZ".</summary>
		public string time;
		public string trackOccurrenceUID;
	}

	/// <summary>A plain list of radio items.</summary>
	public class SimpleListView : jData.broadcast.ListView
	{
	}

	/// <summary>One station, as an entity.</summary>
	public class SingleStationEntity : jData.ListView
	{
		public bool isBackEnabled;
		public new StreamListItem data;
	}

	/// <summary>One station's page.</summary>
	public class SingleStationView : jData.broadcast.ListView
	{
		public StreamListItem stationDetails;
		public int allStationsCount;
		public int filteredStationsCount;
		public string query;
		public bool isDeleteFavListEnabled;
		public string activeFavList;
		public string favListName;
	}

	/// <summary>The radio browse view: stations with left side navigation, counts, filters.</summary>
	public class BrowseListView : jData.broadcast.BrowseListView
	{
		public long allStationsCount;
		public long filteredStationsCount;
		public string massrippingTitle;
		public string massrippingNavigationURL;
		public bool suitableForMassripping;
		public string recordingStationsNavigationURL;
		public List<ListItem> leftSideOwnItems;
		public List<string> leftSideOwnSelectedItems;
		public string Genre;
		public string activeFavList;
		public string favListName;
		public bool isDeleteFavListEnabled;
		public List<filter.Filter> filters;
	}

	public class HomeListView : BrowseListView
	{
	}

	/// <summary>One favourite list of stations; can carry the artists the list is about.</summary>
	public class FavoriteListView : BrowseListView
	{
		public List<jData.broadcast.Artist> artists;
	}

	/// <summary>The manager of all favourite lists.</summary>
	public class FavoritesListView : BrowseListView
	{
	}

	public class SearchListView : BrowseListView
	{
	}

	public class RecordingListView : BrowseListView
	{
	}

	public class WishListView : BrowseListView
	{
	}

	public class BlackListView : BrowseListView
	{
	}
}

namespace jData.broadcast.radio.filter
{
	/// <summary>A filter the server applies on a radio view (name and its values).</summary>
	public class Filter
	{
		public string name;
		public List<string> values;
	}
}
