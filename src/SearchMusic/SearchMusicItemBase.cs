/*
 * Base for search items that wrap a ListItem, with value equality: two items are equal when they
 * have the same runtime type and the same list item id, and the hash is that id. ReferenceComparer
 * offers identity comparison for collections that must keep distinct objects with equal ids apart.
 */
using System;
using System.Collections.Generic;
using IxroVex;
using jData;
using MOP;

namespace SearchMusic
{
    /// <summary>
    /// Base class for all tormera api music items.
    /// </summary>
    public abstract class SearchMusicItemBase : SearchItemBase, IEquatable<SearchMusicItemBase>, IRichPanelItem
	{
		/// <summary>
		/// Compares by reference and hashes by object identity, ignoring the overridden Equals and
		/// GetHashCode.
		/// </summary>
		public static EqualityComparer<SearchMusicItemBase> ReferenceComparer { get; } = new ReferenceEqualityComparer();

		private class ReferenceEqualityComparer : EqualityComparer<SearchMusicItemBase>
		{
			public override bool Equals(SearchMusicItemBase x, SearchMusicItemBase y)
			{
				return x == y;
			}

			public override int GetHashCode(SearchMusicItemBase obj)
			{
				return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
			}
		}

        public ListItem ListItemData { get; private set; }

        public SearchMusicItemBase(ListItem listItem, bool canBeDisplayedOnTwoLines)
        {
            ListItemData = listItem;
            HasMoreAvailable = false;
            CanBeDisplayedOnTwoLines = canBeDisplayedOnTwoLines;
        }

        public bool CanBeDisplayedOnTwoLines
        {
            get;
            private set;
        }

        public bool HasMoreAvailable
        {
            get;
            set;
        }

        public ShowAllHandler showAllHandler;

        /// <summary>
        /// Example: two SearchResultData objects with item id 7 are equal, while a group and a
        /// result that both have id 7 aren't, because their types differ.
        /// </summary>
        public bool Equals(SearchMusicItemBase other)
        {
            return other != null && object.Equals(this.GetType(), other.GetType()) && this.ListItemData.itemID == other.ListItemData.itemID;
        }

        public override bool Equals(object obj)
        {
            return obj is SearchMusicItemBase && Equals(obj as SearchMusicItemBase);
        }
        /// <summary>
        /// Equal items share an item id and therefore share this hash; a missing list item hashes
        /// to 0.
        /// </summary>
        public override int GetHashCode()
        {
            return ListItemData?.itemID ?? 0;
        }

        /// <summary>
        /// Passes the group id to the handler when one is set; with no handler, nothing happens.
        /// </summary>
        public virtual void ShowAll(int groupID)
        {
            if (showAllHandler != null)
            {
                showAllHandler(groupID);
            }
        }

        public virtual bool isHeaderItem()
        {
            return false;
        }

        public virtual bool isImageItem()
        {
            return false;
        }

        public virtual bool isNormalItem()
        {
            return true;
        }

        public virtual bool displayOnTwoLines()
        {
            return false;
        }
    }
}
