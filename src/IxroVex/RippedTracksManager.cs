/*
 * Collects ripped tracks and server realignment (TCR) events from other threads into locked inbox
 * lists, and a background loop started by the constructor drains them every 500 ms into
 * rippedTracks, storedTCREvents and tcrTasks. Shoutcast mp3 tracks first go through the subclass's
 * fingerprint cutting, which reports back through onFpCutSucceeded or onFpCutFailed. Every track
 * then passes through finishTrackEnd into the inbox. When a stored TCR event matches a track by
 * songId, a realignment task starts. When that task finishes, the track is cut, filtered and
 * reported as done or failed. Tracks whose realignment times out are dropped, and Stop or
 * stopProcessingAllRippedTracks cancels pending work and reports it as failed.
 */
using SolneTor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using AutoRip;
using jData.events;
using ManagedConfig;
using BelsaTra.Utils;

namespace IxroVex
{
    public abstract class RippedTracksManager
    {
        static public RippedTracksManager Instance { get; protected set; }

        protected RippedTracksManager(RTBusinessLogic rtbl)
        {
            this.rtbl = rtbl;
            // The loop starts on the thread pool before any derived constructor body runs, so
            // abstract members it calls could reach a partly built subclass; its first 500 ms
            // sleep normally comes before any such call.
            Task.Run(() => threadFunc());
        }

        /// <summary>
        /// Song ids whose track end was discarded elsewhere; it is locked because ids are added
        /// from callers' threads and consumed on the loop.
        /// </summary>
        private HashSet<string> discardedTracks = new HashSet<string>();

        public void addDiscardedTrack(string songId)
        {
            lock (discardedTracks)
            {
                discardedTracks.Add(songId);
            }
        }
        /// <summary>
        /// HashSet.Remove returns true only if the id was present, so each discarded id answers
        /// true once and is consumed by that check.
        /// </summary>
        private bool checkDiscardedTrack(string songId)
        {
            lock (discardedTracks)
            {
                return discardedTracks.Remove(songId);
            }
        }

        /// <summary>
        /// foundRippingThread decides what happens to an event whose track has not arrived: if true
        /// it waits for later iterations, if false it fails at once.
        /// </summary>
        private class StoredTCREventData
        {
            public TrackBaseRealignment ev;
            public bool foundRippingThread;
        }

        /// <summary>
        /// newTCREvents and newRippedTracks are inboxes filled from other threads under their own
        /// locks; the loop moves their contents into storedTCREvents and rippedTracks each
        /// iteration.
        /// </summary>
        private List<StoredTCREventData> newTCREvents = new List<StoredTCREventData>();
        private List<CutTrackInfo> newRippedTracks = new List<CutTrackInfo>();
        private volatile bool keepAlive = true;

        /// <summary>
        /// Returns false once Stop has cleared keepAlive, telling the caller the event was not
        /// queued.
        /// </summary>
        public bool addNewTCREvent(TrackBaseRealignment tcrEv, bool foundRippingThread)
        {
            if (!keepAlive)
            {
                return false;
            }
            lock (newTCREvents)
            {
                newTCREvents.Add(new StoredTCREventData { ev = tcrEv, foundRippingThread = foundRippingThread });
            }
            return true;
        }

        /// <summary>
        /// Only shoutcast tracks whose path ends in ".mp3", compared after ToLower so "Song.MP3"
        /// also qualifies, go to fingerprint cutting; all others finish straight away with a log
        /// reason.
        /// </summary>
        public void trackRawCutEnded(CutTrackInfo trackInfo)
        {
            if (trackInfo.isShoutcast)
            {
                if (trackInfo.Data.rippedFilePath.ToLower().EndsWith(".mp3"))
                {
                    startFpCuting(trackInfo);
                }
                else
                {
                    finishTrackEnd(trackInfo, "no fingerprintCuting (not a *.mp3 file)");
                }
            }
            else
            {
                finishTrackEnd(trackInfo, "no fingerprintCuting required");

            }
        }


