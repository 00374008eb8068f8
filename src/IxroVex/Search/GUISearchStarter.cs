using System;

namespace IxroVex.Search
{
    /// <summary>
    /// Starts music searches from other tabs (radio station context menus, wishes). The music
    /// search tab registers its handlers with Register when it is created; until then Instance is
    /// null and callers offer no search.
    /// </summary>
    public class GUISearchStarter : global::Search.IGUISearchStarter
    {
        public static GUISearchStarter Instance { get; private set; }

        private readonly Action<string, string> searchForArtistOrTrack;
        private readonly Action<RTStreamItem> searchForStation;

        private GUISearchStarter(Action<string, string> searchForArtistOrTrack, Action<RTStreamItem> searchForStation)
        {
            this.searchForArtistOrTrack = searchForArtistOrTrack;
            this.searchForStation = searchForStation;
        }

        /// <summary>
        /// Makes the search available: the first handler searches an artist (track may be null),
        /// the second the music of a radio station.
        /// </summary>
        public static GUISearchStarter Register(Action<string, string> searchForArtistOrTrack, Action<RTStreamItem> searchForStation)
        {
            Instance = new GUISearchStarter(searchForArtistOrTrack, searchForStation);
            return Instance;
        }

        public static void Unregister()
        {
            Instance = null;
        }

        public void startSearchForArtistOrTrack(string artist, string track)
        {
            if (!string.IsNullOrEmpty(artist) || !string.IsNullOrEmpty(track))
            {
                searchForArtistOrTrack?.Invoke(artist, track);
            }
        }

        public void startSearchForStation(RTStreamItem streamItem)
        {
            if (streamItem != null)
            {
                searchForStation?.Invoke(streamItem);
            }
        }
    }
}
