/*
 * Contract for music business logic. It covers searching from history, custom search proposals,
 * selecting and validating the main item, refreshing news, and exposing an overview logic object.
 */
namespace Music
{
    public interface IMusicChildBusinessLogic
    {
        MainItemButtonStates MainItemButtonState { get; }

        void SearchByItemFromHistory(HistoryItem historyItem);
        jData.media.SearchProposalResults GetCustomSearchProposalResults(string text, int limit);
        void OnSelectionDoneInSearchProposals(BelsaTra.ArtistBrowser.SearchProposalItem proposalItem, bool selectionWasMadeInEditBox);
        bool ApplyMainItemSelection();
        bool IsProposalValid(BelsaTra.ArtistBrowser.SearchProposalItem proposal);
        /// <summary>
        /// Gives validity as a bool and a message through invalidMessage, which every implementer
        /// must assign before returning, as C# requires of out parameters.
        /// </summary>
        bool IsMainItemValid(BelsaTra.ArtistBrowser.SearchProposalItem proposalItem, out string invalidMessage);
        void OnInvalidMainItem();
        void RefreshNews();

        OverviewBusinessLogic OverviewBusinessLogic { get; }
    }
}
