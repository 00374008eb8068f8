namespace IxroVex
{
    /// <summary>
    /// A genre label of the radio browse view.
    /// </summary>
    public class RTListGenreItem : RTListLabelItem
    {
        public RTListGenreItem(jData.broadcast.Genre label)
            : base(label)
        {
        }
    }
}
