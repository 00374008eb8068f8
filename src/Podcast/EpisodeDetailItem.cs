/*
 * Builds a podcast GUI item for one episode. The base gets the episode uid and location, while
 * title, description, podcast author and uid, and the navigation URL are copied before
 * updateGUIItemData runs with the podcast, episode and list entry.
 */
using jData.broadcast.podcast;
using SolneTor;
using IxroVex;

namespace Podcast
{
	public class EpisodeDetailItem : IxroVex.PodcastGUIItemBase  
	{
		private string podcastAuthor = string.Empty;
		private string podcastUID = string.Empty;


		public string Title { get; protected set; }

		public string Description { get; protected set; }

		public EpisodeDetailItem(EpisodeDetailListItem listItem, jData.broadcast.podcast.Podcast podcast, PodcastItemLocation location) : base(listItem.episode.episodeUID, location)
		{
			this.Title = listItem.episode.episodeName;
			this.Description = listItem.episode.episodeDescription;
			podcastAuthor = podcast.author;
			podcastUID = podcast.podcastUID;
			this.NavigationUrl = listItem.navigationURL;
			updateGUIItemData(podcast, listItem.episode, listItem);
		}
	}
}