        /// <summary>
        /// startFpCuting's results come back through onFpCutSucceeded or onFpCutFailed, and both
        /// route into finishTrackEnd; cancelAllFpCutingTasks returns the tracks still in progress
        /// so they can be reported as failed.
        /// </summary>
        protected abstract void startFpCuting(CutTrackInfo cutInfo);
        protected abstract void checkAllFpCutingTasks();
        protected abstract List<CutTrackInfo> cancelAllFpCutingTasks();
        protected abstract void destroy();
        protected void onFpCutFailed(CutTrackInfo trackInfo)
        {
            // A failed fingerprint cut is reported with Undefined quality for both ends and zero
            // offsets.
            UserDataEvents.PpqCutJobRequest(trackInfo.Data.audioCutterTrackID, String.Empty, trackInfo.Data.streamId, false, trackInfo.Data.isContinuousRip, ECutQuality.Undefined.ToString(), ECutQuality.Undefined.ToString(), 0, 0, 0, 0, false);
            finishTrackEnd(trackInfo, "fingerprintCuting FAILED");
        }

        protected void onFpCutSucceeded(CutTrackInfo trackInfo, int missingBegin, int missingEnd, long trackBegin, long trackEnd)
        {
            // Offsets are sent relative to the raw cut: with beginPos 1000 and trackBegin 1200 the
            // begin offset is 200, and the end offset is trackEnd minus endPos likewise.
            UserDataEvents.PpqCutJobRequest(trackInfo.Data.audioCutterTrackID, String.Empty, trackInfo.Data.streamId, false, trackInfo.Data.isContinuousRip, ECutQuality.Good.ToString(), ECutQuality.Good.ToString(), missingBegin, missingEnd, trackBegin - trackInfo.beginPos, trackEnd - trackInfo.endPos, true);
            finishTrackEnd(trackInfo, String.Format("fingerprintCuting SUCCEEDED with missingBegin={0}, missingEnd={1}, trackBegin={2}, trackEnd={3}", missingBegin, missingEnd, trackBegin, trackEnd));
        }

        /// <summary>
        /// May run on whichever thread ended the raw cut or the fingerprint task, which is why the
        /// handoff to the loop goes through the locked inbox.
        /// </summary>
        private void finishTrackEnd(CutTrackInfo trackInfo, string logMsg)
        {
            trackInfo.trackEndHandled(logMsg);
            rtbl.ReportBroadcastTrackCutEnd(trackInfo.successStatus, trackInfo, trackInfo.endSilencePosition, trackInfo.endSilenceQualityThresholdLevel);

            lock (newRippedTracks)
            {
                newRippedTracks.Add(trackInfo);
            }
        }

        /// <summary>
        /// Keyed by songId, so a later track with the same id replaces the earlier entry;
        /// storedTCREvents holds events still waiting for their track.
        /// </summary>
        private Dictionary<string, CutTrackInfo> rippedTracks = new Dictionary<string, CutTrackInfo>();
        private List<StoredTCREventData> storedTCREvents = new List<StoredTCREventData>();

        /// <summary>
        /// At most one realignment task per songId; keyed the same way as rippedTracks so a
        /// finished task can find its track.
        /// </summary>
        private Dictionary<string, TrackCutRealignamentTask> tcrTasks = new Dictionary<string, TrackCutRealignamentTask>();
        private RTBusinessLogic rtbl;

        /// <summary>
        /// Only clears the flag; the loop notices within one 500 ms tick, then cancels all work and
        /// calls destroy.
        /// </summary>
        public void Stop()
        {
            keepAlive = false;
        }

