/*
 * A non-selectable, non-playable dashboard tile for one category. It copies the category's name
 * and main-category flag and always opens the btnMae tab by default.
 */
using ManagedInterfaces;

namespace Dashboard
{
    public class GlobalMaeCategory : GlobalItem
    {
        public GlobalMaeCategory(MaeCategoryInfo categoryInfo)
        {
            DefaultTab = ETabButtonsSelection.btnMae;

            CategoryInfo = categoryInfo;
            Name = categoryInfo.Name;
            IsMainCategory = categoryInfo.IsMainCategory;

            // The tile shows the category name unchanged.
            DisplayTitle = Name;

            IsSelectable = false;
            IsPlayable = false;
        }

        public MaeCategoryInfo CategoryInfo
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            protected set;
        }

        public bool IsMainCategory
        {
            get;
            private set;
        }
    }
}
