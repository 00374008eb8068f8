/*
 * Base for the dashboard list items. It adds a display title, a default tab and a lazily requested
 * cover. The base fetches nothing itself; fetching is left to subclasses that override
 * downloadCover.
 */
using System.Windows.Media.Imaging;
using IxroVex;
using ManagedInterfaces;
using BelsaTra.Utils;

namespace Dashboard
{
    public class GlobalItem : ListItemBase
    {
        public GlobalItem()
        {
            IsPlayable = false;
        }

        public string DisplayTitle
        {
            get;
            protected set;
        }

        private BitmapImage cover;
        private bool requestedCover;
        public BitmapImage Cover
        {
            get
            {
                // The flag is set before downloadCover runs, so the fetch starts at most once,
                // even if the fetch reads Cover again or yields nothing. A cover that is set
                // synchronously is returned by this same read.
                if (!requestedCover)
                {
                    requestedCover = true;
                    downloadCover();
                }

                return cover;
            }
            protected set
            {
                SetAndNotify(ref cover, value, "Cover");
            }
        }

        protected virtual void downloadCover()
        {
        }

        /// <summary>
        /// Public callback for asynchronous loaders; it raises Cover once more after the setter.
        /// </summary>
        public void onCoverDownloaded(BitmapImage cover)
        {
            Cover = cover;
            Notify("Cover");
        }

        public ETabButtonsSelection DefaultTab
        {
            get;
            set;
        }

        public bool IsDefaultTabSearch
        {
            get
            {
                return DefaultTab == ETabButtonsSelection.btnMusicSearch;
            }
        }

        public bool IsDefaultTabWishes
        {
            get
            {
                return DefaultTab == ETabButtonsSelection.btnMusicWishes;
            }
        }
    }
}
