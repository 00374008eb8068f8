namespace Wishlist
{
    /// <summary>
    /// Interface of Wishlist component
    /// </summary>
    public interface IWishlistComponent
    {
        /// <summary>
        /// Reads only the wishlist name from the given file path.
        /// </summary>
        string getWishlistNameFromA1wishFile(string filePath);
        void openCommunityUrl(string wishCommunityUrl);
        bool uploadWishesFileToCommunity(string filePath);
    }
}
