namespace ManagedInterfaces
{
    /// <summary>
    /// One tab button of the left pane: its tab, caption resource, group and whether the user
    /// shows it.
    /// </summary>
    public class TabButtonSelectionData : BindableObject
    {
        private bool isButtonVisible;

        public TabButtonSelectionData(ETabButtonsSelection tab, TabResNames resName, TabButtonGroupType groupType, bool isButtonVisible)
        {
            TabButtonsSelection = tab;
            ResName = resName;
            GroupType = groupType;
            this.isButtonVisible = isButtonVisible;
        }

        public ETabButtonsSelection TabButtonsSelection { get; private set; }

        public TabResNames ResName { get; private set; }

        public TabButtonGroupType GroupType { get; private set; }

        /// <summary>
        /// False when the user hid the tab in the options.
        /// </summary>
        public bool IsButtonVisible
        {
            get { return isButtonVisible; }
            set { SetAndNotify(ref isButtonVisible, value); }
        }
    }
}
