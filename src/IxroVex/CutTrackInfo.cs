/*
 * Follows one track while it is cut from a broadcast stream and gathers its metadata in a
 * RippedFileData. A small state machine drives the work: buffering until the begin is handled,
 * then recording, then processTrackEnd once the end sequence is found, then waitingForTCREvent
 * once the end is handled. The timeout checks and the can-process queries depend on that state.
 * The constructor copies station and track-begin data. The end-silence result fixes endPos, and
 * the raw cut result may overwrite both positions. Cut quality then sets the fading and the
 * keep/discard filter, while a placeholder post-processing item mirrors progress for display.
 */
using System;
using SolneTor;
using jData.broadcaststream;
using jData.events;
using ManagedConfig;
using BelsaTra.Utils;
using TrackDescription = jData.TrackDescription;

namespace IxroVex
{
    // meta data for cutting one track
    public class CutTrackInfo
    {
        /// <summary>
        /// Only three methods move the state: trackBeginHandled sets recording,
        /// foundTrackEndPosition sets processTrackEnd (and only from recording), and
        /// trackEndHandled sets waitingForTCREvent.
        /// </summary>
        enum State
        {
            buffering,
            recording,
            processTrackEnd,
            waitingForTCREvent
        };

        /// <summary>
        /// Built as "artist-title" in the constructor; both the placeholder queue item and the log
        /// lines show it.
        /// </summary>
        public string strTrackName;
        /// <summary>
        /// Byte offset of the track begin. onRawCutFinished replaces it if the cutter reports a
        /// different offset.
        /// </summary>
        public long beginPos;

        /// <summary>
        /// Stays -1 until setEndSilenceResult or onRawCutFinished assigns it.
        /// </summary>
        public long endPos { get; private set; } = -1;

        public bool doBeginSilenceDetection;

        public StreamPosition TBE_position;
        /// <summary>
        /// Must be set before setEndSilenceResult runs without silence info, because that branch
        /// reads its characteristicSequence.
        /// </summary>
        public StreamPosition TCE_position;

        public AutoRip.Broadcast_TrackPosition endSilencePosition { get; private set; }

        public int endSilenceQualityThresholdLevel;
        public AutoRip.TrackCutEndResult successStatus;

        /// <summary>
        /// Set by checkQualityFilter and passed to the placeholder item when it is removed.
        /// </summary>
        public bool isFilteredOut;
        public bool isShoutcast;

        private RTRecordingItemForPPQ fakePPQItem;

        public bool StreamWasOnlyListening;

        /// <summary>
        /// Stored as the quality level whenever end silence detection produced no result.
        /// </summary>
        public const int UNDETECTED_silenceQualityThresholdLevel = 30;

        /// <summary>
        /// Each flag allows its buffering message to be logged once per instance; logBuffering
        /// clears it after the first use.
        /// </summary>
        private bool logBufferingBegin = true;
        private bool logBufferingEnd = true;

        private State currentState = State.buffering;


