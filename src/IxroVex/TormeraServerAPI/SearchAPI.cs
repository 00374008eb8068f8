using System.Collections.Generic;
using System.Linq;

namespace IxroVex.TormeraServerAPI
{
	/// <summary>
	/// Server-controlled searches: the server asks this client to search with its plugins
	/// (DoSearch event); the client reports results and plugin states back.
	/// </summary>
	public class SearchAPI : TormeraServerBaseAPI
	{
		public const string Functionality = "search";

		protected SearchAPI(TormeraServerBaseAPI apiBase) : base(apiBase)
		{
		}

		public static object sendSearchResults(string searchId, List<SearchResultToSend> results, Dictionary<string, List<string>> expectedResolvingInformation)
		{
			Dictionary<string, object> body = new Dictionary<string, object>
			{
				{ "searchID", searchId },
				{ "results", (results ?? new List<SearchResultToSend>()).Select(r => (object)r.toPostParams()).ToList() },
				{ "expectedResolvingInformation", expectedResolvingInformation ?? new Dictionary<string, List<string>>() }
			};
			return new SearchAPI(POST(Functionality, "search/" + searchId + "/results", body, true)).Request();
		}

		/// <summary>
		/// The state of each plugin (plugin name to RUNNING, COMPLETED, CANCELED or FAILED).
		/// </summary>
		public static object sendSearchStatus(string searchId, Dictionary<string, string> status)
		{
			Dictionary<string, object> body = new Dictionary<string, object>
			{
				{ "searchID", searchId },
				{ "status", status ?? new Dictionary<string, string>() }
			};
			return new SearchAPI(POST(Functionality, "search/" + searchId + "/status", body, false)).Request();
		}
	}
}
