/*
 * Pairs a search item with the optional id of its predecessor and gives typed views of that item
 * as a group or as a search result. GetItemId returns the group id for mixed search results and
 * the item id for anything else.
 */
using IxroVex;
using jData.media;
using MOP;
using BelsaTra.Utils;

namespace SearchMusic
{
    class CacheGroupItem
    {
        public int? predecessorID;
        public SearchMusicItemBase musicItem;

        public CacheGroupItem(SearchMusicItemBase itm, int? predID)
        {
            musicItem = itm;
            predecessorID = predID;
        }
        public int GetItemId()
        {
            if (musicItem is SearchResultData && (musicItem as SearchResultData).IsMixedItem)
                return musicItem.ListItemData.groupID;
            return musicItem.ListItemData.itemID;
        }
        public SearchMusicGroupBase GetGroup()
        {
            return musicItem as SearchMusicGroupBase;
        }
        public SearchResultData GetSearchResult()
        {
            return musicItem as SearchResultData;
        }
    }
}
