using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BelsaTra.Utils;
using IxroVex.TormeraEvents;
using IxroVex.TormeraServerAPI;
using jData.events;
using jData.events.List;
using ManagedInterfaces;
using Wishlist;

namespace IxroVex.Wishes
{
    /// <summary>
    /// The wishes tab's business logic: it creates the WishesTabDataModel and keeps it, the wishes
    /// tree, WishInformation and the listeners of CurrentWishlistChangesNotifier in step with the
    /// server's wishlists. The lists are read once (load), then followed through the server's list
    /// events of functionality "wishlist" (resources WishlistsResource and WishesResource). It also
    /// sends the wish and unwish requests of other parts and loads the clip-id filter.
    /// Server events arrive on the events thread and are handled on the GUI thread.
    /// </summary>
    public class WishesBusinessLogic
    {
        public static WishesBusinessLogic Instance { get; private set; }

        public WishesBusinessLogic()
        {
            DataModel = new WishesTabDataModel();
            StationsQualityInfos = new WishesStationsQualityInfos();
            StationsQualityInfos.loadFromRegistry();
            Instance = this;
        }

        public WishesTabDataModel DataModel { get; private set; }
        public WishesStationsQualityInfos StationsQualityInfos { get; private set; }

        /// <summary>
        /// This computer's id, under which the server reports its fulfillment state.
        /// </summary>
        public string ClientUID
        {
            get { return TormeraInfo.Instance.GetUUID(); }
        }

        public static string ClipIdFilterFolder
        {
            get { return Path.Combine(GenUtils.LocalAppDataRoot, "Wishes"); }
        }

        #region start
        /// <summary>
        /// Loads the clip-id filter, subscribes to the server's wishlist events and sets the
        /// callback for finished fulfillment jobs. Called once at start.
        /// </summary>
        public void Initialize()
        {
            try
            {
                Directory.CreateDirectory(ClipIdFilterFolder);
                ClipIdFilter.Instance.loadFiles(ClipIdFilterFolder);
            }
            catch (Exception ex)
            {
                Logger.Instance().WriteLog(LogLevels.Error, "WishesBusinessLogic: clip id filter not loaded: " + ex.Message);
            }

            foreach (string functionality in new[] { WishlistAPI.Functionality, WishlistAPI.ViewsFunctionality })
            {
                TormeraEventsFacade.Instance.AddMessageListener(functionality, WishlistAPI.WishlistsResource, onWishlistsEvent);
                TormeraEventsFacade.Instance.AddMessageListener(functionality, WishlistAPI.WishesResource, onWishesEvent);
            }
            WishlistItem.actionOnFulfilledWishlist = onWishlistFulfilled;
            BaseWish.wishOperationHandler = onWishOperation;
        }

        /// <summary>
        /// Wishes given from other parts (e.g. the radio's "add artist to wishlist"); the server
        /// calls run off the calling thread.
        /// </summary>
        private void onWishOperation(IList<BaseWish> wishes, WishOperation operation)
        {
            var list = wishes?.Where(w => w != null).ToList();
            if (list == null || list.Count == 0)
                return;
            Task.Run(() =>
            {
                try
                {
                    if (operation == WishOperation.Add)
                        addWishesToCurrentWishlist(list);
                    else
                        removeWishesFromCurrentWishlist(list);
                }
                catch (Exception ex)
                {
                    Logger.Instance().WriteLog(LogLevels.Error, "WishesBusinessLogic.onWishOperation: " + ex.Message);
                }
            });
        }

        /// <summary>
        /// Puts the wishes on the current wishlist, leaving out those already on it.
        /// </summary>
        public bool addWishesToCurrentWishlist(IEnumerable<BaseWish> wishes)
        {
            var wishlist = DataModel.CurrentWishlistItem;
            if (wishlist == null || wishes == null)
                return false;
            var present = DataModel.WishesTree.getAllWishes().Select(w => w.convert2BaseWish()).Where(w => w != null).ToList();
            var toAdd = wishes.Where(w => w != null && !present.Any(p => p.isSameWish(w))).ToList();
            if (toAdd.Count == 0)
                return false;
            return WishlistAPI.addWishes(wishlist.WishlistUID, toAdd.Select(toServerWish));
        }

