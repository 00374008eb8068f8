/*
 * A non-selectable dashboard item that carries one convert action: adding files, finding DRM or
 * burning audiobooks.
 */
using System;

namespace Dashboard
{
    public class GlobalConvertItem : GlobalItem
    {
        public GlobalConvertItem(ActionType action)
        {
            Action = action;
            IsSelectable = false;
        }

        public enum ActionType
        {
            AddFiles,
            FindDRM,
            BurnAudiobooks,
        }

        public ActionType Action
        {
            get;
            private set;
        }
    }
}
