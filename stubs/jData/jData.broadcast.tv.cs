// Replaces the server's data model library (jData.broadcast.tv): TV countries, genres, days, channels,
// programmes, episodes, their list items and the TV views of the Tormera server.
using System;
using System.Collections.Generic;

namespace jData.broadcast.tv
{
	/// <summary>A country whose TV programmes the server lists.</summary>
	public class TvCountry : Label
	{
		/// <summary>Country code, e.g. "DE"; may be empty, then taken from countryUID ("/country/DE").</summary>
		public string country;
		public string countryUID;
		public string name;
		public string flag;
		/// <summary>True when the server has rich content (images, descriptions) for the country.</summary>
		public bool richcontent;
	}

	/// <summary>A TV genre entry (same shape as a label, but its own type in the JSON).</summary>
	public class Genre : ListItem
	{
		public string text;
		public int count;
		public string logo;
		public int h;
		public int w;
	}

	public class Subgenre : Genre
	{
	}

	/// <summary>A day entry, YYYYMMDD, today back to six days ago.</summary>
	public class Date : ListItem
	{
		public string text;
		public int count;
	}

	/// <summary>A channel, e.g. ZDF or ARD.</summary>
	public class Channel : ListItem
	{
		public string text;
		public int count;
		public string logo;
		public int h;
		public int w;
	}

	/// <summary>A TV programme (series or show) of a channel.</summary>
	public class Program
	{
		public string programUID;
		public string programName;
		public string channelName;
		public int episodeCount;
	}

	/// <summary>One broadcast episode of a programme.</summary>
	public class ProgramEpisode
	{
		public string programEpisodeUID;
		public string episodeName;
		/// <summary>Broadcast time, e.g. "20:15"; may be empty.</summary>
		public string time;
		/// <summary>Date as shown, e.g. "Mo 14.12.".</summary>
		public string displayDate;
		public int durationMins;
		public string thumbnailUrl;
		public string description;
	}

	/// <summary>A programme entry with its latest episode.</summary>
	public class ProgramListItem : CommonDataListItem
	{
		public Program program;
		public ProgramEpisode latestEpisode;
	}

	/// <summary>An episode entry with its programme.</summary>
	public class EpisodeListItem : CommonDataListItem
	{
		public Program program;
		public ProgramEpisode episode;
	}

	/// <summary>An episode entry with details.</summary>
	public class EpisodeDetailListItem : EpisodeListItem
	{
	}

	/// <summary>One programme's page.</summary>
	public class SingleProgramView : jData.broadcast.ListView
	{
		public new ProgramListItem data;
	}

	/// <summary>One episode's page.</summary>
	public class SingleEpisodeView : jData.broadcast.ListView
	{
		public new EpisodeListItem data;
	}

	/// <summary>The episodes of one programme.</summary>
	public class EpisodeListView : jData.broadcast.ListView
	{
	}

	/// <summary>The TV browse view.</summary>
	public class BrowseListView : jData.broadcast.BrowseListView
	{
	}
}
