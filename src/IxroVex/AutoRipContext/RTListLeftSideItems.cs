/*
 * Defines left-side list items: a favlist item that can be dragged and accepts drops of Artist,
 * keyed by full type name, and an edit-styles item built on a new Label.
 */
using jData;
using jData.broadcast;

namespace IxroVex.AutoRipContext
{
    public class RTListLeftSideFavlistItem : RTListLeftSideOwnItem
    {
        public RTListLeftSideFavlistItem(FavList favlist) : base(favlist)
        {
            IsDragSource = true;
            DropTargetForTypes.Add(typeof(Artist).FullName);
        }

        public string FavlistUid
        {
            // Yields null when the wrapped item is not a FavList.
            get { return (this.JDataListItem as FavList)?.favListUID; }
        }
    }

    public class RTListLeftSideEditStylesItem : RTListLeftSideOwnItem
    {
        public RTListLeftSideEditStylesItem() : base(new jData.broadcast.Label())
        {
        }
    }


}
