/*
 * Models a wished track, built either from a local artist and title or from server Track data. It
 * derives the list label and hands server state to the base class. The reviewed-version flag is
 * not taken from its own client state; it is recomputed from the child tracks whenever one of them
 * reports an update.
 */
using System;
using IxroVex.Utils;
using jData.media;
using jData;
using jData.wishlist;
using StringUtils = BelsaTra.Utils.StringUtils;
using Wishlist;

namespace IxroVex
{
    public class Track_WishItemDataModel : WishItem
    {
        /// <summary>
        /// A locally created wish has no server identity yet, so it gets the undefined UID and the
        /// dummy list item id.
        /// </summary>
        public Track_WishItemDataModel(string artist, string title)
            : base(WishItemType.WishedTrack, "UNDEFINED_WISH_UID", DUMMY_LIST_ITEM_ID)
        {
            this.Artist = artist;
            this.Title = title;

            // A null or empty artist gives a label of the title alone. For example, artist "" and
            // title "X" give "X", while "A" and "X" give "A - X".
            this.WishesListBoxDisplayName = string.IsNullOrEmpty(this.Artist) ? this.Title : this.Artist + " - " + this.Title;
        }

        public Track_WishItemDataModel(jData.wishlist.Track serverData)
            : base(WishItemType.WishedTrack, serverData.trackUID, serverData.itemID)
        {
            this.Artist = serverData.artist;
            this.Title = serverData.title;
            // The server's importance value is stored as Likelyhood.
            this.Likelyhood = serverData.importance;
            this.Album = serverData.album;
            
            this.WishesListBoxDisplayName = string.IsNullOrEmpty(this.Artist) ? this.Title : this.Artist + " - " + this.Title;

            this.setCoverPath(serverData.coverURL);

            base.updateWishItemState(serverData.clientState, serverData.fulfillmentState);
        }

        public override void updateWishItem(Object obj)
        {
            var newData = obj as jData.wishlist.Track;

            if(newData != null)
                base.updateWishItemState(newData.clientState, newData.fulfillmentState);
        }

        public override void onChildWasUpdated()
        {
            // The flag is recomputed as an OR over all child tracks, and becomes false when there
            // are none. updateStateAppearance runs only when the result differs from the previous
            // value, which avoids redundant refreshes.
            var oldIsReviewedTrackVersionExisting = this.IsReviewedTrackVersionExisting;
            
            this.IsReviewedTrackVersionExisting = false;

            foreach (var track in this.Tracks)
            {
                if (track.IsReviewedTrackVersionExisting)
                    this.IsReviewedTrackVersionExisting = true;
            }

            if (oldIsReviewedTrackVersionExisting != this.IsReviewedTrackVersionExisting)
                this.updateStateAppearance();
        }

        protected override void updateIsReviewedTrackVersionExisting(ClientState clientState)
        {
            // The wish's own client state is ignored here, so only onChildWasUpdated can set this
            // flag to true.
            this.IsReviewedTrackVersionExisting = false;
        }

        public override BaseWish convert2BaseWish()
        {
            // Only the UID, artist and title are carried over; the album, importance and cover are
            // not.
            return new TrackWish(this.WishUID, this.Artist, this.Title);
        }
    }
}
