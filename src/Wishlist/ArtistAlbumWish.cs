using System.Collections.Generic;

namespace Wishlist
{
    /// <summary>
    /// Wish for one album of an artist, optionally with the track wishes it consists of.
    /// AlbumUID is the album's catalogue uid, which may differ from the wish uid.
    /// </summary>
    public class ArtistAlbumWish : BaseWish
    {
        public ArtistAlbumWish(string albumUid, string artist, string album)
            : this(albumUid, artist, album, null, albumUid)
        {
        }

        public ArtistAlbumWish(jData.media.Album albumData)
            : this(albumData.albumUID, albumData.artist, albumData.name)
        {
        }

        public ArtistAlbumWish(string wishUid, string artist, string album, List<TrackWish> tracks, string albumUid)
            : base(wishUid, artist, album)
        {
            Tracks = tracks ?? new List<TrackWish>();
            AlbumUID = albumUid;
        }

        public string Album { get { return Title; } }
        public string AlbumUID { get; private set; }
        public List<TrackWish> Tracks { get; private set; }
    }
}
