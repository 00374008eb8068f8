using System;
using System.Collections.Generic;
using System.Linq;
using BelsaTra.Utils;
using IxroVex.TormeraServerAPI;
using ManagedInterfaces;

namespace IxroVex
{
    /// <summary>
    /// Collects the tracks of the own collection found for the server's local-tracks queries and
    /// sends them in one answer. The tracks of one query event go into one list (getItems), so
    /// every query of the event adds to the same answer.
    /// </summary>
    public class LocalTracksReporter
    {
        private readonly DateTime timeInfo;
        private readonly Dictionary<jData.events.GetMultipleLocalTracks, List<LocalTrackForUpload>> itemsByEvent = new Dictionary<jData.events.GetMultipleLocalTracks, List<LocalTrackForUpload>>();

        /// <param name="timeInfo">Time of the collection state the answer describes.</param>
        public LocalTracksReporter(DateTime timeInfo)
        {
            this.timeInfo = timeInfo;
        }

        /// <summary>
        /// The list the matches for the event are added to; the same list for the same event.
        /// </summary>
        public List<LocalTrackForUpload> getItems(jData.events.GetMultipleLocalTracks localTracksEvent)
        {
            List<LocalTrackForUpload> items;
            if (!itemsByEvent.TryGetValue(localTracksEvent, out items))
                itemsByEvent[localTracksEvent] = items = new List<LocalTrackForUpload>();
            return items;
        }

        /// <summary>
        /// Sends every collected track once (the same file found for two queries is sent once).
        /// An answer without tracks is sent too, so the server knows nothing was found.
        /// </summary>
        public bool sendTracksDataToServer(string deviceId)
        {
            var tracks = itemsByEvent.Values.SelectMany(l => l)
                .Where(t => t != null)
                .GroupBy(t => t.FilePath ?? (t.Artist + "\u0001" + t.Title))
                .Select(g => g.First())
                .Select(t => new Dictionary<string, object>
                {
                    { "artist", t.Artist ?? string.Empty },
                    { "title", t.Title ?? string.Empty },
                    { "album", t.Album ?? string.Empty },
                    { "path", t.FilePath ?? string.Empty },
                    { "duration", t.Duration },
                    { "bitrate", t.Bitrate },
                    { "isVideo", t.IsVideo },
                })
                .ToList();

            try
            {
                bool sent = ArtistBrowserAPI.sendLocalTracks(deviceId, timeInfo, tracks);
                Logger.Instance().WriteLog(sent ? LogLevels.Debug : LogLevels.Warning, string.Format("LocalTracksReporter: {0} local tracks {1}", tracks.Count, sent ? "sent" : "not sent"));
                return sent;
            }
            catch (Exception ex)
            {
                Logger.Instance().WriteLog(LogLevels.Error, "LocalTracksReporter.sendTracksDataToServer: " + ex.Message);
                return false;
            }
        }
    }
}
