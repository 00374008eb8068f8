/*
 * Runs one worker loop per radio stream on a thread-pool task: the loop connects through the
 * stream's mirror URLs, reads audio through the subclass, and cuts it into tracks driven by
 * track-begin and track-end events. Other threads reach the loop through two inboxes: a concurrent
 * message queue (connect, rip-mode change, raw cut finished) and a list of new track events
 * guarded by a lock. A begin event creates a CutTrackInfo keyed by song id and places its start by
 * fingerprint search and optional silence detection. An end event places the end and starts a raw
 * cut; the track is then parked under the returned file guid until a track-cut message arrives.
 * Events that cannot be placed yet are retried on every pass for up to 30 seconds, and stale cuts
 * are swept every 10 seconds. StopRipping only sets a flag that the loop polls; the loop then
 * reports the disconnect, fails all pending tracks and queued events, and calls the subclass close
 * hook.
 */
using BelsaTra;
using BelsaTra.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ManagedConfig;
using AutoRip;
using jData.media;
using jData.events;
using System.Collections.Concurrent;

namespace IxroVex
{
    /// <summary>
    /// Abstract base for stream rippers: subclasses supply connecting, reading, fingerprint search,
    /// silence detection and cutting, and this class drives them from its loop.
    /// </summary>
    public abstract class RippingThread : RTRippingItem
    {
        /// <summary>
        /// Rebuilt from extendedStreamData by resetSplitOptions on every connect attempt, so values
        /// set directly are lost on reconnect.
        /// </summary>
        protected SplitPointOptions SplitPointOpt { get; private set; } = new SplitPointOptions();

        /// <summary>
        /// Snapshots of the previous mode, taken in the constructor and after each mode change;
        /// onRipModeChanged compares them with the new mode to decide whether the AC stream must be
        /// recreated.
        /// </summary>
        bool wasOnlyListening = false;
        bool wasDownloadingContinuous = false;
        /// <summary>
        /// Filled by postThreadMessage from any thread and drained by the loop, at most one message
        /// per pass, in FIFO order.
        /// </summary>
        private ConcurrentQueue<Message> msgQueue = new ConcurrentQueue<Message>();

        /// <summary>
        /// Remaining reconnect attempts: it starts at the configured maximum, is restored to it
        /// after a successful reconnect, and is set to 0 for wish hunting so that no reconnect is
        /// tried.
        /// </summary>
        protected int iNrToReconn = -1;
        /// <summary>
        /// Set by connectToServer once a mirror accepts the connection; at shutdown it decides
        /// whether the end and disconnect are reported.
        /// </summary>
        protected bool isConnected = false;

        /// <summary>
        /// Running byte count since the last successful connection (connectToServer zeroes it);
        /// begin and end positions of tracks are expressed on this scale.
        /// </summary>
        protected long m_iTotalDownload;

        /// <summary>
        /// Events handed in by addNewEvent from other threads under a lock on this list; the loop
        /// moves them out with addNewEvents.
        /// </summary>
        List<TrackBase> newEvents = new List<TrackBase>();
        /// <summary>
        /// Holds the code of the first StopRipping call that acted; later calls leave it unchanged.
        /// </summary>
        public ServerStopCode stopCode = ServerStopCode.uninitialized;
        private volatile bool stopRippingWasRequested = false;
        /// <summary>
        /// Seconds after the loop starts at which the just-started state is cleared.
        /// </summary>
        const int justStartedTimerElapsed = 5;

        public bool StopRippingWasRequested
        {
            get
            {
                // Both accessors lock on this instance as well as using the volatile field.
                lock(this) return stopRippingWasRequested;
            }
            private set 
            { 
                lock(this) stopRippingWasRequested = value; 
            }
        }


        /// <summary>
        /// Last status sent to the GUI; updateGUIItems(status) dispatches a change only when the
        /// new status differs from this one.
        /// </summary>
        RippingStatus rippingStatus;

        /// <summary>
        /// End events that arrived before their track could accept one, keyed by song id;
        /// processStoredEvents retries them each pass and drops them once their track leaves
        /// mapCutTracks.
        /// </summary>
        Dictionary<string, TrackEndBase> storedTrackEndEvents = new Dictionary<string, TrackEndBase>();
        /// <summary>
        /// Used as the buffering timeout in BufferingTrackInfo.hasExpired and in buffering log
        /// texts.
        /// </summary>
        const int storedEventsTimeoutSeconds = 30;

        /// <summary>
        /// Marks a track that is waiting for more buffered data, records whether it waits on its
        /// begin or its end, and records when the wait started.
        /// </summary>
        public class BufferingTrackInfo
        {
            public bool isBeginTrack;
            private DateTime receiveTime;

            public BufferingTrackInfo(bool isBeginTrack)
            {
                receiveTime = DateTime.Now;
                this.isBeginTrack = isBeginTrack;
            }

            /// <summary>
            /// True only once the elapsed time is strictly greater than 30 seconds, so an entry
            /// 30.0 seconds old is still retried; the time is local clock time.
            /// </summary>
            public bool hasExpired()
            {
                return (DateTime.Now - receiveTime).TotalSeconds > storedEventsTimeoutSeconds;
            }

        }
        /// <summary>
        /// At most one entry per song id; a new addBufferingTrack for the same id replaces the
        /// entry and restarts its timer.
        /// </summary>
        Dictionary<string, BufferingTrackInfo> bufferingTracks = new Dictionary<string, BufferingTrackInfo>();

        public enum MSG
        {
            CRPT_MSG_CONNECT = 0,
            GUI_MSG_RIP_MODE_CHANGE = 1,
            CRPT_MSG_TRACK_CUT = 2
        };

        /// <summary>
        /// Loop message: wParam is not read by the loop, and lParam carries a CutRawTrackParams for
        /// CRPT_MSG_TRACK_CUT.
        /// </summary>
        protected class Message
        {
            public MSG message;
            public uint wParam;
            public Object lParam;

            public Message(MSG _msg, uint _wParam, Object _lParam)
            {
                message = _msg;
                wParam = _wParam;
                lParam = _lParam;
            }
        }
        /// <summary>
        /// Block size in bytes; isThereEnoughDataToPerformCut multiplies the right-side block count
        /// by it.
        /// </summary>
        protected uint m_uiBuffersize = 0;
        protected uint m_uiBuffersizePlay = 0;


        /// <summary>
        /// Tracks from their begin event until removeTrack; while a raw cut runs, the track sits
        /// both here and in rawCuttingTracks.
        /// </summary>
        Dictionary<string, CutTrackInfo> mapCutTracks = new Dictionary<string, CutTrackInfo>();
        /// <summary>
        /// Tracks whose raw cut was started, keyed by the file guid returned from cutTrack; an
        /// entry leaves on the matching track-cut message or 100 seconds after its recEndTime.
        /// </summary>
        protected Dictionary<string, CutTrackInfo> rawCuttingTracks = new Dictionary<string, CutTrackInfo>();


