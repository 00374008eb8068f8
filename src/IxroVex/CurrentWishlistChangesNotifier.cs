using System;
using System.Collections.Generic;
using System.Linq;
using BelsaTra.Utils;
using ManagedInterfaces;

namespace IxroVex
{
    /// <summary>
    /// Tells the registered listeners (the music organizer, the searches) when wishes were added
    /// to or removed from the current wishlist and when the fulfillment state changed. A listener
    /// that throws is logged and the others are still told.
    /// </summary>
    public class CurrentWishlistChangesNotifier
    {
        public static CurrentWishlistChangesNotifier Instance { get; } = new CurrentWishlistChangesNotifier();

        private readonly List<IWishlistChangedListener> listeners = new List<IWishlistChangedListener>();

        private CurrentWishlistChangesNotifier()
        {
        }

        /// <summary>
        /// A listener is registered once, however often it is added.
        /// </summary>
        public void addWishlistChangesListener(IWishlistChangedListener listener)
        {
            if (listener == null)
                return;
            lock (listeners)
            {
                if (!listeners.Contains(listener))
                    listeners.Add(listener);
            }
        }

        public void removeWishlistChangesListener(IWishlistChangedListener listener)
        {
            lock (listeners)
            {
                listeners.Remove(listener);
            }
        }

        private void forEachListener(Action<IWishlistChangedListener> action, string what)
        {
            List<IWishlistChangedListener> snapshot;
            lock (listeners)
            {
                snapshot = listeners.ToList();
            }
            foreach (var listener in snapshot)
            {
                try
                {
                    action(listener);
                }
                catch (Exception ex)
                {
                    Logger.Instance().WriteLog(LogLevels.Error, "CurrentWishlistChangesNotifier." + what + ": " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Nothing is sent for an empty list.
        /// </summary>
        public void notifyWishesAdded(IEnumerable<WishItem> addedWishes)
        {
            var list = addedWishes?.ToList();
            if (list == null || list.Count == 0)
                return;
            forEachListener(l => l.onWishesAdded(list), "notifyWishesAdded");
        }

        public void notifyWishesRemoved(IEnumerable<WishItem> removedWishes)
        {
            var list = removedWishes?.ToList();
            if (list == null || list.Count == 0)
                return;
            forEachListener(l => l.onWishesRemoved(list), "notifyWishesRemoved");
        }

        public void notifyFulfillingInProgress(bool isCurrentWishlistChanged, bool isAnyWishlistFulfilling, bool isCurrentWishlistFulfilling)
        {
            forEachListener(l => l.fulfillingInProgress(isCurrentWishlistChanged, isAnyWishlistFulfilling, isCurrentWishlistFulfilling), "notifyFulfillingInProgress");
        }
    }
}