        public CutTrackInfo(RippingThread rt, TrackBeginBase trackBeginBase, string tormeraID)
        {
	        // Only the concrete begin type is checked; every other begin type is labelled
	        // "Fingerprint" in the logs.
	        isShoutcast = trackBeginBase is TrackBeginShoutcast;
            doBeginSilenceDetection = (trackBeginBase.silenceDetection == 1);
            TBE_position = trackBeginBase.positionBegin;

            Data.originalTormeraID = tormeraID;
        
            Data.stationName = rt.StreamItem.StreamName;
            Data.webUrl = rt.StreamItem.WebSite;
            Data.bitrateInKbps = rt.StreamItem.Bitrate;
           
            Data.isAutomatic = rt.IsAutomatic;
            Data.isRippedWish = rt.IsWishHunting;
            Data.isFromPerfectCutStation = rt.StreamItem.PerfectCut;

            Data.streamId = rt.StreamItem.StreamID;
            Data.streamUId = rt.StreamItem.StreamUID;
            // Only fingerprint begins carry a missed-start duration; every other begin type
            // records 0 here, so checkQualityFilter sees no missing begin for them.
            Data.beginMissingMiliSec = (trackBeginBase as jData.events.TrackBeginFingerprint)?.fingerprintStartMissed ?? 0;

            Data.songId = trackBeginBase.songID;
            Data.trackOccurrenceUID = trackBeginBase.trackOccurrenceUID;
            
            Data.medialoadItemId = trackBeginBase.mediaLoad?.medialoadItemID;
            Data.medialoadItemWishlistUid = trackBeginBase.mediaLoad?.wishlistUID;

            // Missing tags become empty strings, so strTrackName is never null; with neither tag
            // present it is just "-".
            Data.rippedFileArtist = trackBeginBase.trackTags?.artist ?? String.Empty;
            Data.rippedFileTitle  = trackBeginBase.trackTags?.title ?? String.Empty;
	        strTrackName = Data.rippedFileArtist + "-" + Data.rippedFileTitle;

            // Start point for checkRecordingTimeout.
            Data.recStartTime = DateTime.Now;
        }

        /// <summary>
        /// The initializer runs before the constructor body, so Data is already non-null when the
        /// constructor fills it.
        /// </summary>
        public RippedFileData Data { get; } = new RippedFileData();

        /// <summary>
        /// The first call creates a placeholder item flagged isFakeAutoripItem and registers it
        /// with the queue; later calls only refresh its text with the current strTrackName.
        /// </summary>
        public void Add_Or_Update_FakeItemForPPQ(PostProcessing.IPostProcessing ppq, bool isWishHunting)
        {
            if (fakePPQItem == null)
            {
                TormeraItemData tormeraItemData = new TormeraItemData(Data);
                tormeraItemData.isFakeAutoripItem = true;
                tormeraItemData.DescriptionInPPQ = strTrackName;

                fakePPQItem = new RTRecordingItemForPPQ(tormeraItemData);
                ppq.AddTormeraItem(tormeraItemData, fakePPQItem, null);
            }
            else
            {
                fakePPQItem.UpdateText(strTrackName);
            }
        }

        /// <summary>
        /// Filters apply only while a placeholder item exists and the track is not being downloaded
        /// from the history list.
        /// </summary>
        public bool applyFilters()
        {
            return fakePPQItem != null && !Data.isDownloadingFromHistoryList;
        }

        public void Remove_FakeItemForPPQ()
        {
            // Reports the filter outcome to the placeholder before dropping it; a later
            // Add_Or_Update_FakeItemForPPQ call would register a new item.
            fakePPQItem?.setFinished(isFilteredOut);
            
            fakePPQItem = null;
        }

        public void logDebug(string msg)
        {
            Logger.qaBroadcastStreamLog.Debug($"{Data.logSongAndStream()} ({(isShoutcast ? "Shoutcast" : "Fingerprint")}, {currentState}): {msg}");
        }

        /// <summary>
        /// Repeated buffering notifications are collapsed: the first begin message and the first
        /// end message are logged, and every later call is ignored.
        /// </summary>
        public void logBuffering(bool begin, string msg)
        {
            if (logBufferingBegin && begin)
            {
                logBufferingBegin = false;
                logDebug(msg);
            }
            else if (logBufferingEnd && !begin)
            {
                logBufferingEnd = false;
                logDebug(msg);
            }
        }

        public string logState()
        {
            return currentState.ToString();
        }

        public bool isProcessingTrackBegin()
        {
            return currentState == State.buffering;
        }

        public bool isProcessingTrackEnd()
        {
            return currentState == State.processTrackEnd;
        }

