using BelsaTra.ArtistBrowser;
using ManagedInterfaces;
using SearchMusic;

namespace IxroVex
{
    /// <summary>
    /// A history entry of the search area: the search proposal that was shown and the search tab
    /// it was shown in. It is also an entry of the Music history (main tab Music), so going back
    /// there restores the search tab and the proposal.
    /// </summary>
    public class SearchHistoryItem : Music.HistoryItem
    {
        public SearchHistoryItem(SearchProposalItem proposal, SearchTabType tabType)
            : base(proposal, TormeraTabViews.MUSIC)
        {
            TabType = tabType;
        }

        public SearchProposalItem ProposalItem
        {
            get { return MainProposalItem; }
        }

        public SearchTabType TabType { get; private set; }

        public override string TabName
        {
            get { return BelsaTra.Utils.GUIUtils.GetStringResource("SearchTab_" + TabType, TabType.ToString()); }
        }

        /// <summary>
        /// Text of the entry in the history dropdown.
        /// </summary>
        public override string DisplayText
        {
            get { return ProposalItem?.SearchProposal_DisplayText ?? string.Empty; }
        }

        /// <summary>
        /// Same kind of entry, same tab and an equal proposal.
        /// </summary>
        public virtual bool isSameHistoryItem(SearchHistoryItem other)
        {
            if (other == null || other.GetType() != GetType() || other.TabType != TabType)
                return false;
            if (ProposalItem == null || other.ProposalItem == null)
                return ProposalItem == other.ProposalItem;
            return ProposalItem.Equals(other.ProposalItem);
        }

        public override bool IsSameHistoryItem(Music.HistoryItem other)
        {
            var searchItem = other as SearchHistoryItem;
            return searchItem != null && isSameHistoryItem(searchItem);
        }
    }
}
