using System.Collections.Generic;

namespace MOP
{
	/// <summary>
	/// Filter bar state of the organizer. Each tab keeps its own filter text, so switching tabs
	/// shows the filter that was typed on that tab; onTabChanged re-announces the text for the tab
	/// now selected (set through CurrentTab).
	/// </summary>
	public class MoFiltersViewModel : ManagedInterfaces.BindableObject
	{
		private readonly Dictionary<MoTab, string> filterTexts = new Dictionary<MoTab, string>();

		private MoTab currentTab = MoTab.TabMusic;
		public MoTab CurrentTab
		{
			get { return currentTab; }
			set
			{
				if (currentTab != value)
				{
					currentTab = value;
					onTabChanged();
				}
			}
		}

		public string FilterText
		{
			get
			{
				string text;
				return filterTexts.TryGetValue(currentTab, out text) ? text : string.Empty;
			}
			set
			{
				string newText = value ?? string.Empty;
				if (FilterText != newText)
				{
					filterTexts[currentTab] = newText;
					Notify(nameof(FilterText));
					Notify(nameof(IsFilterActive));
				}
			}
		}

		public bool IsFilterActive
		{
			get { return !string.IsNullOrEmpty(FilterText); }
		}

		public void clearFilter()
		{
			FilterText = string.Empty;
		}

		public void onTabChanged()
		{
			Notify(nameof(FilterText));
			Notify(nameof(IsFilterActive));
		}
	}
}
