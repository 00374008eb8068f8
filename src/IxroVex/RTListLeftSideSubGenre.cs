namespace IxroVex
{
    /// <summary>
    /// A genre entry of the left side without its own URL (shown under "my genres").
    /// </summary>
    public class RTListLeftSideSubGenre : RTListLeftSideItem
    {
        public RTListLeftSideSubGenre(jData.broadcast.Label label)
            : base(label)
        {
        }
    }
}
