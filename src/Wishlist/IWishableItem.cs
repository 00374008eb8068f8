namespace Wishlist
{
    /// <summary>
    /// An item of a list or dropdown that can be put on the wishlist: it reports and stores its
    /// wished state and hands out the wish that describes it.
    /// </summary>
    public interface IWishableItem
    {
        bool isWished();
        void setWished(bool wished);
        BaseWish getWishItem();
    }
}
