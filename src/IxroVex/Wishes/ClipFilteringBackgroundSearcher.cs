using System.Collections.Generic;
using IxroVex.TormeraServerAPI;
using PluginPlaylists;
using SearchMusic;

namespace IxroVex.Wishes
{
    /// <summary>
    /// A background searcher that leaves out the results whose clip was downloaded once already
    /// (ClipIdFilter: the page of the result, audio and video kept apart), so wish fulfillment
    /// does not load the same clip again. Everything else is handed to the wrapped searcher.
    /// </summary>
    public class ClipFilteringBackgroundSearcher : IBackgroundSearcher
    {
        private readonly IBackgroundSearcher searcher;
        private readonly ClipIdFilter filter;

        public ClipFilteringBackgroundSearcher(IBackgroundSearcher searcher, ClipIdFilter filter)
        {
            this.searcher = searcher;
            this.filter = filter;
        }

        /// <summary>
        /// Results left out since the searcher was made.
        /// </summary>
        public int SuppressedResultsCount { get; private set; }

        public void StartSearch(string searchString, IEnumerable<string> pluginsToSearch, int maxSearchDuration, int maxResultPages)
        {
            searcher.StartSearch(searchString, pluginsToSearch, maxSearchDuration, maxResultPages);
        }

        public void FetchResults(List<SearchResultToSend> searchResults, Dictionary<string, List<string>> expectedResolvingInformation)
        {
            var fetched = new List<SearchResultToSend>();
            searcher.FetchResults(fetched, expectedResolvingInformation);
            foreach (var result in fetched)
            {
                if (result != null && filter != null && filter.clipWasDownloadedOnce(result.url, !result.isVideo))
                    SuppressedResultsCount++;
                else
                    searchResults.Add(result);
            }
        }

        public EPluginStatus GetPluginStatus(string pluginNameVersion)
        {
            return searcher.GetPluginStatus(pluginNameVersion);
        }

        public void CancelSearchAsync()
        {
            searcher.CancelSearchAsync();
        }

        public void CleanUpSearch()
        {
            searcher.CleanUpSearch();
        }
    }
}
