/*
 * Wraps a server ResultingTrack as a wish item. The constructor copies the artist, title, album
 * and cover, and builds the list label from the artist, the title and, for album children, the
 * track number. Server state is handed to the base class at construction and again whenever
 * updateWishItem receives matching data.
 */
using System;
using IxroVex.Utils;
using jData.media;
using ManagedInterfaces;
using jData.wishlist;
using Wishlist;
using StringUtils = BelsaTra.Utils.StringUtils;

namespace IxroVex
{
    public class ResultingTrackItem : WishItem
    {
        // for initialization of empty album tracks
        protected ResultingTrackItem()
            : base(WishItemType.ResultTrack, "UNDEFINED_WISH_UID", DUMMY_LIST_ITEM_ID)
        {
        }

        /// <summary>
        /// trackInfo must not be null, because its trackUID and itemID are read before the body
        /// runs.
        /// </summary>
        public ResultingTrackItem(jData.wishlist.ResultingTrack trackInfo, bool displayArtistName, bool isAlbumChild)
            : base(WishItemType.ResultTrack, trackInfo.trackUID, trackInfo.itemID)
        {
            this.Artist = trackInfo.artist;
            this.Title = trackInfo.title;
            this.isAlbumChild = isAlbumChild;
            this.Album = trackInfo.album;

            this.setCoverPath(trackInfo.coverURL);

            // The track number is passed only for album children. Otherwise the empty string makes
            // initTrackDisplayName add no prefix.
            this.initTrackDisplayName(displayArtistName, isAlbumChild ? trackInfo.trackNr : string.Empty);

            base.updateWishItemState(trackInfo.clientState, trackInfo.fulfillmentState);
        }

        private bool isAlbumChild;

        protected void initTrackDisplayName(bool displayArtistName, string trackIndex)
        {
            // Example: with artist "A", title "T", displayArtistName true and trackIndex "3", the
            // label becomes "3 A - T". With displayArtistName false and no index, it is just "T".
            this.WishesListBoxDisplayName = displayArtistName ? this.Artist + " - " + this.Title : this.Title;

            if (!string.IsNullOrEmpty(trackIndex))
                this.WishesListBoxDisplayName = trackIndex + " " + this.WishesListBoxDisplayName;
        }
        
        public override void updateWishItem(Object obj)
        {
            // Objects that are not a ResultingTrack, including null, are ignored, so the item
            // keeps its previous state.
            var newData = obj as jData.wishlist.ResultingTrack;

            if (newData != null)
                base.updateWishItemState(newData.clientState, newData.fulfillmentState);
        }

        protected override void updateIsReviewedTrackVersionExisting(ClientState clientState)
        {
            // A null client state counts as no reviewed version existing.
            this.IsReviewedTrackVersionExisting = clientState != null ? clientState.isReviewedTrackVersionExisting : false;
        }
    }
}
