/*
 * Registry of shared per-episode processing states, grouped by podcast UID and guarded by one
 * lock. getOrCreateItemState returns the existing state for a podcast/episode pair or creates one,
 * and adds the caller's location to it. This lets GUI items and the download code share one
 * object. cleanupIdleItemStates removes a location from every state. It drops states left with no
 * location unless they are still processing, and then drops podcasts that have no states left.
 */
using PostProcessing;
using BelsaTra.Utils;
using System.Collections.Generic;

namespace IxroVex
{
    public class PodcastItemsStates
    {
		public static PodcastItemsStates Instance { get; private set; }


		static PodcastItemsStates()
		{
			Instance = new PodcastItemsStates();
		}

		private object syncObject = new object();
		private Dictionary<string, List<PodcastSolneTortate>> itemStatesCollection = new Dictionary<string, List<PodcastSolneTortate>>();
		
		/// <summary>
		/// Because the constructor is public, other instances with their own maps can be made.
		/// Sharing only happens through Instance.
		/// </summary>
		public PodcastItemsStates()
		{ }

		public PodcastSolneTortate getOrCreateItemState(string podcastUID, string episodeUID,
													string podcastName, string episodeName, PodcastItemLocation location)
		{
			PodcastSolneTortate itemState = null;
			lock(syncObject)
			{
				List<PodcastSolneTortate> episodesCollection = null;
				if(itemStatesCollection.ContainsKey(podcastUID))
				{
					episodesCollection = itemStatesCollection[podcastUID];
				}
				else
				{
					episodesCollection = new List<PodcastSolneTortate>();
					itemStatesCollection[podcastUID] = episodesCollection;
				}

				// No break, so the last match wins. This method only creates a state when none
				// matches, so it never adds duplicates itself.
				foreach(var state in episodesCollection)
				{
					if(((IPodcastItem4PPQ)state).getEpisodeUID() == episodeUID)
					{
						itemState = state;
					}
				}

				if(itemState == null)
				{
					// For podcast "Show" and episode "Ep 1", the description is "Show---Ep 1".
					string descForPPQ = string.Format("{0}---{1}", podcastName, episodeName);
					itemState = new PodcastSolneTortate(podcastUID, episodeUID, descForPPQ);
					episodesCollection.Add(itemState);
				}
			}
			// Runs outside the lock. Adding a location that is already there has no effect,
			// because locations is a HashSet.
			itemState.addLocation(location);
			return itemState;
		}

		public void cleanupIdleItemStates(PodcastItemLocation location)
		{
			lock(syncObject)
			{
				Dictionary<string, List<PodcastSolneTortate>> newItemStatesCollection = new Dictionary<string, List<PodcastSolneTortate>>();
				foreach(var itemStatePair in itemStatesCollection)
				{
					var newStatesList = new List<PodcastSolneTortate>();
					foreach(var state in itemStatePair.Value)
					{
						// This is also true for a state that had no locations to begin with. So a
						// processing state kept by an earlier cleanup is dropped here once it has
						// stopped processing.
						if(state.removeLocation(location))
						{
							// no more location for itemState
							if(state.IsProcessing)
							{
								newStatesList.Add(state);
							}
							else
							{
								// every podcast visual item have removed its listener : we can remove them all.
								state.RemoveAllListeners();
							}
						}
						else
						{
							newStatesList.Add(state);
						}
					}
					if(newStatesList.Count > 0)
					{
						newItemStatesCollection[itemStatePair.Key] = newStatesList;
					}
				}
				itemStatesCollection = newItemStatesCollection;
			}
		}
	}
}
