namespace IxroVex
{
    /// <summary>
    /// A country label of the radio browse view.
    /// </summary>
    public class RTListCountryItem : RTListLabelItem
    {
        public RTListCountryItem(jData.broadcast.Country label)
            : base(label)
        {
        }
    }
}
