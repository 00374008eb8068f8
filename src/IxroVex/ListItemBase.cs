using GlobalPlayer;

namespace IxroVex
{
    public class ListItemBase : PlayableItem
    {
        public ListItemBase()
        {
            this.IsGlobalItem = false;
            this.IsSelectable = true;
        }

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
