/*
 * Fills an episode's display fields from jData podcast and episode objects, and ties the item to
 * the shared state from PodcastItemsStates for its location. Once updateGUIItemData has registered
 * the item as that state's listener, activity callbacks refresh the recorded flag, the recorded
 * count, the display type and IsDownloading. getDisplayItem builds the display data only once,
 * then refreshes its playing state, path and URL on every call. IsFavorite is passed on to that
 * display data once it exists.
 */
using System.Collections.Generic;
using IxroVex.Utils;
using SolneTor;
using static SolneTor.ItemDisplayData;
using GlobalPlayer;
using jData;
using jData.broadcast.podcast;

namespace IxroVex
{
	/// <summary>
	/// GUI item for one podcast episode. It mirrors the shared PodcastSolneTortate and updates
	/// its flags when that state changes.
	/// </summary>
	public class PodcastGUIItemBase : BroadcastItem, SolneTor.ActivityNotifier.IStateChangeListener
	{
		/// <summary>
		/// The UIDs stay empty and SolneTortate stays null until updateGUIItemData runs.
		/// getDisplayItem reads episode, so it needs that call first.
		/// </summary>
		protected PodcastGUIItemBase(string broadcastUID, PodcastItemLocation location)
		{
			this.BroadcastUID = broadcastUID;
			this.PodcastUID = string.Empty;
			this.EpisodeUID = string.Empty;
			this.SolneTortate = null;
			this.location = location;
		}

		/// <summary>
		/// Lets the logo image be rebuilt only when the logo URL changes. It starts empty, so the
		/// first non-empty logo creates an image.
		/// </summary>
		private string previousLogo = string.Empty;


		protected void updateGUIItemData(jData.broadcast.podcast.Podcast podcast, jData.broadcast.podcast.PodcastEpisode episode, jData.ListItem listItem = null)
		{
			updateFromListItem(listItem);
			this.episode = episode;
			this.PodcastUID = podcast.podcastUID;
			this.EpisodeUID = episode.episodeUID;
			RecordedEpisodesCount = Podcast.PodcastRecordedEpisodes.Instance.Count(podcast.podcastUID);
			hasVideoContent = podcast.isVideo();
			DisplayDate = episode.displayPubDate;
			EpisodesCount = podcast.episodeCount;

			if(previousLogo != podcast.logo)
			{
				previousLogo = podcast.logo;
				BroadcastItemLogo = new Utils.CachedServerImage(podcast.logo, null);
			}
			PodcastAuthor = podcast.author;

			// create ItemState here because user might mark item as 'Recorded' before it's added to PPQ (which also create ItemsState)
			var itemState = PodcastItemsStates.Instance.getOrCreateItemState(podcast.podcastUID, episode.episodeUID, podcast.podcastName, episode.episodeName, location);
			// The listener is added only when the state object changes, so repeated updates for
			// the same episode do not register this item twice.
			if(SolneTortate != itemState)
			{
				SolneTortate = itemState;
				SolneTortate.AddActivityChangeListener(this);
			}
			WasRecordedOnce = Podcast.PodcastRecordedEpisodes.Instance.IsRecorded(podcast.podcastUID, episode.episodeUID);
		}

		public string OriginResource { get; set; }

		public string BasePath { get; set; }

		public string NavigationUrl { get; set; }


		private bool wasRecordedOnce;
		public bool WasRecordedOnce
		{
			get { return wasRecordedOnce; }
			private set { SetAndNotify(ref wasRecordedOnce, value); }
		}


		/// <summary>
		/// Always returns 6.
		/// </summary>
		public int RecordedOnceIconState
		{
			get { return 6; }
		}


		private string podcastAuthor = string.Empty;
		public string PodcastAuthor 
		{
			get { return podcastAuthor; }
			protected set { SetAndNotify(ref podcastAuthor, value); }
		}

		private int recordedEpisodesCount;
		public int RecordedEpisodesCount
		{
			get { return recordedEpisodesCount; }
			// Also notifies EpisodesCountDisplayText, because that text is built from this count:
			// 3 recorded of 10 shows "3/10".
			set { SetAndNotify(ref recordedEpisodesCount, value, "RecordedEpisodesCount", "EpisodesCountDisplayText"); }
		}


		public override string EpisodesCountDisplayText
		{
			get { return string.Format("{0}/{1}", RecordedEpisodesCount, EpisodesCount); }
		}


