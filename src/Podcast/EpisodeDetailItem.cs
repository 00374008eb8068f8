using jData.broadcast.podcast;
using SolneTor;
using IxroVex;

namespace Podcast
{
	/// <summary>
	/// Podcast episode shown in a detail list, carrying the podcast's author and uid for display
	/// and playback.
	/// </summary>
	public class EpisodeDetailItem : IxroVex.PodcastGUIItemBase  
	{
		private string podcastAuthor = string.Empty;
		private string podcastUID = string.Empty;


		public string Title { get; protected set; }

		public string Description { get; protected set; }

		/// <summary>
		/// Title and description are copied here, before updateGUIItemData runs.
		/// </summary>
		public EpisodeDetailItem(EpisodeDetailListItem listItem, jData.broadcast.podcast.Podcast podcast, PodcastItemLocation location) : base(listItem.episode.episodeUID, location)
		{
			this.Title = listItem.episode.episodeName;
			this.Description = listItem.episode.episodeDescription;
			podcastAuthor = podcast.author;
			podcastUID = podcast.podcastUID;
			this.NavigationUrl = listItem.navigationURL;
			updateGUIItemData(podcast, listItem.episode, listItem);
		}

		/// <summary>
		/// The display data is built once and cached; episode texts, author, publish date and
		/// podcast type stay as they were on first call. Playing state, path and navigation url are
		/// refreshed on every call.
		/// </summary>
		public override ItemDisplayData getDisplayItem()
		{
			if (livingItemDisplayData == null)
			{
				// EpisodeUID fills both the first and third arguments.
				livingItemDisplayData = new Podcast_LivingItemDisplayData(this.EpisodeUID, this.podcastUID, this.EpisodeUID, this.OriginResource, this.BasePath, this.NavigationUrl);
				livingItemDisplayData.Artist = this.PodcastAuthor;
				livingItemDisplayData.Title = this.episode.episodeName;
				livingItemDisplayData.PlayerDisplayName = this.episode.episodeName;
				livingItemDisplayData.Headline = this.episode.episodeName;
				livingItemDisplayData.Lyrics = this.episode.episodeDescription;
				livingItemDisplayData.PodcastEpisodePublishDate = this.episode.displayPubDate;
				// Recorded only if the episode was recorded at least once; otherwise it counts as
				// streamed.
				if (this.WasRecordedOnce)
				{
					livingItemDisplayData.PodcastType = ItemDisplayData.ePodcastType.recorded;
				}
				else
				{
					livingItemDisplayData.PodcastType = ItemDisplayData.ePodcastType.streamed;
				}
				// Ties the cached display data back to this item.
				livingItemDisplayData.setAttachedTabPlayingItem(this);
			}
			livingItemDisplayData.IsPlaying = this.IsPlaying;
			livingItemDisplayData.Path = this.BasePath;
			livingItemDisplayData.LivingItemNavigationUrl = this.NavigationUrl;
			return livingItemDisplayData;
		}
	}
}
