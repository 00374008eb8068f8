using System;
using System.Collections.Generic;

namespace Wishlist
{
    /// <summary>
    /// One wish as the wishlist knows it: an artist, an album of an artist, a compilation or a
    /// track. WishUID is the server uid ("UNDEFINED_WISH_UID" while the server has not given one);
    /// two wishes are the same wish when their uids are equal or, if one of them has no uid yet,
    /// when kind and names are equal ignoring case.
    /// </summary>
    public abstract class BaseWish
    {
        public const string UNDEFINED_WISH_UID = "UNDEFINED_WISH_UID";

        /// <summary>
        /// Puts wishes on (or takes them off) the current wishlist; set by the wishes logic, null
        /// while there is none.
        /// </summary>
        public static Action<IList<BaseWish>, WishOperation> wishOperationHandler;

        protected BaseWish(string wishUid, string artist, string title)
        {
            WishUID = string.IsNullOrEmpty(wishUid) ? UNDEFINED_WISH_UID : wishUid;
            Artist = artist ?? string.Empty;
            Title = title ?? string.Empty;
        }

        public string WishUID { get; protected set; }
        public string Artist { get; protected set; }
        /// <summary>
        /// Album, compilation or track title; empty for an artist wish.
        /// </summary>
        public string Title { get; protected set; }

        public bool HasValidUID
        {
            get { return !string.IsNullOrEmpty(WishUID) && WishUID != UNDEFINED_WISH_UID; }
        }

        public bool isSameWish(BaseWish other)
        {
            if (other == null || other.GetType() != GetType())
                return false;
            if (HasValidUID && other.HasValidUID)
                return string.Equals(WishUID, other.WishUID, StringComparison.Ordinal);
            return string.Equals(Artist.Trim(), other.Artist.Trim(), StringComparison.OrdinalIgnoreCase)
                && string.Equals(Title.Trim(), other.Title.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Title) ? Artist : (string.IsNullOrEmpty(Artist) ? Title : Artist + " - " + Title);
        }
    }
}
