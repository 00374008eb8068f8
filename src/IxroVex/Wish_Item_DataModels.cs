/*
 * Defines the artist and the album or compilation wish items. Each can be built locally from plain
 * names, with a placeholder UID and list item id, or from a server record, and each refreshes its
 * client and fulfillment state from a matching server object and converts itself into a BaseWish
 * for the wishlist layer. Album items also derive a count of locally available tracks from their
 * child tracks and cache their BaseWish, rebuilding it when the number of child tracks changes.
 */
using System.Collections.Generic;

using Wishlist;
using System.Windows;

using jData;
using jData.media;
using jData.wishlist;

namespace IxroVex
{
    public class Artist_WishItemDataModel : WishItem
    {
        /// <summary>
        /// Locally created wishes carry the placeholder "UNDEFINED_WISH_UID" and DUMMY_LIST_ITEM_ID
        /// in place of server-assigned identifiers.
        /// </summary>
        public Artist_WishItemDataModel(string artist)
            : base(WishItemType.Artist, "UNDEFINED_WISH_UID", DUMMY_LIST_ITEM_ID)
        {
            // The artist name serves both as the Artist value and as the text shown in the wishes
            // list box.
            WishesListBoxDisplayName = Artist = artist;
        }
        public Artist_WishItemDataModel(jData.wishlist.Artist serverData):
            base(WishItemType.Artist, serverData.artistUID, serverData.itemID)
        {
            WishesListBoxDisplayName    = Artist = serverData.artist;
            Likelyhood                  = serverData.importance;
            setCoverPath(serverData.coverUrl);

            updateWishItemState(serverData.clientState, serverData.fulfillmentState);
        }
       
        public override void updateWishItem(object obj)
        {
            // Objects that are not a server Artist record are ignored, leaving the current state
            // unchanged.
            jData.wishlist.Artist artistInfo = obj as jData.wishlist.Artist;
            if (artistInfo != null)
            {
                updateWishItemState(artistInfo.clientState, artistInfo.fulfillmentState);                
            }
        }

        protected override void updateIsReviewedTrackVersionExisting(jData.wishlist.ClientState clientState)
        {
            // Artist wishes report no reviewed track version whatever the client state says.
            IsReviewedTrackVersionExisting = false;
        }

        public override BaseWish convert2BaseWish()
        {
            return new ArtistWish(WishUID, Artist);
        }
    }

    public class Album_WishItemDataModel : WishItem
    {
        public Album_WishItemDataModel(string artist, string album)
            : base((string.IsNullOrEmpty(artist) ? WishItemType.Compilation : WishItemType.ArtistAlbum), "UNDEFINED_WISH_UID", DUMMY_LIST_ITEM_ID)
        {
            Artist      = artist;
            WishesListBoxDisplayName = Album = album;
        }
        public Album_WishItemDataModel(jData.wishlist.Album serverData):
            base(WishItemType.ArtistAlbum, serverData.albumUID, serverData.itemID)
        {
            Artist                      = serverData.albumArtist;
            Album                       = serverData.name;
            Likelyhood                  = serverData.importance;

            // The display text is "Artist - Album" with the year appended in parentheses with no
            // space, so artist "A", album "B" and year "1999" give "A - B(1999)"; an empty year
            // adds nothing.
            WishesListBoxDisplayName    = string.Format("{0} - {1}", Artist, Album);
            if (!string.IsNullOrEmpty(serverData.year))
                WishesListBoxDisplayName += string.Format("({0})", serverData.year);

            setCoverPath(serverData.coverUrl);
        }
        public Album_WishItemDataModel(jData.wishlist.Compilation serverData):
            base(WishItemType.Compilation, serverData.compilationUID, serverData.itemID)
        {
            // Compilations have no single artist, so Artist is set to an empty string and the
            // display text is the compilation name alone.
            Artist                      = string.Empty;
            Album                       = serverData.compilation;
            Likelyhood                  = serverData.importance;
            WishesListBoxDisplayName    = Album;

            setCoverPath(serverData.coverUrl);

            updateWishItemState(serverData.clientState, serverData.fulfillmentState);
        }

        public override void updateWishItem(object obj)
        {
            // The server record type expected depends on the kind of album; a record of the other
            // kind, or any other object, is ignored.
            if (IsCompilationAlbum)
            {
                jData.wishlist.Compilation compilationInfo = obj as jData.wishlist.Compilation;
                if (compilationInfo != null)
                {
                    updateWishItemState(compilationInfo.clientState, compilationInfo.fulfillmentState);
                }
            }
            else
            {
                jData.wishlist.Album albumInfo = obj as jData.wishlist.Album;
                if (albumInfo != null)
                {
                    updateWishItemState(albumInfo.clientState, albumInfo.fulfillmentState);
                }
            }
        }

        /// <summary>
        /// Counts child tracks with at least one local copy: three tracks with
        /// LocallyAvailableCount 0, 2 and 1 give AvailableTracksCount 2.
        /// </summary>
        public override void onChildWasUpdated()
        {
            int availableTracks = 0;
            foreach (var item in Tracks)
                if (0 < item.LocallyAvailableCount)
                    ++availableTracks;
     
            AvailableTracksCount = availableTracks;            
        }
        
        private BaseWish baseWish = null; // baseWish serves as a cache
        /// <summary>
        /// Number of child tracks when the cached BaseWish was built; -1 before the first build.
        /// </summary>
        private int baseWishTracksCount = -1;
        public override BaseWish convert2BaseWish()
        {
            // Rebuilt when tracks were added or removed since it was made.
            if (baseWish == null || baseWishTracksCount != Tracks.Count)
            {
                baseWishTracksCount = Tracks.Count;
                // Each child track becomes a TrackWish with its own UID, artist and title, in the
                // order of Tracks.
                List<TrackWish> trackWishes = new List<TrackWish>();
                foreach (WishItem track in Tracks)
                    trackWishes.Add(new TrackWish(track.WishUID, track.Artist, track.Title));

                // The album's own WishUID is passed both as the wish UID and as the last
                // constructor argument.
                if (IsCompilationAlbum)
                    baseWish = new CompilationWish(WishUID, Album, trackWishes, WishUID); 
                else
                    baseWish = new ArtistAlbumWish(WishUID, Artist, Album, trackWishes, WishUID);
            }
            
            return baseWish;
        }

        protected override void updateIsReviewedTrackVersionExisting(jData.wishlist.ClientState clientState)
        {
            IsReviewedTrackVersionExisting = false;
        }
    }
}
