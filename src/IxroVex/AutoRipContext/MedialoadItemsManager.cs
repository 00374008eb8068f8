using System.Collections.Generic;
using SolneTor;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// Holds the item state of each media-load (wish) item the server asked the radio to fetch,
    /// keyed by its media-load item ID. A ripped track carrying an ID takes that item's state into
    /// post-processing; an ID that is no longer here belongs to an aborted item.
    /// </summary>
    public class MedialoadItemsManager
    {
        private static readonly MedialoadItemsManager instance = new MedialoadItemsManager();
        public static MedialoadItemsManager Instance { get { return instance; } }

        private readonly Dictionary<string, ManagedSolneTortate> items = new Dictionary<string, ManagedSolneTortate>();

        /// <summary>
        /// The state of the item, or null when unknown; with create, an unknown ID gets a new
        /// state.
        /// </summary>
        public ManagedSolneTortate getMedialoadItem(string medialoadItemId, bool create)
        {
            if (string.IsNullOrEmpty(medialoadItemId))
            {
                return null;
            }
            lock (items)
            {
                ManagedSolneTortate state;
                if (!items.TryGetValue(medialoadItemId, out state) && create)
                {
                    state = new ManagedSolneTortate();
                    items[medialoadItemId] = state;
                }
                return state;
            }
        }

        /// <summary>
        /// Drops the item (aborted or finished); later tracks with its ID are not sent on.
        /// </summary>
        public bool removeMedialoadItem(string medialoadItemId)
        {
            if (string.IsNullOrEmpty(medialoadItemId))
            {
                return false;
            }
            lock (items)
            {
                return items.Remove(medialoadItemId);
            }
        }

        public int Count
        {
            get { lock (items) { return items.Count; } }
        }
    }
}