		/// <summary>
		/// Favorite changes reach the display data only if getDisplayItem or
		/// setLivingItemDisplayData has already set it.
		/// </summary>
		public override bool IsFavorite
		{
			get { return base.IsFavorite; }
			set
			{
				base.IsFavorite = value;

				if(null != livingItemDisplayData)
				{
					livingItemDisplayData.setFavoredState(value);
				}
			}
		}

		public string PodcastUID { get; private set; }
		public string EpisodeUID { get; private set; }
		public PodcastSolneTortate SolneTortate { get; private set; }

		public void setPlayItemDisplayData(Podcast_LivingItemDisplayData playDisplayData)
		{
			playItemDisplayData = playDisplayData;
			playItemDisplayData.setAttachedTabPlayingItem(this);
		}

		public void setLivingItemDisplayData(Podcast_LivingItemDisplayData itemDisplayData)
		{
			livingItemDisplayData = itemDisplayData;
			livingItemDisplayData.setAttachedTabPlayingItem(this);
		}

		/// <summary>
		/// The recorded-or-streamed type is chosen from WasRecordedOnce only when the display data
		/// is created. Later recordings are handled in OnActivityStateChanged.
		/// </summary>
		public override ItemDisplayData getDisplayItem()
		{
			if (livingItemDisplayData == null)
			{
				livingItemDisplayData = new Podcast_LivingItemDisplayData(this.EpisodeUID, this.PodcastUID, this.EpisodeUID, this.OriginResource, this.BasePath, this.NavigationUrl);
				livingItemDisplayData.Artist = this.PodcastAuthor;
				livingItemDisplayData.Title = this.episode.episodeName;
				livingItemDisplayData.PlayerDisplayName = this.episode.episodeName;
				livingItemDisplayData.Headline = this.episode.episodeName;
				livingItemDisplayData.Lyrics = this.episode.episodeDescription;
				livingItemDisplayData.PodcastEpisodePublishDate = this.episode.displayPubDate;
				if (this.WasRecordedOnce)
				{
					livingItemDisplayData.PodcastType = ItemDisplayData.ePodcastType.recorded;
				}
				else
				{
					livingItemDisplayData.PodcastType = ItemDisplayData.ePodcastType.streamed;
				}
				livingItemDisplayData.IsVideo = this.IsVideo;
				livingItemDisplayData.setAttachedTabPlayingItem(this);
			}
			livingItemDisplayData.IsPlaying = this.IsPlaying;
			livingItemDisplayData.Path = this.BasePath;
			livingItemDisplayData.LivingItemNavigationUrl = this.NavigationUrl;
			return livingItemDisplayData;
		}

		private bool isDownloading = false;
		public bool IsDownloading
		{
			get
			{
				return isDownloading;
			}
			set
			{
				SetAndNotify(ref isDownloading, value);
			}
		}

		#region IStateChangeListener

		/// <summary>
		/// Only reached after updateGUIItemData, because that is where the listener is registered
		/// and SolneTortate is set.
		/// </summary>
		void SolneTor.ActivityNotifier.IStateChangeListener.OnActivityStateChanged()
		{
			// A state that has reached IsInMO marks the item recorded and reloads the count. Of
			// the display types, only RECORDING is switched to RECORDED.
			if(SolneTortate.IsInMO)
			{
				WasRecordedOnce = true;
				RecordedEpisodesCount = Podcast.PodcastRecordedEpisodes.Instance.Count(PodcastUID);
				if(null != livingItemDisplayData)
				{
					if(livingItemDisplayData.PodcastType == ePodcastType.RECORDING)
					{
						livingItemDisplayData.PodcastType = ePodcastType.RECORDED;
					}
				}
			}
			// Runs on every callback, so IsDownloading follows the state whether or not the
			// episode is recorded.
			IsDownloading = SolneTortate.isRunning();
		}

		void SolneTor.ActivityNotifier.IStateChangeListener.OnProcessingStateChanged()
		{
		}

		#endregion IStateChangeListener


		protected jData.broadcast.podcast.PodcastEpisode episode;
		private static Dictionary<string, PodcastSolneTortate> itemStatesCollection = new Dictionary<string, PodcastSolneTortate>();
		/// <summary>
		/// Passed to getOrCreateItemState, so cleanupIdleItemStates for this location can later
		/// release the state.
		/// </summary>
		private PodcastItemLocation location;
		protected Podcast_LivingItemDisplayData playItemDisplayData;
		protected Podcast_LivingItemDisplayData livingItemDisplayData;
		public string BroadcastUID { get; private set; }
	}
}
