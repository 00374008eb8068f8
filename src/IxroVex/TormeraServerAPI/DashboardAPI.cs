using System.Collections.Specialized;

namespace IxroVex.TormeraServerAPI
{
	/// <summary>
	/// The dashboard: its start view (answered with a jData.dashboard.StartView) and the search over
	/// all areas (a jData.globalsearch.ListView). Later changes of the shown lists arrive as live
	/// events of the "dashboard" resource.
	/// </summary>
	public class DashboardAPI : TormeraServerBaseAPI
	{
		public const string Functionality = "dashboard";
		public const string Resource = "dashboard";

		/// <summary>
		/// True for the start view, false for a search.
		/// </summary>
		public bool IsDashboardMode { get; private set; }

		public DashboardAPIParams Params { get; private set; }

		protected DashboardAPI(TormeraServerBaseAPI apiBase, bool isDashboardMode, DashboardAPIParams apiParams) : base(apiBase)
		{
			IsDashboardMode = isDashboardMode;
			Params = apiParams;
		}

		public static DashboardAPI getDashboard(DashboardAPIParams apiParams)
		{
			apiParams = apiParams ?? new DashboardAPIParams();
			NameValueCollection p = apiParams.toQueryParams();
			p.Remove("query");
			return new DashboardAPI(GET(Functionality, "dashboard/home", p), true, apiParams);
		}

		public static DashboardAPI search(DashboardAPIParams apiParams)
		{
			apiParams = apiParams ?? new DashboardAPIParams();
			return new DashboardAPI(GET(Functionality, "dashboard/search", apiParams.toQueryParams()), false, apiParams);
		}

		public override string ToString()
		{
			return (IsDashboardMode ? "dashboard " : "search ") + base.ToString() + (string.IsNullOrEmpty(Params?.query) ? "" : " query=" + Params.query);
		}
	}
}
