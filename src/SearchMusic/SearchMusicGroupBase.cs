/*
 * Base for grouping items. A group holds its child search results in an observable collection,
 * cannot be played by double-click and starts unexpanded. The group id is the wrapped list item's
 * id, and whether more results exist is read from the list item itself for tracks and artists.
 */
using System.Collections.ObjectModel;
using jData;

namespace SearchMusic
{
    /// <summary>
    /// Base class for all tormera api grouping tags.
    /// </summary>
    public abstract class SearchMusicGroupBase : SearchMusicItemBase
    {
        public ObservableCollection<SearchResultData> SearchResults { get; private set; }

        public bool IsWishableAsTrack { get; private set; }

        protected SearchMusicGroupBase(ListItem listItem, bool isWishableAsTrack, bool canBeDisplayedOnTwoLines)
            : base(listItem, canBeDisplayedOnTwoLines)
        {
            SearchResults = new ObservableCollection<SearchResultData>();
            IsWishableAsTrack = isWishableAsTrack;
            IsPlayable = false; // No playing via double-click
            WasExpanded = false;
        }
        
        public bool WasExpanded { get; set; }

        public int GroupID { get { return ListItemData.itemID; } }

        /// <summary>
        /// Shadows the settable base HasMoreAvailable. Through this type it reads moreAvailable
        /// from a Track or Artist list item and returns false for any other kind, while a reference
        /// typed as SearchMusicItemBase still sees the base value.
        /// </summary>
        public bool HasMoreAvailable
        {
            get
            {
                if (this.ListItemData is jData.media.Track)
                {
                    return (this.ListItemData as jData.media.Track).moreAvailable;
                }
                else if (this.ListItemData is jData.media.Artist)
                {
                    return (this.ListItemData as jData.media.Artist).moreAvailable;
                }
                return false;
            }
        }

        bool _isEmptyGroup = false;
        public bool UseDisabledEmptyGroupStyle
        {
            get { return _isEmptyGroup; }
            set { SetAndNotify( ref _isEmptyGroup, value, "UseDisabledEmptyGroupStyle" ); }
        }

        bool showLessBtnOnSameListItem;
        /// <summary>
        /// Raises the change notification only when the value actually changes.
        /// </summary>
        public bool ShowLessBtnOnSameListItem
        {
            get { return showLessBtnOnSameListItem; }
            set
            {
                if (value != showLessBtnOnSameListItem)
                {
                    showLessBtnOnSameListItem = value;
                    Notify("ShowLessBtnOnSameListItem");
                }
            }
        }
    }
}
