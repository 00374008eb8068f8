using System.Collections.Generic;

namespace ManagedInterfaces
{
    /// <summary>
    /// Which actions of the tags menu are enabled for the current selection.
    /// </summary>
    public class TagsMenuActionsState
    {
        private readonly HashSet<TagsMenuActions> enabled = new HashSet<TagsMenuActions>();

        public bool isEnabled(TagsMenuActions action)
        {
            return enabled.Contains(action);
        }

        public void setEnabled(TagsMenuActions action, bool isEnabled)
        {
            if (isEnabled)
            {
                enabled.Add(action);
            }
            else
            {
                enabled.Remove(action);
            }
        }
    }
}
