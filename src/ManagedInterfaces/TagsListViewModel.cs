using System.Collections.ObjectModel;

namespace ManagedInterfaces
{
    /// <summary>
    /// A list of tag proposals (e.g. the movies an autotagger found) with the one the user
    /// selected.
    /// </summary>
    public class TagsListViewModel : BindableObject
    {
        private TagsViewModel selectedItem;

        public ObservableCollection<TagsViewModel> Items { get; private set; } = new ObservableCollection<TagsViewModel>();

        /// <summary>
        /// The selected proposal; null when none is selected.
        /// </summary>
        public TagsViewModel SelectedItem
        {
            get { return selectedItem; }
            set { SetAndNotify(ref selectedItem, value, nameof(SelectedItem), nameof(HasSelection)); }
        }

        public bool HasSelection
        {
            get { return selectedItem != null; }
        }

        public bool IsEmpty
        {
            get { return Items.Count == 0; }
        }

        /// <summary>
        /// Replaces the proposals; the selection is cleared.
        /// </summary>
        public void setItems(System.Collections.Generic.IEnumerable<TagsViewModel> items)
        {
            Items.Clear();
            if (items != null)
            {
                foreach (TagsViewModel item in items)
                {
                    Items.Add(item);
                }
            }
            SelectedItem = null;
            Notify(nameof(IsEmpty));
        }
    }
}
