namespace Wishlist
{
    /// <summary>
    /// What BaseWish.wishOperationHandler does with the wishes it is given.
    /// </summary>
    public enum WishOperation
    {
        Add,
        Remove
    }
}
