/*
 * Singleton for server-side temporary playlists. CreateOrUpdateAsync first looks up missing track
 * UIDs by artist and title, then sends the tracks that have a UID, with source, resolving
 * information and duration for physical tracks. Searches run through nested
 * SimpleSearchOperation_Templist instances, cached per resource string, so calls with the same
 * resource share one operation and its state.
 */
using log4net;
using PluginPlaylists;
using SearchMusic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace IxroVex.Templist
{
    public class TemplistBusinessLogic
    {
        /// <summary>
        /// Keyed by resource, with null stored as ""; every access goes through GetSearchOperation
        /// under a lock on this dictionary.
        /// </summary>
        private readonly Dictionary<string, SimpleSearchOperation_Templist> searchOperations = new Dictionary<string, SimpleSearchOperation_Templist>();

        public static TemplistBusinessLogic Instance { get; } = new TemplistBusinessLogic();

        private TemplistBusinessLogic()
        {
        }

        /// <summary>
        /// Both are looked up on the wishlist singleton at each access rather than cached.
        /// </summary>
        public static SearchPluginsStore PluginStore => Wishlist.WishesAndSearchBusinessLogicBase.Instance.PluginsStore;

        public static IPluginPlaylistMan PplMan => Wishlist.WishesAndSearchBusinessLogicBase.Instance.PplMan;

        public async Task<string> CreateOrUpdateAsync(LogicalTemplist templist)
        {
            // Null or empty input returns null without a server call.
            if (templist == null || templist.Tracks.Count == 0)
                return null;
            // Must run before filtering, because tracks still without a UID after the lookup are
            // left out of trackList.
            await SupplementTrackUIDs(templist);
            var trackList = new List<jData.media.TemplistItem>();
            foreach (var track in templist.Tracks.Where(t => !String.IsNullOrEmpty(t.TrackUID)))
            {
                var displayTrack = new jData.media.TemplistItem { conceptUID = track.TrackUID };
                trackList.Add(displayTrack);
                var physicalTrack = track as PhysicalTrack;
                if (physicalTrack != null)
                {
                    displayTrack.source = physicalTrack.Plugin?.NameAndVersion;
                    displayTrack.resolvingInformation = physicalTrack.ResolvingInformation;
                    displayTrack.isVideo = physicalTrack.IsVideo;
                    var ts = physicalTrack.Duration;
                    // Durations of an hour or more get hours. Example: 1h5m3s gives "01:05:03",
                    // 4m7s gives "04:07".
                    if (ts.TotalHours >= 1)
                        displayTrack.duration = ts.ToString(@"hh\:mm\:ss");
                    else
                        displayTrack.duration = ts.ToString(@"mm\:ss");
                }
            }
            var name = templist.Name;
            if (String.IsNullOrEmpty(name))
                name = "Dummy Playlist";
            return await TormeraServerAPI.TemplistAPI.CreateOrUpdateAsync(name, trackList);
        }

        private static async Task SupplementTrackUIDs(LogicalTemplist templist)
        {
            // Only tracks lacking a UID but having both artist and title are queried.
            var artistTracks = templist.Tracks.Where(t => String.IsNullOrEmpty(t.TrackUID) && !String.IsNullOrEmpty(t.Artist) && !String.IsNullOrEmpty(t.Title)).Select(t => new jData.media.MediaAPITrackQuery { artist = t.Artist, title = t.Title }).ToList();
            if (artistTracks.Count == 0)
                return;
            // The lookup call is synchronous and is moved onto the thread pool; a null response or
            // null data updates nothing.
            var res = await Task.Run(() => TormeraServerAPI.ArtistBrowserAPI.getArtistTracks(artistTracks));
            foreach (var track in res?.data ?? new List<jData.media.TrackQueryResult>())
            {
                // Matching uses exact string equality and takes the first track with that artist
                // and title, whether or not it already has a UID, so a later duplicate keeps an
                // empty UID.
                var logicalTrack = templist.Tracks.FirstOrDefault(t => t.Artist == track.artist && t.Title == track.title);
                if (logicalTrack != null)
                {
                    logicalTrack.TrackUID = track.track.trackUID;
                }
            }
        }

        public void StartSearchOperation(SearchPluginInfo plugin, string templistUID, IList<SearchMusicItemBase> tracksAndSearchResults, string resource = null, Action searchFinishedCallback = null)
        {
            var operation = GetSearchOperation(resource);
            operation.StartSearch(plugin, templistUID, tracksAndSearchResults, searchFinishedCallback);
        }

        private SimpleSearchOperation_Templist GetSearchOperation(string resource = "")
        {
            lock (searchOperations)
            {
                // A null resource and the default "" share one operation.
                resource = resource ?? "";
                if (searchOperations.TryGetValue(resource, out var operation))
                    return operation;

                return searchOperations[resource] = new SimpleSearchOperation_Templist(resource);
            }
        }

        public async Task<List<SearchMusicItemBase>> GetSearchResultsAsync(SearchPluginInfo plugin, string templistUID, CancellationToken token)
        {
            // Always uses the "" operation, whatever resource StartSearchOperation was given.
            return await GetSearchOperation("").GetSearchResultsAsync(plugin, templistUID, token);
        }

        public void CancelSearch(string resource = "")
        {
            GetSearchOperation(resource).CancelSearch();
        }

        public Task<string> ImportAsync(string playlistName, string content)
        {
            return TormeraServerAPI.TemplistAPI.ImportAsync(playlistName, content);
        }

        private class SimpleSearchOperation_Templist : SimpleSearchOperation
        {
            /// <summary>
            /// Holds the plugin from the most recent StartSearch or GetSearchResultsAsync call;
            /// CreateSearchResultData attaches it to every result it builds.
            /// </summary>
            private SearchPluginInfo currentPlugin;

            /// <summary>
            /// The suffix keeps these operation ids apart from ones built for the same resource
            /// string elsewhere.
            /// </summary>
            public SimpleSearchOperation_Templist(string resource) : base(resource + "_TEMPLIST_RESOURCE_ID")
            {
            }

            public void StartSearch(SearchPluginInfo plugin, string templistUID, IList<SearchMusicItemBase> searchResults, Action searchFinishedCallback)
            {
                currentPlugin = plugin;
                var requestData = SearchOperationFilterData.BuildSearchRequestDataForPlaylist(null, plugin, resource);
                var newSearchApi = TormeraServerAPI.SearchResultsAPI.searchByTemplist(templistUID, requestData);
                StartSearch(newSearchApi, searchResults, searchFinishedCallback);
            }

            public Task<List<SearchMusicItemBase>> GetSearchResultsAsync(SearchPluginInfo plugin, string templistUID, CancellationToken token)
            {
                currentPlugin = plugin;
                var requestData = TormeraServerAPI.SearchResultsAPI.searchFromTemplist(templistUID, resource);
                return GetSearchResultsAsync(requestData, token);
            }

            protected override SearchResultData CreateSearchResultData(jData.ListItem searchResult, SearchTrackData trackData)
            {
                // Only TrackSearchResult items become result data; any other type yields null.
                switch (searchResult)
                {
                    case jData.media.TrackSearchResult trackSearchResult:
                        return new SearchResultData(trackSearchResult, trackData, currentPlugin, true, true);
                    default:
                        return null;
                }
            }

            protected override void OnRequestFinished(jData.media.TrackSearchResults result)
            {
            }

            protected override void AddSearchResultsToTrack(SearchTrackData trackData, jData.media.TrackSearchResult searchResult)
            {
                // Only the first result for a track is kept; later results for it are ignored.
                if (trackData.SearchResults.Count == 0)
                {
                    var searchResultData = CreateSearchResultData(searchResult, trackData);
                    if (searchResultData != null)
                        trackData.SearchResults.Add(searchResultData);
                    var newParent = GetCombinedItem(trackData);
                    // The group entry whose itemID equals the result's groupID is replaced by the
                    // rebuilt combined item; if none matches, SearchResults is left as it is.
                    var oldGroup = SearchResults.FirstOrDefault(itm => itm.ListItemData.itemID == searchResult.groupID);
                    if (oldGroup != null)
                        SearchResults[SearchResults.IndexOf(oldGroup)] = newParent;
                }
            }
        }
    }
}
