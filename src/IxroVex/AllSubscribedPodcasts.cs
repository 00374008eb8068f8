/*
 * Keeps the current episode list of subscribed podcasts grouped by podcast UID, and starts
 * downloads for podcasts that were not in the previous list. Each time a new list arrives, the
 * whole map is rebuilt. Only podcasts new since the last call get downloads: either every episode
 * ahead of the first recorded one, or just the first episode if none is recorded. Each item state
 * sent to post-processing is also kept in a list, so Stop, Resume or Cancel can later be sent to
 * those still processing. Nothing is queued while postProcessing is null.
 */
using IxroVex.TormeraEvents;
using IxroVex.Utils;
using SolneTor;
using jData;
using jData.broadcast.podcast;
using ManagedConfig;
using PostProcessing;
using BelsaTra.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxroVex
{
	public class AllSubscribedPodcasts
	{
		#region properties

		/// <summary>
		/// Created once by the static constructor and used as the single shared instance.
		/// </summary>
		public static AllSubscribedPodcasts Instance { get; private set; }

		/// <summary>
		/// The order of episodes comes from the list given to onNewSubscribedEpisodes, because
		/// createCollection keeps input order and does not sort.
		/// </summary>
		class SubscribedPodcastInfo
		{
			/// <summary>
			/// Episodes are sorted from newest to oldest for each podcast
			/// </summary>
			public List<EpisodeDownload> episodes = new List<EpisodeDownload>();
		}

		#endregion properties

		#region initialization

		static AllSubscribedPodcasts()
		{
			Instance = new AllSubscribedPodcasts();
		}

		#endregion initialization


		#region AllPodcastsInfos

		/// <summary>
		/// Guarded by syncObjectAllPodcasts and replaced as a whole on each update rather than
		/// edited.
		/// </summary>
		Dictionary<string, SubscribedPodcastInfo> allPodcastsInfos = new Dictionary<string, SubscribedPodcastInfo>();
		object syncObjectAllPodcasts = new object();

		private AllSubscribedPodcasts() { }

		/// <summary>
		/// Groups episodes by podcastUID in input order: [A1, B1, A2] gives A:[A1, A2] and B:[B1].
		/// An empty input gives an empty map, so every list in the result has at least one episode.
		/// </summary>
		private Dictionary<string, SubscribedPodcastInfo> createCollection(List<EpisodeDownload> newEpisodes)
		{
			Dictionary<string, SubscribedPodcastInfo> infos = new Dictionary<string, SubscribedPodcastInfo>();
			foreach(var ep in newEpisodes)
			{
				SubscribedPodcastInfo info = null;
				if(infos.ContainsKey(ep.podcastUID))
				{
					info = infos[ep.podcastUID];
				}
				else
				{
					info = new SubscribedPodcastInfo();
					infos[ep.podcastUID] = info;
				}
				info.episodes.Add(ep);
			}
			return infos;
		}

		public void onNewSubscribedEpisodes(List<EpisodeDownload> newEpisodes, bool startDownloadingNewerEpisodes)
		{
			lock(syncObjectAllPodcasts)
			{
				// The keys are copied before the map is replaced, so podcasts that have just
				// appeared can be found afterwards.
				var previousUIDList = allPodcastsInfos.Keys.ToList();
				allPodcastsInfos = createCollection(newEpisodes);

				// Podcasts present both before and after get no downloads here. On the first call,
				// or after unsubscribePodcasts, every podcast in the list counts as new.
				var newPodcasts = allPodcastsInfos.Keys.Except(previousUIDList);
				foreach(var podcastUID in newPodcasts)
				{
					var info = allPodcastsInfos[podcastUID];
					// If any episode is recorded, TakeWhile queues only those ahead of the first
					// recorded one: for [E3, E2, E1] with E2 recorded, only E3 is queued. This
					// depends on newest-first order. Otherwise only episodes[0] is queued, which
					// exists because createCollection never makes an empty list.
					if(info.episodes.Exists(item => Podcast.PodcastRecordedEpisodes.Instance.IsRecorded(podcastUID, item.episodeUID)))
					{
						foreach(var episodeDownload in info.episodes.TakeWhile(item => !Podcast.PodcastRecordedEpisodes.Instance.IsRecorded(podcastUID, item.episodeUID)))
						{
							startDownloadIfNotAlreadyInPPQ(episodeDownload);
						}
					}
					else
					{
						// start download of one item if no episode of podcast have been downloaded yet
						startDownloadIfNotAlreadyInPPQ(info.episodes[0]);
					}
				}
			}
		}

		/// <summary>
		/// Unknown UIDs are ignored. Downloads already queued for these podcasts are left running.
		/// </summary>
		public void unsubscribePodcasts(List<string> podcastUIDList)
		{
			lock(syncObjectAllPodcasts)
			{
				podcastUIDList.ForEach(podcastUID => allPodcastsInfos.Remove(podcastUID));
			}
		}

		#endregion AllPodcastsInfos


		#region Recording episodes from subscribed podcasts

		/// <summary>
		/// Holds the states this class has sent to post-processing. Guarded by
		/// syncObjectRecordingEpisodes.
		/// </summary>
		List<ManagedSolneTortate> allRecordingEpisodes = new List<ManagedSolneTortate>();
		object syncObjectRecordingEpisodes = new object();
		public enum ActionType { Stop, Resume, Cancel };

		/// <summary>
		/// Drops states that are no longer processing, then sends the requested action to each one
		/// that remains.
		/// </summary>
		public void doActionOnRecordingEpisodes(ActionType actionType)
		{
			lock(syncObjectRecordingEpisodes)
			{
				// remove done or failed items from list/ Don't want to call action on them
				allRecordingEpisodes = allRecordingEpisodes.Where(item => item.IsProcessing).ToList();
				foreach(var itemState in allRecordingEpisodes)
				{
					switch(actionType)
					{
						case ActionType.Stop:
							itemState.RequestAction(ManagedSolneTortate.Action.Stop);
							break;
						case ActionType.Resume:
							itemState.RequestAction(ManagedSolneTortate.Action.Resume);
							break;
						case ActionType.Cancel:
							itemState.RequestAction(ManagedSolneTortate.Action.Cancel);
							break;
						default:
							break;
					}
				}
			}
		}

		/// <summary>
		/// The state comes from PodcastItemsStates, so it is the same object the GUI items for this
		/// episode listen to. The IsProcessing check stops an episode that is already queued from
		/// being added a second time.
		/// </summary>
		private void startDownloadIfNotAlreadyInPPQ(EpisodeDownload downloadInfo)
		{
			if(postProcessing != null)
			{
				var itemState = PodcastItemsStates.Instance.getOrCreateItemState(downloadInfo.podcastUID, downloadInfo.episodeUID,
										downloadInfo.podcastName, downloadInfo.episodeName, PodcastItemLocation.PodcastTab);
				if(!itemState.IsProcessing)
				{
					postProcessing.AddPodcastItem(itemState, itemState);
					// Reached while onNewSubscribedEpisodes holds syncObjectAllPodcasts, so that
					// lock is always taken before this one.
					lock(syncObjectRecordingEpisodes)
					{
						allRecordingEpisodes.Add(itemState);
					}
				}
			}
		}

		/// <summary>
		/// Must be assigned before onNewSubscribedEpisodes for any download to start.
		/// </summary>
		public IPostProcessing postProcessing;
		#endregion Recording episodes from subscribed podcasts
	}
}
