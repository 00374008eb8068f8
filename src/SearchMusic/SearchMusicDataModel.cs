using BelsaTra.ArtistBrowser;
using IxroVex;

namespace SearchMusic
{
    /// <summary>
    /// The data model of the music search tab (search, top artists, own artists, charts and the
    /// Music Zoom map). Besides the search results it builds the history entry that stands for
    /// what the tab shows now.
    /// </summary>
    public class SearchMusicDataModel : SearchResultsDataModel
    {
        public SearchMusicDataModel()
        {
        }

        public bool IsMusicZoomTabSelected
        {
            get { return CommonSW.SelectedTab == SearchTabType.MusicZoom || CommonSW.IsMusicUniverseVisible; }
        }

        private Music.HistoryItem currentProposalHistoryItem;
        /// <summary>
        /// The history entry made last for the tab's current state; reset when going back in the
        /// history.
        /// </summary>
        public Music.HistoryItem CurrentProposalHistoryItem
        {
            get { return currentProposalHistoryItem; }
            set { SetAndNotify(ref currentProposalHistoryItem, value, "CurrentProposalHistoryItem"); }
        }

        /// <summary>
        /// The Music history entry for the main item the tab shows now, remembering the search
        /// tab it is shown in (a Music Zoom entry on the map). The entry's main item is the Music
        /// main item, so going back sets it again. Null when there is no main item or it asks
        /// for no history.
        /// </summary>
        public Music.HistoryItem createCurrentHistoryItem()
        {
            SearchProposalItem mainItem = Music.MusicBusinessLogic.Instance.DataModel.MainItemSelection;
            if (mainItem == null || mainItem.DontCreateHistoryItem)
                return null;

            SearchTabType tab = CommonSW.SelectedTab;
            SearchHistoryItem item = IsMusicZoomTabSelected
                ? new SearchHistoryItem_MusicZoom(mainItem)
                : new SearchHistoryItem(mainItem, tab == SearchTabType.NoSelection ? SearchTabType.Search : tab);

            CurrentProposalHistoryItem = item;
            return item;
        }
    }
}
