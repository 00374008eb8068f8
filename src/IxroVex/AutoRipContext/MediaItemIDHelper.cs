using System.Collections.Generic;
using System.Linq;
using BelsaTra.Utils;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// Follows the media-load (wish) tracks the ripper is recording, per stream. A track is
    /// registered at its begin event; it leaves the list when it reaches post-processing, when its
    /// cut fails, or when its stream stops. Items whose cut failed are dropped from the
    /// MedialoadItemsManager, so a later file for them is not sent on.
    /// </summary>
    public class MediaItemIDHelper
    {
        public class PendingItem
        {
            public string StreamUID;
            public string SongId;
            public string MedialoadItemID;
            public string WishlistUID;
        }

        private readonly List<PendingItem> pending = new List<PendingItem>();

        /// <summary>Last failure reason per media-load item ID.</summary>
        public Dictionary<string, string> FailedItems { get; } = new Dictionary<string, string>();

        public void OnTrackBegin(string streamUID, string songId, string medialoadItemID, string wishlistUID)
        {
            if (string.IsNullOrEmpty(medialoadItemID))
            {
                return;
            }
            lock (pending)
            {
                pending.RemoveAll(p => p.StreamUID == streamUID && p.SongId == songId);
                pending.Add(new PendingItem { StreamUID = streamUID, SongId = songId, MedialoadItemID = medialoadItemID, WishlistUID = wishlistUID });
            }
            MedialoadItemsManager.Instance.getMedialoadItem(medialoadItemID, true);
        }

        public void ItemSentToPPQ(string streamUID, string songId, string medialoadItemID, string wishlistUID)
        {
            lock (pending)
            {
                pending.RemoveAll(p => p.StreamUID == streamUID && p.SongId == songId);
            }
        }

        public void OnTrackCutFailed(string streamUID, string songId, string medialoadItemID, string wishlistUID, string reason)
        {
            Logger.qaRadioLog.Debug(string.Format("MediaItemIDHelper: cut failed for medialoadItemID={0}, wishlistUID={1}, songId={2}, stream={3}: {4}",
                medialoadItemID, wishlistUID, songId, streamUID, reason));
            lock (pending)
            {
                pending.RemoveAll(p => p.StreamUID == streamUID && p.SongId == songId);
                FailedItems[medialoadItemID] = reason;
            }
            MedialoadItemsManager.Instance.removeMedialoadItem(medialoadItemID);
        }

        public void OnStreamStopped(string streamUID)
        {
            List<PendingItem> stopped;
            lock (pending)
            {
                stopped = pending.Where(p => p.StreamUID == streamUID).ToList();
                pending.RemoveAll(p => p.StreamUID == streamUID);
                foreach (var p in stopped)
                {
                    FailedItems[p.MedialoadItemID] = "stream stopped";
                }
            }
            // Tracks of the stream already cut stay in post-processing hands; their items are
            // kept so those files can still be sent on.
            if (stopped.Count > 0)
            {
                Logger.qaRadioLog.Debug(string.Format("MediaItemIDHelper: stream {0} stopped with {1} media-load tracks pending", streamUID, stopped.Count));
            }
        }
    }
}
