using System.Linq;

namespace Music
{
    /// <summary>
    /// Behaviour of the Music overview of one tab: it owns the overview's data model, expands one
    /// tile at a time and keeps the selection lists in step with the shown items.
    /// </summary>
    public class OverviewBusinessLogic
    {
        public OverviewBusinessLogic()
            : this(new OverviewDataModel())
        {
        }

        public OverviewBusinessLogic(OverviewDataModel dataModel)
        {
            DataModel = dataModel;
        }

        public OverviewDataModel DataModel { get; }

        /// <summary>
        /// Expands the given tile and collapses the one expanded before; the same tile again
        /// collapses it.
        /// </summary>
        public void ToggleTile(OverviewItem tile)
        {
            if (tile == null)
                return;

            if (ReferenceEquals(DataModel.ExpandedTile, tile))
            {
                CollapseTile();
                return;
            }

            CollapseTile();
            tile.IsExpanded = true;
            DataModel.ExpandedTile = tile;
        }

        public void CollapseTile()
        {
            var expanded = DataModel.ExpandedTile;
            if (expanded != null)
            {
                expanded.IsExpanded = false;
                DataModel.ExpandedTile = null;
            }
        }

        /// <summary>
        /// Replaces the selection by the given items; tracks also go into SelectedTracks.
        /// </summary>
        public void SetSelection(System.Collections.IEnumerable items)
        {
            DataModel.SelectedItems.Clear();
            DataModel.SelectedTracks.Clear();
            if (items == null)
                return;
            foreach (var item in items.Cast<object>())
            {
                DataModel.SelectedItems.Add(item);
                if (item is OverviewTrackItem)
                    DataModel.SelectedTracks.Add(item);
            }
        }

        public void Clear()
        {
            DataModel.Clear();
        }
    }
}
