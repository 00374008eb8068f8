/*
 * Singleton holding the sort method for the wishes view, loaded from CMusicFinderConfig when
 * created and written back there whenever the property changes.
 */
using ManagedConfig;
using ManagedInterfaces;
using System;

namespace IxroVex
{
    public class WishesViewData : BindableObject
    {
        public static WishesViewData Instance { get; } = new WishesViewData();

        private WishesSortMethod currentSortMethod;

        private WishesViewData()
        {
            readCurrentSortMethodFromRegistry();
        }

        public WishesSortMethod CurrentSortMethod
        {
            get
            {
                return currentSortMethod;
            }
            set
            {
                if (SetAndNotify(ref currentSortMethod, value, nameof(CurrentSortMethod)))
                    CMusicFinderConfig.Instance.WishesSortMethod = (int)value;
            }
        }

        private void readCurrentSortMethodFromRegistry()
        {
            int sortCode = CMusicFinderConfig.Instance.WishesSortMethod;
            // A stored code that is not a defined WishesSortMethod is ignored, leaving the enum
            // default. A valid code goes through the setter, which writes it back only when
            // SetAndNotify reports a change.
            if (Enum.IsDefined(typeof(WishesSortMethod), sortCode))
                CurrentSortMethod = (WishesSortMethod)sortCode;
        }
    }
}