        private void threadFunc()
        {
            // Marks the last timeout sweep, which runs at most once every 10 seconds.
            DateTime prevDate = DateTime.Now;

            while (keepAlive == true)
            {
                Thread.Sleep(500);

                // The stop request is carried out on the loop itself, so the loop-only collections
                // are never changed from another thread.
                if (stopAllInNextIteration)
                {
                    stopAllInNextIteration = false;
                    stopAllItemsAndReportAsFailed();
                }

                lock (newTCREvents)
                {
                    if (newTCREvents.Count > 0)
                    {
                        // Events are merged before tracks, and both before matching, so an event
                        // and its track arriving in the same tick pair up in this iteration.
                        storedTCREvents.AddRange(newTCREvents);
                        newTCREvents.Clear();
                    }
                }

                lock (newRippedTracks)
                {
                    if (newRippedTracks.Count > 0)
                    {
                        foreach (var it in newRippedTracks)
                        {
                            it.logDebug("arrived in RippedTrackManager");

                            rippedTracks[it.Data.songId] = it;
                        }
                        newRippedTracks.Clear();
                    }
                }

                // Iterates over a copy because matched or failed events are removed from
                // storedTCREvents inside the loop.
                foreach (var tcrEv in storedTCREvents.ToList())
                {
                    // The discarded check runs first and consumes the id, so a discarded song
                    // fails its event even if a track with that id is stored.
                    if (checkDiscardedTrack(tcrEv.ev.songID))
                    {
                        Logger.qaBroadcastStreamLog.Debug("SongId=[" + tcrEv.ev.songID + "] TCR: song was NOT found in current tracks map, was already discarded");
                        rtbl.ReportBroadcastTCRFailed(TrackCutRealignmentResult.notrecording_trackendwasdiscarded, tcrEv.ev);
                        storedTCREvents.Remove(tcrEv);
                    }
                    else if (rippedTracks.ContainsKey(tcrEv.ev.songID))
                    {
                        var trackInfo = rippedTracks[tcrEv.ev.songID];

                        // A keep value of 0 or a missing begin or end position removes the track;
                        // only a complete event starts a realignment task.
                        if (tcrEv.ev.keep == 0)
                        {
                            trackInfo.logDebug("don't keep track (discarded by server in TCR event)");
                            removeTrackAndReportTCRFailure(trackInfo, TrackCutRealignmentResult.serverdiscarded_trackthrowaway);
                        }
                        else if (tcrEv.ev.positionBegin == null)
                        {
                            removeTrackAndReportTCRFailure(trackInfo, TrackCutRealignmentResult.invalid_eventsyntax);
                        }
                        else if (tcrEv.ev.positionEnd == null)
                        {
                            removeTrackAndReportTCRFailure(trackInfo, TrackCutRealignmentResult.invalid_eventsyntax);
                        }
                        else
                        {
                            trackInfo.logDebug("starting TrackCutRealignamentTask");
                            tcrTasks[trackInfo.Data.songId] = new TrackCutRealignamentTask(trackInfo.Data.rippedFilePath, tcrEv.ev);

                        }
                        // Every matched event is removed, whether its track was dropped or a task
                        // was started.
                        storedTCREvents.Remove(tcrEv);
                    }
                    else if (!tcrEv.foundRippingThread)
                    {
                        rtbl.ReportBroadcastTCRFailed(TrackCutRealignmentResult.notrecording_stream, tcrEv.ev);
                        storedTCREvents.Remove(tcrEv);
                    }
                }

                checkAllFpCutingTasks();

                // Copied so finished tasks can be removed while iterating; tasks whose _jobsDone
                // is false are checked again next tick.
                foreach (var it in tcrTasks.ToList())
                {
                    if (it.Value._jobsDone)
                    {
                        var songId = it.Key;

                        if (rippedTracks.ContainsKey(songId))
                        {
                            onTCRTaskFinished(rippedTracks[songId], it.Value);
                        }
                        else
                        {
                            Logger.Instance().WriteLog(LogLevels.logERROR, "SongId=" + songId + " had a running tcrTask but is no longer in rippedTracks!!!");
                        }
                        tcrTasks.Remove(songId);
                    }
                }
                // check for timeouts
                DateTime now = DateTime.Now;
                // Each track decides for itself in checkTCRTimeout whether it has waited too long
                // for its event; timed-out tracks are removed and reported.
                if ((now - prevDate).TotalSeconds >= 10.0)
                {
                    foreach (var it in rippedTracks.Values.ToList())
                    {
                        if (it.checkTCRTimeout(now))
                        {
                            removeTrackAndReportTCRFailure(it, TrackCutRealignmentResult.timeout_notrackcutrealignmentevent);
                        }
                    }
                    // Reset from a fresh clock reading after the sweep.
                    prevDate = DateTime.Now;
                }
            }

            // Reached only after Stop; whatever is still pending is reported as failed before the
            // subclass releases its resources.
            stopAllItemsAndReportAsFailed();

            destroy();
        }

        /// <summary>
        /// Set from other threads by stopProcessingAllRippedTracks and cleared by the loop, hence
        /// volatile.
        /// </summary>
        private volatile bool stopAllInNextIteration = false;

        public void stopProcessingAllRippedTracks()
        {
            Logger.Instance().WriteLog(LogLevels.logWARN, "RippedTaskManager: set stopProcessingAllRippedTracks");
            stopAllInNextIteration = true;
        }

