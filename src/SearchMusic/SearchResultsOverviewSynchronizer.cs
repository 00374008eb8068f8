/*
 * Mirrors the search model's results into two overview lists, one of track tiles and one of album
 * tiles. It follows the model's PropertyChanged to catch a replaced TracksAndSearchResults
 * collection and that collection's CollectionChanged for edits; both only request a sync. A
 * request while IsRunning queues one dispatcher call, and syncPending drops further requests until
 * it runs. The output lists arrive later through the setters, and a sync skips a list still null.
 * Each sync clears and refills the lists, reusing the tiles of results still present.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using BelsaTra.Utils;
using Music;

namespace SearchMusic
{
    /// <summary>
    /// Keeps the tiles of the Music overview in step with the search results: every track row
    /// (a track group, or a result that stands alone) becomes a track tile and every album cover
    /// row an album tile. While IsRunning, changes of the results (or a replaced results
    /// collection) are synced on the GUI thread, several changes in a row once.
    /// </summary>
    public class SearchResultsOverviewSynchronizer : IOverviewCollectionChangedManager
    {
        private readonly SearchMusicDataModelBase dataModel;
        private ObservableCollectionWithLimit<OverviewTrackItem> outputList;
        private ObservableCollectionWithLimit<OverviewAlbumItem> albumsOutputList;
        private ObservableCollection<object> observed;
        private bool syncPending;
        // Tiles are kept per result, so a sync reuses them (each tile follows its result's changes).
        private Dictionary<object, OverviewTrackItem_SearchTab> trackTiles = new Dictionary<object, OverviewTrackItem_SearchTab>(ByReference.Instance);
        private Dictionary<object, OverviewAlbumItem_SearchTab> albumTiles = new Dictionary<object, OverviewAlbumItem_SearchTab>(ByReference.Instance);

        /// <summary>
        /// Compares results by identity, so two results equal by their own Equals still get
        /// separate tiles; RuntimeHelpers.GetHashCode ignores any overridden GetHashCode.
        /// </summary>
        private class ByReference : IEqualityComparer<object>
        {
            public static readonly ByReference Instance = new ByReference();

            public new bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
            }
        }

        public SearchResultsOverviewSynchronizer(SearchMusicDataModelBase dataModel)
        {
            this.dataModel = dataModel;
            dataModel.PropertyChanged += onDataModelPropertyChanged;
            // Subscribes to the current collection at once; nothing syncs until IsRunning is set.
            observe(dataModel.TracksAndSearchResults);
        }

        public void SetOutputList(ObservableCollectionWithLimit<OverviewTrackItem> outputList)
        {
            this.outputList = outputList;
        }

        public void SetAlbumsOutputList(ObservableCollectionWithLimit<OverviewAlbumItem> albumsOutputList)
        {
            this.albumsOutputList = albumsOutputList;
        }

        private bool isRunning;
        public bool IsRunning
        {
            get { return isRunning; }
            set
            {
                if (isRunning == value)
                    return;
                isRunning = value;
                // Switching on syncs once to catch up on changes missed while off; switching off
                // also stops a sync already queued.
                if (value)
                    requestSync();
            }
        }

        private void onDataModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TracksAndSearchResults")
            {
                observe(dataModel.TracksAndSearchResults);
                requestSync();
            }
        }

        private void observe(ObservableCollection<object> collection)
        {
            // Unsubscribing the old collection keeps its later edits from triggering syncs.
            if (observed != null)
                observed.CollectionChanged -= onResultsChanged;
            observed = collection;
            if (observed != null)
                observed.CollectionChanged += onResultsChanged;
        }

        private void onResultsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            requestSync();
        }

        private void requestSync()
        {
            // Requests while stopped are dropped, not remembered; the sync on restart covers them.
            if (!isRunning || syncPending)
                return;
            syncPending = true;
            UIDispatcher.BeginInvoke(() =>
            {
                // Cleared before syncing, so a change during the sync requests a fresh one.
                syncPending = false;
                if (isRunning)
                    SyncResultsToVm();
            });
        }

        /// <summary>
        /// Rebuilds the output lists from the current results; the output list has to be set.
        /// </summary>
        public void SyncResultsToVm()
        {
            // Works on a copy so the loops do not enumerate the live collection; with no
            // collection both lists end up empty.
            var results = (observed ?? new ObservableCollection<object>()).ToList();

            if (outputList != null)
            {
                // A result inside a track group is left out, since its group's tile stands for it.
                var tracks = results.OfType<SearchMusicItemBase>()
                    .Where(i => i is SearchTrackData || (i is SearchResultData && !(((SearchResultData)i).ParentGroup is SearchTrackData)))
                    .ToList();
                var tiles = new Dictionary<object, OverviewTrackItem_SearchTab>(ByReference.Instance);
                outputList.Clear();
                foreach (var track in tracks)
                {
                    OverviewTrackItem_SearchTab tile;
                    if (!trackTiles.TryGetValue(track, out tile))
                        tile = new OverviewTrackItem_SearchTab(track);
                    tiles[track] = tile;
                    outputList.Add(tile);
                }
                // Tiles of results no longer present are dropped with the old dictionary.
                trackTiles = tiles;
            }

            if (albumsOutputList != null)
            {
                var tiles = new Dictionary<object, OverviewAlbumItem_SearchTab>(ByReference.Instance);
                albumsOutputList.Clear();
                // Only album rows that are image items become tiles.
                foreach (var album in results.OfType<ListView_AlbumBase>().Where(a => a.isImageItem()))
                {
                    OverviewAlbumItem_SearchTab tile;
                    if (!albumTiles.TryGetValue(album, out tile))
                        tile = new OverviewAlbumItem_SearchTab(album);
                    tiles[album] = tile;
                    albumsOutputList.Add(tile);
                }
                albumTiles = tiles;
            }
        }
    }
}
