/*
 * Defines a placeholder wish item of the empty-artist dummy track type, with an undefined wish UID
 * and the dummy list item id.
 */
namespace IxroVex
{
    public class Child_ArtistEmptyTrackItemDataModel : WishItem
    {
        public Child_ArtistEmptyTrackItemDataModel()
            : base(WishItemType.EmptyArtistDummyTrack, "UNDEFINED_WISH_UID", DUMMY_LIST_ITEM_ID)
        {
        }
    }
}
