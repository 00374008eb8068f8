using System.Collections.Generic;
using ManagedInterfaces;

namespace IxroVex.TormeraServerAPI
{
	/// <summary>
	/// The body of a track search request: which resource gets the results, which sources are
	/// searched, limits, order, media target and the user's filter.
	/// </summary>
	public class SearchRequestData
	{
		public class FilterFlags
		{
			/// <summary>
			/// Also show tracks from the music collection on this computer.
			/// </summary>
			public bool localresults = true;
		}

		public class FilterData
		{
			public List<string> sources = new List<string>();
			public string text = string.Empty;
			public FilterFlags flags = new FilterFlags();
			public int minimumStarRating = 0;
		}

		public string resource = string.Empty;
		/// <summary>
		/// "manual" for a search the user started, "wish" for wish hunting ...
		/// </summary>
		public string searchKind = "manual";
		public string order = "importance";
		public int limitPerSource = 4;
		public List<string> searchSources = new List<string>();
		public bool letsearchasneeded = true;
		public bool dosearch = true;
		public string targetSessionId;
		public int limit = int.MaxValue;
		public bool WithTopHits = false;
		/// <summary>
		/// audio, video, karaoke or tvseries.
		/// </summary>
		public string target = "audio";
		/// <summary>
		/// The list view wants all tracks grouped, not only the best one per group.
		/// </summary>
		public bool listview = false;
		public FilterData filter = new FilterData();

		public void setTarget(MediaTypes mediaType)
		{
			target = WishlistAPI.getTextFromMediaType(mediaType);
		}

		/// <summary>
		/// The list view shows one result a group; the others wait for "show all".
		/// </summary>
		public void updateDataForListViewRequest()
		{
			listview = true;
			limit = 1;
		}

		/// <summary>
		/// The request body.
		/// </summary>
		public Dictionary<string, object> toPostParams()
		{
			Dictionary<string, object> d = new Dictionary<string, object>
			{
				{ "resource", resource },
				{ "searchKind", searchKind },
				{ "order", order },
				{ "limitPerSource", limitPerSource },
				{ "searchSources", new List<string>(searchSources) },
				{ "letsearchasneeded", letsearchasneeded },
				{ "dosearch", dosearch },
				{ "limit", limit },
				{ "withTopHits", WithTopHits },
				{ "target", target },
				{ "listview", listview },
				{ "filter", new Dictionary<string, object>
					{
						{ "sources", new List<string>(filter.sources) },
						{ "text", filter.text ?? string.Empty },
						{ "flags", new Dictionary<string, object> { { "localresults", filter.flags.localresults } } },
						{ "minimumStarRating", filter.minimumStarRating }
					}
				}
			};
			if (!string.IsNullOrEmpty(targetSessionId))
				d["targetSessionId"] = targetSessionId;
			return d;
		}
	}
}
