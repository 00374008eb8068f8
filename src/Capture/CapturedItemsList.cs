using System;
using System.Collections.Generic;
using System.Linq;

namespace Capture
{
    /// <summary>
    /// All items of a data model, the ones the user filtered away, and the filter text; gives the
    /// items to show. Thread-safe.
    /// </summary>
    public class CapturedItemsList
    {
        private readonly object listLock = new object();
        private readonly List<CapturedItem> items = new List<CapturedItem>();
        private readonly HashSet<CapturedItem> filteredAway = new HashSet<CapturedItem>();
        private string filterText = string.Empty;

        public void Add(CapturedItem item)
        {
            lock (listLock)
            {
                if (!items.Contains(item))
                {
                    items.Add(item);
                }
            }
        }

        public bool Remove(CapturedItem item)
        {
            lock (listLock)
            {
                filteredAway.Remove(item);
                return items.Remove(item);
            }
        }

        /// <summary>
        /// Hides the item from the shown list; it stays among all items.
        /// </summary>
        public void FilterAway(CapturedItem item)
        {
            lock (listLock)
            {
                if (items.Contains(item))
                {
                    filteredAway.Add(item);
                }
            }
        }

        public void Clear()
        {
            lock (listLock)
            {
                items.Clear();
                filteredAway.Clear();
            }
        }

        public string FilterText
        {
            get { lock (listLock) return filterText; }
            set { lock (listLock) filterText = value ?? string.Empty; }
        }

        public List<CapturedItem> All
        {
            get { lock (listLock) return new List<CapturedItem>(items); }
        }

        /// <summary>
        /// Items not filtered away whose name, artist, title, album or site contains the filter
        /// text (case-insensitive), newest first.
        /// </summary>
        public List<CapturedItem> Visible
        {
            get
            {
                lock (listLock)
                {
                    return items.Where(i => !filteredAway.Contains(i) && matches(i, filterText)).Reverse().ToList();
                }
            }
        }

        private static bool matches(CapturedItem item, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return true;
            }

            var core = item.CoreItem;
            var fields = new[] { core.Description, core.Name, core.Tags.Artist, core.Tags.Title, core.Tags.Album, core.SiteHintName, core.Domain };
            return fields.Any(f => !string.IsNullOrEmpty(f) && f.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}
