namespace IxroVex
{
    /// <summary>
    /// An entry of the user's own part of the left side (own lists, favourite lists).
    /// </summary>
    public class RTListLeftSideOwnItem : RTListLeftSideItem
    {
        public RTListLeftSideOwnItem(jData.broadcast.Label label)
            : base(label)
        {
        }
    }
}