        public ExtendedStreamData extendedStreamData = new ExtendedStreamData();
        /// <summary>
        /// Bytes counted since the last reset; in non-continuous mode it is zeroed whenever a begin
        /// position is placed, and the loop shows RIPPING only while it is above zero.
        /// </summary>
        protected long audioFileSize = 0;
        /// <summary>
        /// Song id of the track whose begin was handled last; empty when no track is being
        /// recorded.
        /// </summary>
        private string currentRecordingTrack = string.Empty;

        public RippingThread(RTBusinessLogic bl, RTStreamItem streamItem, RippingMode mode, bool listen) : base(streamItem, bl, mode, listen)
        {
            // Wish hunting takes the stream item's extended data; other modes start with an empty
            // object and fetch data lazily in connectToServer.
            if (RippingMode.wishunting == mode)
            {
                extendedStreamData = this.StreamItem.extendedStreamData;
            }

            // Captures the starting mode so that the first rip-mode change is compared against it.
            updateListenOnlyAndContinuousFlags(ref wasOnlyListening, ref wasDownloadingContinuous);
            iNrToReconn = ManagedConfig.CMusicFinderConfig.Instance.MaxRadioReconnectAttempts;
        }

        public abstract void destroyRippingItem();

        /// <summary>
        /// Returns at once; the loop runs on a thread-pool task and queues its own connect message.
        /// </summary>
        protected void startRipping(RippingMode mode)
        {
            rtbl.UpdateJustStartedState(this.StreamUID, true);
            this.updateGUIItems(RippingStatus.RIPPING_STATUS_CONNECTING);

            Logger.qaBroadcastStreamLog.Debug("---Start ripping streamUID={0}, streamName={1}, ripMode: {2}".format(
                StreamUID, StreamItem.StreamName, mode));

            // The loop blocks this pool thread for its whole life, including the Thread.Sleep
            // pauses.
            Task.Run(() =>
            {
                rippingThreadFunc();
            });
        }

        /// <summary>
        /// Changes the flags on the caller's thread; the loop applies them when it takes the
        /// rip-mode change message.
        /// </summary>
        public void StartManual_FromMainThread(bool continous)
        {
            IsDownloading = true;
            IsManual = true;
            IsContinous = continous;
            notifyThreadOnRipModeChanged();
        }

        /// <summary>
        /// Copies the split settings from extendedStreamData and widens both search windows by
        /// addMetaIntervalMSec; for example a pre window of 2000 and an addition of 500 gives 2500,
        /// and connectToServer passes 0, which leaves the windows unchanged.
        /// </summary>
        protected void resetSplitOptions(int addMetaIntervalMSec)
        {
            this.SplitPointOpt = new SplitPointOptions();
            this.SplitPointOpt.xs_offset = extendedStreamData.offsetFromTagChange;
            this.SplitPointOpt.xs_silence_length = extendedStreamData.silenceLength;
            this.SplitPointOpt.xs_search_window_1 = extendedStreamData.preSearchWindowSize;
            this.SplitPointOpt.xs_search_window_2 = extendedStreamData.postSearchWindowSize;
            this.SplitPointOpt.xs_padding_1 = extendedStreamData.prePad;
            this.SplitPointOpt.xs_padding_2 = extendedStreamData.postPad;

            this.SplitPointOpt.xs_search_window_1 += addMetaIntervalMSec;
            this.SplitPointOpt.xs_search_window_2 += addMetaIntervalMSec;
        }


        /// <summary>
        /// Callable from any thread; messages are handled in the order they were posted.
        /// </summary>
        public void postThreadMessage(MSG msg, uint wParam, object lParam)
        {
            msgQueue.Enqueue(new Message(msg, wParam, lParam));
        }

        /// <summary>
        /// Removes the next message from the queue and returns it, or returns null when the queue
        /// is empty.
        /// </summary>
        protected Message peekMessage()
        {
            Message m;
            if (msgQueue.TryDequeue(out m))
            {
                return m;
            }
            return null;
        }

        protected enum ReadDataResult
        {
            success,
            error_try_reconnect,
            error_no_reconnection
        };

        /// <summary>
        /// Subclass read step: success keeps ripping, error_try_reconnect starts the reconnect
        /// loop, and error_no_reconnection stops with connection_error.
        /// </summary>
        abstract protected ReadDataResult readData();


        /// <summary>
        /// Returns true when data was read or a reconnect succeeded, and false once ripping is
        /// stopping. With three attempts left and every reconnect failing, it tries, closes, counts
        /// down to 0 with 3-second pauses, and then stops with connection_error after about 9
        /// seconds.
        /// </summary>
        bool doActualRipping()
        {
            ReadDataResult result = readData();
            if (result == ReadDataResult.success)
            {
                return true;
            }
            else if (result == ReadDataResult.error_no_reconnection)
            {
                StopRipping(ServerStopCode.connection_error);
            }
            else
            {
                // A stop already requested elsewhere keeps its own code; no reconnecting status is
                // shown and no second stop is issued.
                if (!IsRipping())
                {
                    return false;
                }

                updateGUIItems(RippingStatus.RIPPING_STATUS_RECONNECTING);
                Thread.Sleep(50);

                // The old stream and connection are torn down before any reconnect, and again
                // after each failed attempt.
                destroyRipStreamAndCloseConnection();

                if (IsWishHunting)
                {
                    // With 0 attempts the while loop below is skipped, so wish hunting stops at
                    // once on a read error.
                    iNrToReconn = 0;
                }

                // Checking IsRipping on each attempt lets a StopRipping from another thread end
                // the retries between attempts.
                while (IsRipping() && iNrToReconn > 0)
                {
                    Logger.qaBroadcastStreamLog.Debug("trying to reconnect iNrToReconn={0}".format(iNrToReconn));

                    if (connectToServer())
                    {
                        // A successful reconnect restores the full attempt budget for the next
                        // failure.
                        iNrToReconn = CMusicFinderConfig.Instance.MaxRadioReconnectAttempts;
                        return true;
                    }
                    destroyRipStreamAndCloseConnection();
                    --iNrToReconn;

                    Thread.Sleep(3000);
                }

                StopRipping(ServerStopCode.connection_error);
            }
            return false;
        }

        abstract protected void onRippingThreadClosed();
        abstract protected bool isStreamConnected();
        /// <summary>
        /// Reports an unexpected end only when a connection was made earlier and no stop has been
        /// requested.
        /// </summary>
        protected void OnConnectionError()
        {
            if (isConnected)
            {
                if (IsRipping())
                {
                    this.rtbl.ReportBroadcastStreamConnectionEnded(this.StreamItem.StreamUID, "unexpected", this.currentMirrorUrl);
                }
            }
        }

