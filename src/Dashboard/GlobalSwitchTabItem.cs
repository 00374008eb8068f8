/*
 * A non-selectable dashboard item that names a tab in TabType, kept separate from the inherited
 * DefaultTab.
 */
using ManagedInterfaces;

namespace Dashboard
{
    public class GlobalSwitchTabItem : GlobalItem
    {
        public GlobalSwitchTabItem(ETabButtonsSelection tabType)
        {
            TabType = tabType;
            IsSelectable = false;
        }

        public ETabButtonsSelection TabType
        {
            get;
            private set;
        }
    }
}
