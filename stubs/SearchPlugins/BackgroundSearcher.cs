// Stand-in for the engine's background searcher (the plugin host running a server-controlled
// search with several plugins). Each plugin's search is answered from SearchPluginManager at once:
// the plugin reports the media its site lists and COMPLETED; a plugin that is not installed
// reports FAILED.
using System.Collections.Generic;
using System.Linq;
using IxroVex.TormeraServerAPI;
using PluginPlaylists;
using SearchMusic;

namespace SearchPlugins
{
    public class BackgroundSearcher : IBackgroundSearcher
    {
        private readonly SearchPluginManager manager;
        private readonly object sync = new object();
        private readonly Dictionary<string, EPluginStatus> statusByPlugin = new Dictionary<string, EPluginStatus>();
        private readonly List<SearchResultToSend> pendingResults = new List<SearchResultToSend>();
        private readonly Dictionary<string, List<string>> pendingResolvingInformation = new Dictionary<string, List<string>>();

        public BackgroundSearcher(SearchPluginManager manager)
        {
            this.manager = manager ?? SearchPluginManager.Instance;
        }

        public void StartSearch(string searchString, IEnumerable<string> pluginsToSearch, int maxSearchDuration, int maxResultPages)
        {
            foreach (string plugin in (pluginsToSearch ?? Enumerable.Empty<string>()).Distinct())
            {
                lock (sync)
                {
                    statusByPlugin[plugin] = EPluginStatus.RUNNING;
                }

                var description = manager.FindPlugin(plugin);
                if (description == null)
                {
                    setStatus(plugin, EPluginStatus.FAILED);
                    continue;
                }

                var found = manager.Search(plugin, searchString, maxResultPages);
                lock (sync)
                {
                    if (statusByPlugin[plugin] == EPluginStatus.CANCELED)
                        continue;
                    foreach (var item in found)
                    {
                        var result = new SearchResultToSend
                        {
                            plugin = plugin,
                            artist = item.Artist,
                            title = item.Title,
                            album = item.Album,
                            durationInSeconds = item.DurationInSeconds,
                            url = item.PageUrl,
                            mediaUrl = item.MediaUrl,
                            pictureUrl = item.PictureUrl,
                            bitrate = item.Bitrate,
                            isVideo = item.IsVideo
                        };
                        pendingResults.Add(result);
                        if (!string.IsNullOrEmpty(item.PageUrl))
                        {
                            List<string> urls;
                            if (!pendingResolvingInformation.TryGetValue(plugin, out urls))
                                pendingResolvingInformation[plugin] = urls = new List<string>();
                            urls.Add(item.PageUrl);
                        }
                    }
                    statusByPlugin[plugin] = EPluginStatus.COMPLETED;
                }
            }
        }

        private void setStatus(string plugin, EPluginStatus status)
        {
            lock (sync)
            {
                statusByPlugin[plugin] = status;
            }
        }

        /// <summary>
        /// Moves the results found since the last call into the caller's lists.
        /// </summary>
        public void FetchResults(List<SearchResultToSend> searchResults, Dictionary<string, List<string>> expectedResolvingInformation)
        {
            lock (sync)
            {
                searchResults?.AddRange(pendingResults);
                pendingResults.Clear();
                if (expectedResolvingInformation != null)
                {
                    foreach (var kv in pendingResolvingInformation)
                    {
                        List<string> list;
                        if (!expectedResolvingInformation.TryGetValue(kv.Key, out list))
                            expectedResolvingInformation[kv.Key] = list = new List<string>();
                        list.AddRange(kv.Value);
                    }
                }
                pendingResolvingInformation.Clear();
            }
        }

        /// <summary>
        /// A plugin this search was not started with counts as failed.
        /// </summary>
        public EPluginStatus GetPluginStatus(string pluginNameVersion)
        {
            lock (sync)
            {
                EPluginStatus status;
                return statusByPlugin.TryGetValue(pluginNameVersion, out status) ? status : EPluginStatus.FAILED;
            }
        }

        public void CancelSearchAsync()
        {
            lock (sync)
            {
                foreach (var plugin in statusByPlugin.Keys.ToList())
                {
                    if (statusByPlugin[plugin] == EPluginStatus.RUNNING)
                        statusByPlugin[plugin] = EPluginStatus.CANCELED;
                }
            }
        }

        public void CleanUpSearch()
        {
            lock (sync)
            {
                pendingResults.Clear();
                pendingResolvingInformation.Clear();
                statusByPlugin.Clear();
            }
        }
    }
}