        /// <summary>
        /// Clears work stage by stage: queued tracks and fingerprint tasks get track-end failures,
        /// running tasks and waiting events get TCR failures, and stored tracks are dropped without
        /// a report.
        /// </summary>
        private void stopAllItemsAndReportAsFailed()
        {
            lock (newRippedTracks)
            {
                Logger.Instance().WriteLog(LogLevels.logWARN, string.Format("RippedTaskManager: cancel {0} tracks that arrived before stopping the ripping thread", newRippedTracks.Count));
                foreach (var t in newRippedTracks)
                {
                    // These tracks never entered rippedTracks, so the track-end failure path does
                    // not touch that dictionary.
                    removeTrackAndReportTrackEndFailure(t, TrackCutEndResult.notrecording_stream);
                }
                newRippedTracks.Clear();
            }

            Logger.Instance().WriteLog(LogLevels.logWARN, "RippedTaskManager: cancelAllFpCutingTasks");
            foreach (var t in cancelAllFpCutingTasks())
            {
                removeTrackAndReportTrackEndFailure(t, TrackCutEndResult.notrecording_stream);
            }

            Logger.Instance().WriteLog(LogLevels.logWARN, string.Format("RippedTaskManager: stopping {0} tcrTasks", tcrTasks.Count));
            foreach (var it in tcrTasks.Values)
            {
                it.Cancel();
                rtbl.ReportBroadcastTCRFailed(TrackCutRealignmentResult.notrecording_stream, it.ev);
            }
            tcrTasks.Clear();

            Logger.Instance().WriteLog(LogLevels.logWARN, string.Format("RippedTaskManager: removing {0} storedTCREvents", storedTCREvents.Count));
            foreach (var it in storedTCREvents.ToList())
            {
                rtbl.ReportBroadcastTCRFailed(TrackCutRealignmentResult.notrecording_stream, it.ev);
            }
            storedTCREvents.Clear();

            Logger.Instance().WriteLog(LogLevels.logWARN, string.Format("RippedTaskManager: removing {0} rippedTracks", rippedTracks.Count));
            foreach (var it in rippedTracks.Values.ToList())
            {
                it.logDebug("discard (stopped) track before processing TCR");
                removeTrack(it);
            }
            rippedTracks.Clear();

            Logger.Instance().WriteLog(LogLevels.logWARN, "RippedTaskManager: stopAllItemsAndReportAsFailed finished ok");
        }

        /// <summary>
        /// Matching is exact and case-sensitive: "Good", null or any unlisted text all give
        /// Undefined.
        /// </summary>
        private ECutQuality parseQuality(string cutQuality)
        {
            if ("good".Equals(cutQuality)) return ECutQuality.Good;
            else if ("bad".Equals(cutQuality)) return ECutQuality.Bad;
            else if ("unknown".Equals(cutQuality)) return ECutQuality.Unknown;
            else return ECutQuality.Undefined;
        }

