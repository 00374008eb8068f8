namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// A pinned view shown in the pin bar; selecting it navigates to the pinned URL.
    /// </summary>
    public class RTListPinbarItem : RTListLabelItem
    {
        public RTListPinbarItem(jData.broadcast.PinnedItem pinnedItem)
            : base(pinnedItem)
        {
            IsPinned = true;
        }
    }
}
