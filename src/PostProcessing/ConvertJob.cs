/*
 * Runs one ffmpeg conversion as a post-processing queue job and reports its state and percentage.
 * The constructor fixes the target path at once; startJob builds the command line and starts
 * ffmpeg asynchronously, parseProgress reads each output line to update the percentage, and
 * onExited sets the final state when the run ends. State and progress share one lock because the
 * queue polls them while ffmpeg's output and its completion arrive on other threads. stopJob
 * cancels through the token given to ffmpeg, and releaseJob deletes the target unless the job
 * succeeded.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using EncodingProfiles;
using IxroVex.VideoEditor;

namespace PostProcessing
{
    /// <summary>
    /// Converts one file with ffmpeg into the format of an encoding profile (keep-original keeps
    /// the source's format). The result is written next to the source (name.ext of the profile,
    /// "name (2).ext" when that exists).
    /// Progress comes from the time ffmpeg reports against the source's length.
    /// </summary>
    public class ConvertJob : PPQJob
    {
        private static log4net.ILog logger = log4net.LogManager.GetLogger("PPQ");
        /// <summary>
        /// Matches ffmpeg's header line such as "Duration: 00:03:05.20", capturing hours, minutes
        /// and seconds with their fraction.
        /// </summary>
        private static readonly Regex durationRegex = new Regex(@"Duration:\s*(\d+):(\d+):(\d+(?:\.\d+)?)");
        /// <summary>
        /// Matches the running position in a status line such as "time=00:01:32.60".
        /// </summary>
        private static readonly Regex timeRegex = new Regex(@"time=\s*(\d+):(\d+):(\d+(?:\.\d+)?)");

        private readonly string sourcePath;
        private readonly Profile profile;
        private readonly string videoEncoder;
        private readonly object syncObject = new object();
        private readonly CancellationTokenSource stopSource = new CancellationTokenSource();

        private JobStateType state = JobStateType.JobStateQueued;
        private double durationSeconds;
        private int progress;

        /// <param name="videoEncoder">The video encoder to use (a GPU encoder when one is on);
        /// null takes the profile's codec.</param>
        public ConvertJob(string sourcePath, Profile profile, string videoEncoder = null)
        {
            this.sourcePath = sourcePath;
            this.profile = profile;
            // Without a given encoder, video falls back to the profile's own codec.
            this.videoEncoder = videoEncoder ?? profile.EncodingProfileSettings.Codec;
            // Fixed here, so a file appearing at that path later does not move it;
            // writeJobResultTo reports this same path.
            TargetPath = targetPathFor(sourcePath, profile);
        }

        public string TargetPath { get; private set; }

        private static string extensionOf(Profile profile)
        {
            // Container names map to extensions: "AAC" gives ".m4a", "WMA Pro" gives ".wma", and
            // any other name is lowercased, e.g. "MP3" gives ".mp3".
            switch (profile.EncodingProfileSettings.EncodingProfileContainerFormat)
            {
                case "AAC":
                case "M4A": return ".m4a";
                case "WMA":
                case "WMA Pro": return ".wma";
                case "WMV": return ".wmv";
                default: return "." + profile.EncodingProfileSettings.EncodingProfileContainerFormat.ToLowerInvariant();
            }
        }

        private static string targetPathFor(string sourcePath, Profile profile)
        {
            string folder = Path.GetDirectoryName(sourcePath) ?? string.Empty;
            string name = Path.GetFileNameWithoutExtension(sourcePath);
            // Keep-original keeps the source's extension, so the first target equals the source
            // path and the loop below moves it to a numbered name.
            string ext = profile.EncodingProfileSettings.IsKeepOriginal ? Path.GetExtension(sourcePath) : extensionOf(profile);
            string target = Path.Combine(folder, name + ext);
            // Counts up until the name is free and differs from the source: for "a\song.flac" with
            // "a\song.mp3" present the result is "a\song (2).mp3", then "(3)" and so on; the
            // comparison ignores case.
            for (int i = 2; File.Exists(target) || string.Equals(target, sourcePath, StringComparison.OrdinalIgnoreCase); i++)
                target = Path.Combine(folder, string.Format("{0} ({1}){2}", name, i, ext));
            return target;
        }

        /// <summary>
        /// ffmpeg's arguments for the profile: audio profiles drop the video, lossy ones set the
        /// bit rate, lossless ones the sample rate; keep-original copies the streams.
        /// </summary>
        public string BuildArguments()
        {
            var s = profile.EncodingProfileSettings;
            string codecs;
            if (profile.IsAudio)
            {
                codecs = "-vn -c:a " + (s.IsKeepOriginal ? "copy" : s.Codec);
                // The bit rate is set only for lossy codecs, e.g. 192 adds " -b:a 192k"; the
                // sample rate below only for lossless ones.
                if (!s.IsKeepOriginal && !s.IsLossless && s.EncodingProfileBitRate > 0)
                    codecs += " -b:a " + s.EncodingProfileBitRate + "k";
                if (!s.IsKeepOriginal && s.IsLossless && s.EncodingProfileSampleRate > 0)
                    codecs += " -ar " + s.EncodingProfileSampleRate;
            }
            else if (s.IsKeepOriginal)
            {
                codecs = "-c copy";
            }
            else
            {
                // Video always gets its audio re-encoded to AAC; a bit rate of 0 or less adds no
                // -b:v, leaving the rate to ffmpeg.
                codecs = "-c:v " + videoEncoder + (s.EncodingProfileBitRate > 0 ? " -b:v " + s.EncodingProfileBitRate + "k" : "") + " -c:a aac";
            }
            // -y lets ffmpeg overwrite the target without asking; both paths are quoted so spaces
            // in them survive.
            return "-y -hide_banner -i \"" + sourcePath + "\" " + codecs + " \"" + TargetPath + "\"";
        }

        public override JobStateType getState()
        {
            lock (syncObject)
                return state;
        }

        public override bool startJob()
        {
            // A missing source fails the job at once, without running ffmpeg.
            if (!File.Exists(sourcePath))
            {
                setState(JobStateType.JobStateFinishedUnsuccessful);
                return false;
            }
            setState(JobStateType.JobStateActive);
            // The continuation runs whether the task completes, faults or is cancelled, so
            // onExited always sets a final state.
            FFMpegHelper.RunFFMpegAsync(BuildArguments(), parseProgress, stopSource.Token).ContinueWith(onExited);
            return true;
        }

        private void parseProgress(string line)
        {
            if (string.IsNullOrEmpty(line))
                return;
            var m = durationRegex.Match(line);
            // Only the first Duration line counts; later ones in the output do not replace it.
            if (m.Success && durationSeconds <= 0)
                durationSeconds = seconds(m);
            m = timeRegex.Match(line);
            // Until the duration is known, time lines are ignored and progress stays 0; with a
            // length of 90.5 seconds, time 45.25 gives 50, and overruns are capped at 100.
            if (m.Success && durationSeconds > 0)
            {
                lock (syncObject)
                    progress = Math.Min(100, (int)(100 * seconds(m) / durationSeconds));
            }
        }

        private static double seconds(Match m)
        {
            // "00:01:30.50" gives 0 + 60 + 30.5 = 90.5 seconds; the invariant culture keeps the
            // dot as decimal separator.
            return int.Parse(m.Groups[1].Value) * 3600 + int.Parse(m.Groups[2].Value) * 60
                + double.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture);
        }

        private void onExited(Task<bool> run)
        {
            // A fault is only logged; the checks below still set the final state.
            if (run.IsFaulted)
                logger.Warn("conversion of " + sourcePath + " not run: " + run.Exception.InnerException.Message);
            // A stop request wins over the outcome, so a run ended through stopJob is Cancelled
            // even if ffmpeg reported success.
            if (stopSource.IsCancellationRequested)
                setState(JobStateType.JobStateCancelled);
            else if (run.Status == TaskStatus.RanToCompletion && run.Result && File.Exists(TargetPath))
                setState(JobStateType.JobStateFinishedSuccessful);
            else
                setState(JobStateType.JobStateFinishedUnsuccessful);
        }

        public override bool stopJob()
        {
            stopSource.Cancel();
            // A running job gets its final state from onExited; a job not running is marked
            // Cancelled at once.
            if (getState() != JobStateType.JobStateActive)
                setState(JobStateType.JobStateCancelled);
            return true;
        }

        public override void releaseJob()
        {
            if (getState() != JobStateType.JobStateFinishedSuccessful && File.Exists(TargetPath))
            {
                // A failed delete is ignored, so releasing does not throw for a file still in use.
                try { File.Delete(TargetPath); } catch (IOException) { }
            }
        }

        public override void getJobProgress(PPQJobProgressInfo info)
        {
            lock (syncObject)
            {
                info.progress = progress;
                info.statusText = string.Format("{0}%", progress);
                info.tooltipText = Path.GetFileName(sourcePath) + " -> " + profile.FriendlyName;
            }
        }

        public override void writeJobResultTo(SolneTor.TormeraItemData itemData)
        {
            itemData.currentFilePath = TargetPath;
        }

        private void setState(JobStateType newState)
        {
            lock (syncObject)
                state = newState;
        }
    }
}
