using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;

namespace IxroVex.TormeraServerAPI
{
	/// <summary>
	/// Radio calls outside browsing: the station list for automatic (mass) recording, the counts of
	/// stations the filters let through, the recording state the server keeps, and resolving the
	/// streams of recording jobs.
	/// </summary>
	public class RadioAPI : TormeraServerBaseAPI
	{
		public const string Functionality = "broadcast";
		private const string BASE_PATH = "broadcast/radio/";

		protected RadioAPI(TormeraServerBaseAPI apiBase) : base(apiBase)
		{
		}

		/// <summary>
		/// The stations to record automatically; the URL is the one the server handed out with the
		/// view (MassRecordingUrl), the parameters are the current filters.
		/// </summary>
		public static RadioAPI MassRipping(string massRecordingUrl, NameValueCollection parameters)
		{
			string nav = string.IsNullOrEmpty(massRecordingUrl) ? null : massRecordingUrl;
			return new RadioAPI(GET(Functionality, BASE_PATH + "massripping", nav, copy(parameters)));
		}

		/// <summary>
		/// How many stations the filters let through (answered with a StreamCount).
		/// </summary>
		public static RadioAPI Count(NameValueCollection parameters)
		{
			return new RadioAPI(GET(Functionality, BASE_PATH + "count", copy(parameters)));
		}

		/// <summary>
		/// Tells the server which streams are being recorded, wish hunted and mass ripped.
		/// </summary>
		public static RadioAPI UpdateRecording(Dictionary<string, object> parameters)
		{
			return new RadioAPI(POST(Functionality, BASE_PATH + "recording", parameters, false));
		}

		/// <summary>
		/// The streams of recording jobs (answered with a StreamsList).
		/// </summary>
		public static RadioAPI ResolveRecordingJob(Dictionary<string, object> parameters)
		{
			return new RadioAPI(POST(Functionality, BASE_PATH + "resolverecordingjob", parameters, false));
		}

		private static NameValueCollection copy(NameValueCollection parameters)
		{
			NameValueCollection p = HttpUtility.ParseQueryString(string.Empty);
			if (parameters != null)
				p.Add(parameters);
			return p;
		}
	}
}
