/*
 * Genre and subgenre entries for the TV programs side list. A genre's expanded state is stored by
 * name in a static set shared by every instance, so a genre rebuilt later with the same name opens
 * in the same state.
 */
namespace TVPrograms
{
    using System.Collections.Generic;
    using jData.broadcast.tv;

    public class TvSubGenreItem : TVProgramsLeftViewItem
    {
        public TvSubGenreItem(Subgenre subGenre, bool isSelected) : base(subGenre, isSelected)
        {
            // Set here so sub-genres show indented beneath their parent genre.
            IsIndented = true;
        }
    }

    public class TvGenreItem : TVProgramsLeftViewItem
    {
        /// <summary>
        /// Keyed by Name, so genres with the same name share one expanded state; entries stay for
        /// the life of the process.
        /// </summary>
        public static HashSet<string> expandedItems = new HashSet<string>();
        protected bool isExpanded;

        public List<TVProgramsLeftViewItem> SubGenres = new List<TVProgramsLeftViewItem>();

        public TvGenreItem(Genre genre, bool isSelected) : base(genre, isSelected)
        {
            isExpanded = expandedItems.Contains(Name);
        }

        public override bool IsExpanded
        {
            get => isExpanded;
            set
            {
                // Notifies the view first, then records the change so new instances pick it up in
                // their constructor.
                SetAndNotify(ref isExpanded, value, nameof(IsExpanded));
                if (value)
                {
                    expandedItems.Add(Name);
                }
                else
                {
                    expandedItems.Remove(Name);
                }
            }
        }
    }
}