        /// <summary>
        /// Builds the track name as "artist - title".
        /// </summary>
        protected string artist_Title_To_Trackname(TrackTags tags)
        {
            return tags.artist + " - " + tags.title;
        }

        protected bool IsRipping()
        {
            return !StopRippingWasRequested;
        }

        /// <summary>
        /// Only the first call while ripping has any effect: it shows disconnecting, stops the
        /// stream connection, records the code and then sets the flag that ends the loop.
        /// Connection errors and far-east stations also register the stream as a failed server.
        /// </summary>
        public void StopRipping(ServerStopCode _stopCode)
        {
            Logger.qaBroadcastStreamLog.Debug("StopRipping for {0}, ServerStopCode={1}".format(StreamUID, _stopCode));

            if (IsRipping())
            {
                this.updateGUIItems(RippingStatus.RIPPING_STATUS_DISCONNECTING);
                this.stopStreamConnection();

                this.stopCode = _stopCode;

                this.StopRippingWasRequested = true;

                if (_stopCode == ServerStopCode.connection_error || _stopCode == ServerStopCode.far_east_station)
                {
                    this.rtbl.FailedSrvManager.AddFailedServer(StreamUID);
                }
            }
            
        }

        /// <summary>
        /// Stops ripping, ends playback if the stream was playing, and clears the download flags.
        /// </summary>
        public void killRunningItem(ServerStopCode stopCode)
        {
            StopRipping(stopCode);

            if (IsListening)
            {
                IsListening = false;
                SetPlay(false);
                rtbl.OnPlayStopped(StreamUID);
            }

            resetDownloadFlags();
        }

        abstract protected void stopStreamConnection();

        public void SetPlay(bool bStart)
        {
            IsListening = bStart;
            notifyThreadOnRipModeChanged();
        }

        public void stopWishHunting()
        {
            IsWishHunting = false;
            notifyThreadOnRipModeChanged();
        }

        /// <summary>
        /// Returns false once a stop has been requested, so the caller knows the event was refused;
        /// events accepted just before the stop are failed during the loop's shutdown.
        /// </summary>
        public bool addNewEvent(TrackBase ev)
        {
            if (StopRippingWasRequested)
            {
                return false;
            }

            lock (this.newEvents)
            {
                this.newEvents.Add(ev);
            }

            return true;
        }

        /// <summary>
        /// Appends all pending events to result and empties the shared list while holding its lock;
        /// it returns whether any event was moved, and result is not cleared first.
        /// </summary>
        bool addNewEvents(List<TrackBase> result)
        {
            lock (this.newEvents)
            {
                if (this.newEvents.Count > 0)
                {
                    result.AddRange(this.newEvents);
                    this.newEvents.Clear();
                    return true;
                }
            }

            return false;
        }

        abstract protected string createTormeraId();

        public string currentMirrorUrl { get; private set; }
        public string currentIcyHeader { get; private set; }


        abstract protected int initStream();
        abstract protected bool createConnection(string mirrorUrl, out string icyHeader, out string errorHttpStatus);

        abstract protected bool registerStreamACListeners(bool register2StreamCreation);

        /// <summary>
        /// Tries the mirrors in list order and skips empty entries. The first mirror that connects
        /// is used; if listener registration then fails, the method returns false without trying
        /// the remaining mirrors. Each failed mirror is reported, followed by a 15 ms pause and an
        /// abort if a stop was requested. The result is false for an empty list or when every
        /// mirror fails.
        /// </summary>
        protected bool connectToServer()
        {
            Logger.qaBroadcastStreamLog.Debug("Try to connect ripping streamUID={0}, mirrorCount={1}".format(StreamUID, extendedStreamData.mirrorUrlList.Count));
            // Fetches mirror and split data only when no mirror is known yet, and before the split
            // options are built from that data.
            requestExtendedStreamDataIfNeeded();

            resetSplitOptions(0);

            foreach (string mirrorUrl in extendedStreamData.mirrorUrlList)
            {
                if (!string.IsNullOrEmpty(mirrorUrl))
                {
                    string icyHeader, errorHttpStatus;
                    if (createConnection(mirrorUrl, out icyHeader, out errorHttpStatus))
                    {
                        this.currentMirrorUrl = mirrorUrl;
                        this.currentIcyHeader = icyHeader;
                        this.rtbl.reportConnectState(StreamItem.StreamUID, StreamItem.StationUID, mirrorUrl, getRecTypeFromRipType(true), IsListening);

                        // Positions on the new connection start from zero, which is why positions
                        // found before a reconnect do not match positions after it.
                        this.m_iTotalDownload = 0;
                        this.isConnected = true;

                        if (this.registerStreamACListeners(true))
                        {
                            this.rtbl.ReportBroadcastStreamConnectionSucceeded(this);
                            this.initStream();
                            return true;
                        }
                        else
                        {
                            Logger.qaBroadcastStreamLog.Error("connectToServer failed to create AC stream writer!!!");
                            return false;
                        }
                    }
                    else
                    {
                        UserDataEvents.RadioStationConnect(StreamUID, StreamItem.StationUID, mirrorUrl, false);
                        this.rtbl.ReportBroadcastStreamConnectionFailed(this.StreamItem.StreamUID, mirrorUrl, errorHttpStatus);
                        Thread.Sleep(15);
                        if (!IsRipping())
                        {
                            return false;
                        }
                    }
                }
            }

            return false;   //none of the mirrors could be connected
        }

