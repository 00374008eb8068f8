/*
 * Collects usage events as EventRequest objects, each a command name with named values, and hands
 * each one to LoggingAPI on a pool thread, so the caller never waits for the server. One lock
 * guards the suspended flag and the pending queue. While suspended, send only queues.
 * ResumeSession clears the flag, takes the queue and passes each event through send again. The
 * public methods just name the command and fill the parameters, turning ids into text and dropping
 * events whose item is null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IxroVex.TormeraServerAPI;

namespace IxroVex
{
    /// <summary>
    /// Usage events (playing, recording, sign-in, errors) reported to the server's log. Each
    /// event is sent in the background; while the session is suspended (sleep, sign-out) events
    /// are kept and sent on resume. A failed send is logged and dropped.
    /// </summary>
    public static class UserDataEvents
    {
        /// <summary>
        /// Used only to record sends that failed.
        /// </summary>
        private static log4net.ILog logger = log4net.LogManager.GetLogger("UserDataEvents");

        private static readonly object syncObject = new object();
        /// <summary>
        /// Read and written only under syncObject, together with the queue below.
        /// </summary>
        private static bool isSuspended;
        /// <summary>
        /// Has no size limit, so a long suspension keeps every event raised during it.
        /// </summary>
        private static readonly Queue<EventRequest> pendingEvents = new Queue<EventRequest>();

        /// <summary>
        /// One event: the log command (path or index) and its parameters. Log2Es events go to
        /// the search index instead of the session log.
        /// </summary>
        public class EventRequest
        {
            public EventRequest(string command, bool log2Es = false)
            {
                Command = command;
                Log2Es = log2Es;
                Parameters = new Dictionary<string, object>();
            }

            public string Command { get; private set; }
            public bool Log2Es { get; private set; }
            public Dictionary<string, object> Parameters { get; private set; }

            /// <summary>
            /// A repeated name overwrites the earlier value. The method returns the same request,
            /// so calls chain.
            /// </summary>
            public EventRequest With(string name, object value)
            {
                Parameters[name] = value;
                return this;
            }
        }

        public enum SaveVideoIncidentType
        {
            beginwarn,
            fpswarn,
        }

        #region sending

        private static void send(EventRequest request)
        {
            // Only the check and the enqueue are locked; the send itself happens outside, so a
            // slow server never holds the lock.
            lock (syncObject)
            {
                if (isSuspended)
                {
                    pendingEvents.Enqueue(request);
                    return;
                }
            }
            // The task is not awaited, so send returns at once and the caller learns nothing of
            // the outcome.
            Task.Run(() =>
            {
                try
                {
                    LoggingAPI.LogUserDataEvent(request);
                }
                catch (Exception e)
                {
                    logger.Warn("user data event '" + request.Command + "' not sent: " + e.Message);
                }
            });
        }

        public static void SuspendSession()
        {
            lock (syncObject)
            {
                // From now on send queues events instead of starting tasks, until ResumeSession
                // runs.
                isSuspended = true;
            }
        }

        /// <summary>
        /// Sends what was kept while suspended, in order.
        /// </summary>
        public static void ResumeSession()
        {
            List<EventRequest> toSend;
            lock (syncObject)
            {
                isSuspended = false;
                // The copy and the clear happen under the lock with the flag already cleared, so a
                // concurrent send either waits and then goes straight out, or is already in the
                // queue being copied; no event falls between the two.
                toSend = new List<EventRequest>(pendingEvents);
                pendingEvents.Clear();
            }
            // Sent outside the lock. Because the flag is clear, each event goes straight to a pool
            // task, and if SuspendSession runs meanwhile the remaining events are queued again.
            toSend.ForEach(send);
        }

        #endregion

        #region account and GUI

        public static void AccountLogin(string userName)
        {
            send(new EventRequest("account/login").With("username", userName));
        }

        public static void LogSkinChange(string skinName)
        {
            send(new EventRequest("gui/skin").With("skin", skinName));
        }

        public static void LogBrowsingError(string url, string message)
        {
            send(new EventRequest("browsing/error").With("url", url).With("message", message));
        }

        #endregion

        #region radio

        public static void RadioStationConnect(string streamUID, object stationUID, string mirrorUrl, bool isPlay)
        {
            // stationUID is sent as its text, or null when absent.
            send(new EventRequest("radio/connect").With("streamUID", streamUID).With("stationUID", stationUID?.ToString())
                .With("url", mirrorUrl).With("play", isPlay));
        }

        public static void RadioStationDisconnect(string streamUID, string stopCode)
        {
            send(new EventRequest("radio/disconnect").With("streamUID", streamUID).With("stopCode", stopCode));
        }

        /// <summary>
        /// totalPlayedSeconds is null when the playing time was not measured (a start).
        /// </summary>
        public static void RadioStationPlay(string streamUID, bool start, int? totalPlayedSeconds)
        {
            // played may be null and is then sent as a null value.
            send(new EventRequest("radio/play").With("streamUID", streamUID).With("start", start).With("played", totalPlayedSeconds));
        }

        public static void RadioStationRecord(string streamUID, eRecordRipType recordType, bool start)
        {
            // The record type goes as its ToString text.
            send(new EventRequest("radio/record").With("streamUID", streamUID).With("type", recordType.ToString()).With("start", start));
        }

        public static void RadioStationEndOfTrack(object trackGuid, string streamUID, long lengthSeconds, string trackName, bool success,
            long beginMissingMilliseconds, long endMissingMilliseconds, int ripMode)
        {
            // The length is in seconds and the missing parts in milliseconds, as the parameter
            // names say; the guid goes as text, or null.
            send(new EventRequest("radio/endoftrack").With("guid", trackGuid?.ToString()).With("streamUID", streamUID)
                .With("length", lengthSeconds).With("track", trackName).With("success", success)
                .With("beginMissing", beginMissingMilliseconds).With("endMissing", endMissingMilliseconds).With("ripMode", ripMode));
        }

        public static void PpqCutJobRequest(object audioCutterTrackID, string fileName, object streamId, bool isWish, bool isContinuous,
            string beginQuality, string endQuality, double missingBegin, double missingEnd, double beginShift, double endShift, bool cut)
        {
            // The only event here built with Log2Es set; its ids go as text, or null.
            send(new EventRequest("ppq/cut", true).With("trackID", audioCutterTrackID?.ToString()).With("file", fileName)
                .With("streamId", streamId?.ToString()).With("wish", isWish).With("continuous", isContinuous)
                .With("beginQuality", beginQuality).With("endQuality", endQuality)
                .With("missingBegin", missingBegin).With("missingEnd", missingEnd)
                .With("beginShift", beginShift).With("endShift", endShift).With("cut", cut));
        }

        #endregion

        #region podcasts and TV

        public static void PodcastEpisodeRecord(string episodeUID, string podcastUID, string downloadUrl, bool success)
        {
            send(new EventRequest("podcast/record").With("episodeUID", episodeUID).With("podcastUID", podcastUID)
                .With("url", downloadUrl).With("success", success));
        }

        /// <summary>
        /// inPlayer: played in the program's browser player, else in the system browser.
        /// </summary>
        public static void TVPrograms_PlayStarted(TVProgram_LivingItemDisplayData item, bool inPlayer)
        {
            // With no item nothing is sent or queued.
            if (item == null)
                return;
            send(new EventRequest("tv/play").With("episodeUID", item.PlayableEpisodeUID).With("channel", item.ChannelName)
                .With("url", item.PlayableUrl).With("inPlayer", inPlayer));
        }

        #endregion

        #region capture

        public static void SaveAudio_Start(object sessionType, object sessionId, object sessionInfo)
        {
            // Session objects go as their ToString text; null ones stay null.
            send(new EventRequest("capture/audio/start").With("type", sessionType?.ToString()).With("session", sessionId?.ToString())
                .With("info", sessionInfo?.ToString()));
        }

        public static void SaveAudio_Stop(object sessionType, object sessionId)
        {
            send(new EventRequest("capture/audio/stop").With("type", sessionType?.ToString()).With("session", sessionId?.ToString()));
        }

        public static void SaveVideo_Incident(SaveVideoIncidentType incident, object metaWebId, object sessionId, Dictionary<string, string> details)
        {
            var request = new EventRequest("capture/video/incident").With("incident", incident.ToString())
                .With("metaWebId", metaWebId?.ToString()).With("session", sessionId?.ToString());
            // Detail pairs are added after the fixed parameters, so a detail named incident,
            // metaWebId or session replaces the fixed value.
            if (details != null)
            {
                foreach (var pair in details)
                    request.Parameters[pair.Key] = pair.Value;
            }
            send(request);
        }

        #endregion
    }
}