        /// <summary>
        /// Takes the wishes off the current wishlist (those found in the tree).
        /// </summary>
        public bool removeWishesFromCurrentWishlist(IEnumerable<BaseWish> wishes)
        {
            var wishlist = DataModel.CurrentWishlistItem;
            if (wishlist == null || wishes == null)
                return false;
            var list = wishes.Where(w => w != null).ToList();
            var ids = DataModel.WishesTree.getAllWishes().Where(w => list.Any(b => b.isSameWish(w.convert2BaseWish()))).Select(w => w.ServerListItemId).ToList();
            return ids.Count > 0 && WishlistAPI.removeWishes(wishlist.WishlistUID, ids);
        }

        public void Uninitialize()
        {
            foreach (string functionality in new[] { WishlistAPI.Functionality, WishlistAPI.ViewsFunctionality })
            {
                TormeraEventsFacade.Instance.RemoveMessageListener(functionality, WishlistAPI.WishlistsResource, onWishlistsEvent);
                TormeraEventsFacade.Instance.RemoveMessageListener(functionality, WishlistAPI.WishesResource, onWishesEvent);
            }
            if (WishlistItem.actionOnFulfilledWishlist == (Action<string, WishlistFulfillmentReason>)onWishlistFulfilled)
                WishlistItem.actionOnFulfilledWishlist = null;
            if (BaseWish.wishOperationHandler == (Action<IList<BaseWish>, WishOperation>)onWishOperation)
                BaseWish.wishOperationHandler = null;
        }

        /// <summary>
        /// Reads the wishlists from the server (on a worker thread) and opens the one opened last.
        /// </summary>
        public Task LoadAsync()
        {
            return Task.Run(() =>
            {
                jData.ListView wishlists = null;
                try
                {
                    wishlists = WishlistAPI.getWishlists();
                }
                catch (Exception ex)
                {
                    Logger.Instance().WriteLog(LogLevels.Error, "WishesBusinessLogic.LoadAsync: " + ex.Message);
                }
                if (wishlists != null)
                    UIDispatcher.BeginInvoke(() => applyWishlists(wishlists.data));
            });
        }

        /// <summary>
        /// Replaces all wishlists by the given server items and opens the one stored as the current
        /// one (or the first).
        /// </summary>
        public void applyWishlists(IEnumerable<jData.ListItem> items)
        {
            var wishlists = (items ?? Enumerable.Empty<jData.ListItem>()).OfType<jData.wishlist.Wishlist>()
                .Select(w => new WishlistItem(w, ClientUID)).ToList();
            DataModel.initAllWishlists(wishlists);
            onFulfillingStateMayHaveChanged(false);
            openWishlist(DataModel.getCurrentWishlistFromRegistry());
        }
        #endregion

        #region wishlists
        /// <summary>
        /// Makes the wishlist the current one and loads its wishes; null closes the current one.
        /// </summary>
        public void openWishlist(WishlistItem wishlist)
        {
            bool changed = DataModel.CurrentWishlistItem != wishlist;
            DataModel.setCurrentWishlist(wishlist);

            IEnumerable<WishItem> removed = DataModel.WishesTree.removeAllWishItems();
            if (removed != null)
                CurrentWishlistChangesNotifier.Instance.notifyWishesRemoved(removed);
            publishWishes();

            if (wishlist != null)
            {
                string uid = wishlist.WishlistUID;
                Task.Run(() =>
                {
                    jData.ListView wishes = null;
                    try
                    {
                        wishes = WishlistAPI.getWishes(uid);
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance().WriteLog(LogLevels.Error, "WishesBusinessLogic.openWishlist: " + ex.Message);
                    }
                    if (wishes?.data != null)
                        UIDispatcher.BeginInvoke(() =>
                        {
                            // The user may have opened another wishlist meanwhile.
                            if (DataModel.CurrentWishlistItem?.WishlistUID == uid)
                                addWishes(wishes.data, null);
                        });
                });
            }
            onFulfillingStateMayHaveChanged(changed);
        }

