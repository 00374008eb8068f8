namespace Wishlist
{
    /// <summary>
    /// Wish for one track of an artist.
    /// </summary>
    public class TrackWish : BaseWish
    {
        public TrackWish(string trackUid, string artist, string title)
            : base(trackUid, artist, title)
        {
        }
    }
}
