using ManagedInterfaces;
using SolneTor;

namespace Music
{
    /// <summary>
    /// Base of the tiles and rows of the Music overview. Source is the item of the tab that the
    /// tile shows (a search result, a media file, a server item); the subclasses copy the fields
    /// they display from it. A tile with children can be expanded and collapsed.
    /// </summary>
    public abstract class OverviewItem : BindableObject
    {
        protected OverviewItem(object source)
        {
            this.source = source;
        }

        private object source;
        public object Source
        {
            get { return source; }
            set { SetAndNotify(ref source, value, nameof(Source)); }
        }

        public string Uid { get; set; }
        public OverviewTypes ItemType { get; set; }

        private object coverPath;
        public virtual object CoverPath
        {
            get { return coverPath; }
            set { SetAndNotify(ref coverPath, value, nameof(CoverPath)); }
        }

        private bool hasChildren;
        public bool HasChildren
        {
            get { return hasChildren; }
            set { SetAndNotify(ref hasChildren, value, nameof(HasChildren)); }
        }

        private bool isExpanded;
        /// <summary>
        /// Setting the flag runs Expand or Collapse when it really changes.
        /// </summary>
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (isExpanded == value)
                    return;
                isExpanded = value;
                if (value)
                    Expand();
                else
                    Collapse();
                Notify(nameof(IsExpanded));
            }
        }

        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set { SetAndNotify(ref isSelected, value, nameof(IsSelected)); }
        }

        protected virtual void Expand()
        {
        }

        protected virtual void Collapse()
        {
        }

        /// <summary>
        /// The item the player, the context menu and the record functions work on.
        /// </summary>
        public abstract ItemDisplayData getDisplayItem();
    }
}