        /// <summary>
        /// Fires only in recording state and only when the setting is enabled. Example: with
        /// StopStationsSongLengthMinutes = 15 the limit is 900 seconds after recStartTime.
        /// </summary>
        public bool checkRecordingTimeout( DateTime timeoutCheckTime )
        {
            if (RadioConfig.Instance.StopStationsWithTooLongSongs && currentState == State.recording)
            {
                return (timeoutCheckTime - Data.recStartTime).TotalSeconds > 60 * RadioConfig.Instance.StopStationsSongLengthMinutes;
            }
            return false;
        }

        public void trackBeginHandled(string msg)
        {
            // The state is set unconditionally, whatever state the instance was in before.
            this.currentState = State.recording;

            Logger.qaBroadcastStreamLog.Debug($"SongId={Data.songId} {(isShoutcast ? "Shoutcast" : "Fingerprint")} TRACK STARTED '{strTrackName}' at beginPos={beginPos} {msg})");
        }

        public bool canProcessTrackEndEvent()
        {
            return currentState == State.recording;
        }

        public void foundTrackEndPosition(long pos, string logMsg)
        {
            // Outside recording the call does nothing, so a repeated end detection keeps the first
            // recEndTime; pos is only logged.
            if (currentState == State.recording)
            {
                logDebug($"TrackEnd -> found end sequence at position={pos} ({logMsg})");
                Data.recEndTime = DateTime.Now;

                currentState = State.processTrackEnd;
            }
        }

        /// <summary>
        /// Without silence info the end-sequence position is kept, and the quality level is marked
        /// undetected. With it, endPos is moved back from the total downloaded bytes to the
        /// detected silence. successStatus is assigned only in the failure branch.
        /// </summary>
        public void setEndSilenceResult(long seqPos, SilenceDetectionInfo sdInfo, long totalDownload)
        {
            if (sdInfo == null)
            {
                logDebug($"end silence detection FAILED, keep sequence position {seqPos}");
                endPos = seqPos;
                successStatus = AutoRip.TrackCutEndResult.positionok_silencefailed;
                endSilencePosition = new AutoRip.Broadcast_TrackPosition(TCE_position.characteristicSequence, 0, totalDownload);
                endSilenceQualityThresholdLevel = CutTrackInfo.UNDETECTED_silenceQualityThresholdLevel;
            }
            else
            {
                // Example: totalDownload = 1,000,000, usedBuffer = 50,000, ui2 = 20,000 gives
                // endPos = 970,000. The difference is taken in UInt32, so ui2 must not exceed
                // usedBuffer.
                endPos = totalDownload - (sdInfo.usedBuffer - sdInfo.ui2);
                endSilencePosition = new AutoRip.Broadcast_TrackPosition(sdInfo.sequence, 0, totalDownload);
                endSilenceQualityThresholdLevel = sdInfo.silenceQualityThresholdLevel;
                logDebug($"silence detected at new endPosition={endPos} (end sequence was found at {seqPos}, totalDownload={totalDownload}, {sdInfo.toLog()})");
            }
        }

        public void onRawCutFinished(CutRawTrackParams cutTrackParams)
        {
            // Elapsed time is measured from recEndTime, which foundTrackEndPosition set.
            logDebug($"RawCutTrack finished in {(DateTime.Now - Data.recEndTime).TotalSeconds} seconds, beginOffset={cutTrackParams.trackBegin}, endOffset={cutTrackParams.trackEnd}, duration={cutTrackParams.trackLengthMilliseconds / 1000} seconds, file='{cutTrackParams.filePath}'");
            Data.rippedFilePath = cutTrackParams.filePath;
            // Integer division truncates: 215,999 ms becomes 215 seconds.
            Data.songLengthInSeconds = cutTrackParams.trackLengthMilliseconds / 1000;

            Data.audioCutterTrackID = cutTrackParams.guid;
            
            // The cutter's offsets win; the positions computed here are only logged for
            // comparison.
            if (beginPos != cutTrackParams.trackBegin || endPos != cutTrackParams.trackEnd)
            {
                logDebug($"RawCutTrack CHANGED the begin/end positions!!! {beginPos}->{cutTrackParams.trackBegin}, {endPos}->{cutTrackParams.trackEnd}");
                beginPos = cutTrackParams.trackBegin;
                endPos = cutTrackParams.trackEnd;
            }
            
            fakePPQItem?.setNewTexts("PPQ_ItemStatus_FingerprintCuting", "PPQ_ItemTooltip_FingerprintCuting");
        }

