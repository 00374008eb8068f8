using System.Collections.Generic;
using IxroVex.Utils;

namespace IxroVex
{
    /// <summary>
    /// Marker for the start of a group in a broadcast list. Groups are a debugging aid: with the
    /// debug setting "BroadcastDebugGroupSize" above 0, a marker is put in front of every block of
    /// that many entries; the radio parser then turns each marker into a group header row.
    /// </summary>
    public class BroadcastGroupItem
    {
        public const string DebugGroupSizeKey = "BroadcastDebugGroupSize";

        public BroadcastGroupItem(int groupIndex)
        {
            GroupIndex = groupIndex;
        }

        /// <summary>
        /// 0 for the first group of the list.
        /// </summary>
        public int GroupIndex { get; private set; }

        /// <summary>
        /// Inserts the group markers into the parsed list. Without the debug setting the list is
        /// left as it is. The view is the server answer the list came from; a view without data
        /// gets no groups.
        /// </summary>
        public static void BuildDebugGroups(List<object> data, jData.broadcast.BrowseListView view)
        {
            if (data == null || view == null || data.Count == 0)
            {
                return;
            }
            int groupSize = DebugSettings.GetInt(DebugGroupSizeKey, 0);
            if (groupSize <= 0)
            {
                return;
            }
            int groupIndex = 0;
            for (int i = 0; i < data.Count; i += groupSize + 1)
            {
                data.Insert(i, new BroadcastGroupItem(groupIndex++));
            }
        }
    }
}
