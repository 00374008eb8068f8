using jData.broadcast.podcast;
using SolneTor;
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

		/// <summary>
		/// The display data of the latest episode; built once, play state and paths refreshed on
		/// every call.
		/// </summary>
		public override ItemDisplayData getDisplayItem()
		{
			if (episode == null)
				return null;
			if (livingItemDisplayData == null)
			{
				livingItemDisplayData = new Podcast_LivingItemDisplayData(this.EpisodeUID, this.PodcastUID, this.EpisodeUID, this.OriginResource, this.BasePath, this.NavigationUrl);
				livingItemDisplayData.Artist = this.PodcastAuthor;
				livingItemDisplayData.Album = this.PodcastName;
				livingItemDisplayData.Title = episode.episodeName;
				livingItemDisplayData.PlayerDisplayName = episode.episodeName;
				livingItemDisplayData.Headline = episode.episodeName;
				livingItemDisplayData.Lyrics = episode.episodeDescription;
				livingItemDisplayData.PodcastEpisodePublishDate = episode.displayPubDate;
				livingItemDisplayData.PodcastType = this.WasRecordedOnce ? ItemDisplayData.ePodcastType.recorded : ItemDisplayData.ePodcastType.streamed;
				livingItemDisplayData.IsVideo = this.IsVideo;
				livingItemDisplayData.setAttachedTabPlayingItem(this);
			}
			livingItemDisplayData.IsPlaying = this.IsPlaying;
			livingItemDisplayData.Path = this.BasePath;
			livingItemDisplayData.LivingItemNavigationUrl = this.NavigationUrl;
			return livingItemDisplayData;
		}
	}
}
