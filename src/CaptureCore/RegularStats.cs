/*
 * Collects the latest capture status, recording feedback and system-load readings and renders them
 * as one summary string. Each Update_ method hands its data to one of three nested collectors.
 * Those collectors keep the last reading and, for frame rates and load percentages, a running
 * AverageDoubleValue. Before Summarize, ToString prints the last readings. After Summarize, the
 * collectors that keep averages print them instead, while all other fields still show the last
 * reading. Update_Item only records a video-size string, which is printed first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using BelsaTra.Utils;
using Capture;
using ManagedInterfaces;

namespace CaptureCore
{
    public class RegularStats
    {
        public RegularStats()
        {            
        }

        /// <summary>
        /// A null or empty size is left out of ToString, which leaves an empty slot before the
        /// first comma.
        /// </summary>
        public void Update_Item(string videoSize)
        {
            this.videoSize = videoSize;
        }

        public void Update_VideoCaptureStatus(ManagedInterfaces.VideoCaptureStatus status)
        {
            videoCaptureStatusStats.Update(status);
        }

        /// <summary>
        /// feedback must be non-null, because the collector reads its rates immediately to feed the
        /// averages.
        /// </summary>
        public void Update_VideoRecordingFeedback(IVideoRecordingFeedback feedback, bool stateChanged, bool performancewarnTriggered)
        {
            videoRecordingFeedbackStats.Update(feedback, stateChanged, performancewarnTriggered);
        }

        /// <summary>
        /// systemLoadParams must be non-null. Its CPU and per-disk values are averaged alongside
        /// usedBuffersPercent and systemLoad.
        /// </summary>
        public void Update_SystemLoad(int usedBuffersPercent, SystemLoadParameters systemLoadParams, int systemLoad)
        {
            systemLoadStats.Update(usedBuffersPercent, systemLoadParams, systemLoad);
        }

        /// <summary>
        /// This is a one-way switch: nothing sets the flags back. Updates made after it keep
        /// feeding the averages, which are then printed.
        /// </summary>
        public void Summarize()
        {
            useAvg = true;
            videoCaptureStatusStats.Summarize();
            videoRecordingFeedbackStats.Summarize();
            systemLoadStats.Summarize();
        }

        /// <summary>
        /// Each part is an empty string until its collector has seen data. With no updates at all,
        /// the result is "{ , , ,  }".
        /// </summary>
        public override string ToString()
        {
            string videoSizeStr = !string.IsNullOrEmpty(videoSize) ? String.Format("VideoSize: {0}", videoSize) : "";
            return String.Format("{{ {0}, {1}, {2}, {3} }}",
                videoSizeStr,
                videoCaptureStatusStats.ToString(),
                videoRecordingFeedbackStats.ToString(),
                systemLoadStats.ToString());
        }

        #region fields

        private string videoSize = string.Empty;

        private bool useAvg = false;

        private VideoCaptureStatusStats videoCaptureStatusStats = new VideoCaptureStatusStats();

        private VideoRecordingFeedbackStats videoRecordingFeedbackStats = new VideoRecordingFeedbackStats();

        private SystemLoadStats systemLoadStats = new SystemLoadStats();

        #endregion

        #region nested classes
        /// <summary>
        /// Keeps only the most recent VideoCaptureStatus. It has no averages, so its output is the
        /// same before and after Summarize.
        /// </summary>
        private class VideoCaptureStatusStats
        {
            public void Update(ManagedInterfaces.VideoCaptureStatus status)
            {
                this.status = status;
            }

            public void Summarize()
            {
                useAvg = true;
            }

            /// <summary>
            /// A null status means no update has stored a status yet, so this part is empty. The
            /// two audio durations print with three decimals in the invariant culture, so 1.5
            /// becomes "1.500".
            /// </summary>
            public override string ToString()
            {
                if (status == null)
                {
                    return string.Empty;
                }
                return String.Format("VideoCaptureStatus: {{ droppedVideoFrames_byEncoder: {0}, insertedVideoFrames_byEncoder: {1}, videoBufferOverflowCount: {2}, droppedVideoFrames_byVideoBufferOverflow: {3}, droppedAudioDuration_byVideoBufferOverflow: {4}s, audioBufferOverflowCount: {5}, droppedAudioDuration_byAudioBufferOverflow: {6}s }}",
                    status.droppedVideoFrames_byEncoder.ToString(),
                    status.insertedVideoFrames_byEncoder.ToString(),
                    status.videoBufferOverflowCount.ToString(),
                    status.droppedVideoFrames_byVideoBufferOverflow.ToString(),
                    status.droppedAudioDurationSec_byVideoBufferOverflow.ToString("0.000", CultureInfo.InvariantCulture),
                    status.audioBufferOverflowCount.ToString(),
                    status.droppedAudioDurationSec_byAudioBufferOverflow.ToString("0.000", CultureInfo.InvariantCulture));
            }

            #region fields

            private ManagedInterfaces.VideoCaptureStatus status = null;
            private bool useAvg = false;

            #endregion
        }

        /// <summary>
        /// Stores the latest feedback object and flags, and averages four frame rates over all
        /// updates.
        /// </summary>
        private class VideoRecordingFeedbackStats
        {
            public void Update(IVideoRecordingFeedback feedback, bool stateChanged, bool performancewarnTriggered)
            {
                this.feedback = feedback;
                this.stateChanged = stateChanged;
                this.performancewarnTriggered = performancewarnTriggered;
                // The encoder rate is an int and widens to double for the average.
                encoder_CurrentDroppedAndInsertedVideoFrameRate_avg.Update(feedback.Encoder_CurrentDroppedAndInsertedVideoFrameRate);
                overallCapturedVideoFrameRate_avg.Update(feedback.OverallCapturedVideoFrameRate);
                currentCapturedVideoFrameRate_avg.Update(feedback.CurrentCapturedVideoFrameRate);
                // The feedback uses -1 to mean no value yet. Readings at or below -0.999 are
                // skipped so they do not pull the average down. Readings -1, 12 and 18 average to
                // (12+18)/2 = 15. If no reading passes, the average keeps its -1 start value.
                if (feedback.LastNSecAverageCapturedVideoFrameRate > -0.999)
                {
                    lastNSecAverageCapturedVideoFrameRate_avg.Update(feedback.LastNSecAverageCapturedVideoFrameRate);
                }
            }

            public void Summarize()
            {
                useAvg = true;
            }

            /// <summary>
            /// Reads the stored feedback object at call time. After Summarize only slots 6 to 9
            /// (the four rates) switch to averages. Buffer values, encoder totals, intervals, state
            /// and both flags always show the last update. Slot 10, labelled
            /// LowCapturedVideoFrameRateInterval, carries IntervalWithFramesErrorsSec.
            /// </summary>
            public override string ToString()
            {
                if (feedback == null)
                {
                    return string.Empty;
                }
                return String.Format("VideoRecordingFeedback: {{ VideoBuffer: {{ HasIssues: {0}, FreeBuffers: {1}%, DroppedVideoDuration: {2}s, IssueCount: {3} }}, " +
                                                                      @"Encoder: {{ HasIssues: {4}, OverallDroppedAndInsertedVideoDuration: {5}s, CurrentDroppedAndInsertedVideoFrameRate: {6}fps, OverallCapturedVideoFrameRate: {7}fps, CurrentCapturedVideoFrameRate: {8}fps, LastNSecAverageCapturedVideoFrameRate: {9}fps, LowCapturedVideoFrameRateInterval: {10}s, IntervalWithErrors: {11}s }}, " +
                                                                      "state={12}, stateChanged: {13}, Incident.performancewarn: {14} }}",
                    feedback.VideoBuffer_HasIssues,
                    feedback.VideoBuffer_FreeBuffersPercent,
                    feedback.VideoBuffer_DroppedVideoDurationSec,
                    feedback.VideoBuffer_IssueCount,
                    feedback.Encoder_HasIssues,
                    feedback.Encoder_OverallDroppedAndInsertedVideoFrameSec,

                    !useAvg ? feedback.Encoder_CurrentDroppedAndInsertedVideoFrameRate.ToString("0.000", CultureInfo.InvariantCulture) : encoder_CurrentDroppedAndInsertedVideoFrameRate_avg.Value.ToString("0.000", CultureInfo.InvariantCulture),
                    !useAvg ? feedback.OverallCapturedVideoFrameRate.ToString("0.000", CultureInfo.InvariantCulture) : overallCapturedVideoFrameRate_avg.Value.ToString("0.000", CultureInfo.InvariantCulture),
                    !useAvg ? feedback.CurrentCapturedVideoFrameRate.ToString("0.000", CultureInfo.InvariantCulture) : currentCapturedVideoFrameRate_avg.Value.ToString("0.000", CultureInfo.InvariantCulture),
                    !useAvg ? feedback.LastNSecAverageCapturedVideoFrameRate.ToString("0.000", CultureInfo.InvariantCulture) : lastNSecAverageCapturedVideoFrameRate_avg.Value.ToString("0.000", CultureInfo.InvariantCulture),

                    feedback.IntervalWithFramesErrorsSec,
                    feedback.IntervalWithErrorsSec,
                    feedback.State,
                    stateChanged,
                    performancewarnTriggered
                    );
            }

            #region fields

            private IVideoRecordingFeedback feedback = null;
            private AverageDoubleValue encoder_CurrentDroppedAndInsertedVideoFrameRate_avg = new AverageDoubleValue(0.0);
            private AverageDoubleValue overallCapturedVideoFrameRate_avg = new AverageDoubleValue(0.0);
            private AverageDoubleValue currentCapturedVideoFrameRate_avg = new AverageDoubleValue(0.0);
            /// <summary>
            /// Starts at -1 to match the no-value marker, so a run where every reading was skipped
            /// prints -1.000.
            /// </summary>
            private AverageDoubleValue lastNSecAverageCapturedVideoFrameRate_avg = new AverageDoubleValue(-1.0);
            private bool stateChanged = false;
            private bool performancewarnTriggered = false;
            private bool useAvg = false;

            #endregion
        }

        /// <summary>
        /// Keeps the last and the averaged used-buffer, CPU, per-disk and overall load percentages.
        /// </summary>
        private class SystemLoadStats
        {
            public void Update(int usedBuffersPercent, Capture.SystemLoadParameters systemLoadParams, int systemLoad)
            {
                this.usedBuffersPercent = usedBuffersPercent;
                this.systemLoadParams = systemLoadParams;
                this.systemLoad = systemLoad;
                usedBuffersPercent_avg.Update(usedBuffersPercent);
                // The CPU value is averaged on every update, with no skip rule.
                cpuUsagePercent_avg.Update(systemLoadParams.cpuUsagePercent);
                // Disks are averaged per key. The first reading for a key is the start value and the
                // first sample, so readings 40 then 60 give (40+60)/2 = 50.
                foreach (var kvp in systemLoadParams.diskUsagePercent)
                {
                    if (diskUsagePercent_avg.ContainsKey(kvp.Key))
                    {
                        diskUsagePercent_avg[kvp.Key].Update(kvp.Value);
                    }
                    else
                    {
                        diskUsagePercent_avg[kvp.Key] = new AverageDoubleValue(kvp.Value);
                        diskUsagePercent_avg[kvp.Key].Update(kvp.Value);
                    }
                }
                systemLoad_avg.Update(systemLoad);
            }

            public void Summarize()
            {
                useAvg = true;
            }

            /// <summary>
            /// A null systemLoadParams means no update has happened yet.
            /// </summary>
            public override string ToString()
            {
                if (systemLoadParams == null)
                {
                    return string.Empty;
                }

                string diskUsagePercent_str = string.Empty;
                // Before Summarize, only the disks in the last reading are listed. After it, every
                // disk key seen in any update is listed, even one missing from later readings. The
                // emptiness check puts ", " between entries, for example "diskUsage(X): 40%,
                // diskUsage(Y): 55%".
                if (!useAvg)
                {
                    foreach (var kvp in systemLoadParams.diskUsagePercent)
                    {
                        if (!string.IsNullOrEmpty(diskUsagePercent_str))
                        {
                            diskUsagePercent_str += ", ";
                        }
                        diskUsagePercent_str += string.Format("diskUsage({0}): {1}%", kvp.Key, kvp.Value);
                    }
                }
                else
                {
                    foreach (var kvp in diskUsagePercent_avg)
                    {
                        if (!string.IsNullOrEmpty(diskUsagePercent_str))
                        {
                            diskUsagePercent_str += ", ";
                        }
                        diskUsagePercent_str += string.Format("diskUsage({0}): {1}%", kvp.Key, kvp.Value.Value.ToString("0.000", CultureInfo.InvariantCulture));
                    }
                }

                // Last readings print as plain integers and averages with three decimals, for
                // example 40 versus 50.000. With no disk entries the middle slot is empty, which
                // gives "cpuUsage: 10%, , ==>".
                return string.Format("SystemLoad: {{ usedVideoBuffers: {0}%, cpuUsage: {1}%, {2}, ==> systemLoad: {3}% }}",
                    !useAvg ? usedBuffersPercent.ToString() : usedBuffersPercent_avg.Value.ToString("0.000", CultureInfo.InvariantCulture),
                    !useAvg ? systemLoadParams.cpuUsagePercent.ToString() : cpuUsagePercent_avg.Value.ToString("0.000", CultureInfo.InvariantCulture),
                    diskUsagePercent_str,
                    !useAvg ? systemLoad.ToString() : systemLoad_avg.Value.ToString("0.000", CultureInfo.InvariantCulture));
            }

            #region fields

            private int usedBuffersPercent = 0;
            private Capture.SystemLoadParameters systemLoadParams = null;
            private int systemLoad = 0;
            private AverageDoubleValue usedBuffersPercent_avg = new AverageDoubleValue(0.0);
            private AverageDoubleValue cpuUsagePercent_avg = new AverageDoubleValue(0.0);
            /// <summary>
            /// Keyed by the disk keys from the load parameters. An entry is added the first time a
            /// key is seen and is never removed.
            /// </summary>
            private Dictionary<string, AverageDoubleValue> diskUsagePercent_avg = new Dictionary<string, AverageDoubleValue>();
            private AverageDoubleValue systemLoad_avg = new AverageDoubleValue(0.0);
            private bool useAvg = false;

            #endregion
        }
        #endregion
    }
}
