using System.Collections.Generic;

namespace IxroVex
{
    /// <summary>
    /// Base of every row of the radio views (stations, labels, left side, breadcrumbs). It keeps
    /// the server entry it was built from, the resource and view path it was loaded for, and the
    /// drag and drop rules the server sent with the entry.
    /// </summary>
    public class RTListItem : ListItemBase
    {
        private string name;
        private bool isDownloading;
        private bool isWishHunting;

        public RTListItem()
            : base(null)
        {
            DropTargetForTypes = new List<string>();
        }

        public RTListItem(jData.ListItem listItem)
            : base(listItem)
        {
            DropTargetForTypes = new List<string>();
            if (listItem != null)
            {
                ItemID = listItem.itemID;
                NavigationUrl = listItem.navigationURL;
                IsDragSource = listItem.isDragSource;
                if (listItem.dropTargetForTypes != null)
                {
                    DropTargetForTypes.AddRange(listItem.dropTargetForTypes);
                }
                var label = listItem as jData.broadcast.Label;
                if (label != null)
                {
                    name = label.text;
                }
            }
        }

        /// <summary>
        /// Server ID of the entry; 0 for items the client builds itself.
        /// </summary>
        public int ItemID { get; set; }

        public virtual string Name
        {
            get { return name; }
            set { SetAndNotify(ref name, value, "Name"); }
        }

        /// <summary>
        /// Resource the entry was loaded for ("radio", "suggestion", "artist" ...); empty (never
        /// null) for entries built outside a list answer, such as a station's detail.
        /// </summary>
        public string ResourceName
        {
            get { return resourceName; }
            set { resourceName = value ?? string.Empty; }
        }
        private string resourceName = string.Empty;

        /// <summary>
        /// Base path of the view the entry was loaded in.
        /// </summary>
        public string ViewPath { get; set; }

        public string NavigationUrl { get; set; }

        public virtual bool IsNavigable
        {
            get { return !string.IsNullOrEmpty(NavigationUrl); }
        }

        public virtual bool IsDownloading
        {
            get { return isDownloading; }
            set { SetAndNotify(ref isDownloading, value, "IsDownloading"); }
        }

        public virtual bool IsWishHunting
        {
            get { return isWishHunting; }
            set { SetAndNotify(ref isWishHunting, value, "IsWishHunting"); }
        }

        public bool IsDragSource { get; set; }

        /// <summary>
        /// Full type names (of the jData classes) that may be dropped on this item.
        /// </summary>
        public List<string> DropTargetForTypes { get; private set; }

        /// <summary>
        /// Full type name of the server entry, compared against the drop target lists.
        /// </summary>
        public string JDataClassName
        {
            get { return JDataListItem != null ? JDataListItem.GetType().FullName : GetType().FullName; }
        }

        public override string ToString()
        {
            return string.Format("{0} ItemID={1} Name={2} Resource={3} Url={4}", GetType().Name, ItemID, Name, ResourceName, NavigationUrl);
        }
    }
}
