// Stands in for the server's track events on a recorded radio stream: for a connected stream
// session it reports, as the server would, a TrackBegin when a track starts (with the artist and
// title the server's station list says the station plays), a TrackEnd when it ends, and the
// track cut realignment shortly after. The positions are the session's marked sequences. Tracks
// last TrackSeconds; the first one starts when the track playing at connect time ends (its age
// from the station list). No audio is looked at.
using System;
using System.Threading;

namespace RippingEngine
{
    public class TrackAnnouncer
    {
        /// <summary>Length of an announced track.</summary>
        public static int TrackSeconds = 180;
        /// <summary>Delay of the realignment after the track end.</summary>
        public static int RealignmentDelaySeconds = 3;
        /// <summary>Shortest wait for the first track.</summary>
        public static int MinFirstTrackDelaySeconds = 3;

        private readonly StreamSession session;
        private readonly Func<Tuple<string, string, int>> nowPlaying;
        private readonly Action<jData.events.TormeraAPIEventBase> report;
        private Timer timer;
        private string openSongID;
        private string openBeginSequence;
        private string openTrackOccurrenceUID;
        private readonly object sync = new object();
        private readonly System.Collections.Generic.List<Timer> pendingRealignments = new System.Collections.Generic.List<Timer>();

        /// <param name="nowPlaying">artist, title and age in seconds of what the station plays now
        /// (null: unknown).</param>
        /// <param name="report">receives each event, on a timer thread.</param>
        public TrackAnnouncer(StreamSession session, Func<Tuple<string, string, int>> nowPlaying, Action<jData.events.TormeraAPIEventBase> report)
        {
            this.session = session;
            this.nowPlaying = nowPlaying;
            this.report = report;
        }

        public void Start()
        {
            lock (sync)
            {
                if (timer != null)
                {
                    return;
                }
                var np = safeNowPlaying();
                int age = np != null ? Math.Max(0, np.Item3) : 0;
                int firstDelay = Math.Max(MinFirstTrackDelaySeconds, TrackSeconds - (age % Math.Max(1, TrackSeconds)));
                timer = new Timer(onTrackChange, null, firstDelay * 1000, TrackSeconds * 1000);
            }
        }

        public void Stop()
        {
            lock (sync)
            {
                if (timer != null)
                {
                    timer.Dispose();
                    timer = null;
                }
                openSongID = null;
            }
        }

        private Tuple<string, string, int> safeNowPlaying()
        {
            try
            {
                return nowPlaying != null ? nowPlaying() : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void onTrackChange(object state)
        {
            if (!session.IsConnected)
            {
                return;
            }
            string endedSong, beginSeq, occurrence, newSong, newOccurrence;
            string seq = session.MarkSequence();
            lock (sync)
            {
                if (timer == null)
                {
                    return;
                }
                endedSong = openSongID;
                beginSeq = openBeginSequence;
                occurrence = openTrackOccurrenceUID;
                openSongID = "song_" + Guid.NewGuid().ToString("N");
                openBeginSequence = seq;
                openTrackOccurrenceUID = "occurrence_" + Guid.NewGuid().ToString("N");
                newSong = openSongID;
                newOccurrence = openTrackOccurrenceUID;
            }
            if (endedSong != null)
            {
                report(new jData.events.TrackEndShoutcast
                {
                    songID = endedSong,
                    streamUID = session.StreamUID,
                    status = "fine",
                    positionEnd = new jData.broadcaststream.StreamPosition { characteristicSequence = seq }
                });
                var tcr = new jData.events.TrackShoutcastRealignment
                {
                    songID = endedSong,
                    streamUID = session.StreamUID,
                    keep = 1,
                    cutQuality = "good",
                    positionBegin = new jData.broadcaststream.StreamPosition { characteristicSequence = beginSeq },
                    positionEnd = new jData.broadcaststream.StreamPosition { characteristicSequence = seq }
                };
                Timer t = null;
                t = new Timer(s =>
                {
                    lock (pendingRealignments) { pendingRealignments.Remove(t); }
                    report(tcr);
                }, null, Timeout.Infinite, Timeout.Infinite);
                lock (pendingRealignments) { pendingRealignments.Add(t); }
                t.Change(RealignmentDelaySeconds * 1000, Timeout.Infinite);
            }
            var np = safeNowPlaying();
            report(new jData.events.TrackBeginShoutcast
            {
                songID = newSong,
                streamUID = session.StreamUID,
                trackOccurrenceUID = newOccurrence,
                silenceDetection = 1,
                positionBegin = new jData.broadcaststream.StreamPosition { characteristicSequence = seq },
                trackTags = new jData.media.TrackTags { artist = np != null ? np.Item1 : null, title = np != null ? np.Item2 : null }
            });
        }
    }
}
