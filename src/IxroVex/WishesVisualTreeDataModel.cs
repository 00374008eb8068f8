/*
 * Maintains the wishes tree of one wishlist. parentItemsFromServer is the ordered list of
 * top-level wishes, each holding its child tracks, and VisibleItems is a flat list rebuilt from it
 * that shows children only under expanded parents. addWishItemsFromServer turns server records
 * into wish items, inserting parents after a given predecessor and attaching resulting tracks to
 * their parent by group id; removals go through removeWishItemsByListItemId or removeAllWishItems.
 * After changes the per-kind counters and the visible list are recomputed, and the stored wishlist
 * state is pushed to parents so newly added items match it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;

using jData;
using jData.media;
using jData.wishlist;

using ManagedInterfaces;
using System.Collections;

namespace IxroVex
{
    /// <summary>
    /// Counts of artist, album and track wishes, plus the total number of tracks under album
    /// wishes.
    /// </summary>
    public class WishesCounters
    {
        public int artistsCount;
        public int albumsCount;
        public int albumTracksCount;
        public int tracksCount;

        public WishesCounters()
        {

        }
        public WishesCounters(int artists, int albums, int albumTracks, int tracks)
        {
            artistsCount = artists;
            albumsCount = albums;
            albumTracksCount = albumTracks;
            tracksCount = tracks;
        }
    }
    
    public class WishesVisualTreeDataModel : BindableObject
    {        
        public bool DataChangedByRemoveItems { get; set; }
        public WishesVisualTreeDataModel()
        {
            DataChangedByRemoveItems = false;
        }

        private List<WishItem> parentItemsFromServer = new List<WishItem>();
        public IEnumerable<WishItem> getAllWishes()
        {
            return parentItemsFromServer;
        }

        public int getWishedItemsCount()
        {
            return parentItemsFromServer.Count;
        }

        #region VisibleItems

        private ObservableCollection<WishItem>      visibleItems                = new ObservableCollection<WishItem>();
        public ObservableCollection<WishItem>       VisibleItems                { get { return visibleItems; }
                                                                                  protected set { SetAndNotify(ref visibleItems, value, nameof(VisibleItems)); }
                                                                                }

        /// <summary>
        /// Builds a new collection and assigns it in one step instead of editing the bound one in
        /// place. An expanded parent with no visible children gets a placeholder empty-track child
        /// if it is an artist, and is collapsed otherwise.
        /// </summary>
        public  void                                UpdateVisibleItems()        // used for tree layout change or child item add/remove
        {
            ObservableCollection<WishItem>          newVisibleItems = new ObservableCollection<WishItem>();
            foreach (WishItem parent in parentItemsFromServer)
            {
                newVisibleItems.Add(parent);

                if (parent.IsExpanded)
                {
                    int foundChildToAdd = 0;
                    foreach (WishItem child in parent.Tracks)
                    {
                        if (ShouldChildBeVisible(child, parent))
                        {
                            newVisibleItems.Add(child);
                            ++foundChildToAdd;
                        }
                    }

                    if (foundChildToAdd == 0)
                    {
                        // parent item to be expanded has no child => collapase it
                        if (parent is Artist_WishItemDataModel)
                            newVisibleItems.Add(new Child_ArtistEmptyTrackItemDataModel());
                        else
                            parent.IsExpanded = false;
                    }
                }
            }

            VisibleItems = newVisibleItems;
            HasWishItems = 0 < newVisibleItems.Count;
        }

        /// <summary>
        /// Children of track wishes are never shown; children of album and artist wishes, and of
        /// any other parent type, are all shown.
        /// </summary>
        private bool ShouldChildBeVisible(WishItem child, WishItem parent)
        {
            if (parent is Album_WishItemDataModel)
                return true;

            if (parent is Track_WishItemDataModel)
                return false;

            // parent is Artist_WishItemDataModel
            return true;
        }
        #endregion

        /// <summary>
        /// Parents go right after the item whose ServerListItemId matches the predecessor; with no
        /// predecessor, or one not found (IndexOf of null gives -1), they go to the front.
        /// </summary>
        public void addItemsSorted(IEnumerable<WishItem> itemsList, int? predecessorItemId)
        {
            if (predecessorItemId != null)
            {
                int predecessorIndex = parentItemsFromServer.IndexOf(parentItemsFromServer.FirstOrDefault((item) => item.ServerListItemId == predecessorItemId));
                if (0 <= predecessorIndex && predecessorIndex < parentItemsFromServer.Count)
                    parentItemsFromServer.InsertRange(predecessorIndex + 1, itemsList);
                else
                    parentItemsFromServer.InsertRange(0, itemsList); 
            }
            else
                parentItemsFromServer.InsertRange(0, itemsList);            

            // set wishlist state to child WishItems as well
            foreach (WishItem newItem in itemsList)
                newItem.updateParentWishlistState(wishlistState);
        }       

        /// <summary>
        /// Returns the new parents followed by the new children. A resulting track finds its parent
        /// among existing parents or those earlier in this batch; a track whose parent is not found
        /// is dropped.
        /// </summary>
        public List<WishItem> addWishItemsFromServer(IList items, int? predecessorItemId)
        {
            List<WishItem>       newParentItems = new List<WishItem>();
            List<WishItem>       newChildItems = new List<WishItem>();

            if (items != null)
            {
                bool hasAddedItems = false;
                bool needToRefreshTreeLayout = false;

                foreach (Object obj in items)
                {
                    WishItem wishItem = null;
                    if (obj is jData.wishlist.Artist)
                        wishItem = new Artist_WishItemDataModel(obj as jData.wishlist.Artist);
                    else if (obj is jData.wishlist.Album)
                        wishItem = new Album_WishItemDataModel(obj as jData.wishlist.Album);
                    else if (obj is jData.wishlist.Compilation)
                        wishItem = new Album_WishItemDataModel(obj as jData.wishlist.Compilation);
                    else if (obj is jData.wishlist.Track)
                        wishItem = new Track_WishItemDataModel(obj as jData.wishlist.Track);
                    else if (obj is jData.wishlist.ResultingTrack)
                    {
                        jData.wishlist.ResultingTrack trackInfo = obj as jData.wishlist.ResultingTrack;
                        WishItem parentWishItem = parentItemsFromServer.FirstOrDefault((item) => (item.ServerListItemId == (trackInfo as ListItem).groupID))
                            ?? newParentItems.FirstOrDefault((item) => (item.ServerListItemId == (trackInfo as ListItem).groupID));

                        if (parentWishItem != null)
                        {
                            WishItem newChild = new ResultingTrackItem(trackInfo, parentWishItem.IsCompilationAlbum, parentWishItem.IsAlbumWish);                            
                            parentWishItem.AddWishItemChild(newChild);
                            newChildItems.Add(newChild);

                            hasAddedItems = true;

                            // Adding a child changes the visible list only when its parent is
                            // expanded.
                            if (parentWishItem.IsExpanded)
                                needToRefreshTreeLayout = true;
                        }
                    }

                    if (wishItem != null)
                        newParentItems.Add(wishItem);
                }

                // New parents always change the layout, so both the counters and the visible list
                // are refreshed.
                if (newParentItems.Count > 0)
                {
                    addItemsSorted(newParentItems, predecessorItemId);
                    hasAddedItems = true;
                    needToRefreshTreeLayout = true;
                }

                if (hasAddedItems)
                    updateArtistsAlbumsTracksCounters();
                // NOTE: must call update  on tree's layout even if the artists/albums counters did not change
                if (needToRefreshTreeLayout)
                    UpdateVisibleItems();
            }

            newParentItems.AddRange(newChildItems);
            return newParentItems;
        }

        /// <summary>
        /// Iterates over a copy so parents can be removed inside the loop. Matching children are
        /// removed from every parent first, then matching parents, and the removed items are
        /// returned.
        /// </summary>
        public IEnumerable<WishItem>    removeWishItemsByListItemId(List<int> idList)
        {
            List<WishItem>              removedItems = new List<WishItem>();            

            foreach (WishItem parentItem in parentItemsFromServer.ToList())
            {
                parentItem.removeChildItemsByListItemId(removedItems, idList);

                if (idList.Contains(parentItem.ServerListItemId))
                {
                    parentItemsFromServer.Remove(parentItem);
                    removedItems.Add(parentItem);
                }
            }

            if(removedItems.Count > 0)
                onItemsRemoved();

            return removedItems;
        }

        /// <summary>
        /// Returns null, not an empty list, when the tree is already empty; otherwise all parents
        /// followed by their tracks.
        /// </summary>
        public IEnumerable<WishItem>    removeAllWishItems()
        {
            List<WishItem>              removedItems = null;
            if (parentItemsFromServer.Count > 0)
            {
                removedItems = parentItemsFromServer.ToList();
                
                foreach (WishItem parentItem in parentItemsFromServer.ToList())
                    removedItems.AddRange(parentItem.Tracks);

                parentItemsFromServer.Clear();
                
                onItemsRemoved();
            }

            return removedItems;
        }

        /// <summary>
        /// Marks the change as caused by a removal before the visible list and the counters are
        /// rebuilt.
        /// </summary>
        private void onItemsRemoved()
        {            
            DataChangedByRemoveItems = true;

            UpdateVisibleItems();
            updateArtistsAlbumsTracksCounters();
        }

        private bool hasWishItems;
        public bool HasWishItems
        {
            get { return hasWishItems; }
            set { SetAndNotify(ref hasWishItems, value, nameof(HasWishItems)); }
        }

        public bool isAtLeastOneArtistWish()
        {
            return parentItemsFromServer.FirstOrDefault((item) => item is Artist_WishItemDataModel) != null;
        }

        /// <summary>
        /// Kept so parents added later by addItemsSorted receive the same state.
        /// </summary>
        private WishlistState wishlistState;
        public void setWishlistState(WishlistState newState)
        {
            wishlistState = newState;
            foreach (WishItem wishItem in parentItemsFromServer)
                wishItem.updateParentWishlistState(newState);
        }

        /// <summary>
        /// Starts at one of each until the first recount replaces it.
        /// </summary>
        private WishesCounters artistsAlbumsTracksCounters = new WishesCounters(1,1,1,1);
        public WishesCounters ArtistsAlbumsTracksCounters
        {
            get { return artistsAlbumsTracksCounters; }
            protected set { SetAndNotify(ref artistsAlbumsTracksCounters, value, nameof(ArtistsAlbumsTracksCounters)); }
        }
        /// <summary>
        /// Only top-level items are counted; tracks count under albumTracksCount only when they
        /// belong to an album wish.
        /// </summary>
        private void updateArtistsAlbumsTracksCounters()
        {
            WishesCounters counters = new WishesCounters();
            foreach(WishItem parentItem in parentItemsFromServer)
            {
                if (parentItem is Artist_WishItemDataModel)
                    ++counters.artistsCount;
                else if (parentItem is Album_WishItemDataModel)
                {
                    ++counters.albumsCount;
                    counters.albumTracksCount += parentItem.Tracks.Count;
                }
                else if (parentItem is Track_WishItemDataModel)
                    ++counters.tracksCount;
            }

            ArtistsAlbumsTracksCounters = counters;
        }

        /// <summary>
        /// Stops at the first parent that reports it found and updated the item; returns false when
        /// none did.
        /// </summary>
        public bool updateWishItems(ListItem serverItem)
        {
            foreach (WishItem parentItem in parentItemsFromServer)
                if (parentItem.findAndUpdateItem(serverItem))
                    return true;

            return false;
        }

        public WishItem findParentByListItemId(int listItemId)
        {
            return parentItemsFromServer.FirstOrDefault((item) => item.ServerListItemId == listItemId);
        }
    }
}
