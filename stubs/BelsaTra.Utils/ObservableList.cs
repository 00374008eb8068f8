// Replaces BelsaTra.Utils.ObservableList<T> of the maker's BelsaTra.Utils library: an observable list with
// range operations that report one reset instead of one change per item.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace BelsaTra.Utils
{
    public class ObservableList<T> : ObservableCollection<T>
    {
        public ObservableList()
        {
        }

        public ObservableList(IEnumerable<T> items) : base(items)
        {
        }

        public void AddRange(IEnumerable<T> items)
        {
            if (items == null)
                return;
            CheckReentrancy();
            bool any = false;
            foreach (var item in items)
            {
                Items.Add(item);
                any = true;
            }
            if (any)
                RaiseReset();
        }

        /// <summary>Replaces all items by the given ones.</summary>
        public void Reset(IEnumerable<T> items)
        {
            CheckReentrancy();
            Items.Clear();
            if (items != null)
                foreach (var item in items)
                    Items.Add(item);
            RaiseReset();
        }

        private void RaiseReset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
