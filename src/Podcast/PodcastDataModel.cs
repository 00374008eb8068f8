using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using IxroVex;
using IxroVex.TormeraServerAPI;
using ManagedConfig;

namespace Podcast
{
	/// <summary>
	/// State of the podcast view, and the parameters a podcast request takes from it and from the
	/// podcast settings (languages, downloaded podcasts). Holds no GUI element, so the podcast
	/// logic also runs without WPF.
	/// </summary>
	public class PodcastDataModel : ManagedInterfaces.BindableObject
	{
		private bool isTwoColumnsViewOn;
		private string currentBasePath = string.Empty;
		private string searchText = string.Empty;
		private List<object> currentListData = new List<object>();

		/// <summary>
		/// The base path of the podcast view shown now.
		/// </summary>
		public string CurrentBasePath
		{
			get { return currentBasePath; }
			set { SetAndNotify(ref currentBasePath, value ?? string.Empty, nameof(CurrentBasePath)); }
		}

		public string SearchText
		{
			get { return searchText; }
			set { SetAndNotify(ref searchText, value ?? string.Empty, nameof(SearchText)); }
		}

		/// <summary>
		/// The rows of the podcast view.
		/// </summary>
		public List<object> CurrentListData
		{
			get { return currentListData; }
			set { SetAndNotify(ref currentListData, value ?? new List<object>(), nameof(CurrentListData)); }
		}

		public BroadcastViewsTilesInfo TilesInfo { get; } = new BroadcastViewsTilesInfo();

		public bool IsTwoColumnsViewOn
		{
			get { return isTwoColumnsViewOn; }
			set { SetAndNotify(ref isTwoColumnsViewOn, value, nameof(IsTwoColumnsViewOn)); }
		}

		/// <summary>
		/// The request parameters of the current view; with negateTwoColumnsFlag for the other
		/// layout (the tile count follows the layout).
		/// </summary>
		public NameValueCollection getCurrentParameters(bool negateTwoColumnsFlag)
		{
			NameValueCollection p = HttpUtility.ParseQueryString(string.Empty);
			if (!string.IsNullOrEmpty(CurrentBasePath))
				p.Add("basePath", CurrentBasePath);

			string language = PodcastConfig.Instance.PrimaryLanguage;
			if (PodcastConfig.Instance.IsSecondaryLanguageActive && !string.IsNullOrEmpty(PodcastConfig.Instance.SecondaryLanguage))
				language = string.IsNullOrEmpty(language) ? PodcastConfig.Instance.SecondaryLanguage : language + "," + PodcastConfig.Instance.SecondaryLanguage;
			if (!string.IsNullOrEmpty(language))
				p.Add("languages", language);
			if (PodcastConfig.Instance.ShowDownloadedPodcasts)
				p.Add("showdownloaded", "1");

			bool twoColumns = negateTwoColumnsFlag ? !IsTwoColumnsViewOn : IsTwoColumnsViewOn;
			TormeraServerBaseAPI.addTilesModeToParamsNoViewModeCheck(p, twoColumns ? TilesInfo.RowTilesCount_WithoutLeftSide : TilesInfo.RowTilesCount_IncludingLeftSide);
			if (!string.IsNullOrEmpty(SearchText))
				p.Add("query", SearchText);
			return p;
		}
	}
}
