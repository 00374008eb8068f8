/*
 * Runs the ffprobe and ffmpeg executables as child processes and parses their text output to read
 * video stream info, detect black borders, list embedded subtitle streams and decode a subtitle to
 * a file. Each ffprobe or ffmpeg run goes through OnRunFFMpeg, which builds a ProcessWrapper,
 * starts it and blocks until the process exits. The wrapper gathers standard output and standard
 * error line by line through asynchronous events and, when given a progress item and time
 * interval, turns ffmpeg's stderr progress lines into a fraction. Cancellation kills the child
 * process through a registered callback. The async methods only move the blocking call onto a
 * thread-pool task.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using GlobalPlayer;
using log4net;
using ManagedInterfaces;

namespace IxroVex.VideoEditor
{
    public static partial class FFMpegHelper
    {

        public static ILog Logger
        {
            get { return VideoEditorBusinessLogic.Logger; }
        }

        /// <summary>
        /// The token goes to Task.Run as well: if it is already cancelled, the task ends cancelled
        /// without starting ffprobe; once ffprobe is running, the same token kills it. The result
        /// is ffprobe's standard output.
        /// </summary>
        public static Task<string> RunFFProbeAsync(string argumets, CancellationToken cancellationToken)
        {
            return Task.Run(() => OnRunFFMpeg(true, argumets, cancellationToken), cancellationToken);
        }

        public static Task<string> RunFFMpegAsync(string argumets, CancellationToken cancellationToken)
        {
            return Task.Run(() => OnRunFFMpeg(false, argumets, cancellationToken), cancellationToken);
        }

        /// <summary>
        /// There is no token here, and no output is returned; the progress item receives values
        /// while ffmpeg runs and is checked once after it exits.
        /// </summary>
        public static Task RunFFMpegAsync(string argumets, IMoProgressItem progress, TimeInterval timeInterval)
        {
            return Task.Run(() => OnRunFFMpeg(false, argumets, progress, timeInterval));
        }

        public static VideoFileInfo GetVideoInfo(string filePath)
        {
            var mediaInfo = new VideoFileInfo();
            // The parsing below reads four lines per video stream, in the order width, height,
            // frame rate as a fraction, duration.
            var args = "-v error -select_streams v -show_entries stream=width,height,r_frame_rate,duration -of default=nw=1:nk=1 \"" + filePath + "\"";
            var result = OnRunFFMpeg(true, args, CancellationToken.None);

            // Splitting on both '\r' and '\n' with RemoveEmptyEntries handles CRLF and LF output
            // alike. Fewer than four lines leaves every value zero, so IsValid is false.
            var lines = result.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length < 4)
            {
                return mediaInfo;
            }

            // Integer division drops an incomplete trailing group; for example, eight lines give
            // two streams, i = 0 and i = 1.
            for (var i = 0; i < (lines.Length / 4); i++)
            {
                var offset = i * 4;
                int width, height;
                double framerate;
                if (int.TryParse(lines[offset], NumberStyles.Integer, CultureInfo.InvariantCulture, out width)
                    && int.TryParse(lines[offset + 1], NumberStyles.Integer, CultureInfo.InvariantCulture, out height)
                    && TryGetFramerate(lines[offset + 2], out framerate))
                {

                    // The widest stream whose rate is below 90000 becomes the main one. Because
                    // the test is a strict '>', the earlier of two equally wide streams is kept.
                    if (framerate < 90000 && width > mediaInfo.Width)
                    {
                        mediaInfo.Framerate = framerate;
                        mediaInfo.Width = width;
                        mediaInfo.Height = height;
                        mediaInfo.MainVideoStreamIndex = i;
                    }

                    double duration;
                    // Duration is taken from the first stream whose value parses, whichever stream
                    // is main; a value such as "N/A" fails to parse, so a later stream can still
                    // supply it.
                    if (mediaInfo.Duration == 0 && double.TryParse(lines[offset + 3], NumberStyles.Any, CultureInfo.InvariantCulture, out duration))
                    {
                        mediaInfo.Duration = duration;
                    }
                }

            }

            if (mediaInfo.Duration == 0)
            {
                // Falls back to the container-level duration; with csv p=0 ffprobe prints the bare
                // number, and NumberStyles.Any tolerates the surrounding whitespace.
                args = "-i \"" + filePath + "\" -show_entries format=duration -v quiet -of csv=\"p=0\"";
                result = OnRunFFMpeg(true, args, CancellationToken.None);
                double actualDuration;

                if (double.TryParse(result, NumberStyles.Any, CultureInfo.InvariantCulture, out actualDuration))
                {
                    mediaInfo.Duration = actualDuration;
                }
            }

            return mediaInfo;
        }

        public static bool TryGetBlackBorders(string filePath, out Rect visibleRect)
        {
            // Seeks to 20 s and runs cropdetect on at most 10 frames within 1 s, writing to the
            // null muxer. The token kills ffmpeg after 1000 ms, and stderr is returned because
            // cropdetect logs its lines there.
            var args = "-ss 20 -i \"" + filePath + "\" -t 1 -vframes 10 -vf cropdetect=20:16:0 -f null -";
            var result = OnRunFFMpeg(false, args, new CancellationTokenSource(1000).Token, false);

            var lines = result.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
            var cropLines = lines.Where(l => l.Contains("[Parsed_cropdetect_0") && l.Contains("crop=")).ToList();

            // The set collapses repeated identical rectangles, so the method returns true only
            // when every parsed frame agreed on one rectangle. With no matches, visibleRect is the
            // default Rect and the result is false.
            var visibleRects = new HashSet<Rect>();

            foreach (var cropLine in cropLines)
            {
                var cropIndex = cropLine.IndexOf("crop=");
                if (cropIndex >= 0)
                {
                    // The offset of 5 skips "crop="; the remainder is w:h:x:y, so
                    // "crop=1920:800:0:140" becomes Rect(x 0, y 140, w 1920, h 800).
                    var rectParams = cropLine.Substring(cropIndex + 5).Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    int w, h, x, y;
                    if (rectParams.Length == 4 && int.TryParse(rectParams[0], out w) && w >= 0 && int.TryParse(rectParams[1], out h) && h >= 0
                        && int.TryParse(rectParams[2], out x) && x >= 0 && int.TryParse(rectParams[3], out y) && y >= 0)
                    {
                        visibleRects.Add(new Rect(x, y, w, h));
                    }
                }
            }

            visibleRect = visibleRects.FirstOrDefault();
            return visibleRects.Count == 1;
        }

        public static List<SubtitleFile> GetSubtitles(string filePath)
        {
            var subtitles = new List<SubtitleFile>();
            //ffprobe -loglevel error -select_streams s -show_entries stream=index:stream_tags=language -of csv=p=0 video.mkv
            var args = "-loglevel error -select_streams s -show_entries stream=index:stream_tags=language -of csv=p=0 \"" + filePath + "\"";
            var result = OnRunFFMpeg(true, args, CancellationToken.None);
            foreach (var line in result.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
            {
                try
                {
                    // A line such as "3,eng" yields index 3 and language "eng". The index is the
                    // stream's absolute index in the file and is later used as -map 0:index.
                    var fields = line.Split(new[] {','}).Select(v=>v.Trim()).NotNullOrEmpty().ToList();
                    int index;
                    if (fields.Count == 2 && int.TryParse(fields[0], out index))
                    {
                        var subtitleFile = new SubtitleFile
                        {
                            EmbeddedIndex = index,
                            SubtitleType = SubtitleFile.SubtitleTypes.EmbeddedNotDecoded,
                            Name = Path.GetFileNameWithoutExtension(filePath),
                            Language = fields[1]
                        };
                        subtitles.Add(subtitleFile);
                    }

                }
                catch (Exception e)
                {
                    // The try sits inside the loop, so one bad line is logged and the other
                    // streams are still returned.
                    Logger.Error("Cannot extract embedded subtitle info", e);
                }

                
            }

            return subtitles;
        }

        public static void DecodeSubtitle(string filePath, SubtitleFile subtitle, CancellationToken cancellationToken, double timeLength = 0)
        {

            var index = subtitle.EmbeddedIndex;
            // A negative index marks a subtitle with no embedded stream to decode.
            if (index < 0)
            {
                Logger.Error($"Cannot decode subtitle '{index}' for file '{filePath}'");
                return;
            }
            Logger.Info($"Starting decoding subtitle '{index}' for file '{filePath}'");

            var subtitlePath = subtitle.FilePath;
            // An existing output file is reused without running ffmpeg.
            if (File.Exists(subtitlePath))
            {
                subtitle.Text = File.ReadAllText(subtitlePath);
                subtitle.SubtitleType = SubtitleFile.SubtitleTypes.EmbeddedDecoded;
                Logger.Info("Subtitle already decoded");
                return;
            }

            // A positive timeLength asks for a partial decode covering only the first timeLength
            // seconds.
            var filter = timeLength > 0;

            if (string.IsNullOrEmpty(subtitlePath))
            {
                // The computed path is kept in a local only; subtitle.FilePath is not changed
                // here.
                subtitlePath = subtitle.GetSubtitlePath(filePath, filter);
            }

            // ToString uses the invariant culture, so 10.5 becomes "-to 10.5 " regardless of the
            // system's decimal separator. It is placed after -i, so it limits the output.
            var partArg = filter ? $"-to {ToString(timeLength)} " : "";

            //ffmpeg -to 10 -i files.mkv -map 0:5 out.srt
            var args = $"-nostdin -hide_banner -loglevel quiet -i \"{filePath}\" {partArg}-map 0:{index} \"{subtitlePath}\"";
            // The returned text is ignored; success is judged only by whether the output file
            // exists. After a failure or cancellation the subtitle is left unchanged.
            OnRunFFMpeg(false, args, cancellationToken);
            if (File.Exists(subtitlePath))
            {
                subtitle.Text = File.ReadAllText(subtitlePath);
                // A partial decode gets a trailing "..." and keeps its type, so it is not marked
                // as fully decoded.
                if (filter)
                {
                    subtitle.Text += Environment.NewLine + Environment.NewLine + "...";
                }
                else
                {
                    subtitle.SubtitleType = SubtitleFile.SubtitleTypes.EmbeddedDecoded;
                }
                Logger.Info("Subtitle extracted successfully");
            }
        }

        /// <summary>
        /// readOutputOrErr picks standard output (true) or standard error (false) as the result.
        /// Only ffmpeg runs with non-empty output are logged, together with the command line.
        /// </summary>
        private static string OnRunFFMpeg(bool ffprobe, string args, CancellationToken cancellationToken, bool readOutputOrErr = true)
        {
            var wrapper = new ProcessWrapper(ffprobe, args, cancellationToken);
            wrapper.StartAndWait();

            var result = readOutputOrErr ? wrapper.StandardOutput : wrapper.StandardError;
            if(!ffprobe && !string.IsNullOrEmpty(result))
                Logger.Info($"FFMpeg result for command '{args}': "+result);
            return result;

        }

        private static void OnRunFFMpeg(bool ffprobe, string args, IMoProgressItem progress, TimeInterval timeInterval)
        {
            var wrapper = new ProcessWrapper(ffprobe, args, progress, timeInterval);
            wrapper.StartAndWait();
        }


        /// <summary>
        /// All values start at zero; IsValid needs width, height, frame rate and duration all
        /// positive.
        /// </summary>
        public class VideoFileInfo
        {
            public int Width { get; set; }
            public int Height { get; set; }
            public double Duration { get; set; }
            public double Framerate { get; set; }
            public int MainVideoStreamIndex { get; set; }
            public bool IsValid
            {
                get { return Width > 0 && Height > 0 && Framerate > 0 && Duration > 0; }
            }

        }

        private partial class ProcessWrapper
        {

            /// <summary>
            /// Set true under the lock on process just before Start; the cancel callback reads it
            /// under the same lock to decide whether there is a process to kill.
            /// </summary>
            private bool isRunning;
            private readonly Process process;
            private readonly StringBuilder standardOutputBuilder = new StringBuilder();
            private readonly StringBuilder standardErrorBuilder = new StringBuilder();
            private readonly IMoProgressItem progress;
            private readonly TimeInterval timeInterval;
            public ProcessWrapper(bool ffprobe, string args, CancellationToken cancellationToken)
            {
                if(!ffprobe)
                    args+=" RS 65535";
                process = new Process();
                process.Exited += Process_Exited;
                process.ErrorDataReceived += Process_ErrorDataReceived;
                process.OutputDataReceived += Process_OutputDataReceived;
                // The executable name gets "_x64" on a 64-bit OS and "_32" otherwise, e.g.
                // "ffmpeg_x64", and is resolved when the process starts.
                var startInfo = new ProcessStartInfo((ffprobe ? "ffprobe" : "ffmpeg") + (Environment.Is64BitOperatingSystem ? "_x64" : "_32"))
                {
                    Arguments = args,
                    CreateNoWindow = true,
                    RedirectStandardError = true,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                };
                process.StartInfo = startInfo;

                // The callback takes the same lock as StartAndWait, so it cannot kill between the
                // flag being set and Start returning.
                cancellationToken.Register(() =>
                {
                    lock (process)
                    {
                        if (isRunning)
                        {
                            KillProcess(process);
                        }
                    }
                });

            }

            public string StandardOutput
            {
                get { return standardOutputBuilder.ToString(); }
            }

            public string StandardError
            {
                get { return standardErrorBuilder.ToString(); }
            }

            private void Process_Exited(object sender, EventArgs e)
            {
                isRunning = false;
            }

            private void Process_OutputDataReceived(object sender, DataReceivedEventArgs e)
            {
                // A null Data marks the end of the stream. Lines are joined with newlines between
                // them, so the text has no trailing newline.
                if (e.Data == null)
                {
                    return;
                }
                if (standardOutputBuilder.Length > 0)
                {
                    standardOutputBuilder.AppendLine();
                }
                standardOutputBuilder.Append(e.Data);
            }
       
            private void Process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
            {
                if (e.Data == null)
                {
                    return;
                }
                if (standardErrorBuilder.Length > 0)
                {
                    standardErrorBuilder.AppendLine();
                }
                standardErrorBuilder.Append(e.Data);

                // Progress is elapsed output time over the interval length; for example,
                // time=00:00:35.87 with a 71.74 s interval sets 0.5.
                if (progress != null && timeInterval != null && timeInterval.Length > 0)
                {
                    int frame;
                    double time;
                    if (TryGetProgressInfo(e.Data, out frame, out time))
                    {
                        progress.Value = time / timeInterval.Length;
                    }
                }
            }

            public void StartAndWait()
            {
                // isRunning is set before Start, so a cancel that arrives during startup still
                // kills the process: it waits for the start to end.
                lock (process)
                {
                    isRunning = true;
                    process.Start();
                }
                // Both async readers start before stdin is closed and before the wait, so neither
                // redirected pipe is left unread while ffmpeg writes.
                process.BeginErrorReadLine();
                process.BeginOutputReadLine();
                process.StandardInput.Flush();
                // Closing stdin right after start means the tool never blocks waiting for console
                // input.
                process.StandardInput.Close();
                // The parameterless WaitForExit also waits for the async output and error readers
                // to reach end of stream, so both builders are complete when it returns.
                process.WaitForExit();

                if (progress != null)
                {
                    progress.CheckStopOrPaused();
                }
            }

            private static bool TryGetProgressInfo(string line, out int frame, out double time)
            {
                //frame=  865 fps=237 q=31.0 size=    7296kB time=00:00:35.87 bitrate=1665.6kbits/s dup=863 drop=0 speed=9.85x    
                var m = Regex.Match(line, @"frame=\s*(\d+) .* time=\s*(\S+)");
                TimeSpan timeSpan;
                if (m.Success && int.TryParse(m.Groups[1].Value, out frame) && TimeSpan.TryParse(m.Groups[2].Value, out timeSpan))
                {
                    time = timeSpan.TotalSeconds;
                    return true;
                }
                frame = 0;
                time = 0;
                return false;
            }
        }

        /// <summary>
        /// Runs cmd with the given string as its argument list and returns its standard output;
        /// standard error is not redirected. Cancellation kills the cmd process.
        /// </summary>
        public static string RunCmd(string cmd, CancellationToken cancellationToken = default(CancellationToken))
        {
            var pProcess = new System.Diagnostics.Process();
            var pi = new ProcessStartInfo("cmd", cmd)
            {
                CreateNoWindow = true, RedirectStandardInput = true,
                RedirectStandardOutput = true, UseShellExecute = false
            };
            pProcess.StartInfo = pi;;

            cancellationToken.Register(() =>
            {
                KillProcess(pProcess);
            });

            pProcess.Start();
            pProcess.StandardInput.Flush();
            pProcess.StandardInput.Close();
            // Standard output is read to its end before waiting for exit.
            var output = pProcess.StandardOutput.ReadToEnd();
            pProcess.WaitForExit();
            return output;
        }

        /// <summary>
        /// Exceptions from Kill are swallowed, for example when the process has already exited.
        /// </summary>
        private static void KillProcess(Process process)
        {
            try
            {
                process.Kill();
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// A null format means the constant "c" format, so 75.5 gives "00:01:15.5000000".
        /// </summary>
        public static string GetTimeSpan(double sec)
        {
            return TimeSpan.FromSeconds(sec).ToString(null, CultureInfo.InvariantCulture);
        }

        public static string ToString(double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses a fraction such as "30000/1001" into about 29.97. Anything other than exactly two
        /// parts, a part that does not parse, or a zero denominator (e.g. "0/0") returns false with
        /// a frame rate of 0.
        /// </summary>
        private static bool TryGetFramerate(string text, out double framerate)
        {
            var framerateParams = text.Split("/".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            double framerateA;
            double framerateB;
            if (framerateParams.Length == 2 && double.TryParse(framerateParams[0], NumberStyles.Any, CultureInfo.InvariantCulture, out framerateA)
                && double.TryParse(framerateParams[1], out framerateB)
                && framerateB != 0)
            {
                framerate = framerateA / framerateB;
                return true;
            }
            framerate = 0;
            return false;
        }
    }
}
