/*
 * Defines album rows for search lists that can be wished. A shared base sets the cover, the
 * top-hits flag and the wish item, and two subclasses only build the display text. isImage decides
 * whether a row is an image row with a cached cover or a header row without one.
 */
using MOP;
using System;
using log4net;
using BelsaTra.ArtistBrowser;
using BelsaTra.Utils;
using IxroVex.Utils;

namespace SearchMusic
{
    /// <summary>
    /// Answers the IRichPanelItem queries from isImage alone. A non-image row is a header, and no
    /// row is a normal item or spans two lines.
    /// </summary>
    public abstract class ListView_AlbumBase : SearchMusicItemBase, IRichPanelItem, Wishlist.IWishableItem
    {
        protected ListView_AlbumBase(jData.media.Album albumData, bool isImage, bool isTopHits, Wishlist.BaseWish wishItem) : base(albumData, false)
        {
            this.isImage = isImage;
            this.wishItem = wishItem;
            // The cover is loaded only for image rows; header rows keep AlbumCover null.
            this.AlbumCover = isImage ? new CachedImage(albumData.coverUrl) : null;
            this.IsTopHits = isTopHits;
        }

        public String AlbumDisplayName { get; protected set; }
        public CachedImage AlbumCover { get; protected set; }
        public bool IsTopHits { get; protected set; }

        public bool isHeaderItem() { return (!this.isImage); }

        public bool isImageItem() { return this.isImage; }

        public bool isNormalItem() { return false; }

        public bool displayOnTwoLines() { return false; }

        private bool isImage;

        #region >> wishable item

        private Wishlist.BaseWish wishItem;

        /// <summary>
        /// The wish interface is implemented explicitly and forwards to IsWished, and getWishItem
        /// returns the wish given to the constructor.
        /// </summary>
        bool Wishlist.IWishableItem.isWished() { return IsWished; }

        void Wishlist.IWishableItem.setWished(bool wished) { IsWished = wished; }

        Wishlist.BaseWish Wishlist.IWishableItem.getWishItem() { return this.wishItem; }

        #endregion
    }

    public class ListView_TopHitsItem : ListView_AlbumBase
    {
        public ListView_TopHitsItem(jData.media.Album albumData, Wishlist.ArtistWish wishItem, bool isImage) : base(albumData, isImage, true, wishItem)
        {
            // Shows the wish's artist, a dash and the album name.
            this.AlbumDisplayName = wishItem.Artist + " - " + albumData.name;
        }
    }

    public class ListView_AlbumItem : ListView_AlbumBase
    {
        public ListView_AlbumItem(jData.media.Album albumData, bool isImage) : base(albumData, isImage, false, new Wishlist.ArtistAlbumWish(albumData))
        {
            this.AlbumDisplayName = albumData.name;
            // The year is appended only when present. Name Blue with year 1999 shows as "Blue,
            // 1999"; with an empty year it shows just "Blue".
            if (!String.IsNullOrEmpty(albumData.year))
                this.AlbumDisplayName += ", " + albumData.year;
        }
    }
}
