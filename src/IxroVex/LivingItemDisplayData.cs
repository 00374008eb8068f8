using GlobalPlayer;
using SolneTor;

namespace IxroVex
{
    /// <summary>
    /// Display data of a broadcast (radio station, TV programme, podcast episode) that stays the
    /// same object while the user browses: a list row rebuilt from a new server answer attaches
    /// itself to it again (matched by LivingItemBroadcastUID), so the row shows the current
    /// display and play state.
    /// </summary>
    public class LivingItemDisplayData : ItemDisplayData
    {
        private string path = string.Empty;
        private string livingItemNavigationUrl = string.Empty;
        private bool isFavored;

        public LivingItemDisplayData(string livingItemBroadcastUID, string resource, string path, string navigationUrl)
        {
            LivingItemBroadcastUID = livingItemBroadcastUID ?? string.Empty;
            Resource = resource;
            this.path = path ?? string.Empty;
            livingItemNavigationUrl = navigationUrl ?? string.Empty;
            id4Logging = GetType().Name + " " + LivingItemBroadcastUID;
        }

        /// <summary>
        /// The UID of the broadcast that list rows are matched by.
        /// </summary>
        public string LivingItemBroadcastUID { get; private set; }

        /// <summary>
        /// The server resource (radio, tv, podcast) the item was listed in.
        /// </summary>
        public string Resource { get; private set; }

        /// <summary>
        /// The base path of the view the item was shown in.
        /// </summary>
        public string Path
        {
            get { return path; }
            set
            {
                if (path != value)
                {
                    path = value;
                    Notify("Path");
                }
            }
        }

        public string LivingItemNavigationUrl
        {
            get { return livingItemNavigationUrl; }
            set
            {
                if (livingItemNavigationUrl != value)
                {
                    livingItemNavigationUrl = value;
                    Notify("LivingItemNavigationUrl");
                }
            }
        }

        public bool IsFavored
        {
            get { return isFavored; }
        }

        public void setFavoredState(bool favored)
        {
            if (isFavored != favored)
            {
                isFavored = favored;
                Notify("IsFavored");
            }
        }
    }
}
