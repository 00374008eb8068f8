using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using TVPrograms;

namespace IxroVex.TormeraServerAPI
{
	/// <summary>
	/// The view parameters of one TV programmes request: base path of the current view, left side
	/// filter and selection, tile columns, order, minimum duration and search text.
	/// </summary>
	public class TVProgramsAPI_ParametersData
	{
		public string basePath = string.Empty;
		public bool useLeftFilterData = false;
		public LeftViewFilterType leftFilterType = LeftViewFilterType.Channels;
		public List<string> leftSelection = new List<string>();
		public int tilesColumnCount = 0;
		public ItemsOrderType itemsOrderType = ItemsOrderType.ranking;
		/// <summary>
		/// Minimum duration in minutes; 0 sends no limit.
		/// </summary>
		public int minDuration = 0;
		public string query = string.Empty;

		public static string convertFilterTypeToString(LeftViewFilterType filterType)
		{
			switch (filterType)
			{
				case LeftViewFilterType.Channels: return "channels";
				case LeftViewFilterType.Genres: return "genres";
				case LeftViewFilterType.Time: return "time";
			}
			return null;
		}

		/// <summary>
		/// Maps the server's left side mode; null for an unknown or empty mode.
		/// </summary>
		public static LeftViewFilterType? convertFilterStringToType(string filter)
		{
			if (string.IsNullOrEmpty(filter))
				return null;
			switch (filter.Trim().ToLowerInvariant())
			{
				case "channels":
				case "channel":
				case "stations":
					return LeftViewFilterType.Channels;
				case "genres":
				case "genre":
					return LeftViewFilterType.Genres;
				case "time":
				case "times":
					return LeftViewFilterType.Time;
			}
			return null;
		}

		/// <summary>
		/// The query parameters for the server.
		/// </summary>
		public NameValueCollection toQueryParams()
		{
			NameValueCollection p = HttpUtility.ParseQueryString(string.Empty);
			if (useLeftFilterData)
			{
				p.Add("leftside", convertFilterTypeToString(leftFilterType));
				if (leftSelection != null && leftSelection.Count > 0)
					p.Add("leftselection", string.Join(",", leftSelection));
			}
			TormeraServerBaseAPI.addTilesModeToParamsNoViewModeCheck(p, tilesColumnCount);
			p.Add("order", itemsOrderType.ToString());
			if (minDuration > 0)
				p.Add("minduration", minDuration.ToString());
			if (!string.IsNullOrEmpty(query))
				p.Add("query", query);
			return p;
		}
	}
}
