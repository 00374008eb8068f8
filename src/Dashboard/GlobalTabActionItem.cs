/*
 * A non-selectable dashboard item that pairs a tab with an action. The enum holds a single action,
 * importing a Spotify playlist.
 */
using ManagedInterfaces;
using System;

namespace Dashboard
{
    public class GlobalTabActionItem : GlobalItem
    {
        public enum ActionType
        {
            ImportSpotifyPlaylist,
        }

        public GlobalTabActionItem(ETabButtonsSelection tabType, ActionType action)
        {
            TabType = tabType;
            Action = action;

            IsSelectable = false;
        }

        /// <summary>
        /// Builds the import item bound to the music wishes tab, btnMusicWishes.
        /// </summary>
        public static GlobalTabActionItem createImportSpotifyPlaylistItem()
        {
            return new GlobalTabActionItem(ETabButtonsSelection.btnMusicWishes, ActionType.ImportSpotifyPlaylist);
        }

        public ETabButtonsSelection TabType
        {
            get;
            private set;
        }

        public ActionType Action
        {
            get;
            private set;
        }
    }
}
