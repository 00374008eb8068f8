using System;
using System.Collections.Generic;
using System.Linq;
using AutoRip;
using BelsaTra.Utils;
using ManagedInterfaces;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// Owns the ripping threads, one per stream, and decides what each does: listen, manual or
    /// continuous recording, mass (automatic) recording, wish hunting for the server, recording
    /// timers. It hands the server's track events to the thread of their stream and the
    /// realignment events to the RippedTracksManager. Called on the UI thread.
    /// </summary>
    public class RipperManager
    {
        private readonly RTBusinessLogic rtbl;
        private readonly RTDataModel dataModel;
        private readonly ITormeraInterfaces tormeraInterfaces;
        private readonly Dictionary<string, RippingThread> threads = new Dictionary<string, RippingThread>();
        private readonly ITormeraAction recordingAction = TormeraActionsMaster.Instance.registerActiveAction(ETabButtonsSelection.BUTTON_RADIO, "RipperManager");

        private List<RTStreamItem> automaticSource = new List<RTStreamItem>();
        private bool isAutomaticRunning;
        private bool isSoftStop;
        private string playingStreamUID;

        public RipperManager(RTBusinessLogic rtbl, RTDataModel dataModel, ITormeraInterfaces tormeraInterfaces)
        {
            this.rtbl = rtbl;
            this.dataModel = dataModel;
            this.tormeraInterfaces = tormeraInterfaces;
        }

        public HashSet<string> receivedTrackBeginEvents { get; } = new HashSet<string>();
        public HashSet<string> receivedTrackEndEvents { get; } = new HashSet<string>();
        public HashSet<string> receivedTCREvents { get; } = new HashSet<string>();

        #region counts
        private List<RippingThread> all()
        {
            lock (threads) { return threads.Values.ToList(); }
        }

        public int RunningServers { get { return all().Count; } }
        public int RecordingStationsCount { get { return all().Count(t => t.IsDownloading); } }
        public int AutomaticRunningServers { get { return all().Count(t => t.IsAutomatic && t.IsDownloading); } }

        /// <summary>
        /// The radio tab's activity light (and so stop-all): on while any thread records and is not
        /// asked to stop.
        /// </summary>
        private void updateRecordingAction()
        {
            recordingAction.setActionStatus(all().Any(t => t.IsDownloading && !t.StopRippingWasRequested));
        }

        public RippingThread GetRippingThread(string streamUID)
        {
            if (streamUID == null) return null;
            lock (threads)
            {
                RippingThread t;
                return threads.TryGetValue(streamUID, out t) ? t : null;
            }
        }
        #endregion

        private RippingThread start(RTStreamItem item, RippingMode mode, bool listen, string comment)
        {
            if (item == null || string.IsNullOrEmpty(item.StreamUID))
            {
                return null;
            }
            var thread = rtbl.startRippingItem(item, mode, listen, comment);
            if (thread == null)
            {
                Logger.qaRadioLog.Error("RipperManager: ripper could not be started for " + item.StreamUID);
                return null;
            }
            lock (threads)
            {
                threads[item.StreamUID] = thread;
            }
            dataModel.AddRunningItems(thread);
            updateRecordingAction();
            return thread;
        }

        #region listen
        public bool StartPlay(RTStreamItem item)
        {
            if (item == null || string.IsNullOrEmpty(item.StreamUID))
            {
                return false;
            }
            if (playingStreamUID != null && playingStreamUID != item.StreamUID)
            {
                StopPlay();
            }
            var thread = GetRippingThread(item.StreamUID);
            if (thread != null)
            {
                thread.SetPlay(true);
            }
            else if (start(item, RippingMode.none, true, null) == null)
            {
                return false;
            }
            playingStreamUID = item.StreamUID;
            rtbl.OnPlayStarted(item.StreamUID);
            return true;
        }

        public void StopPlay()
        {
            var uid = playingStreamUID;
            playingStreamUID = null;
            var thread = GetRippingThread(uid);
            if (thread == null)
            {
                return;
            }
            if (thread.IsDownloading)
            {
                thread.SetPlay(false);
                rtbl.OnPlayStopped(uid);
            }
            else
            {
                thread.StopRipping(ServerStopCode.user_request);
            }
        }
        #endregion

        #region manual and timers
        public void StartItemManual(RTStreamItem item, bool continous)
        {
            var thread = GetRippingThread(item?.StreamUID);
            if (thread != null)
            {
                thread.StartManual_FromMainThread(continous);
                dataModel.UpdateRunningItem(thread);
                updateRecordingAction();
            }
            else
            {
                thread = start(item, continous ? RippingMode.manual_countinous : RippingMode.manual, false, null);
            }
            countRecording(thread);
        }

        public void StartRecTimerItem(RecordingTimerJob job)
        {
            var thread = GetRippingThread(job.StreamUID);
            if (thread != null)
            {
                thread.SetRecordingTimer();
                dataModel.UpdateRunningItem(thread);
                updateRecordingAction();
                job.RecordingStatus = eRecordingTimerStatus.running;
            }
            else if ((thread = start(job.StreamItem, RippingMode.recording_job, false, job.Comment)) == null)
            {
                job.RecordingStatus = eRecordingTimerStatus.failed;
            }
            countRecording(thread);
        }

        /// <summary>
        /// Each recording that a gate of RTBusinessLogic let start counts toward the demo limit of
        /// RecordAndRipping, through the kernel's features validator that the interfaces hand on; it shows
        /// the buy-now dialog when the limit is reached.
        /// </summary>
        private void countRecording(RippingThread thread)
        {
            if (thread != null)
                tormeraInterfaces?.getFeaturesValidator()?.incrementDemoCounter(EnumTormeraFeatures.RecordAndRipping, 1, true);
        }

        /// <summary>
        /// Ends the recording of the stream; a stream that is also listened to goes on playing.
        /// </summary>
        public void StopDownloading(string streamUID, ServerStopCode stopCode)
        {
            var thread = GetRippingThread(streamUID);
            if (thread == null)
            {
                return;
            }
            if (thread.IsListening)
            {
                thread.SwitchToPlayOnly();
                dataModel.UpdateRunningItem(thread);
            }
            else
            {
                thread.StopRipping(stopCode);
            }
            updateRecordingAction();
        }

        public void StopManual()
        {
            foreach (var t in all().Where(t => t.IsManual && t.IsDownloading))
            {
                StopDownloading(t.StreamUID, ServerStopCode.user_request);
            }
        }

        /// <summary>
        /// Stops every recording (mass recording included); listening goes on.
        /// </summary>
        public void StopAll()
        {
            StopAutomatic();
            foreach (var t in all().Where(t => t.IsDownloading))
            {
                StopDownloading(t.StreamUID, ServerStopCode.user_request);
            }
        }
        #endregion

        #region mass recording
        public void StartAutomatic(List<RTStreamItem> source)
        {
            automaticSource = source != null ? new List<RTStreamItem>(source) : new List<RTStreamItem>();
            isAutomaticRunning = true;
            isSoftStop = false;
            dataModel.SetStartStopButtonState_to_Stop();
            startNextAutomaticStations();
        }

        private void startNextAutomaticStations()
        {
            if (!isAutomaticRunning || isSoftStop)
            {
                return;
            }
            foreach (var item in automaticSource.ToList())
            {
                if (rtbl.LimitationBusinessLogic != null && !rtbl.LimitationBusinessLogic.CanStartAutomaticStation())
                {
                    break;
                }
                if (GetRippingThread(item.StreamUID) != null || rtbl.FailedSrvManager.IsFailedServer(item.StreamUID))
                {
                    continue;
                }
                automaticSource.Remove(item);
                start(item, RippingMode.automatic, false, null);
            }
            if (AutomaticRunningServers == 0 && automaticSource.Count == 0)
            {
                Logger.qaRadioLog.Info("RipperManager: no station left for mass recording");
                finishAutomatic();
            }
        }

        /// <summary>
        /// Stops the automatic stations and resets the mass recording state and buttons (also when
        /// nothing runs, so the start button comes back).
        /// </summary>
        public void StopAutomatic()
        {
            foreach (var t in all().Where(t => t.IsAutomatic))
            {
                StopDownloading(t.StreamUID, ServerStopCode.user_request);
            }
            finishAutomatic();
        }

        private void finishAutomatic()
        {
            isAutomaticRunning = false;
            isSoftStop = false;
            automaticSource.Clear();
            rtbl.UpdateUIHelperOnStopAutomatic();
        }

        /// <summary>
        /// "Finish and stop": no new stations; each automatic station stops after its current
        /// track.
        /// </summary>
        public void Start_SoftStop()
        {
            if (isAutomaticRunning)
            {
                isSoftStop = true;
                dataModel.RippingButtonState = EnumRippingButtonState.Finish;
                foreach (var t in all().Where(t => t.IsAutomatic && !t.HasValidTrack))
                {
                    StopDownloading(t.StreamUID, ServerStopCode.soft_stop);
                }
            }
        }

        public void Stop_SoftStop()
        {
            if (isSoftStop)
            {
                isSoftStop = false;
                if (isAutomaticRunning)
                {
                    dataModel.RippingButtonState = EnumRippingButtonState.Stop;
                    startNextAutomaticStations();
                }
            }
        }
        #endregion

        #region wish hunting
        public void StartListenEventHandler(jData.broadcaststream.radio.ExtendedStreambase streamData)
        {
            if (streamData == null || string.IsNullOrEmpty(streamData.streamUID))
            {
                return;
            }
            if (GetRippingThread(streamData.streamUID) != null)
            {
                Logger.qaRadioLog.Info("StartListen: stream " + streamData.streamUID + " already has a ripper, wish hunting not started");
                return;
            }
            var item = new RTStreamItem();
            item.initFromExtendedStreamBase(streamData);
            countRecording(start(item, RippingMode.wishunting, false, null));
        }

        public void StopListenEventHandler(string streamUID)
        {
            var thread = GetRippingThread(streamUID);
            if (thread == null || !thread.IsWishHunting)
            {
                return;
            }
            thread.stopWishHunting();
            if (!thread.IsManual && !thread.IsAutomatic && !thread.IsRecordingTimer)
            {
                StopDownloading(streamUID, ServerStopCode.stop_event_from_server);
            }
        }

        public void StopWishHunting_OnExit()
        {
            foreach (var t in all().Where(t => t.IsWishHunting))
            {
                t.StopRipping(ServerStopCode.wish_ended);
            }
        }
        #endregion

        #region server events
        public void HandleTrackBeginEvent(jData.events.TrackBeginBase ev)
        {
            receivedTrackBeginEvents.Add(ev.songID);
            var thread = GetRippingThread(ev.streamUID);
            if (thread == null || !thread.IsActive)
            {
                rtbl.ReportBroadcastTrackCutBegin_Error(TrackCutBeginResult.notrecording_stream, ev);
                return;
            }
            if (isSoftStop && thread.IsAutomatic)
            {
                rtbl.ReportBroadcastTrackCutBegin_Error(TrackCutBeginResult.trackskipped_incomplete, ev);
                return;
            }
            if (thread.IsWishHunting && !thread.IsManual && !thread.IsAutomatic && !thread.IsRecordingTimer && ev.mediaLoad == null)
            {
                rtbl.ReportBroadcastTrackCutBegin_Error(TrackCutBeginResult.trackskipped_nomedialoadid, ev);
                return;
            }
            if (ev.mediaLoad != null)
            {
                rtbl.MediaItemIDHelper.OnTrackBegin(ev.streamUID, ev.songID, ev.mediaLoad.medialoadItemID, ev.mediaLoad.wishlistUID);
            }
            if (!thread.addNewEvent(ev))
            {
                rtbl.ReportBroadcastTrackCutBegin_Error(TrackCutBeginResult.notrecording_stream, ev);
            }
        }

        public void HandleTrackEndEvent(jData.events.TrackEndBase ev)
        {
            receivedTrackEndEvents.Add(ev.songID);
            var thread = GetRippingThread(ev.streamUID);
            if (thread == null || !thread.addNewEvent(ev))
            {
                rtbl.ReportBroadcastTrackCutEndFailure(TrackCutEndResult.notrecording_stream, ev);
            }
        }

        public void HandleTCREvent(jData.events.TrackBaseRealignment ev)
        {
            receivedTCREvents.Add(ev.songID);
            bool found = GetRippingThread(ev.streamUID) != null;
            if (RippedTracksManager.Instance == null || !RippedTracksManager.Instance.addNewTCREvent(ev, found))
            {
                rtbl.ReportBroadcastTCRFailed(TrackCutRealignmentResult.notrecording_stream, ev);
            }
        }
        #endregion

        #region thread reports (UI thread)
        public void OnRipperStopped(string streamUID, ServerStopCode stopCode)
        {
            RippingThread thread;
            lock (threads)
            {
                if (threads.TryGetValue(streamUID, out thread))
                {
                    threads.Remove(streamUID);
                }
            }
            if (thread != null)
            {
                thread.destroyRippingItem();
            }
            updateRecordingAction();
            if (playingStreamUID == streamUID)
            {
                playingStreamUID = null;
            }
            if (isAutomaticRunning)
            {
                if (isSoftStop && AutomaticRunningServers == 0)
                {
                    finishAutomatic();
                    rtbl.ShowSoftStopFinnishMessage(false);
                }
                else
                {
                    startNextAutomaticStations();
                }
            }
        }

        /// <summary>
        /// A track of the stream reached post-processing: the job counts it, and during a soft stop
        /// the automatic station ends now.
        /// </summary>
        public void OnTrackDone(string streamUID)
        {
            rtbl.JobLimitBusinessLogic?.AddFinishedTrack();
            var thread = GetRippingThread(streamUID);
            if (thread != null && isSoftStop && thread.IsAutomatic)
            {
                StopDownloading(streamUID, ServerStopCode.soft_stop);
            }
        }

        public void UpdateDownloadedBytes(string streamUID, long downloadedBytes)
        {
            var thread = GetRippingThread(streamUID);
            if (thread != null)
            {
                thread.DownloadedBytes += downloadedBytes;
            }
        }

        public void UpdateJustStarted(string streamUID, bool justStarted)
        {
            var thread = GetRippingThread(streamUID);
            if (thread != null)
            {
                thread.IsJustStarted = justStarted;
                dataModel.UpdateRunningItem(thread);
            }
        }

        /// <summary>
        /// A new session: wish hunting belongs to the old session and stops; the other rippers
        /// report their use to the new session.
        /// </summary>
        public void CheckAllRippingItems_OnSessionChanged()
        {
            foreach (var t in all())
            {
                if (t.IsWishHunting && !t.IsManual && !t.IsAutomatic && !t.IsRecordingTimer && !t.IsListening)
                {
                    t.StopRipping(ServerStopCode.session_changed);
                }
                else
                {
                    t.reportConnectionUsecase();
                }
            }
        }
        #endregion
    }
}
