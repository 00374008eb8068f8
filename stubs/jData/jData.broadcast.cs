// Replaces the server's data model library (jData.broadcast): labels, favourite lists, pins and the list
// views of the Tormera server's broadcast areas (radio, podcasts, TV, dashboard).
using System;
using System.Collections.Generic;

namespace jData.broadcast
{
	/// <summary>A text entry of a broadcast list that can link to another view.</summary>
	public class Label : ListItem
	{
		public string text;
		/// <summary>Number of entries behind the label; 0 or less shows none.</summary>
		public int count;
		public string logo;
		public int h;
		public int w;
		/// <summary>Non-empty: shown as a button in tile modes.</summary>
		public string customStyle;
		/// <summary>null: cannot be pinned; 0: not pinned; 1: pinned.</summary>
		public int? isPinned;
	}

	public class Genre : Label
	{
	}

	public class Country : Label
	{
	}

	/// <summary>An artist entry of a broadcast list.</summary>
	public class Artist : Label
	{
		public string artistUID;
	}

	/// <summary>A favourite list of the user, as an entry of a broadcast list.</summary>
	public class FavList : Label
	{
		public string favListUID;
	}

	/// <summary>A pinned view.</summary>
	public class PinnedItem : Label
	{
	}

	/// <summary>A broadcast view: list of items plus breadcrumbs and navigation state.</summary>
	public class ListView : jData.ListView
	{
		public bool isBackEnabled;
		public bool isHome;
		/// <summary>null: the view cannot be pinned; 0: not pinned; 1: pinned.</summary>
		public int? isPinned;
		public List<Label> breadcrumbs;
		/// <summary>Full type names of the items that may be dropped onto the list.</summary>
		public List<string> data_dropTargetForTypes { get; set; }
	}

	/// <summary>A browsable broadcast view with a left side selection (genres, countries, channels ...).</summary>
	public class BrowseListView : ListView
	{
		/// <summary>What the left side lists, e.g. "genre", "country", "channel", "date".</summary>
		public string leftSideMode;
		public List<ListItem> leftSideItems;
		/// <summary>itemIDs of the selected left side items.</summary>
		public List<int> leftSideSelectedItems;
		/// <summary>Search text the view was built for.</summary>
		public string query;
	}
}
