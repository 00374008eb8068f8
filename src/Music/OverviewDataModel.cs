/*
 * Bindable state of the music overview: capped collections of tracks, albums, playlists, artists
 * and stations, the expanded tile, and the current selections. The row and column setters turn
 * grid sizes into collection limits, TilesLimit sets the limits of albums, playlists and stations,
 * and Clear returns contents and flags to their starting state.
 */
using ManagedInterfaces;
using BelsaTra.Utils;
using System;

namespace Music
{
    public class OverviewDataModel : BindableObject
    {
        private OverviewItem expandedTile = null;
        public OverviewItem ExpandedTile
        {
            get { return expandedTile; }
            // Expanding any tile clears IsNew for good; only Clear sets it back to true, and
            // assigning null here never changes it.
            set { if (value != null && IsNew) IsNew = false; SetAndNotify(ref expandedTile, value); }
        }

        private bool isTopTracksVisible = true;
        public bool IsTopTracksVisible
        {
            get { return isTopTracksVisible; }
            set { SetAndNotify(ref isTopTracksVisible, value); }
        }

        private bool tileHasMoreTracksToLoad = false;
        /// <summary>
        /// Used to show 'load more' button
        /// </summary>
        public bool TileHasMoreTracksToLoad
        {
            get { return tileHasMoreTracksToLoad; }
            set { SetAndNotify(ref tileHasMoreTracksToLoad, value); }
        }

        public ObservableCollectionWithLimit<OverviewTrackItem> Tracks { get; } = new ObservableCollectionWithLimit<OverviewTrackItem>();

        private int trackRows = 3;
        public int TrackRows
        {
            get { return trackRows; }
            // The limit uses the other dimension's current value: with 10 columns, setting
            // TrackRows to 4 gives a limit of 40. The field defaults of 3 and 10 reach
            // Tracks.Limit only once one of the two setters runs.
            set { this.Tracks.Limit = value * TrackColumns; SetAndNotify(ref trackRows, value); }
        }

        private int trackColumns = 10;
        public int TrackColumns
        {
            get { return trackColumns; }
            set { this.Tracks.Limit = value * TrackRows; SetAndNotify(ref trackColumns, value); }
        }

        public ObservableCollectionWithLimit<OverviewAlbumItem> Albums { get; } = new ObservableCollectionWithLimit<OverviewAlbumItem>();
        public ObservableCollectionWithLimit<OverviewPlaylistItem> Playlists { get; } = new ObservableCollectionWithLimit<OverviewPlaylistItem>();
        public ObservableCollectionWithLimit<OverviewArtistItem> Artists { get; } = new ObservableCollectionWithLimit<OverviewArtistItem>();

        private int artistRows = 1;
        public int ArtistRows
        {
            get { return artistRows; }
            // Same product rule as the track grid: with the default single row, setting
            // ArtistColumns to 8 limits artists to 8.
            set { this.Artists.Limit = value * ArtistColumns; SetAndNotify(ref artistRows, value); }
        }

        private int artistColumns = 10;
        public int ArtistColumns
        {
            get => artistColumns;
            set { this.Artists.Limit = value * ArtistRows; SetAndNotify(ref artistColumns, value); }

        }

        public ObservableCollectionWithLimit<OverviewRadioItem> Stations { get; } = new ObservableCollectionWithLimit<OverviewRadioItem>();

        /// <summary>
        /// For the simple overview: number of visible rows per audial column item
        /// </summary>
        private int defaultTilesLimit = 50;

        private int tilesLimit;
        /// <summary>
        /// For the simple overview: number of visible rows per audial column item
        /// </summary>
        public int TilesLimit
        {
            get
            {
                // Zero means never set, so the getter reports the default of 50.
                return this.tilesLimit == 0 ? this.defaultTilesLimit : this.tilesLimit;
            }
            // Albums get five per tile row, capped at 50, so 4 gives 20 and 12 gives 50; playlists
            // and stations take the value unchanged, and artists are left to their row and column
            // setters.
            set
            {
                // don't set the tile limit for Tracks here.
                this.Albums.Limit = Math.Min(value * 5, 50);
                this.Playlists.Limit = value;
                this.Stations.Limit = value;
                this.SetAndNotify(ref this.tilesLimit, value);
            }
        }

        /// <summary>
        /// Starts true and becomes false when a tile is first expanded.
        /// </summary>
        public bool IsNew { get; private set; } = true;

        public void CollapseAllTracks()
        {
            this.Tracks.Foreach(t => t.IsExpanded = false);
        }

        public ObservableList<object> SelectedItems { get; } = new ObservableList<object>();

        public ObservableList<object> SelectedTracks { get; } = new ObservableList<object>();

        public void Clear()
        {
            //// reset the properties to default
            this.IsNew = true;
            // Only the flags and contents are reset; rows, columns, TilesLimit and the collection
            // limits they set keep their current values.
            this.IsTopTracksVisible = true;
            //// clear tile / tracks
            this.Tracks.Clear();
            this.Albums.Clear();
            this.Playlists.Clear();
            this.Artists.Clear();
            this.Stations.Clear();

            //// clear selected item and tracks, if any
            this.SelectedItems.Clear();
            this.SelectedTracks.Clear();

            // reset the expanded tile
            this.ExpandedTile = null;
        }
    }
}