        /// <summary>
        /// Loop: each pass handles one queued message if there is one, or otherwise drains new
        /// events and reads data while connected. Every pass then retries buffering tracks and
        /// stored end events, sweeps timeouts every 10 seconds and clears the just-started state
        /// after 5 seconds. After the stop flag is set, it reports the end and fails everything
        /// still pending.
        /// </summary>
        private void rippingThreadFunc()
        {
            var started_Ripping_Time_millisec = DateTime.Now;
            bool updatejustStarted = true;

            this.rtbl.UpdateJustStartedState(this.StreamUID, true);
            this.rtbl.OnRipperStarted(this.StreamUID);

            DateTime lastBufferingTimeout = DateTime.Now;

            List<TrackBase> eventsToProcess = new List<TrackBase>();

            // Connecting as a message means that a mode change posted before startRipping is
            // handled before the connect.
            this.postThreadMessage(MSG.CRPT_MSG_CONNECT, 0, null);

            while (!StopRippingWasRequested)
            {
                // While messages keep arriving, reading data and handing in events are skipped on
                // those passes.
                Message msg = peekMessage();
                if (msg != null)
                {
                    switch (msg.message)
                    {
                        case MSG.GUI_MSG_RIP_MODE_CHANGE:
                            onRipModeChanged();
                            break;

                        case MSG.CRPT_MSG_CONNECT:
                            // A repeated connect message is ignored while the stream is connected.
                            if (isStreamConnected())
                            {
                                break;
                            }
                            updateGUIItems(RippingStatus.RIPPING_STATUS_CONNECTING);
                            if (!connectToServer())
                            {
                                StopRipping(ServerStopCode.connection_error);
                            }
                            else
                            {
                                updateGUIItems(RippingStatus.RIPPING_STATUS_BUFFERING);
                            }
                            break;

                        case MSG.CRPT_MSG_TRACK_CUT:
                            this.onRawCutFinishedMsg(msg.lParam as CutRawTrackParams);
                            break;
                    }
                }
                else  //execute rest of the code only if peekMessage didn't find a new message
                {
                    // New events are taken only while connected; until then they stay in
                    // newEvents.
                    if (isStreamConnected())
                    {
                        if (addNewEvents(eventsToProcess))
                        {
                            // Events are handled in arrival order, and a begin is handled before
                            // the end that follows it in the same batch.
                            eventsToProcess.ForEach(onNewEvent);
                            eventsToProcess.Clear();
                        }

                        if (doActualRipping())
                        {
                            // RIPPING is shown only after bytes have been counted since the last
                            // audioFileSize reset.
                            if (audioFileSize > 0)     //we have ACTUALLY ripped something
                                updateGUIItems(RippingStatus.RIPPING_STATUS_RIPPING);
                        }
                    }
                    else
                    {
                        // Keeps the loop from spinning while it waits for a connection.
                        Thread.Sleep(15);
                    }
                }

                // Runs on every pass, whether or not a message was handled.
                processBufferingTracks();

                processStoredEvents();

                DateTime now = System.DateTime.Now;
                TimeSpan ts = now - lastBufferingTimeout;
                if (ts.TotalSeconds >= 10)
                {
                    lastBufferingTimeout = now;

                    // Iterates over a copy because a timed-out track is removed from mapCutTracks
                    // while the loop goes through it.
                    List<CutTrackInfo> tmpList = mapCutTracks.Values.ToList();
                    foreach (CutTrackInfo trackInfo in tmpList)
                    {
                        if (trackInfo.checkRecordingTimeout(now))
                        {
                            removeAndReportTrackEndFailure(trackInfo, TrackCutEndResult.timeout_notrackendevent);
                        }
                    }

                    // Raw cuts still unfinished 100 seconds after their recEndTime are dropped as
                    // positionfailed; they are removed from rawCuttingTracks here because
                    // removeTrack does not touch that map.
                    foreach (string key in rawCuttingTracks.Keys.ToList())
                    {
                        TimeSpan t = now - rawCuttingTracks[key].Data.recEndTime;
                        if (t.TotalSeconds > 100)
                        {
                            CutTrackInfo rawTrack = rawCuttingTracks[key];
                            rawCuttingTracks.Remove(key);
                            removeAndReportTrackEndFailure(rawTrack, TrackCutEndResult.positionfailed);
                        }
                    }
                }


                // The just-started state is cleared once, the first time 5 seconds have passed.
                if (updatejustStarted)
                {
                    TimeSpan tSpan = DateTime.Now - started_Ripping_Time_millisec;
                    if (tSpan.TotalSeconds >= justStartedTimerElapsed)
                    {
                        updatejustStarted = false;
                        rtbl.UpdateJustStartedState(this.StreamUID, false);
                    }
                }
            }

            Logger.qaBroadcastStreamLog.Debug("Stopping ripper thread for streamUID={0} with stop code {1}: ".format(this.StreamUID, this.stopCode));

            updateGUIItems(RippingStatus.NO_RIPPING);
            // A stream that never connected reports nothing; an "active" end is reported unless
            // the stop was caused by a connection error.
            if (this.isConnected)
            {
                if (stopCode != ServerStopCode.connection_error)
                {
                    this.rtbl.ReportBroadcastStreamConnectionEnded(this.StreamUID, "active", this.currentMirrorUrl);
                }
                this.rtbl.ReportDisconnectState(this.StreamUID, this.getRecTypeFromRipType(true), this.IsListening, this.stopCode);
            }

            this.onRippingThreadClosed();

            this.rtbl.onRipperStopped(StreamUID, this.stopCode);

            // Pending tracks are failed according to their phase, begin or end; a track in neither
            // phase only loses its fake post-processing item.
            foreach (CutTrackInfo trackInfo in mapCutTracks.Values.ToList())
            {
                trackInfo.Remove_FakeItemForPPQ();
                if (trackInfo.isProcessingTrackBegin())
                {
                    removeAndReportTrackBeginFailure(trackInfo, TrackCutBeginResult.notrecording_stream);
                }
                else if (trackInfo.isProcessingTrackEnd())
                {
                    removeAndReportTrackEndFailure(trackInfo, TrackCutEndResult.notrecording_stream);
                }
            }

            // Events that never reached onNewEvent are reported as notrecording_stream; event
            // types other than begin and end are skipped.
            addNewEvents(eventsToProcess);
            foreach (TrackBase ev in eventsToProcess)
            {
                TrackBeginBase tb = ev as TrackBeginBase;
                if(tb != null)
                {
                    this.rtbl.ReportBroadcastTrackCutBegin_Error(TrackCutBeginResult.notrecording_stream, tb);
                    continue;
                }

                TrackEndBase te = ev as TrackEndBase;
                if (te != null)
                {
                    this.rtbl.ReportBroadcastTrackCutEndFailure(TrackCutEndResult.notrecording_stream, te);
                    continue;
                }
            }

            // Clears the current recording track and its GUI flag, since a call with the current
            // id always matches.
            updateRecordingTrackOntrackRecordingFinished(currentRecordingTrack);

            Logger.qaBroadcastStreamLog.Debug("------*-------ripper thread exited, sID={0}, stopCode={1}".format(StreamUID, stopCode));
        }

        /// <summary>
        /// Clears the current track only when songId is the one being recorded; the GUI refresh is
        /// posted to the UI thread.
        /// </summary>
        void updateRecordingTrackOntrackRecordingFinished(string songId)
        {
            if (currentRecordingTrack == songId)
            {
                this.currentRecordingTrack = string.Empty;
                this.HasValidTrack = false;
                this.updateGUIItems();
            }
        }

