using SearchMusic;

namespace Wishlist
{
    /// <summary>
    /// A track row of the wishlist's artist browser: a catalogue track that can be put on the
    /// wishlist as a track wish.
    /// </summary>
    public class WishesArtistBrowserTrack : SearchItemBase, IWishableItem
    {
        public WishesArtistBrowserTrack(jData.media.Track track)
        {
            ServerData = track;
            TrackUID = track?.trackUID;
            ArtistUID = track?.artistUID;
            Artist = track?.artist ?? string.Empty;
            Title = track?.title ?? string.Empty;
        }

        public jData.media.Track ServerData { get; private set; }
        public string TrackUID { get; private set; }
        public string ArtistUID { get; private set; }

        private TrackWish trackWish;

        bool IWishableItem.isWished()
        {
            return IsWished;
        }

        void IWishableItem.setWished(bool wished)
        {
            IsWished = wished;
        }

        BaseWish IWishableItem.getWishItem()
        {
            return trackWish ?? (trackWish = new TrackWish(TrackUID, Artist, Title));
        }

        public override string ToString()
        {
            return Artist + " - " + Title;
        }
    }
}
