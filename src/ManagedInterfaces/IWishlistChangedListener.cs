using System.Collections.Generic;
using IxroVex;

namespace ManagedInterfaces
{
    /// <summary>
    /// Told when wishes are added to or removed from the current wishlist and when wishlist
    /// fulfilment (wish hunting) starts or stops.
    /// </summary>
    public interface IWishlistChangedListener
    {
        void onWishesAdded(IEnumerable<WishItem> addedWishes);

        void onWishesRemoved(IEnumerable<WishItem> removedWishes);

        /// <summary>
        /// Fulfilment state: whether the current wishlist changed, whether any wishlist is being
        /// fulfilled and whether the current one is.
        /// </summary>
        void fulfillingInProgress(bool isCurrentWishlistChanged, bool isAnyWishlistFulfilling, bool isCurrentWishlistFulfilling);
    }
}
