// Stands in for the unmanaged capture engine (recording of web streams, sound card, screen and
// video hooking). It records no real audio or video: for each stream it is asked to record it reports
// the item events the engine would report (created, started, progress, finished/stopped/failed,
// removed) and the session's start and end, with a recorded duration that grows with the clock; a
// recording that ends with something recorded leaves a file of silence that long (made by ffmpeg).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace CaptureEngine
{
    public class CaptureEngine : IDisposable
    {
        private class EngineSession
        {
            public string Id;
            public int Method;
            public int Features;
            public string SourceKey;
            public readonly HashSet<int> StreamingProcesses = new HashSet<int>();
        }

        /// <summary>
        /// The session method of pick video (CaptureSessionMethod.PickVideo): its streams are only
        /// listed until the user saves one.
        /// </summary>
        private const int PickVideoMethod = 5;

        private readonly object engineLock = new object();
        private readonly Dictionary<string, EngineSession> sessions = new Dictionary<string, EngineSession>();
        private readonly Dictionary<int, CaptureEngineItem> items = new Dictionary<int, CaptureEngineItem>();
        private readonly ICaptureEngineListener listener;
        private int nextItemId = 1;
        private Timer clockTimer;
        private DateTime lastClockTick;

        public CaptureEngine(ICaptureEngineListener listener, string outputFolder)
        {
            this.listener = listener;
            OutputFolder = string.IsNullOrEmpty(outputFolder) ? Path.GetTempPath() : outputFolder;
            SoundCard = new SoundCard();
            OpenedSourcesMonitor = new OpenedSourcesMonitor();
            SpeedFactor = 1.0;
            AutoAdvance = true;
            LinkDurationSec = 60;
        }

        public string OutputFolder { get; set; }
        public SoundCard SoundCard { get; private set; }
        public OpenedSourcesMonitor OpenedSourcesMonitor { get; private set; }

        /// <summary>
        /// Recorded seconds a real second; more than 1 makes recordings end sooner.
        /// </summary>
        public double SpeedFactor { get; set; }

        /// <summary>
        /// When true a clock advances running items twice a second; when false only Advance does.
        /// </summary>
        public bool AutoAdvance { get; set; }

        /// <summary>
        /// Recorded seconds of the video behind a link that is given without a duration (a queued
        /// link): its recording ends by itself then, as the video's playback would.
        /// </summary>
        public double LinkDurationSec { get; set; }

        #region sessions

        /// <summary>
        /// Starts a session and reports it started. Refuses an empty or already used id.
        /// </summary>
        public bool StartSession(string sessionId, int method, int features, string sourceKey)
        {
            if (string.IsNullOrEmpty(sessionId))
                return false;

            lock (engineLock)
            {
                if (sessions.ContainsKey(sessionId))
                    return false;

                sessions.Add(sessionId, new EngineSession { Id = sessionId, Method = method, Features = features, SourceKey = sourceKey ?? string.Empty });
                startClockIfNeeded();
            }

            listener.OnSessionStarted(sessionId);
            return true;
        }

        /// <summary>
        /// Stops every running item of the session, ends its player streams and reports the
        /// session finished. Unknown ids are ignored.
        /// </summary>
        public void StopSession(string sessionId)
        {
            EngineSession session;
            List<CaptureEngineItem> running;
            lock (engineLock)
            {
                if (sessionId == null || !sessions.TryGetValue(sessionId, out session))
                    return;
                running = items.Values.Where(i => i.SessionId == sessionId && !i.IsEnded).ToList();
            }

            foreach (var item in running)
                StopItem(item.Id);

            List<int> processes;
            lock (engineLock)
            {
                processes = session.StreamingProcesses.ToList();
                session.StreamingProcesses.Clear();
                sessions.Remove(sessionId);
                if (sessions.Count == 0)
                    stopClock();
            }

            foreach (var pid in processes)
            {
                SoundCard.RemoveStream(pid);
                listener.OnStreamingProcessDestroyed(pid, string.Empty);
            }

            listener.OnSessionFinished(sessionId);
        }

        #endregion

        #region items

        /// <summary>
        /// Records a stream in a running session: reports the item created and started, then its
        /// progress until it ends. Returns null when the session does not run.
        /// </summary>
        public CaptureEngineItem Record(string sessionId, CaptureEngineRecordRequest request)
        {
            if (request == null)
                return null;

            CaptureEngineItem item;
            bool newProcess = false;
            lock (engineLock)
            {
                EngineSession session;
                if (sessionId == null || !sessions.TryGetValue(sessionId, out session))
                    return null;

                if (request.DurationSec <= 0 && !string.IsNullOrEmpty(request.Url))
                    request.DurationSec = LinkDurationSec;
                if (session.Method == PickVideoMethod)
                    request.WaitForSave = true;

                int id = nextItemId++;
                string name = string.IsNullOrEmpty(request.Name) ? ("Capture " + id) : request.Name;
                string file = Path.Combine(OutputFolder, makeFileName(name, id) + (request.IsVideo ? ".mp4" : ".mp3"));
                item = new CaptureEngineItem(id, sessionId, request, file);
                items.Add(id, item);

                if (request.Kind == CaptureEngineSourceKind.SoundCard && request.StreamingProcessId > 0)
                    newProcess = session.StreamingProcesses.Add(request.StreamingProcessId);
            }

            if (newProcess)
                listener.OnStreamingProcessCreated(request.StreamingProcessId, request.StreamingProcessName);

            listener.OnItemCreated(item);

            if (!request.WaitForSave)
                startItem(item);

            return item;
        }

        private void startItem(CaptureEngineItem item)
        {
            lock (engineLock)
            {
                if (item.State != CaptureEngineItemState.Created)
                    return;
                item.State = CaptureEngineItemState.Running;
            }

            if (item.Request.Kind == CaptureEngineSourceKind.SoundCard)
                SoundCard.SetStreamData(item.Request.StreamingProcessId, item.Request.SignalLevel);
            listener.OnItemStarted(item);
        }

        public CaptureEngineItem GetItem(int itemId)
        {
            lock (engineLock)
            {
                CaptureEngineItem item;
                return items.TryGetValue(itemId, out item) ? item : null;
            }
        }

        public List<CaptureEngineItem> GetItems(string sessionId)
        {
            lock (engineLock)
                return items.Values.Where(i => sessionId == null || i.SessionId == sessionId).OrderBy(i => i.Id).ToList();
        }

        /// <summary>
        /// Stops a running item; what was recorded so far stays: a sound-card or screen recording ends
        /// complete with it (finished), another stream is cut short (stopped). False when it was not running.
        /// </summary>
        public bool StopItem(int itemId)
        {
            var item = GetItem(itemId);
            bool complete = item != null && item.RecordedSec > 0
                && (item.Request.Kind == CaptureEngineSourceKind.SoundCard || item.Request.Kind == CaptureEngineSourceKind.Screen);
            return endItem(itemId, complete ? CaptureEngineItemState.Finished : CaptureEngineItemState.Stopped);
        }

        /// <summary>
        /// Marks the item to be kept; an item waiting for it (pick video) starts recording now.
        /// False for an unknown or failed item.
        /// </summary>
        public bool SaveItem(int itemId)
        {
            CaptureEngineItem item;
            lock (engineLock)
            {
                if (!items.TryGetValue(itemId, out item) || item.State == CaptureEngineItemState.Failed || item.State == CaptureEngineItemState.Removed)
                    return false;
                item.IsSaved = true;
            }

            startItem(item);
            return true;
        }

        /// <summary>
        /// Ends the item as stopped if it runs (a cancelled recording is not finished) and forgets it.
        /// </summary>
        public bool RemoveItem(int itemId)
        {
            CaptureEngineItem item = GetItem(itemId);
            if (item == null)
                return false;

            if (!item.IsEnded)
                endItem(itemId, CaptureEngineItemState.Stopped);

            lock (engineLock)
            {
                item.State = CaptureEngineItemState.Removed;
                items.Remove(itemId);
            }

            listener.OnItemRemoved(item);
            return true;
        }

        private bool endItem(int itemId, CaptureEngineItemState endState)
        {
            CaptureEngineItem item;
            lock (engineLock)
            {
                if (!items.TryGetValue(itemId, out item) || item.IsEnded)
                    return false;
                item.State = endState;
            }

            if (item.RecordedSec > 0)
                writeRecording(item);
            if (item.Request.Kind == CaptureEngineSourceKind.SoundCard)
                SoundCard.ClearStreamData(item.Request.StreamingProcessId);

            switch (endState)
            {
                case CaptureEngineItemState.Finished: listener.OnItemFinished(item); break;
                case CaptureEngineItemState.Stopped: listener.OnItemStopped(item); break;
                case CaptureEngineItemState.Failed: listener.OnItemFailed(item); break;
                case CaptureEngineItemState.Destroyed: listener.OnItemDestroyed(item); break;
            }
            return true;
        }

        #endregion

        #region clock

        /// <summary>
        /// Advances every running item by the given recorded seconds and reports its progress;
        /// an item that reached its duration is reported finished, one past FailAfterSec failed.
        /// </summary>
        public void Advance(double seconds)
        {
            if (seconds <= 0)
                return;

            List<CaptureEngineItem> running;
            lock (engineLock)
                running = items.Values.Where(i => i.IsRunning).OrderBy(i => i.Id).ToList();

            foreach (var item in running)
            {
                var request = item.Request;
                bool finished = false;
                bool failed = false;
                lock (engineLock)
                {
                    double recorded = item.RecordedSec + seconds;
                    if (request.FailAfterSec > 0 && recorded >= request.FailAfterSec)
                    {
                        recorded = request.FailAfterSec;
                        failed = true;
                    }
                    else if (request.DurationSec > 0 && recorded >= request.DurationSec)
                    {
                        recorded = request.DurationSec;
                        finished = true;
                    }

                    item.BytesWritten += (long)((recorded - item.RecordedSec) * request.BytesPerSec);
                    item.RecordedSec = recorded;
                }

                if (request.Kind == CaptureEngineSourceKind.SoundCard)
                    SoundCard.SetStreamData(request.StreamingProcessId, request.SignalLevel);

                listener.OnItemProgress(item);

                if (failed)
                    endItem(item.Id, CaptureEngineItemState.Failed);
                else if (finished)
                    endItem(item.Id, CaptureEngineItemState.Finished);
            }
        }

        private void startClockIfNeeded()
        {
            if (!AutoAdvance || clockTimer != null)
                return;
            lastClockTick = DateTime.Now;
            clockTimer = new Timer(onClock, null, 500, 500);
        }

        private void stopClock()
        {
            if (clockTimer != null)
            {
                clockTimer.Dispose();
                clockTimer = null;
            }
        }

        private void onClock(object state)
        {
            double elapsed;
            lock (engineLock)
            {
                var now = DateTime.Now;
                elapsed = (now - lastClockTick).TotalSeconds * SpeedFactor;
                lastClockTick = now;
            }

            try
            {
                Advance(elapsed);
            }
            catch (Exception)
            {
                // a listener's failure must not stop the engine's clock
            }
        }

        #endregion

        /// <summary>
        /// Writes a playable file at the item's FilePath as long as it recorded: silence, with a
        /// black picture for a video.
        /// </summary>
        private static void writeRecording(CaptureEngineItem item)
        {
            string picture = item.Request.IsVideo ? "-f lavfi -i color=c=black:s=320x240:r=25 " : string.Empty;
            string args = string.Format(CultureInfo.InvariantCulture, "-y {0}-f lavfi -i anullsrc=r=44100:cl=stereo -t {1:0.###} \"{2}\"", picture, item.RecordedSec, item.FilePath);
            IxroVex.VideoEditor.FFMpegHelper.RunFFMpegAsync(args, CancellationToken.None).Wait();
        }

        private static string makeFileName(string name, int id)
        {
            var invalid = Path.GetInvalidFileNameChars();
            var clean = new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray()).Trim();
            return string.IsNullOrEmpty(clean) ? ("Capture " + id) : clean;
        }

        public void Dispose()
        {
            lock (engineLock)
                stopClock();
        }
    }
}
