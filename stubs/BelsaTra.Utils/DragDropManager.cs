// Replaces BelsaTra.Utils.DragDropManager of the maker's libraries: the description of a drag and drop between
// (sub)lists that the drag & drop behaviour hands to the business logic: what is dragged (DragInfo: list
// resource name and index) and where it is dropped (DropInfo: list resource name, insert index, on an item or
// on empty space), plus the translation of these into source and destination item indexes.
namespace BelsaTra.Utils
{
    public static class DragDropManager
    {
        public class DragInfo
        {
            /// <summary>What a drop at the current place would do.</summary>
            public enum eDropTarget
            {
                NoDrop,
                /// <summary>The dragged item is added to the item (list) dropped on.</summary>
                OnItem,
                /// <summary>The dragged item moves to the new position.</summary>
                ReOrder,
                OnItemAndReOrder,
            }

            public DragInfo(string subresource, int index, object item = null)
            {
                Subresource = subresource;
                Index = index;
                Item = item;
                DropTarget = eDropTarget.NoDrop;
            }

            /// <summary>Resource name of the list the item is dragged from.</summary>
            public string Subresource { get; set; }

            /// <summary>Index of the dragged item in its list.</summary>
            public int Index { get; set; }

            /// <summary>The dragged item (data).</summary>
            public object Item { get; set; }

            /// <summary>The drop effect decided for the current place; NoDrop aborts the drag.</summary>
            public eDropTarget DropTarget { get; set; }
        }

        public class DropInfo
        {
            /// <summary>Where the pointer is relative to the item under it.</summary>
            public enum eDropSourceItemPosition
            {
                /// <summary>On an item that accepts drops (drop onto it / swap with it).</summary>
                OnDragableItem,
                /// <summary>Between two items (insert).</summary>
                BetweenItems,
            }

            public DropInfo(DragInfo dragInfo, string subresource, int insertIndex, eDropSourceItemPosition position, bool dropOnEmptySpace)
            {
                DragInfo = dragInfo;
                Subresource = subresource;
                InsertIndex = insertIndex;
                DropSourceItemPosition = position;
                DropOnEmptySpace = dropOnEmptySpace;
            }

            public DragInfo DragInfo { get; private set; }

            /// <summary>Resource name of the list dropped on.</summary>
            public string Subresource { get; set; }

            /// <summary>Index of the item under the pointer, or where the item would be inserted.</summary>
            public int InsertIndex { get; set; }

            public eDropSourceItemPosition DropSourceItemPosition { get; set; }

            /// <summary>True when dropped on the empty space of a list rather than on or between items.</summary>
            public bool DropOnEmptySpace { get; set; }

            /// <summary>
            /// The index of the dragged item and the index of the item it goes to. Dropped on an item, the
            /// destination is that item. Inserted between items of the same list below the dragged one, the
            /// destination is one less (the dragged item leaves its place first).
            /// </summary>
            public static void defaultTranslateDragAndDropItems(DropInfo dropInfo, out int sourceIndex, out int destinationIndex)
            {
                sourceIndex = -1;
                destinationIndex = -1;
                if (dropInfo == null)
                    return;
                sourceIndex = dropInfo.DragInfo != null ? dropInfo.DragInfo.Index : -1;
                destinationIndex = dropInfo.InsertIndex;
                bool sameList = dropInfo.DragInfo != null && dropInfo.DragInfo.Subresource == dropInfo.Subresource;
                if (sameList && !dropInfo.DropOnEmptySpace
                    && dropInfo.DropSourceItemPosition == eDropSourceItemPosition.BetweenItems
                    && sourceIndex >= 0 && destinationIndex > sourceIndex)
                {
                    destinationIndex--;
                }
            }
        }
    }
}
