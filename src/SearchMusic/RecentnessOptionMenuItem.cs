using System;

namespace SearchMusic
{
    /// <summary>
    /// One entry of the charts recentness menu: a recentness (hot, popular, evergreen), a time
    /// period (a year or a decade) or a layout entry (separator, time header). RequestParam is the
    /// value the server request carries; IsTimeperiod tells which of the two parameters it is.
    /// </summary>
    public class RecentnessOptionMenuItem : ManagedInterfaces.BindableObject
    {
        public RecentnessOptionMenuItem(RecentnessMenuItemType itemType, string displayText, string requestParam, bool isTimeperiod)
        {
            ItemType = itemType;
            DisplayText = displayText ?? string.Empty;
            RequestParam = requestParam;
            IsTimeperiod = isTimeperiod;
        }

        public RecentnessMenuItemType ItemType { get; private set; }
        public string DisplayText { get; private set; }
        public string RequestParam { get; private set; }
        public bool IsTimeperiod { get; private set; }

        /// <summary>
        /// Separators and headers only structure the menu and cannot be chosen.
        /// </summary>
        public bool IsSelectable
        {
            get { return ItemType != RecentnessMenuItemType.Separator && ItemType != RecentnessMenuItemType.TimeHeader; }
        }

        public bool IsSeparator { get { return ItemType == RecentnessMenuItemType.Separator; } }

        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set { SetAndNotify(ref isSelected, value, "IsSelected"); }
        }

        /// <summary>
        /// Two entries are the same option when kind and request value are equal.
        /// </summary>
        public bool isSameOption(RecentnessOptionMenuItem other)
        {
            return other != null && other.ItemType == ItemType && other.IsTimeperiod == IsTimeperiod
                && string.Equals(other.RequestParam, RequestParam, StringComparison.Ordinal);
        }

        public override string ToString()
        {
            return DisplayText;
        }
    }
}
