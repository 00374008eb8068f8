// Replaces the server's data model library (jData.broadcast.podcast): podcasts, their episodes, list
// items, views and the episodes to download for subscriptions.
using System;
using System.Collections.Generic;

namespace jData.broadcast.podcast
{
	public class Podcast
	{
		public string podcastUID;
		public string podcastName;
		public string author;
		public string logo;
		public int episodeCount;
		/// <summary>"audio" or "video".</summary>
		public string av;

		/// <summary>True for a video podcast.</summary>
		public bool isVideo()
		{
			return string.Equals(av, "video", StringComparison.OrdinalIgnoreCase);
		}
	}

	public class PodcastEpisode
	{
		public string episodeUID;
		public string episodeName;
		public string episodeDescription;
		/// <summary>Publication date as shown.</summary>
		public string displayPubDate;
		/// <summary>Address of the episode's media file.</summary>
		public string url;
	}

	/// <summary>A podcast entry with its latest episode.</summary>
	public class PodcastListItem : CommonDataListItem
	{
		public Podcast podcast;
		public PodcastEpisode latestEpisode;
	}

	/// <summary>An episode entry with its podcast.</summary>
	public class EpisodeDetailListItem : CommonDataListItem
	{
		public Podcast podcast;
		public PodcastEpisode episode;
	}

	/// <summary>The episodes of one podcast.</summary>
	public class EpisodeListView : jData.broadcast.ListView
	{
	}

	/// <summary>A new episode of a subscribed podcast, to be downloaded.</summary>
	public class EpisodeDownload
	{
		public string podcastUID;
		public string podcastName;
		public string episodeUID;
		public string episodeName;
	}
}
