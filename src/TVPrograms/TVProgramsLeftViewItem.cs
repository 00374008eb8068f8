namespace TVPrograms
{
    using jData;
    using ManagedInterfaces;

    /// <summary>
    /// An entry of the TV guide's left filter (a channel, genre or day) with its selection. The
    /// server knows the entry by its item ID, which is what the selection sends back.
    /// </summary>
    public class TVProgramsLeftViewItem : BindableObject
    {
        private bool isSelected;
        private bool isIndented;

        public TVProgramsLeftViewItem(ListItem item, bool isSelected)
        {
            ItemId = item.itemID;
            ValueForServer = item.itemID.ToString();
            this.isSelected = isSelected;

            if (item is jData.broadcast.tv.Genre)
            {
                var genre = (jData.broadcast.tv.Genre)item;
                Name = genre.text;
                Count = genre.count;
                Logo = genre.logo;
            }
            else if (item is jData.broadcast.tv.Channel)
            {
                var channel = (jData.broadcast.tv.Channel)item;
                Name = channel.text;
                Count = channel.count;
                Logo = channel.logo;
            }
            else if (item is jData.broadcast.tv.Date)
            {
                var date = (jData.broadcast.tv.Date)item;
                Name = date.text;
                Count = date.count;
            }
            else if (item is jData.broadcast.Label)
            {
                var label = (jData.broadcast.Label)item;
                Name = label.text;
                Count = label.count;
                Logo = label.logo;
            }
            Name = Name ?? string.Empty;
        }

        public int ItemId { get; private set; }

        /// <summary>
        /// What the request's left selection holds for this entry.
        /// </summary>
        public string ValueForServer { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// Number of programmes behind the entry; 0 or less shows none.
        /// </summary>
        public int Count { get; private set; }

        public string Logo { get; private set; }

        public bool IsSelected
        {
            get { return isSelected; }
            set { SetAndNotify(ref isSelected, value, nameof(IsSelected)); }
        }

        /// <summary>
        /// Sub-entries (sub-genres) are shown indented under their parent.
        /// </summary>
        public bool IsIndented
        {
            get { return isIndented; }
            protected set { SetAndNotify(ref isIndented, value, nameof(IsIndented)); }
        }

        /// <summary>
        /// Only entries with sub-entries (genres) can be expanded.
        /// </summary>
        public virtual bool IsExpanded
        {
            get { return false; }
            set { }
        }
    }
}
