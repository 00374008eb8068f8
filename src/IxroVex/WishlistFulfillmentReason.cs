namespace IxroVex
{
    /// <summary>
    /// Why a fulfillment job of a wishlist ended: all wishes fulfilled, its limit reached, nothing
    /// more to find, or stopped.
    /// </summary>
    public enum WishlistFulfillmentReason
    {
        Fulfilled,
        ReachedLimit,
        Exhausted,
        Stopped
    }
}
