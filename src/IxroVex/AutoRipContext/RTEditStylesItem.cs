/*
 * Defines three list items: a label named by the localized "EditStyles" resource, an artist item
 * adding nothing to its base, and a separator item.
 */
using jData.broadcast;
using BelsaTra.Utils;

namespace IxroVex.AutoRipContext
{
    public class RTEditStylesItem : RTListLabelItem
    {
        public RTEditStylesItem() : base()
        {
            Name = GUIUtils.GetStringResource("EditStyles");
        }
    }

    public class RTListArtistItem_WithoutNavigation : RTListArtistItem
    {
        public RTListArtistItem_WithoutNavigation(Artist art) : base(art)
        {
        }
    }

    public class RTSeparatorItem : RTListItem
    {
        public RTSeparatorItem() : base()
        {
        }
    }
}
