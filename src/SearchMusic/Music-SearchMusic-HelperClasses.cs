/*
 * Wraps music search data as overview list items for the search tab and runs a track search
 * against a server resource, keeping a shared result list current from server events. The item
 * classes copy display fields from their source objects and forward wish-list calls to those
 * sources. SimpleSearchOperation fetches the first result page, groups search results under their
 * tracks and then applies insert, replace and finish events to the same list.
 * TrackAndSearchResultCollection keeps one pinned object fixed at index 0. CompilationGuiItem
 * pulls a year and month out of a compilation title.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using IxroVex;
using IxroVex.TormeraEvents;
using IxroVex.TormeraServerAPI;
using IxroVex.Utils;
using SolneTor;
using jData;
using jData.events;
using jData.events.Entity;
using jData.events.List;
using jData.media;
using ManagedInterfaces;
using BelsaTra.Utils;
using Wishlist;
using ListView = jData.ListView;

namespace SearchMusic
{
    /// <summary>
    /// Track row for the search tab whose Source is either a single search result or a track group;
    /// Collapse can swap Source from a group back to a result row.
    /// </summary>
    public class OverviewTrackItem_SearchTab : Music.OverviewTrackItem, IWishableItem
    {
        public OverviewTrackItem_SearchTab(SearchMusicItemBase searchItem, bool? isChild = null) : base(searchItem)
        {
            // With no explicit value, only a SearchResultData marked IsIndentedToLeft counts as a
            // child row.
            IsChild = isChild ?? (searchItem is SearchResultData { IsIndentedToLeft: true });
            // Fields are filled now and again after each property change on the source, delayed
            // through DelayHelper.Delay so several changes can land before the refresh.
            InitializeData();
            (Source as SearchMusicItemBase)!.PropertyChanged += (s, e) => DelayHelper.Delay(10, InitializeData);
        }

        private void InitializeData()
        {
            // A source of any other type leaves every field as it was.
            if (Source is not SearchMusicItemBase src) return;
            Title = src.Title;
            // Only an empty string falls back to the parent group's track number; a null
            // TrackNumber is not equal to "" and is used as is.
            TrackNr = src.TrackNumber != "" ? src.TrackNumber : (src as SearchResultData)?.ParentGroup?.TrackNumber ?? "";
            Artist = src.Artist;
            ItemType = Music.OverviewTypes.Track;
            IsVideo = src.IsVideo;
            // Only group sources can be disabled; a single search result is never disabled.
            IsDisabled = (src as SearchMusicGroupBase)?.UseDisabledEmptyGroupStyle ?? false;
            // An expander shows when a combined row offers "more", when an expanded group offers
            // "less", or when the group reports more results on the server.
            HasChildren = (src as SearchResultData)?.ShowMoreBtnOnSameListItem == true ||
                          (src as SearchTrackData)?.ShowLessBtnOnSameListItem == true ||
                          (src as SearchTrackData)?.HasMoreAvailable == true;
            // A group showing its "less" button is treated as already expanded.
            IsExpanded = (src as SearchTrackData)?.ShowLessBtnOnSameListItem == true;

            switch (src)
            {
                case SearchResultData srData:
                    // A result row is keyed by the URL of its source page, or "" when there is
                    // none.
                    Uid = srData.UrlOfSourcePage ?? "";
                    CoverPath = srData.PrimaryPicturePath;
                    Duration = TimeSpan.FromSeconds(srData.DurationInSeconds);
                    PluginName = srData.Plugin;
                    break;

                case SearchTrackData track:
                    // A group without a source URL falls back to its group ID as the key.
                    Uid = string.IsNullOrEmpty(track.SourceURL) ? track.GroupID.ToString() : track.SourceURL;
                    // Cover falls back to the first child result's picture, then to "".
                    CoverPath = track.PrimaryPicturePath ?? track.SearchResults?.FirstOrDefault()?.PrimaryPicturePath ?? "";
                    Duration = TimeSpan.FromSeconds(track.DurationInSeconds);
                    PluginName = "";
                    break;
            }

            // One notification after all fields are set, rather than one per property.
            NotifyAll();
        }

        /// <summary>
        /// Set from outside this class; Collapse prefers this row over the group's first child when
        /// restoring Source.
        /// </summary>
        public SearchResultData OldSearchResult { get; set; }
        /// <summary>
        /// Collapse stores the group it replaced here.
        /// </summary>
        public SearchTrackData OldTrackResult { get; set; }
        public override ItemDisplayData getDisplayItem()
        {
            // Falls back to an empty display item, so callers never get null here.
            return Source as ItemDisplayData ?? new ItemDisplayData();
        }

        public bool isWished()
        {
            // Wish state lives on the source; a source that is not wishable reads as not wished,
            // and setWished on it does nothing.
            return (Source as IWishableItem)?.isWished() ?? false;
        }

        public void setWished(bool wished)
        {
            (Source as IWishableItem)?.setWished(wished);
        }

        public BaseWish getWishItem()
        {
            return (Source as IWishableItem)?.getWishItem();
        }

        protected override void Collapse()
        {
            base.Collapse();
            // Collapse only swaps when there is a result row to return to: the remembered result
            // or the group's first child.
            if (Source is SearchTrackData trackData && (OldSearchResult != null || trackData.SearchResults?.FirstOrDefault() != null))
            {
                OldTrackResult = trackData;
                // The restored row must show its "more" button again so the group can be
                // re-expanded.
                if (OldSearchResult != null) OldSearchResult.ShowMoreBtnOnSameListItem = true;
                Source = OldSearchResult ?? trackData.SearchResults?.FirstOrDefault();
                // Marks the children as already built for this row.
                ChildrenPopulated = true;
            }
        }

        public bool ChildrenPopulated { get; set; }
    }

    /// <summary>
    /// Album row for the search tab built from an album list-view entry; title and year prefer the
    /// underlying Album data.
    /// </summary>
    public class OverviewAlbumItem_SearchTab : Music.OverviewAlbumItem, IWishableItem
    {
        public OverviewAlbumItem_SearchTab(ListView_AlbumBase album) : base(album)
        {
            Uid = album.ListItemData.itemID.ToString();
            Title = (album.ListItemData as jData.media.Album)?.name ?? album.AlbumDisplayName;
            // A year missing or not numeric gives 0.
            Year = Int32.TryParse((album.ListItemData as jData.media.Album)?.year, out var tmp) ? tmp : 0;
            ItemType = Music.OverviewTypes.Album;
        }

        public override object CoverPath
        {
            // Read from the source on each access, so a changed album cover shows without
            // rebuilding the row.
            get { return ((Source as ListView_AlbumBase)?.ListItemData as jData.media.Album)?.coverUrl; }
        }

        public override ItemDisplayData getDisplayItem()
        {
            // Unlike the track row, this returns null when the source is not an ItemDisplayData.
            return Source as ItemDisplayData;
        }

        public bool isWished()
        {
            return (Source as IWishableItem)?.isWished() ?? false;
        }

        public void setWished(bool wished)
        {
            (Source as IWishableItem)?.setWished(wished);
        }

        public BaseWish getWishItem()
        {
            return (Source as IWishableItem)?.getWishItem();
        }
    }

    /// <summary>
    /// Playlist row built from a compilation record.
    /// </summary>
    public class OverviewPlaylistItem_SearchTab : Music.OverviewPlaylistItem
    {
        public OverviewPlaylistItem_SearchTab(jData.media.Compilation compilation) : base(compilation)
        {
            Uid = compilation.compilationUID;
            CoverPath = compilation.coverUrl;
            Title = compilation.compilation;
            // A year missing or not numeric gives 0.
            Year = Int32.TryParse(compilation.year, out var tmp) ? tmp : 0;
            ItemType = Music.OverviewTypes.Playlist;
        }

        private ItemDisplayData itemDisplayData;

        public override ItemDisplayData getDisplayItem()
        {
            // Built once on first call from the current Title, Year and CoverPath; later changes
            // to those fields are not reflected in the cached object.
            return itemDisplayData ??= new ItemDisplayData()
            {
                Title = this.Title,
                Year = this.Year,
                PrimaryPicturePath = this.CoverPath,
            };
        }
    }

    /// <summary>
    /// Artist row built from an artist record; the cover is read live from the source.
    /// </summary>
    public class OverviewArtistItem_SearchTab : Music.OverviewArtistItem, IWishableItem
    {
        public OverviewArtistItem_SearchTab(jData.media.Artist artist) : base(artist)
        {
            Uid = artist.artistUID;
            Name = artist.artist;
            ItemType = Music.OverviewTypes.Artist;
        }

        public override string CoverPath
        {
            get { return (Source as jData.media.Artist)?.coverUrl; }
        }

        public override ItemDisplayData getDisplayItem()
        {
            // A new empty display item is returned on each call.
            return new ItemDisplayData();
        }

        public bool isWished()
        {
            return (Source as IWishableItem)?.isWished() ?? false;
        }

        public void setWished(bool wished)
        {
            (Source as IWishableItem)?.setWished(wished);
        }

        public BaseWish getWishItem()
        {
            return (Source as IWishableItem)?.getWishItem();
        }
    }

    /// <summary>
    /// Radio station row filled from the stream data of a non-navigable stream list item.
    /// </summary>
    public class OverviewRadioItem_SearchTab : Music.OverviewRadioItem
    {
        public OverviewRadioItem_SearchTab(jData.broadcast.radio.StreamListItemNonNav s) : base(s)
        {
            Uid = s.itemID.ToString();
            CoverPath = s.stream.logo;
            Name = s.stream.name;
            CountryFlag = new CachedServerImage(s.stream.flag);
            Bitrate = s.stream.bitrate;
            StreamFormat = s.stream.streamDisplayType;
            ItemType = Music.OverviewTypes.RadioStation;
        }

        public override ItemDisplayData getDisplayItem()
        {
            return new ItemDisplayData();
        }
    }

    /// <summary>
    /// Runs one track search on a server resource. Subclasses build result rows and handle the
    /// first page. The list held in SearchResults is both the target of later server events and
    /// what callers display.
    /// </summary>
    public abstract class SimpleSearchOperation
    {
        protected string resource;
        private bool waitingForEvents = false;
        protected Action searchFinishedCallback;

        /// <summary>
        /// Static, so every search operation shares one revision and event store for "media"; they
        /// are told apart only by resource ID.
        /// </summary>
        private static EventsManager eventsManager = new EventsManager("media");
        protected abstract void OnRequestFinished(TrackSearchResults result);
        protected abstract SearchResultData CreateSearchResultData(ListItem searchResult, SearchTrackData trackData);

        public SimpleSearchOperation(string resource)
        {
            // A null or empty resource falls back to a fixed ID, so all such instances listen on
            // the same key.
            if (string.IsNullOrEmpty(resource))
            {
                resource = "SIMPLE_SEARCH_RESOURCE_ID";
            }
            this.resource = resource;
            eventsManager.AddMessageListener(resource, OnHandleSearchEvent);
        }

        public string Resource => resource;
        public IList<SearchMusicItemBase> SearchResults { get; set; }

        /// <summary>
        /// Fetches the first page on a worker thread, fills the list on the UI thread and invokes
        /// the callback once the server says the search is no longer ongoing.
        /// </summary>
        protected void StartSearch(SearchResultsAPI apiOperation, IList<SearchMusicItemBase> searchResults, Action searchFinishedCallback)
        {
            this.searchFinishedCallback = searchFinishedCallback;
            Task.Run(async () =>
            {
                SearchResults = searchResults ?? SearchResults;
                // A response that is not TrackSearchResults ends the task silently and the
                // callback is never invoked.
                if (await apiOperation.RequestAsync() is not TrackSearchResults searchPageData) return;
                OnRequestFinished(searchPageData);

                var searchTracks = BuildTracks(searchPageData);
                // The revision must be known before Process below, which hands over the events
                // queued for this resource.
                eventsManager.SetRevision(searchPageData.resource, searchPageData.revision);
                var ongoing = searchPageData.accumulationInformation.searchState.Equals("ongoing");
                await UIDispatcher.BeginInvoke(() =>
                {
                    searchTracks.ForEach(r => AddTrackResult(searchResults, r));
                    // Events that arrived before the revision was known are delivered now.
                    eventsManager.Process(searchPageData.resource);
                    // While the search is ongoing, the callback is left to OnHandleSearchEvent
                    // when the "finished" event arrives.
                    if (!ongoing)
                        searchFinishedCallback?.Invoke();
                });
            });
        }

        /// <summary>
        /// Reattaches to a running search: nothing is added from the page itself, only the revision
        /// is set and any queued events are applied.
        /// </summary>
        protected void ResumeSearch(SearchResultsAPI apiOperation, IList<SearchMusicItemBase> searchResults, Action searchFinishedCallback)
        {
            this.searchFinishedCallback = searchFinishedCallback;
            Task.Run(async () =>
            {
                SearchResults = searchResults ?? SearchResults;
                if (await apiOperation.RequestAsync() is not TrackSearchResults searchPageData) return;
                eventsManager.SetRevision(searchPageData.resource, searchPageData.revision);
                eventsManager.Process(searchPageData.resource);
            });
        }

        /// <summary>
        /// Returns a filled list in one await. A finished search is built directly from the first
        /// page. An ongoing one goes through StartSearch, which sends a second request, and then
        /// polls every 100 units until the finish callback or CancelSearch clears waitingForEvents.
        /// </summary>
        public async Task<List<SearchMusicItemBase>> GetSearchResultsAsync(SearchResultsAPI apiOperation, CancellationToken token)
        {
            var searchResults = new List<SearchMusicItemBase>();

            // A response of another type yields an empty list.
            if (await apiOperation.RequestAsync() is not TrackSearchResults searchPageData) return searchResults;

            if (searchPageData.accumulationInformation.searchState.Equals("ongoing"))
            {
                StartSearch(apiOperation, searchResults, () => waitingForEvents = false);
                // Points event handling at the list being returned so incoming events fill it.
                SearchResults = searchResults;
                waitingForEvents = true;
                while (waitingForEvents)
                {
                    await Task.Delay(100);
                    // Cancellation surfaces as OperationCanceledException, not as a partial list.
                    token.ThrowIfCancellationRequested();
                }
            }
            else if (searchPageData.accumulationInformation.resultsAvailable > 0)
            {
                BuildTracks(searchPageData).ForEach(r => AddTrackResult(searchResults, r));
            }

            token.ThrowIfCancellationRequested();
            return searchResults;
        }
        /// <summary>
        /// Makes one SearchTrackData per Track, then attaches each search result to the track whose
        /// itemID equals the result's groupID. A result whose group is not on the page is created
        /// and then dropped. Example: tracks 7 and 9 with results grouped 7, 7 and 4 give track 7
        /// two children, track 9 none, and nothing for 4.
        /// </summary>
        private List<SearchTrackData> BuildTracks(TrackSearchResults trackSearchResults)
        {
            var searchTracks = trackSearchResults?.tracks?.OfType<Track>().Select(CreateSearchTrackData).ToList() ?? new List<SearchTrackData>();
            foreach (var searchResult in trackSearchResults?.searchresults ?? new List<ListItem>())
            {
                var track = searchTracks.FirstOrDefault(t => t.ListItemData.itemID == searchResult.groupID);
                var searchResultData = CreateSearchResultData(searchResult, track);
                if (searchResultData != null)
                    track?.SearchResults.Add(searchResultData);
            }

            return searchTracks;
        }
        /// <summary>
        /// Applies one server event to the current list: a finished-state entity ends the search,
        /// ReplaceItems swaps rows for new track data, and InsertItems adds tracks and results.
        /// </summary>
        public void OnHandleSearchEvent(TormeraAPIEventBase tormeraEvent)
        {
            // Taken once so the loops below keep working on the same list even if the finish path
            // or CancelSearch clears SearchResults.
            var searchResults = SearchResults;
            if (tormeraEvent is ReplaceEntity replaceEntity && replaceEntity.data is TrackSearchResultsAccumulationInformationEntityItem accumulationInfo && accumulationInfo.searchState.Equals("finished"))
            {
                // Clearing SearchResults detaches the list, so later events for this resource
                // change nothing.
                SearchResults = null;
                searchFinishedCallback?.Invoke();
            }
            else
            {
                var replaceItems = tormeraEvent as ReplaceItems;
                if (replaceItems != null)
                {
                    foreach (var track in replaceItems.data.OfType<Track>())
                    {
                        // A track row is replaced only while it has no child results, so rows
                        // already grouped keep their children.
                        SearchMusicItemBase trackResult = searchResults?.FirstOrDefault(r => r.ListItemData.itemID == track.itemID);
                        if (trackResult != null)
                        {
                            if (trackResult is SearchTrackData { SearchResults.Count: 0 })
                            {
                                int oldIndex = searchResults.IndexOf(trackResult);
                                searchResults[oldIndex] = CreateSearchTrackData(track);
                            }
                        }
                        else
                        {
                            // With no track row for this ID, a combined result row in the same
                            // group is replaced by a plain track row.
                            trackResult = searchResults?.FirstOrDefault(r => r.ListItemData.groupID == track.itemID);
                            if (trackResult is SearchResultData)
                            {
                                int oldIndex = searchResults.IndexOf(trackResult);
                                searchResults[oldIndex] = CreateSearchTrackData(track);
                            }
                        }
                    }
                }
                else
                {
                    if (tormeraEvent is InsertItems insertItems && searchResults != null)
                    {
                        // The predecessor's position is looked up once, then each further track
                        // goes one slot lower. Example: predecessor at index 3 gives inserts at 4,
                        // 5, 6. If the predecessor is missing, the lookup repeats for each track
                        // and those tracks are appended.
                        int? predecessorIndex = null;
                        foreach (var track in insertItems.data.OfType<Track>())
                        {
                            if (insertItems.predecessorItemID.HasValue)
                            {
                                if (!predecessorIndex.HasValue)
                                {
                                    var pred = searchResults?.FirstOrDefault(r => r.ListItemData.itemID == insertItems.predecessorItemID.Value);
                                    if (pred != null)
                                        predecessorIndex = searchResults.IndexOf(pred) + 1;
                                }
                                else
                                    predecessorIndex = (predecessorIndex.HasValue ? new int?(predecessorIndex.GetValueOrDefault() + 1) : new int?());
                            }
                            SearchTrackData trackData = CreateSearchTrackData(track);
                            if (predecessorIndex.HasValue)
                                searchResults.Insert(predecessorIndex.Value, trackData);
                            else
                                searchResults.Add(trackData);
                        }

                        var searchResultsInEvent = insertItems.data.OfType<TrackSearchResult>();
                        bool addSearchResultAsRow = true;
                        // A single result in the event replaces its empty track row in place.
                        // Several results are nested under their track instead.
                        if (searchResultsInEvent.Count() > 1)
                            addSearchResultAsRow = false;

                        foreach (var searchResult in insertItems.data.OfType<TrackSearchResult>())
                        {
                            var trackResult = searchResults?.OfType<SearchTrackData>().FirstOrDefault(r => r.ListItemData.itemID == searchResult.groupID);
                            if (trackResult != null)
                            {
                                if (addSearchResultAsRow)
                                {
                                    int indexOfTrack = searchResults.IndexOf(trackResult);
                                    // Replacement only happens when the track is still in the list
                                    // and still has no children.
                                    if (indexOfTrack >= 0 && trackResult.SearchResults?.Count == 0 && CreateSearchResultData(searchResult, trackResult) is SearchResultData rowData)
                                        searchResults[indexOfTrack] = rowData;
                                }
                                else
                                {
                                    AddSearchResultsToTrack(trackResult, searchResult);
                                }
                            }
                            else
                            {
                                // A result whose group is not shown becomes its own row; it is
                                // added through the property, so nothing is added once the search
                                // was cleared.
                                SearchResultData searchResultData = CreateSearchResultData(searchResult, trackResult);
                                if (searchResultData != null)
                                    SearchResults?.Add(searchResultData);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Adds the result as an indented child and places it right after the track's existing
        /// children. Example: track at index 2 that now has 2 children puts the new row at index 4.
        /// </summary>
        protected virtual void AddSearchResultsToTrack(SearchTrackData trackData, TrackSearchResult searchResult)
        {
            var searchResultData = CreateSearchResultData(searchResult, trackData);
            if (searchResultData == null || trackData.SearchResults == null) return;
            searchResultData.IsIndentedToLeft = true;
            trackData.SearchResults.Add(searchResultData);
            int indexOfTrack = SearchResults.IndexOf(trackData);
            // A track that is no longer in the list only keeps the child in its own collection.
            if (indexOfTrack < 0) return;
            SearchResults.Insert(indexOfTrack + trackData.SearchResults.Count, searchResultData);
        }
        /// <summary>
        /// The server cancel is sent without waiting, with the resource's last known revision.
        /// Clearing the flag ends the polling loop in GetSearchResultsAsync.
        /// </summary>
        public virtual void CancelSearch()
        {
            Task.Run(() => SearchResultsAPI.cancelSearch(resource, eventsManager.GetRevision(resource)));
            waitingForEvents = false;
            SearchResults = null;
        }

        private static void AddTrackResult(IList<SearchMusicItemBase> searchResults, SearchTrackData track)
        {
            // A track with results is shown as one combined row built from its first result.
            if (track.SearchResults.Count > 0)
            {
                searchResults.Add(GetCombinedItem(track));
            }
            else
            {
                searchResults.Add(track);
                // An empty group stays visible but uses the disabled style.
                track.UseDisabledEmptyGroupStyle = true;
            }
        }
        /// <summary>
        /// Changes the first child result in place: it takes the track's title and hit flag and
        /// shows "more" when the group has further results.
        /// </summary>
        protected static SearchResultData GetCombinedItem(SearchTrackData track)
        {
            var srData = track.SearchResults[0];
            srData.ShowMoreBtnOnSameListItem = track.HasMoreAvailable;
            srData.Title = track.Title;
            srData.IsHit = track.IsHit;
            srData.IsMixedItem = true;
            return srData;
        }

        /// <summary>
        /// All search track rows are created with the same fixed constructor flags.
        /// </summary>
        private static SearchTrackData CreateSearchTrackData(Track track)
        {
            return new SearchTrackData(track, null, false, true, true);
        }
    }

    /// <summary>
    /// Observable list for mixed track and result objects in which an optional pinned object stays
    /// at index 0 and cannot be removed, replaced or moved by normal list operations.
    /// </summary>
    public class TrackAndSearchResultCollection : ObservableCollection<object>
    {
        /// <summary>
        /// Lets callers force a full refresh after changing item contents that raise no collection
        /// events.
        /// </summary>
        public void RaiseResetEvent()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        // while searching: protect searchresult from changes by user.

        private object pinnedItem;
        public object PinnedItem
        {
            get => pinnedItem;
            set => SetPinnedItem(value);
        }
        /// <summary>
        /// pinnedItem is cleared first so RemoveItem lets the old pinned object at index 0 go. The
        /// new one is then inserted at 0 before being recorded, since InsertItem would push it to 1
        /// while another object is pinned.
        /// </summary>
        private void SetPinnedItem(object value)
        {
            if (pinnedItem != value)
            {
                var previouslyProtectedItem = pinnedItem;
                pinnedItem = null;
                if (previouslyProtectedItem != null)
                    Remove(previouslyProtectedItem);
                if (value != null)
                    Insert(0, value);
                pinnedItem = value;
            }

        }
        /// <summary>
        /// Clear keeps the pinned object; InsertItem lets it go to 0 because it is the pinned item
        /// itself.
        /// </summary>
        protected override void ClearItems()
        {
            base.ClearItems();
            if (pinnedItem != null)
                Insert(0, pinnedItem);
        }
        protected override void InsertItem(int index, object item)
        {
            // Anything else aimed at the top goes just below the pinned object.
            if (index == 0 && pinnedItem != null && pinnedItem != item)
                index = 1;
            base.InsertItem(index, item);
        }
        protected override void MoveItem(int oldIndex, int newIndex)
        {
            // A move of the pinned object is ignored, and a move to the top lands at 1.
            if (oldIndex == 0 && pinnedItem != null)
                return;
            if (newIndex == 0 && pinnedItem != null)
                newIndex = 1;
            base.MoveItem(oldIndex, newIndex);
        }
        protected override void RemoveItem(int index)
        {
            // Removing index 0 while something is pinned is silently ignored, including through
            // Remove(item).
            if (index > 0 || pinnedItem == null)
                base.RemoveItem(index);
        }

        protected override void SetItem(int index, object item)
        {
            // Replacing index 0 while something is pinned is silently ignored.
            if (index > 0 || pinnedItem == null)
                base.SetItem(index, item);
        }
    }

    public class CompilationGuiItem
    {
        /// <summary>
        /// Matches four digits, one space, hyphen or underscore, then two digits; only the first
        /// match is used.
        /// </summary>
        private static System.Text.RegularExpressions.Regex extractYearMonth = new System.Text.RegularExpressions.Regex(@"\d{4}[- _]\d{2}");

        public CompilationGuiItem()
        {
        }

        /// <summary>
        /// Returns the 15th of the matched month, or null. Example: "Hits 2021-07" gives year
        /// "2021", the rest "-07" is stripped to "07", so 15 July 2021. "Mix 1999_13" fails the
        /// month range and "Best of 2020" has no match; both give null.
        /// </summary>
        public static DateTime? ExtractYearMonthFromTitle(string CompilationName)
        {
            DateTime? date = null;
            string year = null;
            string month = null;

            if (!String.IsNullOrEmpty(CompilationName))
            {
                string yearMonth = extractYearMonth.Match(CompilationName).Value;
                if (!String.IsNullOrEmpty(yearMonth))
                {
                    year = yearMonth.Substring(0, 4);
                    if (!String.IsNullOrEmpty(year))
                    {
                        yearMonth = yearMonth.Remove(0, 4);
                        month = yearMonth.Replace(" ", "")
                                         .Replace("-", "")
                                         .Replace("_", "");
                    }
                }

                if (!String.IsNullOrEmpty(year) && !String.IsNullOrEmpty(month))
                {
                    int yearVal = 0;
                    int monthVal = 0;
                    // Year 0 is rejected. Four digits never exceed the DateTime year limit, so
                    // only the month needs an upper bound.
                    if (Int32.TryParse(year, out yearVal) && Int32.TryParse(month, out monthVal)
                        && yearVal >= 1 && monthVal >= 1 && monthVal <= 12)
                    {
                        date = new DateTime(yearVal, monthVal, 15);
                    }
                }

            }

            return date;
        }


    }
}
