using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;

namespace IxroVex.TormeraServerAPI
{
	/// <summary>
	/// Episodes of podcasts and TV programmes: the URL an episode is played from.
	/// </summary>
	public class BroadcastEpisodeAPI : TormeraServerBaseAPI
	{
		public const string Functionality = "broadcastepisode";

		protected BroadcastEpisodeAPI(TormeraServerBaseAPI apiBase) : base(apiBase)
		{
		}

		/// <summary>
		/// Asks the server for the playable URL of a TV episode; null when there is none.
		/// Blocking.
		/// </summary>
		public static string getTVPlayableUrl(string episodeUID)
		{
			return getPlayableUrl(episodeUID, ResourceType.TV);
		}

		/// <summary>
		/// Asks the server where a podcast episode is downloaded from; null when there is no such
		/// episode. Blocking.
		/// </summary>
		public static string getPodcastDownloadUrl(string episodeUID)
		{
			return getPlayableUrl(episodeUID, ResourceType.Podcast);
		}

		private static string getPlayableUrl(string episodeUID, ResourceType resource)
		{
			if (string.IsNullOrEmpty(episodeUID))
				return null;
			NameValueCollection p = HttpUtility.ParseQueryString(string.Empty);
			p.Add("resource", getResourceString(resource));
			BroadcastEpisodeAPI api = new BroadcastEpisodeAPI(GET(Functionality, "broadcastepisode/" + episodeUID + "/playableurl", p));
			object response = api.Request();
			if (response is string)
				return (string)response;
			Dictionary<string, object> dict = response as Dictionary<string, object>;
			object url;
			if (dict != null && (dict.TryGetValue("url", out url) || dict.TryGetValue("playableUrl", out url)))
				return url as string;
			return null;
		}
	}
}
