// Replaces the server's data model library (jData): the base list item, list view and helpers of the
// Tormera server's JSON answers. Plain data classes (public members, parameterless constructors) that the
// JSON replacement builds from the server's answers ("$type" names the class).
using System;
using System.Collections.Generic;

namespace jData
{
	/// <summary>One entry of a server list. Every concrete item of a list derives from it.</summary>
	public class ListItem
	{
		public int itemID;
		public string navigationURL;
		public string navigationTargetType;
		public string navigationTargetArea;
		/// <summary>Item of a result list that belongs to a group (e.g. album tracks): the itemID of the group.</summary>
		public int groupID;
		/// <summary>1 when the user marked the item as favourite.</summary>
		public int isFavorite;
		public bool isDragSource;
		/// <summary>Full type names (as GetType().ToString()) of the items that may be dropped on this one.</summary>
		public List<string> dropTargetForTypes;

		/// <summary>True when following the item's link stays in the radio area.</summary>
		public bool isNavigationTargetAreaRadio()
		{
			return string.Equals(navigationTargetArea, "radio", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>True when following the item's link leads to the podcast area.</summary>
		public bool isNavigationTargetAreaPodcast()
		{
			return string.Equals(navigationTargetArea, "podcast", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>True when following the item's link leads to the TV area ("tv" or the German "Fernsehen").</summary>
		public bool isNavigationTargetAreaTV()
		{
			return string.Equals(navigationTargetArea, "tv", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(navigationTargetArea, "Fernsehen", StringComparison.OrdinalIgnoreCase);
		}
	}

	/// <summary>List item carrying the common display data (name, image, description).</summary>
	public class CommonDataListItem : ListItem
	{
	}

	/// <summary>A server view: what the server shows for a resource (a view the client keeps) at a revision.</summary>
	public class ListView
	{
		public string resource;
		public int revision;
		public string basePath;
		public List<ListItem> data;
	}

	/// <summary>Checks values of the server's JSON before the client acts on them.</summary>
	public static class ValidateJsonHelper
	{
		/// <summary>Navigation target types the client knows how to open.</summary>
		public static readonly string[] KnownNavigationTargetTypes =
		{
			"list", "view", "browse", "station", "stream", "stations", "podcast", "episode", "program", "tvprogram",
			"artist", "album", "track", "compilation", "genre", "country", "favlist", "favorites", "channel", "date",
			"search", "chart", "url", "web"
		};

		/// <summary>Null or empty counts as valid (plain label); otherwise the type must be a known one.</summary>
		public static bool IsNavigationTargetTypeValid(string navigationTargetType)
		{
			if (string.IsNullOrEmpty(navigationTargetType))
			{
				return true;
			}
			return Array.IndexOf(KnownNavigationTargetTypes, navigationTargetType.ToLowerInvariant()) >= 0;
		}
	}

	/// <summary>Description of one track as the server sends it with cut events.</summary>
	public class TrackDescription
	{
		public string artist;
		public string title;
	}
}
