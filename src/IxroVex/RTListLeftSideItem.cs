namespace IxroVex
{
    /// <summary>
    /// An entry of the left side restriction list (genres, countries ...). IsSelected follows the
    /// restriction values the server reports for the view.
    /// </summary>
    public class RTListLeftSideItem : RTListLabelItem
    {
        private bool isSelected;

        public RTListLeftSideItem(jData.broadcast.Label label)
            : base(label)
        {
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set { SetAndNotify(ref isSelected, value, "IsSelected"); }
        }
    }
}
