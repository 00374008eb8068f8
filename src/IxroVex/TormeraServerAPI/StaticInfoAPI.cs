using System.Collections.Generic;

namespace IxroVex.TormeraServerAPI
{
	/// <summary>
	/// Information that does not change with the session (e.g. an artist's social pages).
	/// </summary>
	public class StaticInfoAPI : TormeraServerBaseAPI
	{
		public const string Functionality = "staticinfo";

		protected StaticInfoAPI(TormeraServerBaseAPI apiBase) : base(apiBase)
		{
		}

		/// <summary>
		/// Key: Twitter URL, value: Facebook URL; empty strings when unknown. Blocking.
		/// </summary>
		public static KeyValuePair<string, string> GetArtistTwitterAndFacebook(string artistUid)
		{
			if (string.IsNullOrEmpty(artistUid))
				return new KeyValuePair<string, string>(string.Empty, string.Empty);
			StaticInfoAPI api = new StaticInfoAPI(GET(Functionality, "staticinfo/artist/" + artistUid + "/social"));
			Dictionary<string, object> dict = api.Request() as Dictionary<string, object>;
			string twitter = string.Empty, facebook = string.Empty;
			if (dict != null)
			{
				object v;
				if (dict.TryGetValue("twitter", out v) && v != null)
					twitter = v.ToString();
				if (dict.TryGetValue("facebook", out v) && v != null)
					facebook = v.ToString();
			}
			return new KeyValuePair<string, string>(twitter, facebook);
		}
	}
}
