/*
 * Contract for a search that runs in the background over named plugins, bounded by a maximum
 * duration and a maximum number of result pages. Results are fetched into collections the caller
 * supplies, each plugin's status can be queried by name and version, and a running search can be
 * cancelled asynchronously and then cleaned up.
 */
using System.Collections.Generic;
using IxroVex.TormeraServerAPI;
using PluginPlaylists;

namespace SearchMusic
{
    public interface IBackgroundSearcher
    {

        #region Public_Methods

        void StartSearch(string searchString, IEnumerable<string> pluginsToSearch, int maxSearchDuration, int maxResultPages);

        void FetchResults(List<SearchResultToSend> searchResults, Dictionary<string, List<string>> expectedResolvingInformation);

        EPluginStatus GetPluginStatus(string pluginNameVersion);

        void CancelSearchAsync();

        void CleanUpSearch();

        #endregion //Public_Methods

    } // interface IBackgroundSearcher

}
