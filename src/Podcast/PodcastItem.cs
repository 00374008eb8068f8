using jData.broadcast.podcast;
using IxroVex;

namespace Podcast
{
	/// <summary>
	/// A podcast shown with its latest episode (in a radio station's page or the podcast list).
	/// Playing it plays that episode.
	/// </summary>
	public class PodcastItem : IxroVex.PodcastGUIItemBase
	{
		private jData.broadcast.podcast.Podcast podcast;

		public PodcastItem(PodcastListItem listItem, bool isSubscribed, string podcastUID, PodcastItemLocation location)
			: base(podcastUID, location)
		{
			IsSubscribed = isSubscribed;
			NavigationUrl = listItem != null ? listItem.navigationURL : string.Empty;
		}

		public string PodcastName
		{
			get { return podcast != null ? podcast.podcastName : string.Empty; }
		}

		/// <summary>
		/// Takes over the podcast and its (latest) episode from a server answer.
		/// </summary>
		public void updateFromServer(jData.broadcast.podcast.Podcast podcast, PodcastEpisode latestEpisode, jData.ListItem listItem)
		{
			this.podcast = podcast;
			updateGUIItemData(podcast, latestEpisode, listItem);
			Notify("PodcastName");
		}
	}
}