        private void onTCRTaskFinished(CutTrackInfo trackInfo, TrackCutRealignamentTask task)
        {
            trackInfo.logDebug(String.Format("TrackCutRealignamentTask finished => pos begin {0}, pos end {1}", task._startIndex, task._endIndex));

            // A negative start index means the begin position was not found; 0 is accepted as a
            // valid begin.
            if (task._startIndex < 0)
            {
                removeTrackAndReportTCRFailure(trackInfo, TrackCutRealignmentResult.beginpositionfailed);
                return;
            }
            trackInfo.Data.beginTrack_ = task._startIndex;

            // The end comes from the task if positive; otherwise, when the event has no
            // characteristic sequence but a positive local byte count, end = start + count, e.g.
            // 50000 + 4000000 = 4050000; otherwise the track fails.
            if (task._endIndex > 0)
            {
                trackInfo.Data.endTrack_ = task._endIndex;
            }
            else if (string.IsNullOrEmpty(task.ev.positionEnd.characteristicSequence) && task.ev.positionEnd.bytecountLocal > 0)
            {
                trackInfo.Data.endTrack_ = (task._startIndex + task.ev.positionEnd.bytecountLocal);
            }
            else
            {
                trackInfo.logDebug("TrackCutRealignament_Job => delete file!!! could not find endIndex");
                removeTrackAndReportTCRFailure(trackInfo, TrackCutRealignmentResult.endpositionfailed);
                return;
            }

            trackInfo.setCutQualityAndComputeItemFading(parseQuality(task.ev.cutQuality));

            // Missing start and end times are copied only for tracks rated Bad.
            if (trackInfo.Data.trackCutQuality == ECutQuality.Bad)
            {
                trackInfo.Data.beginMissingMiliSec = task.ev.missingStart;
                trackInfo.Data.endMissingMiliSec = task.ev.missingEnd;
            }

            trackInfo.logDebug(String.Format("CACCoreCutManager:ProcessRunningItem . iTrackBegin {0}, iTrackEnd {1}", trackInfo.Data.beginTrack_, trackInfo.Data.endTrack_));

            //********************************** DO THE CUT ************************************

            if (!cutFinalTrack(trackInfo.Data.rippedFilePath, trackInfo.Data))
            {
                // A failed final cut is reported as a client export error.
                removeTrackAndReportTCRFailure(trackInfo, TrackCutRealignmentResult.bothpositionok_clientexporterror);
                return;
            }


            // Filters apply only when the track asks for them; they run in order (quality, artist
            // list, length, unknown title, damaged mp3) and the first match removes the track with
            // filteredOut set.
            if (trackInfo.applyFilters())
            {
                if (trackInfo.checkQualityFilter())
                {
                    removeTrackAndReportTCRFailure(trackInfo, TrackCutRealignmentResult.bothpositionok_cutqualityfiltered, true);
                    return;
                }

                if (ManagedConfig.PostProcessingConfig.Instance.FilterToAvoidArtists)
                {
                    if (rtbl.checkNegativeFilter(trackInfo.Data.rippedFileArtist, trackInfo.Data.rippedFileTitle))
                    {
                        trackInfo.logDebug("track (" + trackInfo.strTrackName + ") IS in hate list, will be filtered out!");
                        removeTrackAndReportTCRFailure(trackInfo, TrackCutRealignmentResult.bothpositionok_blacklistfiltered, true);
                        return;
                    }
                }

                // Short tracks are dropped only when jingles are not being saved.
                if (!ManagedConfig.PostProcessingConfig.Instance.SaveJingles && trackInfo.Data.songLengthInSeconds < ManagedConfig.PostProcessingConfig.Instance.MinSongLength)
                {
                    removeTrackAndReportTCRFailure(trackInfo, TrackCutRealignmentResult.bothpositionok_tracktooshort, true);
                    return;
                }

                if (ManagedConfig.PostProcessingConfig.Instance.DontSaveUnknownTracks)
                {
                    if (trackInfo.isUnknownTrack())
                    {
                        trackInfo.logDebug("track (" + trackInfo.strTrackName + ") has empty or unknown title, will be filtered out!");
                        removeTrackAndReportTCRFailure(trackInfo, TrackCutRealignmentResult.bothpositionok_blacklistfiltered, true);
                        return;
                    }
                }

                if (!ManagedConfig.PostProcessingConfig.Instance.SaveDamagedTracks)
                {
                    if (trackInfo.isMP3Track() && isDamagedMP3(trackInfo.Data.rippedFilePath))
                    {
                        trackInfo.logDebug("track (" + trackInfo.strTrackName + ") is a damaged mp3 file, will be filtered out!");
                        // A damaged mp3 is reported with the same result code as a failed export.
                        removeTrackAndReportTCRFailure(trackInfo, TrackCutRealignmentResult.bothpositionok_clientexporterror, true);
                        return;
                    }
                }
            }

            // Success is reported before the track is handed on as done and then removed from
            // rippedTracks.
            rtbl.ReportBroadcast_TCR(TrackCutRealignmentResult.cutsuccessfully, true, trackInfo);
            rtbl.onTrackDone(trackInfo.Data.streamUId, trackInfo.Data, trackInfo.StreamWasOnlyListening);
            removeTrack(trackInfo);
        }


        protected abstract bool cutFinalTrack(string filePath, RippedFileData _rippedFileData);
        protected abstract bool isDamagedMP3(string filePath);

        /// <summary>
        /// filteredOut marks whether the track was rejected by a filter rather than by a cutting or
        /// event failure.
        /// </summary>
        private void removeTrackAndReportTCRFailure(CutTrackInfo trackInfo, TrackCutRealignmentResult result, bool filteredOut = false)
        {
            trackInfo.isFilteredOut = filteredOut;
            trackInfo.Remove_FakeItemForPPQ();
            rippedTracks.Remove(trackInfo.Data.songId);
            rtbl.ReportBroadcast_TCR(result, false, trackInfo);
        }

        /// <summary>
        /// Used for tracks that may not be in rippedTracks, so it only drops the PPQ item and
        /// reports the track end.
        /// </summary>
        private void removeTrackAndReportTrackEndFailure(CutTrackInfo trackInfo, TrackCutEndResult result)
        {
            trackInfo.Remove_FakeItemForPPQ();
            rtbl.ReportBroadcastTrackCutEnd(result, trackInfo, null, 0);
        }

        private void removeTrack(CutTrackInfo trackInfo)
        {
            trackInfo.Remove_FakeItemForPPQ();
            rippedTracks.Remove(trackInfo.Data.songId);
        }
    }
}
