using System.Collections.Generic;

namespace IxroVex.TormeraServerAPI
{
	/// <summary>
	/// One result that this client's own search plugins found, as it is reported to the server
	/// (search/results): plugin, what was found and where it can be got.
	/// </summary>
	public class SearchResultToSend
	{
		/// <summary>
		/// Name and version of the plugin that found it.
		/// </summary>
		public string plugin;
		public string artist;
		public string title;
		public string album;
		public int durationInSeconds;
		/// <summary>
		/// Page the result was found on.
		/// </summary>
		public string url;
		/// <summary>
		/// Where the media itself is fetched from (stream or file URL).
		/// </summary>
		public string mediaUrl;
		public string pictureUrl;
		public int bitrate;
		public bool isVideo;
		/// <summary>
		/// Anything else the plugin reported.
		/// </summary>
		public Dictionary<string, string> properties = new Dictionary<string, string>();

		public Dictionary<string, object> toPostParams()
		{
			return new Dictionary<string, object>
			{
				{ "plugin", plugin },
				{ "artist", artist },
				{ "title", title },
				{ "album", album },
				{ "durationInSeconds", durationInSeconds },
				{ "url", url },
				{ "mediaUrl", mediaUrl },
				{ "pictureUrl", pictureUrl },
				{ "bitrate", bitrate },
				{ "isVideo", isVideo },
				{ "properties", new Dictionary<string, string>(properties) }
			};
		}
	}
}