        /// <summary>
        /// Drops the track from the track map, the buffering list and the stored end events,
        /// reporting a stored end as notrecording_trackbeginwasdiscarded first. A failed track also
        /// loses its fake post-processing item and is added to the discarded tracks;
        /// rawCuttingTracks is left for its callers to clear.
        /// </summary>
        private void removeTrack(CutTrackInfo trackInfo, bool trackFailed)
        {
            mapCutTracks.Remove(trackInfo.Data.songId);
            bufferingTracks.Remove(trackInfo.Data.songId);

            if (this.storedTrackEndEvents.ContainsKey(trackInfo.Data.songId))
            {
                rtbl.ReportBroadcastTrackCutEnd(TrackCutEndResult.notrecording_trackbeginwasdiscarded,
                    trackInfo, null, 0);
            }
            this.storedTrackEndEvents.Remove(trackInfo.Data.songId);

            updateRecordingTrackOntrackRecordingFinished(trackInfo.Data.songId);

            if (trackFailed)
            {
                trackInfo.Remove_FakeItemForPPQ();
                RippedTracksManager.Instance.addDiscardedTrack(trackInfo.Data.songId);
            }
        }

        /// <summary>
        /// The failure is reported before the track is removed, while its data is still in the
        /// maps.
        /// </summary>
        private void removeAndReportTrackBeginFailure(CutTrackInfo trackInfo, AutoRip.TrackCutBeginResult error)
        {
            rtbl.ReportBroadcastTrackCutBegin(error, trackInfo, null, 0);
            removeTrack(trackInfo, true);
        }

        private void removeAndReportTrackEndFailure(CutTrackInfo trackInfo, AutoRip.TrackCutEndResult error)
        {
            rtbl.ReportBroadcastTrackCutEnd(error, trackInfo, null, 0);
            removeTrack(trackInfo, true);
        }

