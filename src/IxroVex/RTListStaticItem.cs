namespace IxroVex
{
    /// <summary>
    /// A label without URL; the parser uses it as a position marker (search, artists header).
    /// </summary>
    public class RTListStaticItem : RTListLabelItem
    {
        public RTListStaticItem(jData.broadcast.Label label)
            : base(label)
        {
        }
    }
}
