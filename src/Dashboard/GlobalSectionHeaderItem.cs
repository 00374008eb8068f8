/*
 * A non-selectable, non-playable header item that tags a dashboard section as music or stream
 * convert.
 */
using System;

namespace Dashboard
{
    public class GlobalSectionHeaderItem : GlobalItem
    {
        public enum EType
        {
            Music,
            StreamConvert
        }

        public GlobalSectionHeaderItem(EType type)
        {
            Type = type;
            IsSelectable = false;
            IsPlayable = false;
        }


        public EType Type
        {
            get;
            private set;
        }
    }
}
