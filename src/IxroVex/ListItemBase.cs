/*
 * Base for list entries, adding to PlayableItem an optional link to the server entry it came from,
 * plus two display flags. Both constructors set IsGlobalItem false and IsSelectable true; the
 * second does so by chaining to the first before storing the entry.
 */
using GlobalPlayer;

namespace IxroVex
{
    public class ListItemBase : PlayableItem
    {
        public ListItemBase()
        {
            this.IsGlobalItem = false;
            // Virtual, so subclasses can turn selection off.
            this.IsSelectable = true;
        }

        /// <summary>
        /// Item built from a server list entry; the entry is kept as JDataListItem (null for items
        /// that have no server entry).
        /// </summary>
        public ListItemBase(jData.ListItem jDataListItem) : this()
        {
            this.JDataListItem = jDataListItem;
        }

        /// <summary>
        /// The server list entry this item was built from, or null.
        /// </summary>
        public jData.ListItem JDataListItem { get; protected set; }

        /// <summary>
        /// This must always be true, except for the TV epg Item
        /// </summary>
        public bool IsGlobalItem { get; set; }

        /// <summary>
        /// In general, each item in a list can be selected
        /// </summary>        
        public virtual bool IsSelectable { get; set; }
    }
}
