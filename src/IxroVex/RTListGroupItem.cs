namespace IxroVex
{
    /// <summary>
    /// Group header row of the radio list; it stands where the parser found a group marker.
    /// </summary>
    public class RTListGroupItem : RTListItem
    {
        public RTListGroupItem()
        {
        }
    }
}
