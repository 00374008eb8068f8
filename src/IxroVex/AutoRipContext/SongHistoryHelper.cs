using System;
using System.Collections.Generic;
using System.Linq;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// Song history of the radio: the tracks recorded or buffered here (local history, per
    /// stream) and the last history list the server sent for the open station. GetDisplayList
    /// merges both, newest first, with a date separator before each day.
    /// </summary>
    public class SongHistoryHelper
    {
        /// <summary>Most tracks offered in a station's context menu.</summary>
        public const int MAX_SONGS_IN_HISTORY_FOR_CONTEXTMENU = 10;
        /// <summary>Most local tracks kept per stream; the oldest go first.</summary>
        public const int MAX_LOCAL_SONGS_PER_STREAM = 200;

        private readonly Dictionary<string, List<HistoryTrack>> localHistory = new Dictionary<string, List<HistoryTrack>>();
        private List<RTHistoryItem> serverHistory = new List<RTHistoryItem>();
        private readonly List<RTHistoryItem> displayedRows = new List<RTHistoryItem>();

        public void SetServerHistoryList(List<RTHistoryItem> serverList)
        {
            serverHistory = serverList ?? new List<RTHistoryItem>();
        }

        public void AddToLocalHistoryist(HistoryTrack track)
        {
            if (track == null || string.IsNullOrEmpty(track.StreamUID))
            {
                return;
            }
            lock (localHistory)
            {
                List<HistoryTrack> list;
                if (!localHistory.TryGetValue(track.StreamUID, out list))
                {
                    list = new List<HistoryTrack>();
                    localHistory[track.StreamUID] = list;
                }
                list.Remove(track);
                list.Add(track);
                while (list.Count > MAX_LOCAL_SONGS_PER_STREAM)
                {
                    list.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Local tracks of the stream, oldest first. With onlyCompleted, only tracks whose file
        /// reached the end of post-processing. Never null.
        /// </summary>
        public List<HistoryTrack> getLocalList(string streamUID, bool onlyCompleted)
        {
            lock (localHistory)
            {
                List<HistoryTrack> list;
                if (streamUID == null || !localHistory.TryGetValue(streamUID, out list))
                {
                    return new List<HistoryTrack>();
                }
                return list.Where(t => !onlyCompleted || t.IsCompleted).ToList();
            }
        }

        public bool HasStreamHistory(string streamUID)
        {
            lock (localHistory)
            {
                List<HistoryTrack> list;
                return streamUID != null && localHistory.TryGetValue(streamUID, out list) && list.Count > 0;
            }
        }

        /// <summary>
        /// Rows for the station's history tab. Server rows get the local track they match (by
        /// track occurrence, else by artist and title); local tracks the server does not list get
        /// their own row. With showOnlyLocal only rows with a local track are given.
        /// </summary>
        public List<object> GetDisplayList(bool showOnlyLocal, string streamUID)
        {
            var local = getLocalList(streamUID, false);
            var unmatched = new List<HistoryTrack>(local);
            var rows = new List<RTHistoryItem>();

            foreach (var serverRow in serverHistory)
            {
                var track = unmatched.FirstOrDefault(t => !string.IsNullOrEmpty(t.TrackOccurrenceUID) && t.TrackOccurrenceUID == serverRow.TrackOccurenceUID)
                    ?? unmatched.FirstOrDefault(t => string.Equals(t.Artist, serverRow.Artist, StringComparison.OrdinalIgnoreCase)
                                                  && string.Equals(t.Title, serverRow.Title, StringComparison.OrdinalIgnoreCase));
                if (track != null)
                {
                    unmatched.Remove(track);
                    track.HasMatchTrackOnServerList = true;
                }
                if (showOnlyLocal && track == null)
                {
                    continue;
                }
                var row = serverRow.Clone();
                row.Track = track;
                row.SetItemPlayable(track != null && !row.IsServerHistoryOnly);
                rows.Add(row);
            }

            foreach (var track in unmatched)
            {
                var row = new RTHistoryItem();
                row.Artist = track.Artist;
                row.Title = track.Title;
                row.Length = TimeSpan.FromSeconds(track.Length);
                row.LocalTime = track.Start_Time;
                row.TrackOccurenceUID = track.TrackOccurrenceUID;
                row.Track = track;
                row.SetItemPlayable(!row.IsServerHistoryOnly);
                rows.Add(row);
            }

            lock (displayedRows)
            {
                displayedRows.Clear();
                displayedRows.AddRange(rows);
            }

            var result = new List<object>();
            DateTime? lastDate = null;
            foreach (var row in rows.OrderByDescending(r => r.LocalTime))
            {
                if (lastDate == null || lastDate.Value != row.LocalTime.Date)
                {
                    lastDate = row.LocalTime.Date;
                    result.Add(new RTHistoryItem_DateSeparator(row.LocalTime.Date));
                }
                result.Add(row);
            }
            return result;
        }

        /// <summary>
        /// A track's post-processing state changed: the rows showing it refresh their state.
        /// </summary>
        public void HistoryItem_FromPPQStateChanged(HistoryTrack track)
        {
            List<RTHistoryItem> rows;
            lock (displayedRows)
            {
                rows = displayedRows.Where(r => r.Track == track).ToList();
            }
            foreach (var row in rows)
            {
                row.SetItemPlayable(!row.IsServerHistoryOnly);
                row.UpdateState();
            }
        }
    }
}
