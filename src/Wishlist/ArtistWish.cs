namespace Wishlist
{
    /// <summary>
    /// Wish for all tracks of one artist.
    /// </summary>
    public class ArtistWish : BaseWish
    {
        public ArtistWish(string artistUid, string artist)
            : base(artistUid, artist, string.Empty)
        {
        }
    }
}