        public void trackEndHandled(string msg)
        {
            // Starts the 300-second window checked by checkTCRTimeout.
            currentState = State.waitingForTCREvent;
            fakePPQItem?.setNewTexts("PPQ_ItemStatus_WaitForTCR", "PPQ_ItemTooltip_WaitForTCR");
            
            Logger.qaBroadcastStreamLog.Debug("SongId=" + Data.songId + " TRACK ENDED " + msg + ")");
        }

        public bool checkTCRTimeout( DateTime timeoutCheckTime )
        {
            if (currentState == State.waitingForTCREvent)
            {
                // Measured from recEndTime, so this applies only after foundTrackEndPosition has
                // run during recording.
                return (timeoutCheckTime - Data.recEndTime).TotalSeconds > 300;
            }
            return false;
        }

        /// <summary>
        /// The user-defined settings, when enabled, take precedence: begin and end fades are
        /// switched on separately for each quality. Otherwise Complete uses the perfect-cut pair,
        /// while Incomplete and TrackFoundAtSilencePoints share the bad-cut pair. Any other
        /// quality, or a disabled option, leaves a fade of 0.
        /// </summary>
        public void setCutQualityAndComputeItemFading( ECutQuality cutQuality )
        {
            Data.trackCutQuality = cutQuality;

            int beginFade = 0;
            int endFade = 0;
            
            switch (cutQuality)
            {
                case ECutQuality.Complete:
                    if (PostProcessingConfig.Instance.FadeUserDefined)
                    {
                        if (PostProcessingConfig.Instance.FadingOnCompleteTrackBordersBegin)
                        {
                            beginFade = PostProcessingConfig.Instance.FadingOnCompleteTrackBordersBeginValue;
                        }
                        if (PostProcessingConfig.Instance.FadingOnCompleteTrackBordersEnd)
                        {
                            endFade = PostProcessingConfig.Instance.FadingOnCompleteTrackBordersEndValue;
                        }
                    }
                    else
                    {
                        if( PostProcessingConfig.Instance.FadePerfectCuts )
                        {
                            beginFade = PostProcessingConfig.Instance.PerfectCutsBeginFadingMillisec;
                            endFade = PostProcessingConfig.Instance.PerfectCutsEndFadingMillisec;
                        }
                    }
                    break;
                case ECutQuality.Incomplete:
                    if (PostProcessingConfig.Instance.FadeUserDefined)
                    {
                        if (PostProcessingConfig.Instance.FadingOnIncompleteTrackBordersBegin)
                        {
                            beginFade = PostProcessingConfig.Instance.FadingOnIncompleteTrackBordersBeginValue;
                        }
                        if (PostProcessingConfig.Instance.FadingOnIncompleteTrackBordersEnd)
                        {
                            endFade = PostProcessingConfig.Instance.FadingOnIncompleteTrackBordersEndValue;
                        }
                    }
                    else
                    {
                        if( PostProcessingConfig.Instance.FadeBadCuts )
                        {
                            beginFade = PostProcessingConfig.Instance.BadCutsBeginFadingMillisec;
                            endFade = PostProcessingConfig.Instance.BadCutsEndFadingMillisec;
                        }
                    }
                    break;
                case ECutQuality.TrackFoundAtSilencePoints:
                    if (PostProcessingConfig.Instance.FadeUserDefined)
                    {
                        if (PostProcessingConfig.Instance.FadingOnUnknownTrackAtSilencePointsBegin)
                        {
                            beginFade = PostProcessingConfig.Instance.FadingOnUnknownTrackAtSilencePointsBeginValue;
                        }
                        if (PostProcessingConfig.Instance.FadingOnUnknownTrackAtSilencePointsEnd)
                        {
                            endFade = PostProcessingConfig.Instance.FadingOnUnknownTrackAtSilencePointsEndValue;
                        }
                    }
                    else
                    {
                        if( PostProcessingConfig.Instance.FadeBadCuts )
                        {
                            beginFade = PostProcessingConfig.Instance.BadCutsBeginFadingMillisec;
                            endFade = PostProcessingConfig.Instance.BadCutsEndFadingMillisec;
                        }
                    }
                    break;
            }

            Data.setFadingBeginEnd(beginFade, endFade);
        }

