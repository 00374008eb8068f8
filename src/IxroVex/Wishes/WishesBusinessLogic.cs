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
    /// sends wish, unwish and start/stop requests and loads the clip-id filter.
    /// Server events arrive on the events thread and are handled on the GUI thread.
    /// </summary>
    public class WishesBusinessLogic : IWishlistComponent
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

        public void openNextWishlist()
        {
            openWishlist(DataModel.getWishlistAfterTheCurrentWishlist());
        }

        /// <summary>
        /// Creates a wishlist under a name not used yet (the given one, or "name 1", "name 2" ...).
        /// </summary>
        public WishlistItem createWishlist(string proposedName)
        {
            string name = DataModel.getNextAvailableWishlistName(string.IsNullOrWhiteSpace(proposedName) ? GUIUtils.GetStringResource("Wishes_NewWishlistName", "Wishlist") : proposedName.Trim());
            jData.wishlist.Wishlist created = WishlistAPI.createWishlist(name);
            if (created == null)
                return null;

            var item = DataModel.getWishlistByItemId(created.itemID);
            if (item == null)
            {
                item = new WishlistItem(created, ClientUID);
                if (!DataModel.addWishlistItem(item))
                    return null;
            }
            openWishlist(item);
            return item;
        }

        public bool deleteWishlist(WishlistItem wishlist)
        {
            if (wishlist == null || wishlist.isButton() || !WishlistAPI.deleteWishlist(wishlist.WishlistUID))
                return false;
            bool wasCurrent = DataModel.CurrentWishlistItem == wishlist;
            DataModel.removeWishlistItem(wishlist);
            if (wasCurrent)
                openWishlist(DataModel.getCurrentWishlistFromRegistry());
            return true;
        }

        /// <summary>
        /// Starts the fulfillment of the wishlist on this computer with its job parameters, or
        /// stops it when it runs. Requests are not sent while an earlier one waits for its answer.
        /// </summary>
        public bool startStopFulfilling(WishlistItem wishlist, bool finishRecordingsFirst)
        {
            if (wishlist == null || wishlist.isButton() || !wishlist.AreServerRequestsAllowed)
                return false;

            bool ok = wishlist.IsFulfilling
                ? WishlistAPI.stopFulfillment(wishlist.WishlistUID, ClientUID, finishRecordingsFirst)
                : WishlistAPI.startFulfillment(wishlist.WishlistUID, ClientUID, buildFulfillmentJob(wishlist));
            if (ok)
                wishlist.onStartStopFulfillingRequest(finishRecordingsFirst);
            return ok;
        }

        /// <summary>
        /// The job in the server's form, from the wishlist's job parameters and the radio quality
        /// settings for wish hunting.
        /// </summary>
        public Dictionary<string, object> buildFulfillmentJob(WishlistItem wishlist)
        {
            WishlistFulfillmentJobParameters p = wishlist.CurrentFulfillmentJob;
            var job = new Dictionary<string, object>();
            job["av"] = WishlistAPI.getTextFromMediaType(p.FulfillmentMediaType);

            if (p.UseRadioSource && !StationsQualityInfos.allFormatsAreDisabled())
            {
                var formats = StationsQualityInfos.formatForFulfillmentJob();
                job["recordRadio"] = new Dictionary<string, object>
                {
                    { "formatToMinumumBitrate", new Dictionary<string, object> { { "mp3", formats.mp3 }, { "aac", formats.aac }, { "wma", formats.wma } } }
                };
            }
            else
                job["recordRadio"] = null;

            job["downloadPortal"] = p.UseSearchMusicSource ? new Dictionary<string, object>() : null;
            job["keepRunningEvenIfAllWishesAreFulfilled"] = !p.AutoStopIfFulfilled;

            string strategy;
            switch (p.ArtistWishesSelection)
            {
                case ArtistWishesSelectionType.TopHitsOnly: strategy = "tophits"; break;
                case ArtistWishesSelectionType.WellKnownTracks: strategy = "wellknown"; break;
                case ArtistWishesSelectionType.CompleteOfficialDiscography: strategy = "discography"; break;
                default: strategy = "everything"; break;
            }
            job["perWishedConceptTargetLimits"] = new Dictionary<string, object>
            {
                { "maxVersionsPerTrack", p.MaxVersionsPerTrack ?? string.Empty },
                { "maxTracksPerArtist", p.MaxTracksPerArtist ?? string.Empty },
                { "limitTargetType", p.CountingMusicCollection ? "collectionCounts" : string.Empty },
                { "strategyArtistWishes", strategy },
            };

            var limits = new Dictionary<string, object>();
            switch (wishlist.JobLimitType)
            {
                case FulfillingJobType.DataAmount:
                    limits["limitType"] = "sizeOfFilesAdded";
                    limits["sizeOfFilesAdded"] = (double)wishlist.MaxMegabytesOrMinutes;
                    break;
                case FulfillingJobType.EndTime:
                    limits["limitType"] = "endTime";
                    limits["time"] = DateTime.Now.AddMinutes(wishlist.MaxMegabytesOrMinutes).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
                    break;
                default:
                    limits["limitType"] = "unlimited";
                    break;
            }
            job["perFulfillmentSessionLimits"] = limits;
            return job;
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
        /// <summary>
        /// Puts the items' wishes on the current wishlist (nothing happens without one). Items
        /// already wished are left out. True when the server took the request; the new wishes
        /// then arrive as list events.
        /// </summary>
        public bool wishItems(IEnumerable<IWishableItem> items)
        {
            var wishlist = DataModel.CurrentWishlistItem;
            if (wishlist == null || items == null)
                return false;

            var wishes = items.Where(i => i != null && !i.isWished()).Select(i => i.getWishItem()).Where(w => w != null).ToList();
            if (wishes.Count == 0)
                return false;

            bool ok = WishlistAPI.addWishes(wishlist.WishlistUID, wishes.Select(toServerWish));
            if (ok)
            {
                foreach (var item in items)
                    item.setWished(true);
            }
            return ok;
        }

        /// <summary>
        /// Removes the wishes of the items from the current wishlist (the wishes found in the tree
        /// by kind and name or uid).
        /// </summary>
        public bool unwishItems(IEnumerable<IWishableItem> items)
        {
            var wishlist = DataModel.CurrentWishlistItem;
            if (wishlist == null || items == null)
                return false;

            var itemList = items.Where(i => i != null).ToList();
            var wishes = itemList.Select(i => i.getWishItem()).Where(w => w != null).ToList();
            var ids = DataModel.WishesTree.getAllWishes()
                .Where(w => wishes.Any(b => b.isSameWish(w.convert2BaseWish())))
                .Select(w => w.ServerListItemId).ToList();
            if (ids.Count == 0)
                return false;

            bool ok = WishlistAPI.removeWishes(wishlist.WishlistUID, ids);
            if (ok)
            {
                foreach (var item in itemList)
                    item.setWished(false);
            }
            return ok;
        }

        /// <summary>
        /// Removes the selected wishes of the tree from the current wishlist.
        /// </summary>
        public bool removeSelectedWishes()
        {
            var wishlist = DataModel.CurrentWishlistItem;
            var ids = DataModel.getSelectedWishes().Select(w => w.ServerListItemId).ToList();
            if (wishlist == null || ids.Count == 0)
                return false;
            return WishlistAPI.removeWishes(wishlist.WishlistUID, ids);
        }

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

        private void removeWishes(List<int> itemIds)
        {
            var removed = DataModel.WishesTree.removeWishItemsByListItemId(itemIds).ToList();
            publishWishes();
            CurrentWishlistChangesNotifier.Instance.notifyWishesRemoved(removed.Where(w => !w.isChildItem()));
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

        #region IWishlistComponent (.a1wish files, community)
        public string getWishlistNameFromA1wishFile(string filePath)
        {
            return WishlistFile.ReadName(filePath);
        }

        public void openCommunityUrl(string wishCommunityUrl)
        {
            if (!string.IsNullOrEmpty(wishCommunityUrl))
                BrowserHelper.OpenUrl(wishCommunityUrl);
        }

        /// <summary>
        /// Shares the wishlist file with the community (server); false when the file cannot be
        /// read or the server refuses it.
        /// </summary>
        public bool uploadWishesFileToCommunity(string filePath)
        {
            string name = WishlistFile.ReadName(filePath);
            if (name == null)
                return false;
            var wishes = WishlistFile.ReadWishes(filePath);
            return WishlistAPI.uploadToCommunity(name, wishes.Select(toServerWish));
        }

        /// <summary>
        /// Writes the current wishlist to a .a1wish file.
        /// </summary>
        public bool exportCurrentWishlist(string filePath)
        {
            var wishlist = DataModel.CurrentWishlistItem;
            if (wishlist == null || string.IsNullOrEmpty(filePath))
                return false;
            WishlistFile.Save(filePath, wishlist.WishlistName, DataModel.WishesTree.getAllWishes().Select(w => w.convert2BaseWish()));
            return true;
        }

        /// <summary>
        /// Creates a wishlist from a .a1wish file (under a free name) and puts its wishes on it.
        /// </summary>
        public WishlistItem importWishlistFile(string filePath)
        {
            string name = WishlistFile.ReadName(filePath);
            if (name == null)
                return null;
            var item = createWishlist(name);
            if (item != null)
                WishlistAPI.addWishes(item.WishlistUID, WishlistFile.ReadWishes(filePath).Select(toServerWish));
            return item;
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
