/*
 * View model for the wishes tab. It tracks the wishlists in three collections kept in step: a
 * dictionary keyed by list item id, a list box collection sorted by name that ends with a "create
 * new" button item, and a static UID-to-name map shared by all instances and locked on every
 * access. Wishlists are loaded by initAllWishlists and then added, updated and removed one by one,
 * and each change refreshes ThereIsMoreThanOneWishlist. It also holds the current wishlist with
 * its fulfillment parameters, the selection in the wishes tree and the sort method, and saves the
 * panel flag, current wishlist name and sort method to CMusicFinderConfig.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Collections.ObjectModel;

using ManagedConfig;

namespace IxroVex
{
    public class WishesTabDataModel : SearchMusic.SearchMusicDataModelBase
    {
        static WishesTabDataModel()
        {
            // Gives the static fulfillment parameters a default so isCurrentMediaTypeVideo has a
            // value to read before any wishlist becomes current.
            CurrentFulfillmentParameters = new WishlistFulfillmentJobParameters();
        }        

        public WishesTabDataModel()
            : base(false)
        {
            WishesTree                          = new WishesVisualTreeDataModel();
            WishlistsListboxItems               = new ObservableCollection<WishlistItem>();
            // Seeds the list box with the "create new" button item; sorted inserts rely on it
            // being present.
            clearWishlistsItems();

            // Goes through the CurrentSortMethod setter, so a valid stored value is also written
            // back to the config and passed on to WishesViewData.
            readCurrentSortMethodFromRegistry();

            // Sets the field directly, so no change is raised and the config value is not written
            // back.
            isShowWishlistsPanelChecked         = CMusicFinderConfig.Instance.ShowWishlistsPanel;            
            ShowResultList                      = false;

            IsVisualArtistBrowserVisible        = true;

            // The recorder view is limited to one wishlist, matching maxWishlistsCountAllowed.
            AllowMoreThen1Wishlist              = !TormeraInfo.Instance.IsTormeraMusicRecorderView;
        }

        private void clearWishlistsItems()
        {
            allWishlists.Clear();
            WishlistsListboxItems.Clear();
            WishlistsListboxItems.Add(WishlistItem.ButtonItem_CreateNew);            
            // The UID-to-name map is static and shared by every instance, so every read and write
            // of it is made under this lock.
            lock (mapWishlistUIDToName)
            {
                mapWishlistUIDToName.Clear();
            }
            onWishlistAddedOrRemoved();
        }

        public WishesVisualTreeDataModel            WishesTree                  { get; protected set; }

        private List<WishItem>                      selectedWishes              = new List<WishItem>();
        public List<WishItem> getSelectedWishes() { return selectedWishes; }

        private WishItem singleSelectedWishOrTrack;
        public WishItem SingleSelectedWishOrTrack
        {
            get { return singleSelectedWishOrTrack; }            
            // The context menu separator depends on the single selection, so its change is raised
            // as well.
            set { SetAndNotify(ref singleSelectedWishOrTrack, value, nameof(SingleSelectedWishOrTrack), nameof(ShowSeparatorAboveCopyCutPasteContextMenuOptions)); }
        }

        public bool                                 HasSearchStarter            { get { return Search.GUISearchStarter.Instance != null; } }
        /// <summary>
        /// Child items are left out of selectedWishes but still count for the single selection:
        /// selecting one child track sets SingleSelectedWishOrTrack to it while
        /// IsAtLeastOneWishSelected becomes false.
        /// </summary>
        public void updateCurrentWishesSelection(List<WishItem> selectedItems)
        {
            SingleSelectedWishOrTrack = selectedItems.Count == 1 ? selectedItems[0] : null;
            
            selectedWishes.Clear();
            foreach (WishItem wish in selectedItems)
                if (!wish.isChildItem())
                    selectedWishes.Add(wish);

            IsAtLeastOneWishSelected = selectedWishes.Count > 0; 
        }

        private bool isAtLeastOneWishSelected;
        public bool IsAtLeastOneWishSelected
        {
            get { return isAtLeastOneWishSelected; }
            set { SetAndNotify(ref isAtLeastOneWishSelected, value, nameof(IsAtLeastOneWishSelected), nameof(ShowSeparatorAboveCopyCutPasteContextMenuOptions)); }
        }

        private bool isClipboardHoldingData;
        public bool IsClipboardHoldingData
        {
            get { return isClipboardHoldingData; }
            set { SetAndNotify(ref isClipboardHoldingData, value, nameof(IsClipboardHoldingData), nameof(ShowSeparatorAboveCopyCutPasteContextMenuOptions)); }
        }

        public bool ShowSeparatorAboveCopyCutPasteContextMenuOptions
        {
            // True when something is selected and there is something to act on: a single child
            // track with data on the clipboard gives true, the same track with an empty clipboard
            // gives false, and any selected top-level wish gives true.
            get { return (IsAtLeastOneWishSelected || SingleSelectedWishOrTrack!=null) && (IsAtLeastOneWishSelected || IsClipboardHoldingData); }
        }

        private bool                                isQuickAddTracksEnabled;
        public bool IsQuickAddTracksEnabled
        {
            get { return isQuickAddTracksEnabled; }
            set { SetAndNotify(ref isQuickAddTracksEnabled, value, nameof(IsQuickAddTracksEnabled)); }
        }

        private static Dictionary<string, string>   mapWishlistUIDToName        = new Dictionary<string, string>();
        /// <summary>
        /// Returns an empty string for a null or empty UID and for a UID not in the map.
        /// </summary>
        public  static string getWishlistNameFromUID(string wishlistUID)
        {
            if (!String.IsNullOrEmpty(wishlistUID))
                lock (mapWishlistUIDToName)
                {
                    if (mapWishlistUIDToName.ContainsKey(wishlistUID))
                        return mapWishlistUIDToName[wishlistUID];
                }

            return string.Empty;
        }

        /// <summary>
        /// Keyed by each wishlist's ListItemId.
        /// </summary>
        private Dictionary<int, WishlistItem>       allWishlists                = new Dictionary<int, WishlistItem>();
        public IEnumerable<WishlistItem> getAllWishlists()   { return allWishlists.Values; }

        public WishlistItem getWishlistByItemId(int itemID)
        {
            if (allWishlists.ContainsKey(itemID))
                return allWishlists[itemID];

            return null;
        }

        public bool hasWishlists()   { return allWishlists.Count > 0; }

        public ObservableCollection<WishlistItem>   WishlistsListboxItems        { get; protected set; }                

        /// <summary>
        /// Null or identical items compare equal; otherwise a culture-sensitive comparison of the
        /// names decides the order.
        /// </summary>
        private static int compareWishlistNames(WishlistItem item1, WishlistItem item2)
        {
            if (item1 == null || item2 == null || item1 == item2)
                return 0;

            return string.Compare(item1.WishlistName, item2.WishlistName);
        }

        /// <summary>
        /// Replaces all wishlists; items with a repeated UID or id, or beyond the allowed count,
        /// are dropped by addWishlistItem without notice.
        /// </summary>
        public void initAllWishlists(IEnumerable<WishlistItem> loadedWishlists)
        {
            clearWishlistsItems();

            foreach (WishlistItem item in loadedWishlists)
                addWishlistItem(item);
        }

        public bool AllowMoreThen1Wishlist { get; private set; }
        /// <summary>
        /// One wishlist in the recorder view, otherwise no practical limit.
        /// </summary>
        private static int maxWishlistsCountAllowed()
        {
            if (TormeraInfo.Instance.IsTormeraMusicRecorderView)
                return 1;

            return int.MaxValue;
        }

        /// <summary>
        /// Returns true only when the wishlist was stored; a repeated WishlistUID, a repeated
        /// ListItemId or a full set returns false and changes nothing. In the recorder view a
        /// second wishlist is always refused.
        /// </summary>
        public bool addWishlistItem(WishlistItem wishlistItem)
        {
            if (allWishlists.Values.FirstOrDefault((item) => item.WishlistUID == wishlistItem.WishlistUID) != null)
                return false;

            if (allWishlists.ContainsKey(wishlistItem.ListItemId))
                return false;

            if (allWishlists.Count >= maxWishlistsCountAllowed())
                return false;

            allWishlists[wishlistItem.ListItemId] = wishlistItem;

            addWishlistInListboxSortedByName(wishlistItem);
            onWishlistAddedOrRemoved();

            lock (mapWishlistUIDToName)
            {
                mapWishlistUIDToName[wishlistItem.WishlistUID] = wishlistItem.WishlistName;                                    
            }
            
            return true;
        }

        /// <summary>
        /// Inserts before the first item whose name sorts after the new one, or before the button.
        /// With [Alpha, Zeta, button] a new "Mid" goes to index 1. The button is added first and
        /// every insert lands before it, so it stays last.
        /// </summary>
        private void addWishlistInListboxSortedByName(WishlistItem wishlistItem)
        {            
            for (int index = 0; index < WishlistsListboxItems.Count; ++index)
                if (0 < compareWishlistNames(WishlistsListboxItems[index], wishlistItem) || WishlistsListboxItems[index].isButton())
                {
                    WishlistsListboxItems.Insert(index, wishlistItem);
                    return;
                }

            // Reached only if the list box holds no button item and no larger name.
            WishlistsListboxItems.Add(wishlistItem);
        }

        /// <summary>
        /// Data for an item id that is not known is ignored.
        /// </summary>
        public void updateWishlistData(jData.wishlist.Wishlist newData, string clientUID)
        {
            WishlistItem wishlistItem = getWishlistByItemId(newData.itemID);
            if (wishlistItem != null)
            {
                wishlistItem.updateWishlistItem(newData, clientUID);

                lock (mapWishlistUIDToName)
                {
                    mapWishlistUIDToName[wishlistItem.WishlistUID] = wishlistItem.WishlistName;
                }

                // The current wishlist also refreshes the shown name and pushes its new fulfilling
                // state into the tree.
                if (CurrentWishlistItem == wishlistItem)
                {
                    CurrentWishlistName = wishlistItem.WishlistName;
                    WishesTree.setWishlistState(wishlistItem.FulfillingState);
                }
            }
        }

        /// <summary>
        /// Removes each known id from the dictionary and the list box; unknown ids are skipped, and
        /// the wishlist count flag is refreshed only when something was removed.
        /// </summary>
        public void removeWishlistItems(List<int> itemIdList)
        {
            if (itemIdList != null)
            {
                int previousCount = allWishlists.Count;
                foreach (int itemId in itemIdList)
                    if (allWishlists.ContainsKey(itemId))
                    {
                        WishlistsListboxItems.Remove(allWishlists[itemId]);
                        allWishlists.Remove(itemId);
                    }
                   
                if (previousCount != allWishlists.Count)                
                    onWishlistAddedOrRemoved();
            }
        }

        public void removeWishlistItem(WishlistItem wishlist)
        {
            if (allWishlists.Remove(wishlist.ListItemId))
            {
                WishlistsListboxItems.Remove(wishlist);
                onWishlistAddedOrRemoved();
            }
        }

        private void onWishlistAddedOrRemoved()
        {
            ThereIsMoreThanOneWishlist = 1 < allWishlists.Count;
        }

        private bool thereIsMoreThanOneWishlist;
        public bool ThereIsMoreThanOneWishlist
        {
            get { return thereIsMoreThanOneWishlist; }
            private set { SetAndNotify(ref thereIsMoreThanOneWishlist, value, nameof(ThereIsMoreThanOneWishlist)); }
        }

        private bool isSearchUserControlVisible = true;
        public bool IsSearchUserControlVisible
        {
            get { return this.isSearchUserControlVisible; }
            set { SetAndNotify(ref isSearchUserControlVisible, value, nameof(IsSearchUserControlVisible)); }
        }

        private bool isShowWishlistsPanelChecked;
        public virtual bool IsShowWishlistsPanelChecked
        {
            get { return this.isShowWishlistsPanelChecked; }
            set
            {
                // SetAndNotify returns true only for a real change, so the config is written only
                // then.
                if (SetAndNotify(ref isShowWishlistsPanelChecked, value, nameof(IsShowWishlistsPanelChecked)))
                    CMusicFinderConfig.Instance.ShowWishlistsPanel = value;
            }
        }

        private bool isEnoughWidthForWishlistsPanel;
        public virtual bool IsEnoughWidthForWishlistsPanel
        {
            get { return isEnoughWidthForWishlistsPanel; }
            set { SetAndNotify(ref isEnoughWidthForWishlistsPanel, value, nameof(IsEnoughWidthForWishlistsPanel)); }
        }

        private string currentWishlistName = String.Empty;

        public string CurrentWishlistName
        {
            get { return currentWishlistName; }
            set { SetAndNotify(ref currentWishlistName, value, nameof(CurrentWishlistName)); }
        }

        private WishlistItem        currentWishlistItem;        

        public WishlistItem         CurrentWishlistItem           
        {
            get { return currentWishlistItem; }
            protected set
            {
                // Only a different wishlist triggers work: the old one is marked unselected and
                // the new one selected, and its name and fulfillment job become current. Setting
                // null clears the name but keeps the previous fulfillment parameters.
                if (this.currentWishlistItem != value)
                {                    
                    if (this.currentWishlistItem != null)
                        currentWishlistItem.IsWishlistItemSelected = false;

                    this.currentWishlistItem = value;

                    if (currentWishlistItem != null)
                    {
                        currentWishlistItem.IsWishlistItemSelected = true;

                        CurrentWishlistName = currentWishlistItem.WishlistName;
                        CurrentFulfillmentParameters = currentWishlistItem.CurrentFulfillmentJob;
                    }
                    else
                        CurrentWishlistName = String.Empty;

                    Notify(nameof(CurrentWishlistItem));
                }
            }
        }
        public static WishlistFulfillmentJobParameters CurrentFulfillmentParameters     { get; private set; } 
        /// <summary>
        /// Any media type other than Audio counts as video.
        /// </summary>
        public  static   bool   isCurrentMediaTypeVideo() { return CurrentFulfillmentParameters.FulfillmentMediaType != ManagedInterfaces.MediaTypes.Audio ; }

        /// <summary>
        /// Besides selecting the wishlist, pushes its state into the tree and saves its name to the
        /// WishGroup setting; null resets the tree to Idle and clears the saved name.
        /// </summary>
        public void setCurrentWishlist(WishlistItem wishlist)
        {
            CurrentWishlistItem = wishlist;

            if (wishlist != null)
            {
                WishesTree.setWishlistState(wishlist.FulfillingState);
                CMusicFinderConfig.Instance.WishGroup = wishlist.WishlistName;
            }
            else
            {
                WishesTree.setWishlistState(WishlistState.Idle);
                CMusicFinderConfig.Instance.WishGroup = string.Empty;
            }
        }

        /// <summary>
        /// Returns the wishlist whose name was saved; if none matches, the first list box item,
        /// which is a wishlist because the button stays last. Null when there are no wishlists.
        /// </summary>
        public WishlistItem getCurrentWishlistFromRegistry()
        {
            WishlistItem returnValue = null;
            if (hasWishlists())
            {
                string savedWishlistName = CMusicFinderConfig.Instance.WishGroup;
                returnValue = getWishlistByName(savedWishlistName);

                if (returnValue == null)
                    returnValue = WishlistsListboxItems[0];
            }

            return returnValue;         
        }

        /// <summary>
        /// Returns the wishlist after the current one, wrapping to the first when the next entry is
        /// the button. When the current one is not in the list, IndexOf gives -1, the index becomes
        /// 0 and the first wishlist is returned as well.
        /// </summary>
        public WishlistItem getWishlistAfterTheCurrentWishlist()
        {
            if (hasWishlists())
            {
                if(CurrentWishlistItem != null)
                {
                    int index = WishlistsListboxItems.IndexOf(CurrentWishlistItem) + 1;
                    if (0 <= index && index < WishlistsListboxItems.Count 
                        && !WishlistsListboxItems[index].isButton())
                    {
                        return WishlistsListboxItems[index];
                    }
                }

                return WishlistsListboxItems[0];
            }

            return null;
        }

        /// <summary>
        /// Exact, case-sensitive match; returns null when nothing matches.
        /// </summary>
        public WishlistItem getWishlistByName(string wishlistName)
        {
            foreach (WishlistItem currentWishlist in allWishlists.Values)
                if (currentWishlist.WishlistName == wishlistName)
                    return currentWishlist;

            return null;
        }

        public string getNextAvailableWishlistName(string initialProposedName)
        {
            return getNextAvailableWishlistName(initialProposedName, 0);
        }
        /// <summary>
        /// Compares names ignoring case and appends a growing number until the name is free: with
        /// "Wishlist" and "wishlist 1" taken, "Wishlist" yields "Wishlist 2".
        /// </summary>
        private string getNextAvailableWishlistName(string initialProposedName, int suffixCounter)
        {            
            string bestProposedName = suffixCounter > 0 ? string.Format("{0} {1}", initialProposedName, suffixCounter) : initialProposedName;

            foreach (WishlistItem currentWishlist in allWishlists.Values)
                if (string.Compare(currentWishlist.WishlistName, bestProposedName, true) == 0)
                    return getNextAvailableWishlistName(initialProposedName, suffixCounter + 1);
                
            return bestProposedName;
        }

        public bool IsAnyFulfillingInProgress { get; private set; }
        public void updateFulfillingStatus()
        {
            // True when any wishlist reports IsFulfilling.
            IsAnyFulfillingInProgress = allWishlists.Values.FirstOrDefault((item) => item.IsFulfilling) != null;
        }

        private WishesSortMethod currentSortMethod;
        public WishesSortMethod CurrentSortMethod
        {
            get { return currentSortMethod;}
            set
            {
                if(SetAndNotify(ref currentSortMethod, value, nameof(CurrentSortMethod)))
                {
                    // The config stores the enum as its int value.
                    CMusicFinderConfig.Instance.WishesSortMethod = (int)value;
                    // WishesViewData keeps the same setting for the other views.
                    WishesViewData.Instance.CurrentSortMethod = value;
                }
            }
        }
        private void readCurrentSortMethodFromRegistry()
        {
            int sortMethodFromRegistry = CMusicFinderConfig.Instance.WishesSortMethod;
            // Values stored in the config that are not defined in WishesSortMethod are ignored,
            // leaving the default sort method.
            if (Enum.IsDefined(typeof(WishesSortMethod), sortMethodFromRegistry))
                CurrentSortMethod = (WishesSortMethod) sortMethodFromRegistry;
        }
    }
}
