namespace IxroVex
{
    /// <summary>
    /// Fulfillment state of a wishlist on this computer, as the server reports it. Idle is 0, the
    /// state of a wishlist that was never started here.
    /// </summary>
    public enum WishlistState
    {
        Idle,
        Fulfilling,
        AwaitingNewWishes,
        Stopping,
        Stopped,
        Fulfilled,
        Exhausted
    }
}
