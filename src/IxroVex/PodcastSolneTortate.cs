/*
 * Tracks the processing state of one podcast episode in the post-processing queue. Through
 * IPodcastItem4PPQ it gives the queue its episode UID, description and audio flag, and receives
 * the download URL. A set of GUI locations records who still uses the state. Before activity
 * listeners are notified, a failure or a recording is reported to UserDataEvents, and a recording
 * is also added to PodcastRecordedEpisodes.
 */
using IxroVex.TormeraEvents;
using SolneTor;
using jData;
using jData.broadcast.podcast;
using PostProcessing;
using BelsaTra.Utils;
using System.Collections.Generic;

namespace IxroVex
{
	public class PodcastSolneTortate : ManagedSolneTortate, IPodcastItem4PPQ
	{
		#region constructor

		public PodcastSolneTortate(string podcastUID, string episodeUID, string description4PPQ)
		{
			this.podcastUID = podcastUID;
			this.episodeUID = episodeUID;
			this.description4PPQ = description4PPQ;
		}
		private string podcastUID = string.Empty;
		private string episodeUID = string.Empty;
		private string description4PPQ = string.Empty;

		#endregion constructor


		#region common data

		/// <summary>
		/// False until setRecordAsAudio is called.
		/// </summary>
		private bool recordAsAudio;
		public void setRecordAsAudio(bool value)
		{
			recordAsAudio = value;
		}

		private HashSet<PodcastItemLocation> locations = new HashSet<PodcastItemLocation>();

		public void addLocation(PodcastItemLocation newLocation)
		{
			locations.Add(newLocation);
		}
		/// <summary>
		/// Returns true when no locations are left, including when the given location was not
		/// present.
		/// </summary>
		public bool removeLocation(PodcastItemLocation removedLocation)
		{
			locations.Remove(removedLocation);
			return locations.Count == 0;
		}

		#endregion common data

		#region listening to Processing/InMO notification

		/// <summary>
		/// IsFailed is checked first, so only the failure is reported if both flags are set. The
		/// base notification runs last, so listeners that read PodcastRecordedEpisodes see this
		/// episode already counted.
		/// </summary>
		protected override void NotifyActivityListeners()
		{
			if(IsFailed)
			{
				UserDataEvents.PodcastEpisodeRecord(episodeUID, podcastUID, downloadUrl, false);
			}
			else if(IsInMO)
			{
				UserDataEvents.PodcastEpisodeRecord(episodeUID, podcastUID, downloadUrl, true);
				Podcast.PodcastRecordedEpisodes.Instance.onEpisodeRecorded(podcastUID, episodeUID);
			}
			base.NotifyActivityListeners();
		}

		#endregion listening to Processing/InMO notification

		#region IPostProcessing.Podcast_PPQ

		string IPodcastItem4PPQ.getEpisodeUID()
		{
			return episodeUID;
		}

		string IPodcastItem4PPQ.getDescription()
		{
			return description4PPQ;
		}

		bool IPodcastItem4PPQ.recordAsAudio()
		{
			return recordAsAudio;
		}

		/// <summary>
		/// Stays empty until the queue calls setDownloadUrl, and that value is what the records
		/// above report.
		/// </summary>
		string downloadUrl = string.Empty;
		void IPodcastItem4PPQ.setDownloadUrl(string url)
		{
			downloadUrl = url;
		}

		#endregion IPostProcessing.Podcast_PPQ
	}
}
