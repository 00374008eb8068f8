using BelsaTra.ArtistBrowser;
using ManagedInterfaces;

namespace Music
{
    /// <summary>
    /// One entry of the Music navigation history: the main item (search proposal) that was shown
    /// and the main tab it was shown in. Subclasses add the view state of their tab.
    /// </summary>
    public class HistoryItem
    {
        public HistoryItem(SearchProposalItem mainProposalItem)
            : this(mainProposalItem, TormeraTabViews.MUSIC)
        {
        }

        public HistoryItem(SearchProposalItem mainProposalItem, TormeraTabViews mainTab)
        {
            MainProposalItem = mainProposalItem;
            MainTab = mainTab;
        }

        public SearchProposalItem MainProposalItem { get; }

        /// <summary>
        /// The main tab that is switched to before the entry is applied.
        /// </summary>
        public TormeraTabViews MainTab { get; protected set; }

        /// <summary>
        /// Display name of the sub tab the entry belongs to; null when the entry has none.
        /// </summary>
        public virtual string TabName
        {
            get { return null; }
        }

        /// <summary>
        /// Text the history dropdown shows for the entry.
        /// </summary>
        public virtual string DisplayText
        {
            get
            {
                string text = MainProposalItem?.SearchProposal_DisplayText ?? string.Empty;
                return string.IsNullOrEmpty(TabName) ? text : text + " (" + TabName + ")";
            }
        }

        /// <summary>
        /// An entry without a main item, or with one that asks for no history, cannot be applied.
        /// </summary>
        public virtual bool CanApplyHistoryItem
        {
            get { return MainProposalItem != null && !MainProposalItem.DontCreateHistoryItem; }
        }

        public virtual bool IsSameHistoryItem(HistoryItem other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return MainTab == other.MainTab
                && (MainProposalItem == null ? other.MainProposalItem == null : MainProposalItem.Equals(other.MainProposalItem));
        }

        public override string ToString()
        {
            return DisplayText;
        }
    }
}