        /// <summary>
        /// Called from the loop and from other threads (StopRipping); rippingStatus changes on the
        /// calling thread, while the GUI update is posted to the UI dispatcher and runs later.
        /// </summary>
        public void updateGUIItems(RippingStatus status)
        {
            if( status != this.rippingStatus )
            {
                this.rippingStatus = status;

                UIDispatcher.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => { UpdateServerStatus(status); }));
            }
        }


        /// <summary>
        /// Posts a refresh of track names and GUI flags to the UI thread without waiting for it.
        /// </summary>
        private void updateGUIItems()
        {
             UIDispatcher.BeginInvoke(() => {
                 UpdateTracksOnMainThread();
            });
        }

        private void UpdateTracksOnMainThread()
        {
            if (IsWishHunting)
            {
                rtbl.onUpdateTrackName_WishHunting();
            }
            UpdateGUIFlags();
        }


        /// <summary>
        /// Only a status of "fine", in any letter case, keeps the track; every other value discards
        /// it.
        /// </summary>
        public static bool keepTrack(TrackEndBase trackEnd)
        {
            return trackEnd.status.ToLower() == "fine";
        }

        /// <summary>
        /// A begin creates a track and tries to place its start, parking it as buffering when data
        /// is missing. An end for an unknown id is reported as discarded; an end for a track that
        /// cannot take it yet is stored, and a later end for the same id replaces the stored one.
        /// </summary>
        private void onNewEvent(TrackBase ev)
        {            
            TrackBeginBase begin= ev as TrackBeginBase;
            if (begin != null)
            {
                CutTrackInfo trackInfo = new CutTrackInfo(this, begin, this.createTormeraId());
                // The indexer replaces an existing track with the same song id.
                mapCutTracks[trackInfo.Data.songId] = trackInfo;

                if (!handleTrackBegin(trackInfo))
                {
                    addBufferingTrack(trackInfo, true);
                }
            }
            else
            {
                TrackEndBase end = ev as TrackEndBase;
                if (end != null)
                {
                    if (!mapCutTracks.ContainsKey(end.songID))
                    {
                        Logger.qaBroadcastStreamLog.Debug("SongId=[" + end.songID + "] TrackEnd: song was NOT found in current tracks map, was already discarded");

                        this.rtbl.ReportBroadcastTrackCutEndFailure(TrackCutEndResult.notrecording_trackbeginwasdiscarded, end);
                        return;
                    }

                    var trackInfo = mapCutTracks[end.songID];
                    if (trackInfo.canProcessTrackEndEvent())
                    {
                        processTrackEndEvent(trackInfo, end);
                    }
                    else
                    {
                        storedTrackEndEvents[end.songID] = end;
                    }
                }
                else
                {
                    Logger.qaBroadcastStreamLog.Error("SongId=[{0}] wrong event type {1} was sent to the ripping thread!!!".format(ev.songID, ev.GetType()));
                }
            }
        }

        /// <summary>
        /// Replacing an entry restarts its 30-second wait.
        /// </summary>
        void addBufferingTrack(CutTrackInfo trackInfo, bool begin)
        {
            bufferingTracks[trackInfo.Data.songId] = new BufferingTrackInfo(begin);
        }


        protected abstract int getRippingStreamLeftBlocksCount();
        protected abstract int getRippingStreamRightBlocksCount();
        protected abstract int getStreamBufferUsedBuffer();
        /// <summary>
        /// Needs positionToCut plus the right-side bytes to stay below the used buffer. For
        /// example, 4 blocks of 1024 give 4096; with 10000 bytes used, a position of 6000 fails
        /// (10096 is not below 10000) and 5000 passes (9096).
        /// </summary>
        bool isThereEnoughDataToPerformCut(long positionToCut, CutTrackInfo trackInfo, bool begin)
        {
            int rightBytesCount = Math.Abs(getRippingStreamRightBlocksCount() * (int)m_uiBuffersize);
            int usedBuffer = getStreamBufferUsedBuffer();

            if (positionToCut + rightBytesCount >= usedBuffer)
            {
                trackInfo.logBuffering(begin, "found {0} sequence at posIndex ={1}, BUT there's not enough data for the silence detection/raw cut (rightBytesCount={2}, usedBuffer={3}), retry finding sequence for max. {4} seconds".format(
                                                             begin ? "TrackBegin" : "TrackEnd", positionToCut, rightBytesCount, usedBuffer, storedEventsTimeoutSeconds));
                return false;
            }

            return true;
        }

        abstract protected bool FP_checkIfBufferIsFull();
        abstract protected int FP_readBuffer(int iOffsetPos);

        /// <summary>
        /// Works on a snapshot, because entries are removed while iterating. An entry whose track
        /// is gone is dropped. An expired entry is reported as positionfailed. Any other entry is
        /// retried and removed once its handler returns true, which it does both when the position
        /// is placed and when a failure is reported.
        /// </summary>
        private void processBufferingTracks()
        {
            foreach (var bufferingTrack in bufferingTracks.ToList())
            {
                if (!mapCutTracks.ContainsKey(bufferingTrack.Key))
                {
                    Logger.qaBroadcastStreamLog.Error("Track " + bufferingTrack.Key + " was removed from map, BUT it still is in buffering list!!!");
                    bufferingTracks.Remove(bufferingTrack.Key);
                    continue;
                }

                var trackInfo = mapCutTracks[bufferingTrack.Key];
                bool begin = bufferingTrack.Value.isBeginTrack;
                if (bufferingTrack.Value.hasExpired())
                {
                    bufferingTracks.Remove(bufferingTrack.Key);
                    trackInfo.logDebug("TIMEOUT while waiting for " + (begin ? "track BEGIN" : "track END") + " right bytes count");
                    if (begin)
                    {
                        removeAndReportTrackBeginFailure(trackInfo, TrackCutBeginResult.positionfailed);
                    }
                    else
                    {
                        removeAndReportTrackEndFailure(trackInfo, TrackCutEndResult.positionfailed);
                    }

                    // The count is taken after this entry was removed, so the stream stops only
                    // when the last waiting event of a shoutcast track expires; in wish hunting
                    // only an expired begin stops it.
                    if (trackInfo.isShoutcast && bufferingTracks.Count == 0)
                    {// if there are other buffering events don't stop the stream, they can be accepted afterwards
                        Logger.qaBroadcastStreamLog.Error("last buffering event expired . Waited enough for right bytes count!!!, stop ripping for streamUID=" + this.StreamUID);
                        if (IsWishHunting)
                        {
                            if (begin)
                            {
                                this.StopRipping(ServerStopCode.no_track_begin_wishhunting);
                            }
                        }
                        else
                        {
                            this.StopRipping(ServerStopCode.stream_toolong);
                        }
                    }
                }
                else if (begin ? handleTrackBegin(trackInfo) : handleTrackEnd(trackInfo))
                {
                    bufferingTracks.Remove(bufferingTrack.Key);
                }
            }
        }

        /// <summary>
        /// Retries stored end events whose tracks can now accept them; entries for tracks that have
        /// already left the map are dropped.
        /// </summary>
        private void processStoredEvents()
        {
            foreach (var tmpEnd in storedTrackEndEvents.Values.ToList())
            {
                if (!mapCutTracks.ContainsKey(tmpEnd.songID))
                {
                    storedTrackEndEvents.Remove(tmpEnd.songID);
                    Logger.Instance().WriteLog(LogLevels.l_debug, "SongId=" + tmpEnd.songID + " had a stored TrackEnd event but is no longer in mapCutTracks!!!");
                    continue;
                }

                var trackInfo = mapCutTracks[tmpEnd.songID];

                if (trackInfo.canProcessTrackEndEvent())
                {
                    processTrackEndEvent(trackInfo, tmpEnd);
                    // processTrackEndEvent may already have removed this entry through
                    // removeTrack; removing it again has no effect.
                    storedTrackEndEvents.Remove(tmpEnd.songID);
                }

            }
        }

        protected abstract void destroyRipStreamAndCloseConnection();

        protected abstract SilenceDetectionInfo doSilenceDetection(long posIndex, bool begin);

        protected abstract int FindFingerPrintPosition(string characteristicSequenceBase64);

        /// <summary>
        /// Returns false only when more data is needed; placing the start and reporting a failure
        /// both return true. With silence detection, the start moves to the detected silence, for
        /// example total 500000, usedBuffer 64000, ui1 60000 gives 500000 - 4000 = 496000.
        /// </summary>
        private bool handleTrackBegin(CutTrackInfo trackInfo)
        {
            long tracksBegin = -1;

            switch (findBeginPosition(trackInfo, ref tracksBegin))
            {
                case BeginPositionResult.needsBuffering:
                    return false;

                case BeginPositionResult.failed:
                    removeAndReportTrackBeginFailure(trackInfo, TrackCutBeginResult.positionfailed);
                    return true;

                default:
                    break;
            }


            TrackCutBeginResult beginResult = TrackCutBeginResult.newbeginfound;

            string usedCharSeq = trackInfo.TBE_position.characteristicSequence;
            int qualityThreshold = CutTrackInfo.UNDETECTED_silenceQualityThresholdLevel;

            if (trackInfo.doBeginSilenceDetection)
            {
                SilenceDetectionInfo info = doSilenceDetection(tracksBegin, true);

                // In non-continuous mode a new begin starts the byte count for the new file at
                // zero.
                resetAudioFileSizeIfNotContinuos();

                if (info == null)
                {
                    trackInfo.logDebug("silence detection FAILED");
                    trackInfo.beginPos = tracksBegin;
                    // A failed silence detection still starts the track, at the sequence position.
                    beginResult = TrackCutBeginResult.positionok_silencefailed;
                }
                else
                {
                    trackInfo.beginPos = (m_iTotalDownload - (info.usedBuffer - info.ui1));
                    usedCharSeq = info.sequence;
                    qualityThreshold = info.silenceQualityThresholdLevel;

                    trackInfo.logDebug("silence detected at {0} (sequence position was {1}, totalDownload={2}, {3})".format(
                        trackInfo.beginPos, tracksBegin, m_iTotalDownload, info.toLog()));
                }
            }
            else
            {
                trackInfo.beginPos = tracksBegin;
                beginResult = TrackCutBeginResult.positionok_nocutrequested;
            }

            // The track is marked as begun before the fake post-processing item is added and
            // before the begin is reported.
            trackInfo.trackBeginHandled($"(Download={IsDownloading}, Play={IsListening}, WishHunting={IsWishHunting})");

            if (IsDownloading)
            {
                trackInfo.Add_Or_Update_FakeItemForPPQ(rtbl.postProcessing, IsWishHunting);
            }

            // The GUI is refreshed only when the first valid track appears; later tracks only
            // change the current id.
            this.currentRecordingTrack = trackInfo.Data.songId;
            if (!HasValidTrack)
            {
                HasValidTrack = true;
                updateGUIItems();
            }

            rtbl.ReportBroadcastTrackCutBegin(beginResult, trackInfo, new Broadcast_TrackPosition(usedCharSeq, 0, m_iTotalDownload), qualityThreshold);

            return true;
        }

        enum BeginPositionResult
        {
            needsBuffering,
            failed,
            success
        };

        /// <summary>
        /// For shoutcast tracks the found index is the stream position, and a missing sequence
        /// fails at once. For other streams a missing sequence fails only when the buffer is full;
        /// otherwise it asks for buffering. A found index is turned into a position as total -
        /// count + index, for example 200000 - 8000 + 3000 = 195000, using m_iTotalDownload as it
        /// stands after FP_readBuffer.
        /// </summary>
        private BeginPositionResult findBeginPosition(CutTrackInfo trackInfo, ref long position)
        {
            int index = FindFingerPrintPosition(trackInfo.TBE_position.characteristicSequence);

            if (index < 0)
            {
                if (trackInfo.isShoutcast)
                {
                    trackInfo.logDebug("can't find begin char sequence, DON'T START the track");
                    return BeginPositionResult.failed;
                }
                else
                {
                    if (FP_checkIfBufferIsFull())
                    {
                        trackInfo.logDebug("didn't found begin sequence AND buffer is full => DISCARD event");
                        return BeginPositionResult.failed;
                    }
                    else
                    {
                        trackInfo.logBuffering(true, "didn't found begin sequence, retry for max. {0} seconds".format(storedEventsTimeoutSeconds));
                        return BeginPositionResult.needsBuffering;
                    }
                }
            }

            // Shoutcast needs data to the right of the sequence for silence detection and the cut,
            // so the begin is buffered until that data has arrived.
            if (trackInfo.isShoutcast && !isThereEnoughDataToPerformCut(index, trackInfo, true))
            {
                return BeginPositionResult.needsBuffering;
            }



            if (trackInfo.isShoutcast)
            {
                position = index;
            }
            else
            {
                int count = FP_readBuffer(index);      //read the buffer only until the chracteristic sequence -> so we will have the silence at the end if there's any
                if (count < 0)
                {
                    trackInfo.logDebug("found begin sequence at index={0}, BUT could not read from buffer => DISCARD track".format(index));
                    return BeginPositionResult.failed;
                }

                resetAudioFileSizeIfNotContinuos();

                long posIndex = m_iTotalDownload - count + index;
                trackInfo.logDebug("found begin sequence at streamPos={0} (m_iTotalDownload={1}, count={2}, index={3})".format( posIndex, m_iTotalDownload, count, index));                
                position = posIndex;
            }
            return BeginPositionResult.success;
        }

        abstract protected string getOutputFilePath(string trackName, int streamId);
        abstract protected string cutTrack(long beginPosition, long endPosition, string filePath);
        abstract protected bool restartACStreamIfAlreadyRunning();

        /// <summary>
        /// Discards the track when the server did not mark it "fine" or the end position is
        /// missing. Otherwise it stores the end position and the missed milliseconds, which stay 0
        /// for end events that are not fingerprint events, and places the end or parks the track as
        /// buffering.
        /// </summary>
        void processTrackEndEvent(CutTrackInfo trackInfo, TrackEndBase ev)
        {
            if (!keepTrack(ev))
            {
                trackInfo.logDebug("don't keep track (discarded by server in TrackEnd event)");
                removeAndReportTrackEndFailure(trackInfo, TrackCutEndResult.serverdiscarded_trackthrowaway);
                return;
            }

            if (ev.positionEnd == null)
            {
                removeAndReportTrackEndFailure(trackInfo, TrackCutEndResult.invalid_eventsyntax);
                return;
            }

            trackInfo.TCE_position = ev.positionEnd;
            trackInfo.Data.endMissingMiliSec = (ev as TrackEndFingerprint)?.fingerprintOverallMissed ?? 0;

            if (!handleTrackEnd(trackInfo))
            {
                addBufferingTrack(trackInfo, false);
            }
        }

        /// <summary>
        /// Returns false only when a shoutcast cut still needs data; every other path returns true.
        /// Other streams place the end at beginPos + bytecountLocal, for example 495000 + 4800000 =
        /// 5295000. A missing shoutcast end sequence fails at once, without buffering as is done
        /// for begins.
        /// </summary>
        private bool handleTrackEnd(CutTrackInfo trackInfo)
        {
            long tracksEnd = -1;

            if(trackInfo.isShoutcast)
            {
                //find position
                tracksEnd = FindFingerPrintPosition(trackInfo.TCE_position.characteristicSequence);
                if (tracksEnd < 0)
                {
                    trackInfo.logDebug("can not find end byte sequence, DISCARD the track");
                    removeAndReportTrackEndFailure(trackInfo, TrackCutEndResult.positionfailed);
                    return true;
                }
                
                trackInfo.foundTrackEndPosition(tracksEnd, string.Empty);
            }
            else
            {
                tracksEnd = trackInfo.beginPos + (long)trackInfo.TCE_position.bytecountLocal;
                trackInfo.foundTrackEndPosition(tracksEnd, "received bytecountLocal={0} from server".format(trackInfo.TCE_position.bytecountLocal));
            }

            if (trackInfo.isShoutcast && !isThereEnoughDataToPerformCut(tracksEnd, trackInfo, false))     //this should not happen since we are waiting for the postSilenceWindow
            {
                return false;
            }

            trackInfo.logDebug("starting end silence detection beginPos={0}, endPosition={1}".format(trackInfo.beginPos, tracksEnd));

            // Recording of this track counts as finished before the cut starts, so the GUI no
            // longer shows it as current.
            updateRecordingTrackOntrackRecordingFinished(trackInfo.Data.songId);


            trackInfo.setEndSilenceResult(tracksEnd, doSilenceDetection(tracksEnd, false), m_iTotalDownload);

            string filePath = getOutputFilePath(trackInfo.strTrackName, this.StreamItem.StreamID);
            // Cuts between beginPos and endPos as left by setEndSilenceResult; an empty guid means
            // the cut could not start.
            string fileGuid = cutTrack(trackInfo.beginPos, trackInfo.endPos, filePath);
            if (string.IsNullOrEmpty(fileGuid))
            {
                trackInfo.logDebug("start cuting the raw track FAILED, discard track");
                removeAndReportTrackEndFailure(trackInfo, TrackCutEndResult.clienterror);
            }
            else
            {
                trackInfo.logDebug("start cuting the raw track: guid={0}, beginOffset={1}, endOffset={2}, file='{3}'".format(
                                                        fileGuid, trackInfo.beginPos, trackInfo.endPos, filePath));
                // The track stays in mapCutTracks and waits here for the CRPT_MSG_TRACK_CUT
                // message carrying this guid.
                this.rawCuttingTracks[fileGuid] = trackInfo;
            }
            return true;
        }


        /// <summary>
        /// A guid that is no longer known (for example one already dropped by the 100-second sweep)
        /// is only logged. Otherwise the track is finalized with the current mode flags and
        /// reported with its length in whole seconds (215999 ms gives 215). It is then removed as
        /// not failed and handed to RippedTracksManager.
        /// </summary>
        void onRawCutFinishedMsg(CutRawTrackParams cutTrackParams)
        {
            if (!this.rawCuttingTracks.ContainsKey(cutTrackParams.guid))
            {
                Logger.qaBroadcastStreamLog.Error("RawCutTrack finished, but can't find track for guid={0}, file='{1}' (maybe timed out ???)".format(
                                                                                            cutTrackParams.guid, cutTrackParams.filePath));
                return;
            }

            CutTrackInfo trackInfo = this.rawCuttingTracks[cutTrackParams.guid];
            this.rawCuttingTracks.Remove(cutTrackParams.guid);

            trackInfo.onRawCutFinished(cutTrackParams);
            trackInfo.Data.isContinuousRip = this.IsContinous;
            trackInfo.Data.enableReportFinishedFileToJobManager = !IsRecordingTimer;
            trackInfo.StreamWasOnlyListening = wasOnlyListening;

            UserDataEvents.RadioStationEndOfTrack(
                cutTrackParams.guid, 
                this.StreamItem.StreamUID, 
                cutTrackParams.trackLengthMilliseconds / 1000, 
                trackInfo.strTrackName, 
                true, 
                trackInfo.Data.beginMissingMiliSec, 
                trackInfo.Data.endMissingMiliSec, 
               (int)getOldStyleRipMode());

            removeTrack(trackInfo, false);
            RippedTracksManager.Instance.trackRawCutEnded(trackInfo);
        }

        /// <summary>
        /// Fetches only when no mirror is known, and replaces the whole data object, including its
        /// split settings.
        /// </summary>
        public void requestExtendedStreamDataIfNeeded()
        {
            if (this.extendedStreamData.mirrorUrlList.Count == 0)
            {
                extendedStreamData = this.rtbl.GetExtendedStreamBase(this.StreamUID);
            }
        }

        /// <summary>
        /// A recording timer always downloads continuously; the loop applies the flags through the
        /// mode-change message.
        /// </summary>
        public void SetRecordingTimer()
        {
            IsRecordingTimer = true;
            IsDownloading = true;
            IsContinous = true;

            notifyThreadOnRipModeChanged();
        }

        public void SwitchToPlayOnly()
        {
            resetDownloadFlags();
            notifyThreadOnRipModeChanged();
        }

        private void notifyThreadOnRipModeChanged()
        {
            postThreadMessage(MSG.GUI_MSG_RIP_MODE_CHANGE, 0, null);
        }

        /// <summary>
        /// Listen-only means playing without downloading; downloading-continuous needs both flags
        /// set.
        /// </summary>
        void updateListenOnlyAndContinuousFlags(ref bool isOnlyListening, ref bool isDownloadingContinuous)
        {
            isOnlyListening = IsListening && !IsDownloading;
            isDownloadingContinuous = IsDownloading && IsContinous;
        }

        /// <summary>
        /// Adds or removes the current track's fake post-processing item to match the download
        /// flag, or clears the current track when it is no longer in the map. Only a switch between
        /// continuous download and listen-only, in either direction, recreates the AC stream; for
        /// example going from listen-only to StartManual(true) does. A failed restart stops with
        /// accore_error.
        /// </summary>
        private void onRipModeChanged()
        {
            bool isOnlyListening, isDownloadingContinuous;

            if (mapCutTracks.ContainsKey(this.currentRecordingTrack))
            {
                var trackInfo = mapCutTracks[this.currentRecordingTrack];
                if (IsDownloading)
                {
                    trackInfo.Add_Or_Update_FakeItemForPPQ(this.rtbl.postProcessing, IsWishHunting);
                }
                else
                {
                    trackInfo.Remove_FakeItemForPPQ();
                }
            }
            else
            {
                this.currentRecordingTrack = string.Empty;
                this.HasValidTrack = false;
            }

            // Starts from false, since updateListenOnlyAndContinuousFlags assigns both values
            // anyway.
            isOnlyListening = isDownloadingContinuous = false;
    
            updateListenOnlyAndContinuousFlags(ref isOnlyListening, ref isDownloadingContinuous);

            if ((wasDownloadingContinuous && isOnlyListening) //if ripping before and now was changed, recreate AC stream
                || (wasOnlyListening && isDownloadingContinuous))             //if playing before and now was changed, recreate AC contnuous stream
            {
                if (!restartACStreamIfAlreadyRunning())
                {
                    Logger.qaBroadcastStreamLog.Error("*** OnChangeRipMode:CreateACStream falied ***");
                    StopRipping(ServerStopCode.accore_error);
                }
            }

            // The new mode becomes the baseline for the next change even when the restart failed.
            wasOnlyListening = isOnlyListening;
            wasDownloadingContinuous = isDownloadingContinuous;

            updateGUIItems();

            reportConnectionUsecase();
        }

        /// <summary>
        /// Adds the bytes to both the stream position and the file-size counters; wish hunting and
        /// recording timers pass false for reporting the downloaded bytes.
        /// </summary>
        protected void increaseDownloaded(long dwBytes)
        {
            m_iTotalDownload += dwBytes;

            audioFileSize += dwBytes;

            bool shouldReportDownloadedBytes =
                !IsWishHunting &&               // WishHunting does not bother that he receives BytesDownloadedMessage
                !IsRecordingTimer;              // we don't listen to a fully recording with metadata for example -> no need to update the message

            this.rtbl.updateDownloadedBytes(this.StreamUID, dwBytes, shouldReportDownloadedBytes);
        }

        protected string getFileExtension()
        {
            // Only ICY_AAC streams give ".aac"; every other stream type gives ".mp3".
            return (eRadioStreamType.ICY_AAC == StreamItem.StreamType) ? ".aac" : ".mp3";
        }

        protected void resetAudioFileSizeIfNotContinuos()
        {
            if (!IsContinous)
            {
                audioFileSize = 0;
            }
        }

        /// <summary>
        /// Packs the state bits into the low word and the method bits into the high word; for
        /// example continuous download while listening in manual mode gives 0x20 | 0x80 | (0x04
        /// &lt;&lt; 16) = 0x000400A0.
        /// </summary>
        UInt32 getOldStyleRipMode()
        {
            const UInt32 STATE_DOWNLOAD_CONTINUOUS = 0x00000020;
            const UInt32 STATE_DOWNLOAD_STARTSTOP = 0x00000040;
            const UInt32 STATE_LISTEN = 0x00000080;

            const UInt32 METHOD_AUTOMATIC = 0x01;
            const UInt32 METHOD_WISHHUNT = 0x02;
            const UInt32 METHOD_MANUAL = 0x04;
            const UInt32 METHOD_RECORDINGTIMER = 0x08;

            UInt32 rm = 0;

            if (IsDownloading)
            {
                rm |= IsContinous ? STATE_DOWNLOAD_CONTINUOUS : STATE_DOWNLOAD_STARTSTOP;
            }
            if (IsListening)
            {
                rm |= STATE_LISTEN;
            }

            UInt32 methods = 0;

            if (IsAutomatic)
            {
                methods |= METHOD_AUTOMATIC;
            }
            if (IsWishHunting)
            {
                methods |= METHOD_WISHHUNT;
            }
            if (IsManual)
            {
                methods |= METHOD_MANUAL;
            }
            if (IsRecordingTimer)
            {
                methods |= METHOD_RECORDINGTIMER;
            }

            rm |= (methods << 16);
            return rm;
        }
    }
}