        public bool checkQualityFilter()
        {
            // PerfectCut stations are always kept; isFilteredOut is left untouched here.
            if (Data.isFromPerfectCutStation)
            {
                logDebug($"QualityFilter: KEEP track, this is a PerfectCut station");
                return false;
            }

            int iMaxBeginMissingMillisec;
            int iMaxEndMissingMillisec;
            // The keep-incomplete setting picks which pair of missing-time limits applies to
            // Incomplete tracks.
            if (PostProcessingConfig.Instance.KeepIncompleteTracks)
            {
                // use values for incomplete filter
                iMaxBeginMissingMillisec = PostProcessingConfig.Instance.IncompleteTracksMaxBeginMissingMillisec;
                iMaxEndMissingMillisec = PostProcessingConfig.Instance.IncompleteTracksMaxEndMissingMillisec;
            }
            else
            {
                // use values for complete filter
                iMaxBeginMissingMillisec = PostProcessingConfig.Instance.PerfectTrackMaxBeginMissingMillisec;
                iMaxEndMissingMillisec = PostProcessingConfig.Instance.PerfectTrackMaxEndMissingMillisec;
            }

            string logBeginEndMissing = String.Empty;
            switch (Data.trackCutQuality)
            {
                case ECutQuality.Complete:
                    {
                        isFilteredOut = false;
                        break;
                    }

                case ECutQuality.Incomplete:
                    {
                        // The limits are exclusive: with a 2000 ms limit, 2000 ms missing is kept
                        // and 2001 ms is discarded.
                        isFilteredOut = (Data.beginMissingMiliSec > iMaxBeginMissingMillisec) || (Data.endMissingMiliSec > iMaxEndMissingMillisec);

                        logBeginEndMissing = $"; beginMissingMiliSec = {Data.beginMissingMiliSec}, iEndMissingMiliSec = {Data.endMissingMiliSec}, maxBeginMissingMillisec = {iMaxBeginMissingMillisec}, maxEndMissingMillisec = {iMaxEndMissingMillisec}";
                        break;
                    }

                case ECutQuality.TrackFoundAtSilencePoints:
                    {
                        // Roughly cut tracks are discarded unless the setting keeps them.
                        isFilteredOut = !PostProcessingConfig.Instance.KeepTracksWhichCouldOnlyRoughlyBeCut;
                        break;
                    }

                default:
                    {
                        isFilteredOut = false;
                        break;
                    }
            }

            logDebug($"QualityFilter({Data.trackCutQuality}): {(isFilteredOut ? "DISCARD track" : "KEEP track")} {logBeginEndMissing}");
            // true means discard the track.
            return isFilteredOut;
        }

        public bool isUnknownTrack()
        {
            // Matches an empty title or "unknown" in any letter case.
            return String.IsNullOrEmpty(Data.rippedFileTitle) || "unknown".Equals(Data.rippedFileTitle.ToLower());
        }

        public bool isMP3Track()
        {
            // Relies on rippedFilePath having been set by onRawCutFinished; the extension check
            // ignores case.
            return Data.rippedFilePath.ToLower().EndsWith(".mp3");
        }
    }
}
