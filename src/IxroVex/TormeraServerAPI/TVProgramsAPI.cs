/*
 * Builds the GET requests behind the TV programme views. Every request carries the caller's
 * parameters as query values, with the resource value forced to the TV resource, and is tagged
 * with the kind of request it is.
 */
using System.Collections.Specialized;

namespace IxroVex.TormeraServerAPI
{
	/// <summary>
	/// TV programmes browsing (resource "tvtab"): home, search, refresh, back, server navigation
	/// URLs and the episode list of one programme.
	/// </summary>
	public class TVProgramsAPI : BroadcastAPI
	{
		public static readonly string Resource_TV = getResourceString(ResourceType.TV);

		protected TVProgramsAPI(TormeraServerBaseAPI apiBase, eRequestType requestType) : base(apiBase, requestType, Resource_TV)
		{
		}

		private static NameValueCollection parms(TVProgramsAPI_ParametersData data)
		{
			// Null data falls back to default parameters. Set replaces any resource value the data
			// produced, so every request names the TV resource.
			NameValueCollection p = (data ?? new TVProgramsAPI_ParametersData()).toQueryParams();
			p.Set("resource", Resource_TV);
			return p;
		}

		public static TVProgramsAPI navigate(string navigationUrl, TVProgramsAPI_ParametersData data)
		{
			// When the data has no base path, navigation runs against the resource's current path;
			// the navigation URL is passed to GET separately from the path.
			string basePath = string.IsNullOrEmpty(data?.basePath) ? resourcePath(Resource_TV) + "current" : data.basePath;
			return new TVProgramsAPI(GET(Functionality, basePath, navigationUrl, parms(data)), eRequestType.navigateRequest);
		}

		public static TVProgramsAPI navigateHome(TVProgramsAPI_ParametersData data)
		{
			NameValueCollection p = parms(data);
			// Drops any query the data still carries from an earlier search, so home is requested
			// unfiltered.
			p.Remove("query");
			return new TVProgramsAPI(GET(Functionality, resourcePath(Resource_TV) + "home", p), eRequestType.homeRequest);
		}

		public static TVProgramsAPI search(string text, TVProgramsAPI_ParametersData data)
		{
			NameValueCollection p = parms(data);
			// A null text becomes an empty query, and it replaces any query already in the data.
			p.Set("query", text ?? string.Empty);
			return new TVProgramsAPI(GET(Functionality, resourcePath(Resource_TV) + "search", p), eRequestType.searchRequest);
		}

		public static TVProgramsAPI refresh(TVProgramsAPI_ParametersData data)
		{
			return new TVProgramsAPI(GET(Functionality, resourcePath(Resource_TV) + "refresh", parms(data)), eRequestType.refreshRequest);
		}

		public static TVProgramsAPI navigateBack(TVProgramsAPI_ParametersData data)
		{
			return new TVProgramsAPI(GET(Functionality, resourcePath(Resource_TV) + "back", parms(data)), eRequestType.backRequest);
		}

		/// <summary>
		/// The episodes of one programme (answered with an EpisodeListView).
		/// </summary>
		public static TVProgramsAPI programEpisodeList(string programUID, TVProgramsAPI_ParametersData data)
		{
			// Tagged as a navigation request even though it builds its own path from the programme
			// id.
			return new TVProgramsAPI(GET(Functionality, resourcePath(Resource_TV) + "program/" + programUID + "/episodes", parms(data)), eRequestType.navigateRequest);
		}
	}
}
