using System.Collections.Generic;
using System.Linq;
using IxroVex;
using ManagedInterfaces;

namespace Podcast
{
	/// <summary>
	/// Business logic of the podcast component: links the podcast rows shown anywhere to the
	/// displayed and played episode, and joins the automatic download of subscribed podcasts to
	/// the post-processing queue.
	/// </summary>
	public class PodcastBusinessLogic : ItemDisplaySetterInterface
	{
		private readonly PodcastDataModel dataModel = new PodcastDataModel();

		public PodcastBusinessLogic(ITormeraInterfaces tormeraInterfaces)
		{
			// New episodes of subscribed podcasts are queued for download in this queue.
			AllSubscribedPodcasts.Instance.postProcessing = tormeraInterfaces?.getPostProcessing();
		}

		/// <summary>
		/// The rows of the podcast view.
		/// </summary>
		public PodcastDataModel DataModel
		{
			get { return dataModel; }
		}

		/// <summary>
		/// Stops the episodes being downloaded and lets go of the queue when the component ends.
		/// </summary>
		public void unitializePodcasts()
		{
			AllSubscribedPodcasts.Instance.doActionOnRecordingEpisodes(AllSubscribedPodcasts.ActionType.Stop);
			AllSubscribedPodcasts.Instance.postProcessing = null;
		}

		/// <summary>
		/// A podcast entry of a server list (a podcast with its latest episode, or a label that
		/// leads to the podcast area).
		/// </summary>
		public static bool isPodcastListItem(object listItem)
		{
			return listItem is jData.broadcast.podcast.PodcastListItem
				|| listItem is jData.broadcast.podcast.EpisodeDetailListItem
				|| (listItem is jData.broadcast.Label && ((jData.ListItem)listItem).isNavigationTargetAreaPodcast());
		}

		/// <summary>
		/// The row for a podcast entry of a server list (shown on the dashboard); it is linked to
		/// the displayed and played episode. Entries without podcast or episode give null.
		/// </summary>
		public static ListItemBase createItem(object listItem, string basePath, string resource)
		{
			PodcastGUIItemBase item;
			var podcastListItem = listItem as jData.broadcast.podcast.PodcastListItem;
			var episodeListItem = listItem as jData.broadcast.podcast.EpisodeDetailListItem;
			if (podcastListItem != null)
			{
				if (podcastListItem.podcast == null || podcastListItem.latestEpisode == null)
					return null;
				var podcastItem = new PodcastItem(podcastListItem, false, podcastListItem.podcast.podcastUID, PodcastItemLocation.Dashboard);
				podcastItem.updateFromServer(podcastListItem.podcast, podcastListItem.latestEpisode, podcastListItem);
				item = podcastItem;
			}
			else if (episodeListItem != null)
			{
				if (episodeListItem.podcast == null || episodeListItem.episode == null)
					return null;
				item = new EpisodeDetailItem(episodeListItem, episodeListItem.podcast, PodcastItemLocation.Dashboard);
			}
			else
			{
				return BroadcastLabelItem.tryCreateBroadcastLabelItem(listItem);
			}
			item.BasePath = basePath;
			item.OriginResource = resource;

			var items = new List<object> { item };
			setItemDisplay(ItemDisplayAndPlayerBusinessLogic.Instance.getCurrentDisplayItem<Podcast_LivingItemDisplayData>(), items);
			setItemPlay(ItemDisplayAndPlayerBusinessLogic.Instance.getCurrentPlayItem<Podcast_LivingItemDisplayData>(), items);
			return item;
		}

		/// <summary>
		/// Rows showing the same episode as the living item; null when an input is null.
		/// </summary>
		public static List<PodcastGUIItemBase> getLinkedItems(Podcast_LivingItemDisplayData livingItem, IEnumerable<object> items)
		{
			if (livingItem == null || items == null)
				return null;
			return items.OfType<PodcastGUIItemBase>()
				.Where(item => !string.IsNullOrEmpty(item.EpisodeUID) && item.EpisodeUID == livingItem.EpisodeUID)
				.ToList();
		}

		public static void setItemDisplay(Podcast_LivingItemDisplayData livingItem, IEnumerable<object> items)
		{
			var linkedItems = getLinkedItems(livingItem, items);
			if (linkedItems != null)
			{
				foreach (var item in linkedItems)
					item.setLivingItemDisplayData(livingItem);
			}
		}

		public static void setItemPlay(Podcast_LivingItemDisplayData livingItem, IEnumerable<object> items)
		{
			var linkedItems = getLinkedItems(livingItem, items);
			if (linkedItems != null)
			{
				foreach (var item in linkedItems)
					item.setPlayItemDisplayData(livingItem);
			}
		}

		#region ItemDisplaySetterInterface

		public void setItemDisplay(object o)
		{
			setItemDisplay(o as Podcast_LivingItemDisplayData, dataModel.CurrentListData);
		}

		public void setItemPlay(object o)
		{
			setItemPlay(o as Podcast_LivingItemDisplayData, dataModel.CurrentListData);
		}

		#endregion
	}
}
