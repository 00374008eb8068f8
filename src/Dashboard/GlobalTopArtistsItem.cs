/*
 * A non-selectable, non-playable dashboard tile that records its tab and the IsMusicUniverse flag,
 * both fixed at construction.
 */
using ManagedInterfaces;

namespace Dashboard
{
    public class GlobalTopArtistsItem : GlobalItem
    {
        public GlobalTopArtistsItem(ETabButtonsSelection tab, bool isMusicUniverse)
        {
            Tab = tab;
            IsMusicUniverse = isMusicUniverse;

            IsSelectable = false;
            IsPlayable = false;
        }

        public ETabButtonsSelection Tab
        {
            get;
            private set;
        }

        public bool IsMusicUniverse
        {
            get;
            private set;
        }
    }
}
