/*
 * Samples performance counters for the machine and for the current process, and formats them,
 * together with a capture core's video status, into a dictionary of labelled text for diagnostics.
 * A single lazily created instance builds the counters once. A counter that cannot be created
 * stays null or missing, and its part of the output stays blank. Retrieve adds the machine and
 * process lines, each in its own try block, and adds the capture lines only when a status object
 * is present. GetSystemLoadParameters returns the same CPU and disk figures as numbers instead of
 * text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using CaptureCore;
using ManagedInterfaces;
using BelsaTra.Utils;

namespace Capture
{
    /// <summary>
    /// Holds one sample: a CPU usage percentage and a busy percentage for each physical disk
    /// instance.
    /// </summary>
    public class SystemLoadParameters
    {
        /// <summary>
        /// Builds a new list with the CPU value first and then the disk values in the dictionary's
        /// enumeration order. For example, CPU 12 with disks at 30 and 5 gives [12, 30, 5]; with no
        /// disks the list holds only the CPU value.
        /// </summary>
        public List<int> Values
        {
            get
            {
                List<int> values = new List<int>();
                values.Add(this.cpuUsagePercent);
                foreach (var item in this.diskUsagePercent)
                {
                    values.Add(item.Value);
                }

                return values;
            }
        }

        public int cpuUsagePercent;
        /// <summary>
        /// Keyed by counter instance name; GetSystemLoadParameters overwrites any existing entry
        /// for a name.
        /// </summary>
        public Dictionary<string, int> diskUsagePercent = new Dictionary<string, int>();
    }

    public class DebugInfoRetriever
    {
        /// <summary>
        /// Built on first access. All counter setup, and the log of how long it took, happens at
        /// that point.
        /// </summary>
        public static DebugInfoRetriever Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DebugInfoRetriever();
                }
                return _instance;
            }
        }

        private static DebugInfoRetriever _instance;

        private DebugInfoRetriever()
        {
            var startTime = DateTime.Now;

            // The machine-wide counters share one try block. If any creation throws
            // InvalidOperationException, the rest of the block is skipped, which leaves later
            // counters null and the disk list possibly partial.
            try
            {
                _cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
                _memCounter = new PerformanceCounter("Memory", "Available MBytes");

                var diskCounter = new PerformanceCounterCategory("PhysicalDisk");
                var instances = new List<string>();
                if (diskCounter != null)
                {
                    instances.AddRange(diskCounter.GetInstanceNames());
                }
                // Drops aggregate instances. The test is a substring match, so any instance name
                // containing Total is excluded.
                instances.RemoveAll(s => s.Contains("Total"));

                foreach (var instanceName in instances)
                {
                    // Disks are sampled as idle time; the readers convert it to usage as 100 minus
                    // idle.
                    _diskCounters.Add(new PerformanceCounter("PhysicalDisk", "% Idle Time", instanceName));
                }
            }
            catch (InvalidOperationException) {}

            // The per-process counters have their own try block, so a failure here does not
            // discard the machine counters, and a machine failure does not discard these.
            try
            {
                // The process name is used as the counter instance name.
                string processName = Process.GetCurrentProcess().ProcessName;
                _tormeraCpuCounter = new PerformanceCounter("Process", "% Processor Time", processName);
                _tormeraMemCounter = new PerformanceCounter("Process", "Working Set", processName);
            }
            catch (InvalidOperationException) {}

            // Logs, at debug level, how many milliseconds the counter setup took.
            Logger.Instance().WriteLog(LogLevels.Debug, string.Format("Creation of DebugInfoRetriever instance took {0} ms", DateTime.Now.Subtract(startTime).TotalMilliseconds));
        }

        private PerformanceCounter _cpuCounter;
        private PerformanceCounter _memCounter;
        private PerformanceCounter _tormeraCpuCounter;
        private PerformanceCounter _tormeraMemCounter;
        private List<PerformanceCounter> _diskCounters = new List<PerformanceCounter>();

        /// <summary>
        /// Returns a new dictionary on every call. The capture entries are added only when
        /// performanceInfo and its VideoCaptureStatus are both non-null.
        /// </summary>
        public Dictionary<string, string> Retrieve(
            ICaptureCoreItem            performanceInfo,
            bool                        vsyncAnalysis,
            bool                        activeTagPollingBroken)
        {
            Dictionary<string, string> debugInfo = new Dictionary<string, string>();

            // The dictionary is passed by ref but only added to, never replaced.
            AddPerformanceCounters(ref debugInfo);

            if (performanceInfo != null && performanceInfo.VideoCaptureStatus != null)
            {
                AddVideoCaptureStatus(
                    performanceInfo.VideoCaptureStatus,
                    performanceInfo.VideoRecordingFeedback,
                    performanceInfo.VariancePercentage,
                    vsyncAnalysis,
                    activeTagPollingBroken,
                    ref debugInfo);
            }

            return debugInfo;
        }

        /// <summary>
        /// Fills a fresh object. If InvalidOperationException is thrown part way, the values read
        /// so far are kept and the rest stay at their defaults: CPU 0 and no key for the remaining
        /// disks.
        /// </summary>
        public SystemLoadParameters GetSystemLoadParameters()
        {
            SystemLoadParameters loadParameters = new SystemLoadParameters();

            try
            {
                if (_cpuCounter != null)
                {
                    // The counter value is truncated to int. On a new rate counter the first
                    // NextValue returns 0, so the first sample is usually 0.
                    loadParameters.cpuUsagePercent = (int) _cpuCounter.NextValue();
                }

                foreach (var counter in _diskCounters)
                {
                    if (counter != null)
                    {
                        // Usage is 100 minus the truncated idle value: 87.6% idle truncates to 87
                        // and gives 13.
                        int diskUsage = 100 - (int) counter.NextValue();
                        loadParameters.diskUsagePercent[counter.InstanceName] = diskUsage;
                    }
                }
            }
            catch (InvalidOperationException) {}

            return loadParameters;
        }

        /// <summary>
        /// Each section has its own try block, so a failure in the process counters does not drop
        /// the machine line, and the reverse also holds.
        /// </summary>
        private void AddPerformanceCounters(ref Dictionary<string, string> debugInfo)
        {
            // ===============================================
            // PC performance info
            // ===============================================
            try
            {
                string systemInfo = "Cpu.Usage:";
                if (_cpuCounter != null)
                {
                    systemInfo += string.Format("{0}%", (int)_cpuCounter.NextValue());
                }
                string memFree = "Mem.Free:";
                if (_memCounter != null)
                {
                    // Available MBytes divided by 1024 gives GB, so 6144 MB appears as "6.0GB".
                    memFree += string.Format("{0:F1}GB", _memCounter.NextValue() / 1024.0f);
                }
                string diskUsage = "PhysicalDisk.DiskUsage: ";
                int idx = 0;
                // lastIdx lets the loop add a separator after every entry except the last. A null
                // counter still advances idx, so its turn adds only the separator. The {1,3}
                // format pads the value to width 3, for example "[0 C:]: 25%".
                int lastIdx = _diskCounters.Count - 1;
                foreach (var counter in _diskCounters)
                {
                    if (counter != null)
                    {
                        diskUsage += string.Format("[{0}]:{1,3}%", counter.InstanceName, 100 - (int)counter.NextValue());
                    }
                    if (idx++ < lastIdx)
                    {
                        diskUsage += ", ";
                    }
                }

                debugInfo.Add("PC", string.Format("{0}, {1}, {2}", systemInfo, memFree, diskUsage));
            }
            catch (InvalidOperationException) {}

            // ===============================================
            // Tormera performance info
            // ===============================================
            try
            {
                string systemInfo = "Cpu.Usage:";
                if (_tormeraCpuCounter != null)
                {
                    systemInfo += string.Format("{0}%", (int)_tormeraCpuCounter.NextValue());
                }
                string memFree = "Mem.WorkingSet:";
                if (_tormeraMemCounter != null)
                {
                    // Working Set is in bytes, and dividing by 1024 twice gives MB, so 209715200
                    // bytes appears as "200.0MB".
                    memFree += string.Format("{0:F1}MB", _tormeraMemCounter.NextValue() / 1024.0f / 1024.0f);
                }
                debugInfo.Add("Tormera", string.Format("{0}, {1}", systemInfo, memFree));
            }
            catch (InvalidOperationException) {}
        }

        /// <summary>
        /// Adds one formatted entry each for the capturer, video buffering, audio buffering,
        /// quality and encoder, plus two On/Off flags. Several keys start with a newline character,
        /// which is part of the key text.
        /// </summary>
        private void AddVideoCaptureStatus(
            VideoCaptureStatus videoCaptureStatus,
            IVideoRecordingFeedback videoRecordingFeedback,
            int                 fpsVariancePercentage,
            bool                vsyncAnalysis,
            bool                activeTagPollingBroken,
            ref Dictionary<string, string> debugInfo)
        {
            debugInfo.Add("FpsVariance", string.Format("{0}%", fpsVariancePercentage));

            // F2 rounds to two decimals, so 0.0417 seconds appears as "0.04s".
            debugInfo.Add("VideoCapture.videoFrameDuration", string.Format("{0:F2}s", videoCaptureStatus.videoFrameDurationSec));

            // The last value comes from the recording feedback object rather than from the status.
            debugInfo.Add("VideoCapture.VideoCapturer", string.Format(
                    "captured:{0}, missed:{1}, inserted:{2}, dropped:{3}, reconstructed:{4}, timestamp:{5}, lastFrameTimestamp:{6} ==> overallFps:{7:F2}, currentFps:{8:F2}, lastNSecAvgFps:{9:F2}",
                    videoCaptureStatus.capturedVideoFrames_byCapturer,
                    videoCaptureStatus.missedVideoFrames_byCapturer,
                    videoCaptureStatus.insertedVideoFrames_byCapturer,
                    videoCaptureStatus.droppedVideoFrames_byCapturer,
                    videoCaptureStatus.reconstructedVideoFrames_byCapturer,
                    videoCaptureStatus.timeStampMSec,
                    videoCaptureStatus.lastCapturedVideoFrameTimeStampMSec_byCapturer,
                    videoCaptureStatus.overallCapturedVideoFrameRate_byCapturer,
                    videoCaptureStatus.currentCapturedVideoFrameRate_byCapturer,
                    videoRecordingFeedback.LastNSecAverageCapturedVideoFrameRate));

            debugInfo.Add("VideoCapture.VideoBuffering", string.Format(
                    "freeBuffers:{0}/{1}, overflowCount:{2}, videoDroppedByOverflow:{3} frames, audioDroppedByOverflow:{4:F2}s",
                    videoCaptureStatus.freeVideoBuffers,
                    videoCaptureStatus.allVideoBuffers,
                    videoCaptureStatus.videoBufferOverflowCount,
                    videoCaptureStatus.droppedVideoFrames_byVideoBufferOverflow,
                    videoCaptureStatus.droppedAudioDurationSec_byVideoBufferOverflow));

            debugInfo.Add("VideoCapture.AudioBuffering", string.Format(
                    "freeBuffers:{0}/{1}, overflowCount:{2}, audioDroppedByOverflow:{3:F2}s",
                    videoCaptureStatus.freeAudioBuffers,
                    videoCaptureStatus.allAudioBuffers,
                    videoCaptureStatus.audioBufferOverflowCount,
                    videoCaptureStatus.droppedAudioDurationSec_byAudioBufferOverflow));

            debugInfo.Add("VideoCapture.Quality", string.Format(
                    "current:{0:F2}, total:{1:F2}",
                    videoCaptureStatus.currentQuality,
                    videoCaptureStatus.totalQuality));

            debugInfo.Add("VideoCapture.Encoder", string.Format(
                    "dropped:{0}, inserted:{1}, overallDroppedAndInsertedVideoFrameDuration:{2:F2}s, currentDroppedAndInsertedVideoFrameRate:{3:F2}",
                    videoCaptureStatus.droppedVideoFrames_byEncoder,
                    videoCaptureStatus.insertedVideoFrames_byEncoder,
                    videoCaptureStatus.overallDroppedAndInsertedVideoFrameSec_byEncoder,
                    videoCaptureStatus.currentDroppedAndInsertedVideoFrameRate_byEncoder));

            debugInfo.Add("\nVSyncAnalysys", vsyncAnalysis ? "On" : "Off");

            // VSync lines are added only when vsyncStatus and its audio or video part are
            // non-null, so the number of entries varies between calls.
            if (videoCaptureStatus.vsyncStatus != null)
            {
                if (videoCaptureStatus.vsyncStatus.audio != null)
                {
                    debugInfo.Add("\nVideoCapture.VSyncStatus.Audio", string.Format(
                            "movieTime:{0:F2}, frame#:{1}, originalFrame#:{2}, audioDelay={3:F2}, audioVideoSyncOffset={4:F2}",
                            videoCaptureStatus.vsyncStatus.audio.movieTime,
                            videoCaptureStatus.vsyncStatus.audio.frameNumber,
                            videoCaptureStatus.vsyncStatus.audio.originalFrameNumber,
                            videoCaptureStatus.vsyncStatus.audio.audioDelay,
                            videoCaptureStatus.vsyncStatus.audio.audioVideoSyncOffset));
                }

                if (videoCaptureStatus.vsyncStatus.video != null)
                {
                    debugInfo.Add("\nVideoCapture.VSyncStatus.Video", string.Format(
                            "movieTime:{0:F2}, frame#:{1}, originalFrame#:{2}, frameOffset:{3}, currentFramesLost:{4}, totalFramesLost:{5}",
                            videoCaptureStatus.vsyncStatus.video.movieTime,
                            videoCaptureStatus.vsyncStatus.video.frameNumber,
                            videoCaptureStatus.vsyncStatus.video.originalFrameNumber,
                            videoCaptureStatus.vsyncStatus.video.videoDelay,
                            videoCaptureStatus.vsyncStatus.video.currentFramesLost,
                            videoCaptureStatus.vsyncStatus.video.totalFramesLost));
                }

            }

            debugInfo.Add("\nActiveTagPollingBroken", activeTagPollingBroken ? "On" : "Off");
        }}
}
