// Replaces BelsaTra.Utils.ObservableCollectionWithLimit<T> of the maker's BelsaTra.Utils library: an observable
// collection that shows at most Limit items (Limit <= 0: no limit). Items past the limit are kept aside in
// order and move in when items are removed or the limit grows.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BelsaTra.Utils
{
    public class ObservableCollectionWithLimit<T> : ObservableCollection<T>
    {
        private readonly List<T> overflow = new List<T>();
        private int limit;

        public ObservableCollectionWithLimit()
        {
        }

        public ObservableCollectionWithLimit(int limit)
        {
            this.limit = limit;
        }

        /// <summary>The most items shown; 0 or less shows all.</summary>
        public int Limit
        {
            get { return limit; }
            set
            {
                if (limit == value)
                    return;
                limit = value;
                Rebalance();
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Limit"));
            }
        }

        /// <summary>All items, the shown ones first, then the ones past the limit.</summary>
        public IEnumerable<T> AllItems
        {
            get
            {
                foreach (var item in this)
                    yield return item;
                foreach (var item in overflow)
                    yield return item;
            }
        }

        private bool IsFull
        {
            get { return limit > 0 && Count >= limit; }
        }

        protected override void InsertItem(int index, T item)
        {
            if (IsFull && index >= Count)
            {
                // added at the end (Add): behind the items already past the limit
                overflow.Add(item);
                return;
            }
            base.InsertItem(index, item);
            Rebalance();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            Rebalance();
        }

        protected override void ClearItems()
        {
            overflow.Clear();
            base.ClearItems();
        }

        private void Rebalance()
        {
            if (limit > 0)
            {
                while (Count > limit)
                {
                    int last = Count - 1;
                    T item = this[last];
                    base.RemoveItem(last);
                    overflow.Insert(0, item);
                }
            }
            while (overflow.Count > 0 && (limit <= 0 || Count < limit))
            {
                T item = overflow[0];
                overflow.RemoveAt(0);
                base.InsertItem(Count, item);
            }
        }
    }
}
