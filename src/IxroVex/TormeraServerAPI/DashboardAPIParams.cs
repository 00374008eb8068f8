using System.Collections.Specialized;
using System.Web;
using Dashboard;

namespace IxroVex.TormeraServerAPI
{
	/// <summary>
	/// Parameters of a dashboard request: base path, search text, the item counts per section
	/// and the filters of the radio, podcast and TV tabs, so the dashboard shows what those tabs show.
	/// </summary>
	public class DashboardAPIParams
	{
		public string basePath = string.Empty;
		public string query = string.Empty;

		public int broadcastItemsCount = 4;
		public int artistsCount = 4;
		public int artistTracksCount = 2;
		public int tracksForAnyArtistCount = 2;
		public int compilationsCount = 4;
		public int captureButtonsCount = 4;

		public NameValueCollection radioApiParams;
		public NameValueCollection podcastApiParams;
		public TVProgramsAPI_ParametersData tvApiParams;

		/// <summary>
		/// The dashboard shows a row of each section; search shows two rows of tiles.
		/// </summary>
		public void setItemsCount(DashboardTilesInfo tilesInfo, bool dashboard)
		{
			if (tilesInfo == null)
				return;
			int rows = dashboard ? 1 : 2;
			broadcastItemsCount = tilesInfo.BroadcastItemsTilesCount * rows;
			artistsCount = tilesInfo.getArtistsCount(dashboard) * rows;
			artistTracksCount = tilesInfo.ArtistTracksTilesCount * rows;
			tracksForAnyArtistCount = tilesInfo.TracksForAnyArtistTilesCount * rows;
			compilationsCount = tilesInfo.CompilationsTilesCount * rows;
			captureButtonsCount = tilesInfo.CaptureButtonTilesCount;
		}

		public NameValueCollection toQueryParams()
		{
			NameValueCollection p = HttpUtility.ParseQueryString(string.Empty);
			p.Add("resource", DashboardAPI.Resource);
			if (!string.IsNullOrEmpty(query))
				p.Add("query", query);
			p.Add("broadcastitems", broadcastItemsCount.ToString());
			p.Add("artists", artistsCount.ToString());
			p.Add("artisttracks", artistTracksCount.ToString());
			p.Add("tracksforanyartist", tracksForAnyArtistCount.ToString());
			p.Add("compilations", compilationsCount.ToString());
			p.Add("capturebuttons", captureButtonsCount.ToString());
			addPrefixed(p, "radio.", radioApiParams);
			addPrefixed(p, "podcast.", podcastApiParams);
			if (tvApiParams != null)
				addPrefixed(p, "tv.", tvApiParams.toQueryParams());
			return p;
		}

		private static void addPrefixed(NameValueCollection target, string prefix, NameValueCollection source)
		{
			if (source == null)
				return;
			foreach (string key in source.AllKeys)
			{
				if (key == null || key == "resource")
					continue;
				target.Add(prefix + key, source[key]);
			}
		}
	}
}