        private void onWishlistFulfilled(string wishlistName, WishlistFulfillmentReason reason)
        {
            Logger.Instance().WriteLog(LogLevels.Info, string.Format("Wishlist \"{0}\" finished: {1}", wishlistName, reason));
            onFulfillingStateMayHaveChanged(false);
        }

        private void onFulfillingStateMayHaveChanged(bool isCurrentWishlistChanged)
        {
            DataModel.updateFulfillingStatus();
            CurrentWishlistChangesNotifier.Instance.notifyFulfillingInProgress(isCurrentWishlistChanged,
                DataModel.IsAnyFulfillingInProgress,
                DataModel.CurrentWishlistItem != null && DataModel.CurrentWishlistItem.IsFulfilling);
        }
        #endregion

        #region wishes
        public static Dictionary<string, object> toServerWish(BaseWish wish)
        {
            string kind = wish is ArtistWish ? "artist" : wish is CompilationWish ? "compilation" : wish is ArtistAlbumWish ? "album" : "track";
            return new Dictionary<string, object>
            {
                { "kind", kind },
                { "uid", wish.HasValidUID ? wish.WishUID : string.Empty },
                { "artist", wish.Artist },
                { "title", wish.Title },
            };
        }

        private void addWishes(IList items, int? predecessorItemId)
        {
            List<WishItem> added = DataModel.WishesTree.addWishItemsFromServer(items, predecessorItemId);
            publishWishes();
            CurrentWishlistChangesNotifier.Instance.notifyWishesAdded(added.Where(w => !w.isChildItem()));
        }

        /// <summary>
        /// Hands the current wishes to WishInformation, so the searches can mark wished items, and
        /// refreshes the wished marks of the search screen.
        /// </summary>
        private void publishWishes()
        {
            WishInformation.Instance.updateAllWishes(DataModel.WishesTree.getAllWishes());
            WishesAndSearchBusinessLogicBase.Instance?.updateAllShownItemsWishedState();
        }
        #endregion

        #region server events
        private void onWishlistsEvent(TormeraAPIEventBase tormeraEvent)
        {
            UIDispatcher.BeginInvoke(() => handleWishlistsEvent(tormeraEvent));
        }

        public void handleWishlistsEvent(TormeraAPIEventBase tormeraEvent)
        {
            if (tormeraEvent is RefreshList)
            {
                LoadAsync();
                return;
            }

            List<jData.ListItem> data = (tormeraEvent as ReplaceItems)?.data ?? (tormeraEvent as InsertItems)?.data;
            if (data == null)
                return;

            foreach (var wishlist in data.OfType<jData.wishlist.Wishlist>())
            {
                if (DataModel.getWishlistByItemId(wishlist.itemID) != null)
                    DataModel.updateWishlistData(wishlist, ClientUID);
                else
                    DataModel.addWishlistItem(new WishlistItem(wishlist, ClientUID));
            }

            if (DataModel.CurrentWishlistItem == null && DataModel.hasWishlists())
                openWishlist(DataModel.getCurrentWishlistFromRegistry());
            else
                onFulfillingStateMayHaveChanged(false);
        }

        private void onWishesEvent(TormeraAPIEventBase tormeraEvent)
        {
            UIDispatcher.BeginInvoke(() => handleWishesEvent(tormeraEvent));
        }

        public void handleWishesEvent(TormeraAPIEventBase tormeraEvent)
        {
            if (DataModel.CurrentWishlistItem == null)
                return;

            if (tormeraEvent is RefreshList)
            {
                openWishlist(DataModel.CurrentWishlistItem);
                return;
            }

            var insert = tormeraEvent as InsertItems;
            if (insert?.data != null)
            {
                addWishes(insert.data, insert.predecessorItemID > 0 ? (int?)insert.predecessorItemID : null);
                return;
            }

            var replace = tormeraEvent as ReplaceItems;
            if (replace?.data != null)
            {
                var unknown = new List<jData.ListItem>();
                foreach (var item in replace.data)
                {
                    if (!DataModel.WishesTree.updateWishItems(item))
                        unknown.Add(item);
                }
                if (unknown.Count > 0)
                    addWishes(unknown, null);
                else
                    publishWishes();
            }
        }
        #endregion
    }
}
