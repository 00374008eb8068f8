/*
 * Groups a track search response into list-view rows, builds the request objects sent to the
 * search server, keeps the set of known search plugins, and holds the user's result filter.
 * SearchCompletedData buckets the response items by groupID when it is constructed. Each later
 * addGroupItemToResults call passes the matching bucket, one item at a time, to the supplied build
 * delegate, and only then appends the group row. SearchOperationFilterData reads the data model,
 * its filter and a SearchPluginsStore to fill a SearchRequestData. SearchPluginsStore polls once a
 * second until the plugins manager reports ready. After that it keeps its two lookup dictionaries
 * in step and pushes the selected plugin list to the server session whenever that list changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ManagedConfig;
using ManagedInterfaces;
using IxroVex.TormeraServerAPI;
using BelsaTra.Utils;
using BelsaTra.ArtistBrowser;
using jData.media;

namespace SearchMusic
{
    /// <summary>
    /// Holds one finished track search: the raw response grouped by group id, plus the list-view
    /// rows that callers add afterwards.
    /// </summary>
    internal sealed class SearchCompletedData
    {
        public TrackSearchResults trackSearchResults;
        
        private String artistName;
        private String artistUid;
        private BuildSearchResultDelegate actionBuildSearchData;

        public String ArtistCoverUrl { get; private set; }

        private List<SearchMusicItemBase> listViewResults = new List<SearchMusicItemBase>();
        /// <summary>
        /// Keyed by each item's groupID. Each list keeps items in the order they appear in
        /// searchresults.
        /// </summary>
        private Dictionary<int, List<jData.ListItem>> allSearchResults = new Dictionary<int, List<jData.ListItem>>();

        public SearchCompletedData(TrackSearchResults trackSearchResults, String artistName, String artistUid, BuildSearchResultDelegate actionBuildSearchData)
        {
            this.trackSearchResults = trackSearchResults;
            this.artistName = artistName;
            this.artistUid = artistUid;
            this.actionBuildSearchData = actionBuildSearchData;

            // trackSearchResults and its searchresults must not be null, or this foreach throws a
            // NullReferenceException.
            foreach (var item in trackSearchResults.searchresults)
            {
                int groupId = item.groupID;
                if (allSearchResults.ContainsKey(groupId))
                {
                    allSearchResults[groupId].Add(item);
                }
                else
                {
                    allSearchResults[groupId] = new List<jData.ListItem>() { item };
                }
            }
        }

        public IEnumerable<SearchMusicItemBase> getListViewResults()
        {
            return listViewResults;
        }

        /// <summary>
        /// Only fills ArtistCoverUrl while it is still null or empty. The first Artist group with a
        /// non-empty coverUrl therefore wins, but an Artist with an empty coverUrl leaves the slot
        /// open for a later one.
        /// </summary>
        public void TryToSetArtistCoverFromGroup(jData.ListItem grp)
        {
            if (String.IsNullOrEmpty(ArtistCoverUrl) && grp is jData.media.Artist)
            {
                ArtistCoverUrl = (grp as jData.media.Artist).coverUrl;
            }
        }

        /// <summary>
        /// Appends two rows per album, the first built with false and the second with true. A
        /// TopHitsAlbum also gets an ArtistWish made from the artist uid and name stored by the
        /// constructor.
        /// </summary>
        public void addAlbumItem(jData.media.Album albumData)
        {
            if (albumData is TopHitsAlbum)
            {
                Wishlist.ArtistWish artistWish = new Wishlist.ArtistWish(artistUid, artistName);
                listViewResults.Add(new ListView_TopHitsItem(albumData, artistWish, false));
                listViewResults.Add(new ListView_TopHitsItem(albumData, artistWish, true));
            }
            else
            {
                listViewResults.Add(new ListView_AlbumItem(albumData, false));
                listViewResults.Add(new ListView_AlbumItem(albumData, true));
            }
        }

        /// <summary>
        /// The group row's itemID is matched against the groupID values bucketed in the
        /// constructor. Every matching item goes through the build delegate in response order, and
        /// a group with no matching items is still appended.
        /// </summary>
        public void addGroupItemToResults(SearchMusicGroupBase groupItem)
        {
            var groupId = groupItem.ListItemData.itemID;
            if (allSearchResults.ContainsKey(groupId))
            {
                foreach (var itemData in allSearchResults[groupId])
                {
                    actionBuildSearchData.Invoke(itemData, groupItem);
                }
            }

            listViewResults.Add(groupItem);
        }
    }

    internal sealed class SearchOperationFilterData
    {
        /// <summary>
        /// Translates the current search model into a manual search request. limitPerSource and
        /// limit depend on the proposal type, and the filter sources are narrower than the search
        /// sources.
        /// </summary>
        public static IxroVex.TormeraServerAPI.SearchRequestData BuildSearchRequestData(
                SearchResultsDataModel srDataModel, SearchPluginsStore pluginsStore, 
                String resourceId, bool isNewSearch)
        {
            var rData = new IxroVex.TormeraServerAPI.SearchRequestData();

            rData.resource = resourceId;
            rData.searchKind = "manual";
            rData.order = IxroVex.TormeraServerAPI.ArtistBrowserAPI.TracksOrderToString(computeResultOrdering(srDataModel));

            // An artist-track proposal takes every result from each source; every other proposal
            // is capped at 4 per source.
            rData.limitPerSource = srDataModel.CommonSW.CurrentSearchProposal is ArtistTrackProposal
                ? int.MaxValue
                : 4;

            // Searches every selected, non-fake plugin, even one whose results are hidden; hiding
            // is applied through filter.sources below.
            rData.searchSources.AddRange(pluginsStore.PluginsToSearch);
            
            rData.letsearchasneeded = true;
            // Only a new search asks the server to search again; otherwise the request reuses the
            // existing session.
            rData.dosearch = isNewSearch;
            rData.targetSessionId = null;

            // Track-based proposals are never limited. For other proposals, IsBest_or_All true
            // yields a limit of 1 and false yields no limit.
            if (srDataModel.CommonSW.CurrentSearchProposal is ArtistTrackProposal
                    || srDataModel.CommonSW.CurrentSearchProposal is TrackProposal)
            {
                rData.limit = int.MaxValue;
            }
            else
            {
                rData.limit = srDataModel.IsBest_or_All ? 1 : int.MaxValue;
            }

            rData.WithTopHits = false;
            rData.setTarget(srDataModel.SearchMediaType);

            // Keeps only plugins that are also showing results, and drops audio plugins when the
            // model's media type rules them out, as it does for video and karaoke in
            // SearchResultsDataModel.
            rData.filter.sources.AddRange(pluginsStore.GetPluginToFilter(srDataModel.selectedMediaTypeAllowsAudioPlugins()));
            // FilterText is already trimmed and lower-cased by SearchResultFilter.
            rData.filter.text = srDataModel.Filter.FilterText;
            // Always false in the Tormera universe, whatever the user chose, because of the
            // ShowTracksFromMusicCollection getter.
            rData.filter.flags.localresults = srDataModel.Filter.ShowTracksFromMusicCollection;
            // Reads the toolbar stars when the filter toolbar is visible, otherwise the configured
            // minimum.
            rData.filter.minimumStarRating = srDataModel.getMinimumStarRating();

	        return rData;
        }

        /// <summary>
        /// Request for searching the tracks of a playlist (templist) with one plugin: every track
        /// of the list is searched, in the list's order, with the plugin as the only source. The
        /// media type and star filter come from the search model when one is given.
        /// </summary>
        public static IxroVex.TormeraServerAPI.SearchRequestData BuildSearchRequestDataForPlaylist(
                SearchResultsDataModel srDataModel, SearchPluginInfo plugin, String resourceId)
        {
            var rData = new IxroVex.TormeraServerAPI.SearchRequestData();

            rData.resource = resourceId;
            rData.searchKind = "templist";
            rData.order = IxroVex.TormeraServerAPI.ArtistBrowserAPI.TracksOrderToString(TracksOrder.TrackNumber);
            rData.limitPerSource = int.MaxValue;
            rData.limit = int.MaxValue;
            rData.letsearchasneeded = true;
            rData.dosearch = true;
            rData.targetSessionId = null;
            rData.WithTopHits = false;

            // With a null or fake plugin, both source lists stay empty.
            if (plugin != null && !plugin.isFakePlugin)
            {
                rData.searchSources.Add(plugin.NameAndVersion);
                rData.filter.sources.Add(plugin.NameAndVersion);
            }

            // Without a model, setTarget is never called, so the target keeps the request's
            // default, and the star filter is 0.
            if (srDataModel != null)
            {
                rData.setTarget(srDataModel.SearchMediaType);
                rData.filter.minimumStarRating = srDataModel.getMinimumStarRating();
            }
            else
            {
                rData.filter.minimumStarRating = 0;
            }
            rData.filter.flags.localresults = false;

            return rData;
        }

        /// <summary>
        /// Chooses how the server orders tracks. For an ArtistProposal, a specific album (not the
        /// all-albums entry) gives TrackNumber; with no album or the all-albums entry, date sorting
        /// gives Importance and any other sort gives Alphabetical. A similarTo or genre compilation
        /// gives Importance, other compilations give TrackNumber, and any other or null proposal
        /// keeps Importance.
        /// </summary>
        private static TracksOrder computeResultOrdering(SearchResultsDataModel srDataModel)
        {
            SearchProposalItem spi = srDataModel.CommonSW.CurrentSearchProposal;
            TracksOrder result = TracksOrder.Importance;

            if (spi is ArtistProposal)
            {
                if (srDataModel.CurrentSelectedAlbum != null && !srDataModel.CurrentSelectedAlbum.IsAllAlbum)
                {
                    result = TracksOrder.TrackNumber;
                }
                else if ((int)srDataModel.CurrentSearchResultsSortMethod == (int)CSearchMusicConfig.albumOrderTypeEnum.ALBUMORDER_DATE)
                {
                    result = TracksOrder.Importance;
                }
                else
                {
                    result = TracksOrder.Alphabetical;
                }
            }
            else if (spi is ArtistTrackProposal)
            {
                result = TracksOrder.Importance;
            }
            else if (spi is TrackProposal)
            {
                result = TracksOrder.Importance;
            }
            else if (spi is CompilationProposal)
            {
                CompilationProposal cp = spi as CompilationProposal;
                if (cp.getSpecialItemType() == CompilationProposal.eSpecialItemType.special_similarTo
                    || cp.getSpecialItemType() == CompilationProposal.eSpecialItemType.special_genre)
                {
                    result = TracksOrder.Importance;
                }
                else
                {
                    result = TracksOrder.TrackNumber;
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Keeps the known search plugins, indexed by name and by name-and-version. Subclasses report
    /// readiness and must add every currently existing plugin name to the set passed to
    /// AddOrUpdateSearchPlugins; any name left out is removed by checkForDeletedSearchPlugins.
    /// </summary>
    public abstract class SearchPluginsStore
    {
        private System.Windows.Threading.DispatcherTimer pluginsInitializationTimer;
        private Action onSearchPluginsInitialized;
        private Action onSearchPluginsChanged;

        protected abstract bool IsPluginsManagerInitialized();
        protected abstract bool AddOrUpdateSearchPlugins(ICollection<String> allSearchPluginNames);

        /// <summary>
        /// onChanged is always stored for later updates. If the manager is already ready, both
        /// actions are queued on the UI dispatcher with onChanged first. Otherwise only
        /// onInitialized is kept, and the timer tick fires it once.
        /// </summary>
        public void setPluginActions(Action onInitialized, Action onChanged)
        {
            this.onSearchPluginsChanged = onChanged;

            if (IsPluginsManagerInitialized())
            {
                UIDispatcher.BeginInvoke(onChanged);
                UIDispatcher.BeginInvoke(onInitialized);
            }
            else
            {
                onSearchPluginsInitialized = onInitialized;
            }
        }

        /// <summary>
        /// After this call, a pending timer tick or a later plugin update invokes no callback.
        /// </summary>
        public void resetPluginActions()
        {
            onSearchPluginsInitialized = null;
            onSearchPluginsChanged = null;
        }

        /// <summary>
        /// Returns the dictionary's live Values collection, not a copy.
        /// </summary>
        public ICollection<SearchPluginInfo> AllSearchPlugins { get { return pluginsByNameVersion.Values; } }

        /// <summary>
        /// Deferred LINQ: the plugin flags are read when the caller enumerates the result, not when
        /// this method returns.
        /// </summary>
        public IEnumerable<string> GetPluginToFilter(bool allowAudioPlugins)
        {
            return pluginsByNameVersion.Values.Where(
                    p => !p.isFakePlugin && p.IsSelectedForSearch && p.IsShowingResults 
                            && (allowAudioPlugins || !p.IsAudio))
                .Select(p => p.NameAndVersion);

        }

        /// <summary>
        /// Builds a new list on each get, so callers may keep or change it.
        /// </summary>
        public ICollection<string> PluginsToSearch
        {
            get
            { 
                return pluginsByNameVersion.Values.Where(
                    p => !p.isFakePlugin && p.IsSelectedForSearch)
                    .Select(p => p.NameAndVersion).ToList();
            }
        }

        /// <summary>
        /// Both dictionaries point to the same SearchPluginInfo objects, one keyed by Name and the
        /// other by NameAndVersion.
        /// </summary>
        private readonly IDictionary<string, SearchPluginInfo> pluginsByNameOnly = new Dictionary<string, SearchPluginInfo>();
        private readonly IDictionary<string, SearchPluginInfo> pluginsByNameVersion = new Dictionary<string, SearchPluginInfo>();

        /// <summary>
        /// Subscribes to the static session singleton, so CleanUpPluginsStore must be called to
        /// detach this instance from that event.
        /// </summary>
        protected SearchPluginsStore()
        {
            IxroVex.TormeraSessions.TormeraSession.Instance.TormeraSessionChanged += OnTormeraSessionChanged;

            pluginsInitializationTimer = new System.Windows.Threading.DispatcherTimer();

            // Ticks every second until onPluginsInitializationTimer sees the manager ready and
            // stops the timer.
            pluginsInitializationTimer.Interval = new TimeSpan(0, 0, 1);
            pluginsInitializationTimer.Tick += onPluginsInitializationTimer;
            pluginsInitializationTimer.Start();
        }

        public void CleanUpPluginsStore()
        {
            IxroVex.TormeraSessions.TormeraSession.Instance.TormeraSessionChanged -= OnTormeraSessionChanged;

            if (pluginsInitializationTimer != null)
            {
                pluginsInitializationTimer.Stop();
                pluginsInitializationTimer = null;
            }

            pluginsByNameOnly.Clear();
            pluginsByNameVersion.Clear();
        }

        /// <summary>
        /// Re-sends the selected plugin list to the session once the manager is ready; the
        /// accountChanged argument is not used.
        /// </summary>
        private void OnTormeraSessionChanged(bool accountChanged)
        {
            if (IsPluginsManagerInitialized())
            {
                SessionAPI.setTrackSearchCapabilities(true, PluginsToSearch.ToList());
            }
        }

        /// <summary>
        /// Tries the exact name-and-version key first, then falls back to the bare name. Null or
        /// empty input returns null.
        /// </summary>
        public SearchPluginInfo FindSearchPlugin(string pluginName)
        {
            if (string.IsNullOrEmpty(pluginName))
            { return null; }

            SearchPluginInfo pluginInfo;

            if(pluginsByNameVersion.TryGetValue(pluginName, out pluginInfo) == true)
            { return pluginInfo; }
            if(pluginsByNameOnly.TryGetValue(pluginName, out pluginInfo))
            {   return pluginInfo; }

            return null;
        }

        /// <summary>
        /// Overwrites any entry under the same Name or NameAndVersion key.
        /// </summary>
        protected void AddNewSearchPlugin(SearchPluginInfo newPluginData)
        {
            if (newPluginData != null)
            {
                pluginsByNameOnly[newPluginData.Name] = newPluginData;
                pluginsByNameVersion[newPluginData.NameAndVersion] = newPluginData;
            }
        }

        /// <summary>
        /// The old NameAndVersion is captured before UpdatePluginInfoString because the update can
        /// change it; the stale key is removed and both indexes are rebuilt. Returns true only when
        /// that call reports a change.
        /// </summary>
        protected bool UpdateSearchPlugin(SearchPluginInfo pluginData, string pluginInfoString)
        {
            if (pluginData != null && !string.IsNullOrEmpty(pluginInfoString))
            {
                string oldPluginNameAndVersion = pluginData.NameAndVersion;
                if (pluginData.UpdatePluginInfoString(pluginInfoString))
                {
                    pluginsByNameVersion.Remove(oldPluginNameAndVersion);
                    pluginsByNameOnly[pluginData.Name] = pluginData;
                    pluginsByNameVersion[pluginData.NameAndVersion] = pluginData;

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The timer is stopped before the collection update, so this initialization path runs
        /// once. onSearchPluginsInitialized is cleared after queuing, so it fires at most once.
        /// </summary>
        private void onPluginsInitializationTimer(object sender, EventArgs e)
        {
            if (IsPluginsManagerInitialized())
            {
                using (new BelsaTra.BaseServices.DebugUtils.ScopedTraceNET("SearchPluginsStore.onPluginsInitializationTimer"))
                {
                    Logger.Instance().WriteLog(LogLevels.LOGLVL_MESSAGE, "(SearchPluginsStore) - Plugins Manager has been initialized");

                    pluginsInitializationTimer.Stop();

                    updateSearchPluginsCollection();

                    if (onSearchPluginsInitialized != null)
                    {
                        UIDispatcher.BeginInvoke(onSearchPluginsInitialized);
                        onSearchPluginsInitialized = null;
                    }
                }
            }
        }

        /// <summary>
        /// Iterates over a copy of the keys because removing from a Dictionary while enumerating
        /// its Keys throws an InvalidOperationException.
        /// </summary>
        private bool checkForDeletedSearchPlugins(ICollection<string> allSearchPluginNames)
        {
            bool hasDeletedPlugs = false;

            foreach (var pluginName in pluginsByNameOnly.Keys.ToList())
            {
                if (!allSearchPluginNames.Contains(pluginName))
                {
                    var plugin = pluginsByNameOnly[pluginName];
                    pluginsByNameOnly.Remove(pluginName);
                    pluginsByNameVersion.Remove(plugin.NameAndVersion);
                    hasDeletedPlugs = true;
                }
            }

            return hasDeletedPlugs;
        }

        /// <summary>
        /// Pushes the capabilities on any add, update or removal, but returns true only when a
        /// change callback was also set and queued.
        /// </summary>
        public bool updateSearchPluginsCollection()
        {
            HashSet<string> allSearchPluginNames = new HashSet<string>();
            bool hasNewOrUpdatedPlugins = AddOrUpdateSearchPlugins(allSearchPluginNames);
            bool hasDeletedPlugins = checkForDeletedSearchPlugins(allSearchPluginNames);

            if (hasNewOrUpdatedPlugins || hasDeletedPlugins)
            {
                Logger.Instance().WriteLog(LogLevels.LOGLVL_MESSAGE, "(SearchPluginsStore) - Search Plugins have been added or removed");

                SessionAPI.setTrackSearchCapabilities(true, PluginsToSearch.ToList());

                if (onSearchPluginsChanged != null)
                {
                    UIDispatcher.BeginInvoke(onSearchPluginsChanged);
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Bindable filter options for the search toolbar. The star rating starts from the configured
    /// minimum when the config exists, otherwise from 2.
    /// </summary>
    public class SearchResultFilter : BindableObject
    {
        private static readonly Boolean ShowTracksFromMusicCollection_DEFAULTVALUE = true;
        private String filterText = String.Empty;
        private bool showTracksFromMusicCollection = ShowTracksFromMusicCollection_DEFAULTVALUE;
        private Double searchToolbarStarsRating = 2d;

        public SearchResultFilter()
        {
            if (CSearchMusicConfig.Instance != null)
            {
                searchToolbarStarsRating = (Double)CSearchMusicConfig.Instance.MinimumStarsRating;
            }
        }

        public Boolean BestOnly { get; set; }

        public String FilterText
        {
            get { return filterText; }
            set
            {
                // Normalises before comparing: null gives an empty string, and " Rock " gives
                // "rock". Setting a value that differs only in case or surrounding spaces raises
                // no notification.
                var filterString = String.IsNullOrEmpty(value) ? String.Empty : value.Trim().ToLower();
                if (!String.Equals(filterText, filterString))
                {
                    filterText = filterString;
                    Notify("FilterText");
                }
            }
        }

        public Boolean ShowTracksFromMusicCollection
        {
            // Reads false in the Tormera universe even when the stored field is true.
            get { return !IxroVex.TormeraInfo.Instance.IsTormeraUniverse && showTracksFromMusicCollection; }
            set { SetAndNotify(ref showTracksFromMusicCollection, value, () => ShowTracksFromMusicCollection); }
        }

        public Double SearchToolbarStarsRating
        {
            get { return searchToolbarStarsRating; }
            set { SetAndNotify(ref searchToolbarStarsRating, value, () => SearchToolbarStarsRating); }
        }

        /// <summary>
        /// Checks the backing field rather than the getter, so the stored value is reset even in
        /// the Tormera universe, where the getter reports false. Returns true if any of the three
        /// values changed.
        /// </summary>
        public Boolean resetValuesToDefault()
        {
            Boolean hasChanged = false;

            if (!String.IsNullOrEmpty(FilterText))
            {
                FilterText = String.Empty;
                hasChanged = true;
            }

            if (!showTracksFromMusicCollection)
            {
                ShowTracksFromMusicCollection = ShowTracksFromMusicCollection_DEFAULTVALUE;
                hasChanged = true;
            }

            // Compares the truncated rating: 3.5 against a configured 3 counts as unchanged.
            if ((int)SearchToolbarStarsRating != CSearchMusicConfig.Instance.MinimumStarsRating)
            {
                SearchToolbarStarsRating = (Double)CSearchMusicConfig.Instance.MinimumStarsRating;
                hasChanged = true;
            }

            return hasChanged;
        }
    }
}
