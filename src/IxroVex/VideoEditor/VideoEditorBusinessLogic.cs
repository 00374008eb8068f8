/*
 * Drives one video editing session. It loads the file's metadata into the view model and relays
 * mouse input to a handler for the current mouse mode. It controls playback through delegates
 * supplied by the player and exports the included intervals through ffmpeg. InitializeAsync starts
 * a session folder under the local cache that holds an open "working" file, and it deletes earlier
 * session folders. Exported parts, the concat list and the final output all live in that folder,
 * and SaveAsync deletes it when it ends. A polling loop tracks playback, skips excluded (red)
 * intervals and auto-scrolls, while a semaphore lets a caller await the choice passed to Finish.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using IxroVex.TaskDialogs;
using IxroVex.VideoEditor.Internal;
using SolneTor;
using GlobalPlayer;
using log4net;
using ManagedInterfaces;
using MediaManager.Progress;
using BelsaTra.Utils;

namespace IxroVex.VideoEditor
{
    public class VideoEditorBusinessLogic
    {
        public enum Results
        {
            None,
            Cancel,
            Overwrite,
            KeepBoth,
        }

        public static ILog Logger { get; } = LogManager.GetLogger("VideoEditor");

        private static readonly string workFolder = GenUtils.GetLocalAppDataFolder("VideoEditorCache");

        private Action playAction;
        private Action pauseAction;
        private Action stopAction;
        private Func<TimeSpan> getPositionFunc;
        private Action<TimeSpan> setPositionAction;

        public VideoEditorVm Vm { get; } = new VideoEditorVm();
        /// <summary>
        /// The semaphore starts at zero with a maximum of one, so WaitForFinishAsync waits until
        /// Finish releases it. A second Release before any wait exceeds the maximum and throws
        /// SemaphoreFullException.
        /// </summary>
        private readonly SemaphoreSlim semaphoreSlim = new SemaphoreSlim(0, 1);
        private MouseModeHandler mouseModeHandler;
        /// <summary>
        /// This list is never null after construction, because a null argument becomes an empty
        /// list.
        /// </summary>
        private readonly List<FragmentToSkip> fragmentsToSkip;
        /// <summary>
        /// The stream stays open for the whole session; DeleteCurrentSession closes it before
        /// deleting the folder.
        /// </summary>
        private FileStream workingFileStream;
        /// <summary>
        /// Guards the polling loop in StartWatchingPlaybackPosition. It is set when the loop starts
        /// and cleared by Pause and Stop, so the loop exits after its next 20 ms delay.
        /// </summary>
        private bool isWatching = false;
        /// <summary>
        /// True when playback should jump over excluded intervals. Play sets it from the start
        /// position, and the polling loop turns it on whenever playback is inside an included
        /// interval.
        /// </summary>
        private bool skipRedAreas = false;
        /// <summary>
        /// Turned off by Play and StopAutoScroll. The polling loop turns it on again only once the
        /// playback position falls inside vm.CurrentInterval.
        /// </summary>
        private bool autoScroll = false;

        public VideoEditorBusinessLogic(
            string filePath,
            List<FragmentToSkip> fragmentsToSkip)
        {
            this.fragmentsToSkip = fragmentsToSkip ?? new List<FragmentToSkip>();

            // Initialize VM
            Vm.FilePath = filePath;

            // Initialize mouse mode handler
            PropertyChangedHelper.IfPropertyChanged(Vm, () =>
            {
                this.mouseModeHandler = MouseModeHandler.New(this, Vm.MouseMode);
            }, nameof(Vm.MouseMode));

            FramesManager = new FramesManager(this);
            AudioManager = new AudioManager(this);
        }

        public FramesManager FramesManager { get; }
        internal AudioManager AudioManager { get; }

        public async Task InitializeAsync()
        {
            var filePath = Vm.FilePath;
            Logger.Info("Initialize '" + filePath + "'");

            // The session folder is created before probing, so CutOutputPath and OutputPath point
            // into a folder that exists.
            InitializeNewSession();

            Vm.IsLoading = true;
            Vm.MouseMode = MouseModes.ChangePosition;
            // Stops playback of anything loaded before. StopCommand stays null until
            // SetPlayerCommands has run.
            Vm.StopCommand?.Execute(null);
            await Task.Delay(10);

            try
            {
                var videoInfo = FFMpegHelper.GetVideoInfo(filePath);
                if (!videoInfo.IsValid)
                {
                    Logger.Info("VideoEditorBusinessLogic.Initialize: Cannot get video info from '" + filePath + "'");
                    // Returns with the metadata unset; the finally block still clears IsLoading.
                    return;
                }

                Vm.Cropper.OriginalSize = new Size(videoInfo.Width, videoInfo.Height);
                Logger.Info($"Time length = {videoInfo.Duration} s, Framerate = {videoInfo.Framerate}");
                Vm.Framerate = videoInfo.Framerate;
                Vm.TotalTime = videoInfo.Duration;
                Vm.MainVideoStreamIndex = videoInfo.MainVideoStreamIndex;

                // Invalid fragments are dropped, and both bounds of each kept fragment are passed
                // through Vm.SnapToFrame before becoming an interval.
                Vm.VideoIntervals = fragmentsToSkip
                    .Where(f => f.IsValid)
                    .Select(f => new TimeInterval(Vm.SnapToFrame(f.startTime), Vm.SnapToFrame(f.endTime)) { Title = f.title })
                    .ToList();

                // Runs on the thread pool without being awaited, so loading finishes and IsLoading
                // clears before detection ends.
                Task.Run(OnDetectBlackBorders);
                return;
            }
            catch (Exception ex)
            {
                Logger.Error("VideoEditorBusinessLogic.Initialize", ex);
            }
            finally
            {
                Vm.IsLoading = false;
            }
        }
        private void OnDetectBlackBorders()
        {
            // Videos shorter than 30 s skip detection and keep the Auto aspect ratio unchanged.
            if (Vm.TotalTime < 30)
            {
                return;
            }

            if (FFMpegHelper.TryGetBlackBorders(Vm.FilePath, out Rect borders))
            {
                // Borders equal to the full frame size mean no bars were found, so the Auto bounds
                // are left as they are.
                if (borders.Size != Vm.Cropper.OriginalSize)
                {
                    Vm.Cropper.MainAspectRatios.FirstOrDefault(a => a.Type == VideoCropperVm.AspectRatioType.Auto).Bounds = borders;
                }
            }
        }

        /// <summary>
        /// Removes a file or a whole directory tree at path and logs any failure instead of
        /// throwing; a path that doesn't exist is ignored.
        /// </summary>
        private static void TryDelete(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                else if (Directory.Exists(path))
                {
                    Directory.Delete(path, recursive: true);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("VideoEditorBusinessLogic.TryDelete", ex);
            }
        }

        #region Sessions
        public string CurrentSessionFolder { get; private set; }

        /// <summary>
        /// Output names reuse the source extension, so a source "clip.mp4" gives "output_cut.mp4"
        /// and "output.mp4" inside the session folder, and ffmpeg picks the container from that
        /// extension.
        /// </summary>
        public string CutOutputPath => Path.ChangeExtension(Path.Combine(CurrentSessionFolder, "output_cut"), Path.GetExtension(Vm.FilePath));
        public string OutputPath => Path.ChangeExtension(Path.Combine(CurrentSessionFolder, "output"), Path.GetExtension(Vm.FilePath));

        private void InitializeNewSession()
        {
            var workFolder = Path.Combine(VideoEditorBusinessLogic.workFolder, $"session_{DateTime.Now:yyyy-MM-dd_HHmmss}");
            this.CurrentSessionFolder = workFolder;

            // This runs before the new folder is created, so the "session_*" search cannot match
            // the session being started.
            DeleteOldSessions();

            Directory.CreateDirectory(workFolder);

            var workingPath = Path.Combine(workFolder, "working");

            File.WriteAllText(workingPath, $"Started for file '{Vm.FilePath}' at {DateTime.Now}");

            // A FileStream opened with only a mode shares the file for reading only. On Windows,
            // any other attempt to delete this file fails while the session lives, and
            // DeleteSession then logs the error and keeps that folder.
            workingFileStream = new FileStream(workingPath, FileMode.Open);

            Logger.Info($"New session folder created: '{workFolder}'");
        }
        public void DeleteCurrentSession()
        {
            // Closing the stream first releases the lock on the working file so DeleteSession can
            // remove it.
            workingFileStream.Close();
            DeleteSession(CurrentSessionFolder);
        }
        private static void DeleteOldSessions()
        {
            try
            {
                var folders = Directory.GetDirectories(workFolder, "session_*");
                if(folders.Length > 0)
                {
                    Logger.Info($"Deleting {folders.Length} old sessions");
                }

                folders.ForEach(DeleteSession);
            }
            catch (Exception ex)
            {
                Logger.Error("Cannot remove old sessions", ex);
            }
        }
        private static void DeleteSession(string session)
        {
            try
            {
                // The working file is deleted first. If a live session still holds it, this throws
                // and the whole folder is left in place.
                var working = Path.Combine(session, "working");
                if (File.Exists(working))
                {
                    File.Delete(working);
                }

                Directory.Delete(session, true);
            }
            catch (Exception ex)
            {
                Logger.Error("Cannot delete session '" + session + "'", ex);
            }
        }
        #endregion Sessions

        #region Editor Functions
        /// <summary>
        /// Must run before playback. Play, Pause and the polling loop call these delegates, and the
        /// view model's Play, Pause and Stop commands exist only after this call.
        /// </summary>
        public void SetPlayerCommands(
            Action playAction,
            Action pauseAction,
            Action stopAction,
            Func<TimeSpan> getPositionFunc,
            Action<TimeSpan> setPositionAction)
        {
            this.playAction = playAction;
            this.pauseAction = pauseAction;
            this.stopAction = stopAction;
            this.getPositionFunc = getPositionFunc;
            this.setPositionAction = setPositionAction;

            Vm.PlayCommand = new RelayCommand(Play);
            Vm.PauseCommand = new RelayCommand(Pause);
            Vm.StopCommand = new RelayCommand(Stop);
        }

        public void Play()
        {
            var vm = Vm;

            // The value -1 is the no-position value, so no hover thumbnail is shown while playing.
            vm.MainThumbnailPosition = -1;
            vm.PlaybackState = VideoEditorVm.PlaybackStates.Playing;

            // Decide whether skip red areas automatically. If the current position
            // is within a red interval, don't skip red areas. Otherwise skip them.
            skipRedAreas = vm.AllIntervals.FirstOrDefault(i => i.Contains(vm.CurrentPosition))?.IsIncluded ?? true;
            // With the flag off, auto-scroll stays off until the polling loop sees the position
            // inside the shown interval.
            autoScroll = false;

            // Seeks the player to vm.CurrentPosition before playing, so playback starts where the
            // view model shows.
            ChangePosition(vm.CurrentPosition);
            playAction?.Invoke();
            // Calling this again is harmless, because it returns at once when a loop is already
            // running.
            StartWatchingPlaybackPosition();
        }
        public void Pause()
        {
            isWatching = false;
            Vm.PlaybackState = VideoEditorVm.PlaybackStates.Paused;
            pauseAction?.Invoke();

            // The player position is read after pausing, so the thumbnail shows the frame where
            // playback stopped.
            Vm.MainThumbnailPosition = getPositionFunc.Invoke().TotalSeconds;
        }
        public void Stop()
        {
            isWatching = false;
            Vm.PlaybackState = VideoEditorVm.PlaybackStates.Stopped;
            stopAction?.Invoke();
        }

        public void ChangePosition(double time)
        {
            setPositionAction?.Invoke(TimeSpan.FromSeconds(time));
        }

        /// <summary>
        /// Every 20 ms this loop reads the player position and applies red-area skipping. It then
        /// auto-scrolls and publishes the position to vm.CurrentPosition. Being async void, it is
        /// started without being awaited and runs until isWatching is cleared.
        /// </summary>
        private async void StartWatchingPlaybackPosition()
        {
            if (isWatching)
                return;

            isWatching = true;
            var vm = Vm;

            while (isWatching)
            {
                await Task.Delay(20);

                double currentPosition = getPositionFunc.Invoke().TotalSeconds;

                // Get all video intervals. Find the interval that contains current position
                var intervals = vm.AllIntervals;
                // A position inside no interval, such as past the last one, stops playback and
                // ends the loop.
                int index = intervals.FindIndex(i => i.Contains(currentPosition));
                if (index < 0)
                {
                    // The interval for current position wasn't found so stopping playback.
                    Stop();
                }
                else
                {
                    // Skip ad video intervals: "Red-Area-Skipping"
                    if (intervals[index].IsIncluded)
                    {
                        // In a green area. Allow skipping red areas if needed.
                        skipRedAreas = true;
                    }
                    else if (index == intervals.Count - 1)
                    {
                        // The last red area. Playback should be stopped. No autoscroll nor red-area-skipping needed.
                        Stop();
                    }
                    else if (skipRedAreas)
                    {
                        // In a red area and red-area-skipping is allowed. Go to next position
                        ChangePosition(intervals[index + 1].Start);
                    }

                    // Auto scroll view
                    // Calculate the playback interval that contains current position.
                    var playbackInterval = vm.CurrentInterval;
                    // Even after a Stop in this pass, the scroll and position update below still
                    // run once.
                    if (autoScroll)
                    {
                        if (playbackInterval.Length < 0.5)
                        {
                            // When input is very short(less than 0.5s) scroll video to position
                            vm.Offset(vm.CurrentPosition - playbackInterval.Middle);
                        }
                        else if (currentPosition < playbackInterval.Start)
                        {
                            // When the position is before the shown interval, the argument is
                            // negative. For an interval of 100–110 and a position of 95, Offset
                            // gets 95 - 100 - 1 = -6.
                            vm.Offset(currentPosition - playbackInterval.Start - 0.1 * playbackInterval.Length);
                        }
                        else if (currentPosition > playbackInterval.End - 0.1 * playbackInterval.Length)
                        {
                            // Scrolling starts when the position enters the last 10% of the
                            // interval. For 100–110 and a position of 109.5, which is over 109,
                            // Offset gets 109.5 - 100 - 1 = 8.5.
                            vm.Offset(currentPosition - playbackInterval.Start - 0.1 * playbackInterval.Length);
                        }
                    }
                    else
                    {
                        // After a manual scroll, auto-scroll resumes only once playback comes back
                        // into view.
                        autoScroll = playbackInterval.Contains(currentPosition);
                    }

                    vm.CurrentPosition = currentPosition;
                    Console.WriteLine($"Cur Pos: {(currentPosition - playbackInterval.Start) * vm.PixelsPerSecond} px, Px per sec: {vm.PixelsPerSecond}");
                }
            }
        }

        public void StopAutoScroll()
        {
            autoScroll = false;
        }

        public void MouseMove(double time)
        {
            this.mouseModeHandler?.MouseMove(time);
        }

        public void MouseDown(double time)
        {
            this.mouseModeHandler?.MouseDown(time);
        }

        public void MouseUp(double time)
        {
            this.mouseModeHandler?.MouseUp(time);

            // A handler can choose the mode that follows a release through NextMode; with no
            // handler the mode falls back to ChangePosition. Setting the mode rebuilds the handler
            // through the MouseMode callback.
            Vm.MouseMode = this.mouseModeHandler?.NextMode ?? MouseModes.ChangePosition;
        }

        public void EnterNewIntervalMode()
        {
            // New intervals cannot be drawn while the cropper is active.
            if (!Vm.Cropper.IsCropping)
            {
                Vm.MouseMode = MouseModes.NewInterval;
            }
        }
        public void CancelNewInterval()
        {
            (this.mouseModeHandler as NewIntervalHandler)?.Cancel();
            Vm.MouseMode = MouseModes.ChangePosition;
        }

        /// <summary>
        /// Remove an interval from lists
        /// </summary>
        public void DiscardAd(TimeInterval adInterval)
        {
            Vm.VideoIntervals.Remove(adInterval);
            // Assigns a new list of clones, so the property receives a new list holding new
            // interval objects instead of the same list changed in place.
            Vm.VideoIntervals = Vm.VideoIntervals.Select(i => i.Clone).ToList();
        }

        public Results Result { get; private set; } = Results.None;
        public void Finish(Results result)
        {
            // Result is stored before the release, so the waiter in WaitForFinishAsync reads the
            // value set here.
            this.Result = result;
            semaphoreSlim.Release();
        }
        public async Task<Results> WaitForFinishAsync()
        {
            await semaphoreSlim.WaitAsync();
            return this.Result;
        }

        public event EventHandler Saved;
        /// <summary>
        /// Returns true only when the output file exists; any exception is logged and gives false.
        /// The finally block deletes the session folder, OutputPath included, so Saved handlers run
        /// before the deletion and must use the output before they return.
        /// </summary>
        public async Task<bool> SaveAsync(IMoProgressItem progress)
        {
            try
            {
                return await OnSaveAsync(progress);
            }
            catch (Exception ex)
            {
                Logger.Error("Cannot save edited video '" + OutputPath + "'", ex);
                return false;
            }
            finally
            {
                DeleteCurrentSession();
            }
        }
        private async Task<bool> OnSaveAsync(IMoProgressItem progress)
        {
            var vm = Vm;

            if (!vm.CanApply)
                return false;

            // Crop without cut runs one crop pass. A cut with crop or forced re-encoding
            // re-encodes every kept interval, and a cut alone uses keyframe-aware stream copy. If
            // neither crop nor cut applies, nothing runs.
            if (vm.Cropper.CanCrop && !vm.CanCut)
            {
                await CropOnly(progress);
            }
            else if (vm.CanCut)
            {
                if (vm.Cropper.CanCrop || vm.ReencodeWholeVideo)
                {
                    await CutAndCrop(progress);
                }
                else
                {
                    await CutOnly(progress);
                }
            }

            progress?.CheckStopOrPaused();
            // Success is judged by the output file existing, not by how ffmpeg finished.
            if (File.Exists(OutputPath))
            {
                Saved?.Invoke(this, EventArgs.Empty);
                return true;
            }

            return false;
        }

        private string CropFilter
        {
            get
            {
                var crop = Vm.Cropper.CropRect;
                // Builds ffmpeg's crop=width:height:x:y. The leading space lets it be appended
                // straight after the input path, and it is empty when no crop is set.
                return Vm.Cropper.CanCrop ? $" -filter:v \"crop={crop.Width}:{crop.Height}:{crop.Left}:{crop.Top}\"" : "";
            }
        }
        /// <summary>
        /// Audio is copied, while video is re-encoded through the crop filter over the whole
        /// duration.
        /// </summary>
        private Task CropOnly(IMoProgressItem progress)
            => FFMpegHelper.RunFFMpegAsync($"-i \"{Vm.FilePath}\"{CropFilter} -c:a copy \"{OutputPath}\"", 
                progress,
                Vm.TotalInterval);
        /// <summary>
        /// Splits each included interval at keyframes, so only its edges are re-encoded and the
        /// middle is stream-copied. All parts run in order and are then concatenated, and the total
        /// duration is checked. A mismatch over 2 s deletes the output and offers a full re-encode
        /// through CutAndCrop.
        /// </summary>
        private async Task CutOnly(IMoProgressItem progress)
        {
            // Create output files for cut parts
            var vm = Vm;
            var extension = Path.GetExtension(Vm.FilePath);
            var outputPath = Path.Combine(CurrentSessionFolder, "part_{0}" + extension);

            int outputIndex = 1;

            vm.SnapToFrame(10);

            List<CutPartOp> cutPartOperations = new List<CutPartOp>();
            var parentProgress = progress as ProgressCollection;
            foreach (var interval in vm.AllIntervals.Where(i => i.IsIncluded).ToList())
            {
                // For an interval of 12–30 with the next keyframe at 14 and the previous one at
                // 28, the parts are pre 12–14 (re-encoded), middle 14–28 (copied) and post 28–30
                // (re-encoded).
                var firstKeyFrame = await FramesManager.GetNextKeyFrame(interval.Start);
                var lastKeyFrame = await FramesManager.GetPrevKeyFrame(interval.End);
                // A -1 result, meaning none found, is replaced by the interval bound. If both are
                // -1, pre and post are skipped and the whole interval is copied as one middle
                // part.
                if (firstKeyFrame == -1)
                    firstKeyFrame = interval.Start;
                if (lastKeyFrame == -1)
                    lastKeyFrame = interval.End;
                // With no keyframe inside the interval, the whole interval becomes one re-encoded part.
                if (firstKeyFrame > interval.End || lastKeyFrame < interval.Start)
                {
                    // For example, 12–13 with the next keyframe at 14 makes both values 13, so
                    // only the pre part 12–13 is created.
                    firstKeyFrame = interval.End;
                    lastKeyFrame = interval.End;
                }

                string path;

                // Cut a start portion before the first keyframe and re-encode it.
                if (firstKeyFrame > interval.Start)
                {
                    path = Path.Combine(CurrentSessionFolder, $"part_{outputIndex}_pre{extension}") ?? "";

                    cutPartOperations.Add(
                        new CutPartOp(
                            this, 
                            path, 
                            new TimeInterval(interval.Start, firstKeyFrame), 
                            true,
                            parentProgress));
                }

                // Cut a middle portion between keyframes.
                if (lastKeyFrame > firstKeyFrame)
                {
                    path = Path.Combine(CurrentSessionFolder, $"part_{outputIndex}_middle{extension}") ?? "";

                    cutPartOperations.Add(
                        new CutPartOp(
                            this, 
                            path, 
                            new TimeInterval(firstKeyFrame, lastKeyFrame),
                            false,
                            parentProgress));
                }

                // Cut an end portion after the last keyframe and re-encode it.
                if (lastKeyFrame < interval.End)
                {
                    path = Path.Combine(CurrentSessionFolder, $"part_{outputIndex}_post{extension}") ?? "";

                    cutPartOperations.Add(
                        new CutPartOp(
                            this, 
                            path, 
                            new TimeInterval(lastKeyFrame, interval.End),
                            true,
                            parentProgress));
                }

                // The index is shared by the up to three parts cut from one interval.
                outputIndex++;
            }


            // The concat step gets its own progress item, weighted by the total video time.
            var childProgress = new ProgressItem() { Weight = vm.TotalTime };
            parentProgress?.Add(childProgress);

            // Parts run one after another, each reporting to the progress item it registered when
            // built.
            foreach (var op in cutPartOperations)
            {
                await op.RunAsync();
            }

            // inputs.txt
            var mylist = Path.Combine(CurrentSessionFolder, "inputs.txt");
            // Each line is a concat demuxer entry. A single quote in a path becomes '\'', which
            // closes the quoting, escapes the quote and reopens it. The -safe 0 option permits the
            // absolute paths written here.
            File.WriteAllLines(mylist, cutPartOperations.Select(p => $"file '{p.OutputPath.Replace("'", "'\\''")}'").ToArray());

            // Concat cutting results
            await FFMpegHelper.RunFFMpegAsync($"-f concat -safe 0 -i \"{mylist}\" -c copy \"{OutputPath}\"", 
                childProgress,
                vm.TotalInterval);
            
            // Verify output
            var videoInfo = FFMpegHelper.GetVideoInfo(OutputPath);
            if (videoInfo.IsValid)
            {
                var intervalsLength = vm.AllIntervals.Where(i => i.IsIncluded).Sum(i => i.Length);
                // If included intervals sum to 120 s and the output lasts 123.5 s, the 3.5 s gap
                // exceeds 2 s and the output is deleted.
                if (Math.Abs(videoInfo.Duration - intervalsLength) > 2)
                {
                    // The result is not correct. Re-encoding the whole video.
                    File.Delete(OutputPath);

                    // Ask user to re-encode.
                    var dialogResult = TaskDialogSimpleResult.No;
                    // The dialog runs on the UI thread. dialogResult stays No unless the user
                    // answers Yes.
                    await UIDispatcher.BeginInvoke(new Action(() =>
                    {
                        dialogResult = TaskDialog.ShowMessage(
                            GUIUtils.GetStringResource("VideoEditor_WrongOutputDetected_MainInstruction"),
                            TaskDialogOptions.Default.Title,
                            TaskDialogCommonButtons.YesNo);
                    }));

                    if (dialogResult == TaskDialogSimpleResult.Yes)
                    {
                        // The flag stays set, so later saves also take the CutAndCrop path.
                        vm.ReencodeWholeVideo = true;

                        progress.Value = 0;
                        await CutAndCrop(progress);
                    }
                }
            }
        }

        /// <summary>
        /// Re-encodes each included interval whole as one part, with the crop filter when one is
        /// set, then stream-copies them together. Unlike CutOnly, it does not check the duration.
        /// </summary>
        private async Task CutAndCrop(IMoProgressItem progress)
        {
            // Create output files for cut parts
            var vm = Vm;
            var extension = Path.GetExtension(Vm.FilePath);
            var outputPath = Path.Combine(CurrentSessionFolder, "part_{0}" + extension);

            int outputIndex = 1;

            vm.SnapToFrame(10);

            List<CutPartOp> cutPartOperations = new List<CutPartOp>();
            var parentProgress = progress as ProgressCollection;
            foreach (var interval in vm.AllIntervals.Where(i => i.IsIncluded).ToList())
            {
                string path;

                path = Path.Combine(CurrentSessionFolder, $"part_{outputIndex}{extension}") ?? "";
                cutPartOperations.Add(
                    new CutPartOp(
                        this, 
                        path,
                        new TimeInterval(interval.Start, interval.End),
                        true,
                        parentProgress));

                outputIndex++;
            }


            var childProgress = new ProgressItem() { Weight = vm.TotalTime };
            parentProgress?.Add(childProgress);

            foreach (var op in cutPartOperations)
            {
                await op.RunAsync();
            }

            // inputs.txt
            var mylist = Path.Combine(CurrentSessionFolder, "inputs.txt");
            File.WriteAllLines(mylist, cutPartOperations.Select(p => $"file '{p.OutputPath.Replace("'", "'\\''")}'").ToArray());

            // Concat cutting results
            await FFMpegHelper.RunFFMpegAsync($"-f concat -safe 0 -i \"{mylist}\" -c copy \"{OutputPath}\"", 
                childProgress,
                vm.TotalInterval);
        }
        /// <summary>
        /// Drops subtitle items that touch an excluded interval and shifts later items earlier by
        /// the total length of excluded intervals before them. Returns false when nothing is
        /// excluded. It walks items and intervals once each, so both must be in ascending time
        /// order.
        /// </summary>
        public bool CutSubtitle(GlobalPlayer.SubtitleFile subtitle)
        {
            Logger.Info("CutSubtitle started for " + subtitle.Name);
            subtitle.WaitForParsing();

            var intervals = Vm.AllIntervals.Where(i => !i.IsIncluded).ToList();
            if (intervals.Count == 0)
                return false;

            var newItems = new List<GlobalPlayer.SubtitleFile.Item>(subtitle.Items.Count);
            double timeOffset = 0;

            TimeInterval interval = intervals.FirstOrDefault();
            intervals.RemoveAt(0);
            foreach (var item in subtitle.Items)
            {
                // With an excluded interval of 10–20, item 25–27 passes it, the offset becomes 10
                // and the item moves to 15–17. Item 18–22 overlaps and is dropped, and item 5–8 is
                // kept unchanged. Once the intervals run out, interval is null, the lifted
                // comparison is false and the loop ends.
                while (item.StartTime > interval?.End)
                {
                    timeOffset += interval.Length;

                    interval = intervals.FirstOrDefault();
                    if (intervals.Count > 0)
                    {
                        intervals.RemoveAt(0);
                    }
                }

                if (interval == null || item.EndTime < interval.Start)
                {
                    // No more cut region so add this subtitle as is.
                    newItems.Add(new GlobalPlayer.SubtitleFile.Item
                    {
                        Index = newItems.Count + 1,
                        StartTime = item.StartTime - timeOffset,
                        EndTime = item.EndTime - timeOffset,
                        Text = item.Text,
                    });
                }
            }

            var text = String.Join("\n", newItems.Select(i => i.FullText));
            subtitle.Text = text;

            try
            {
                // Only an existing file is overwritten. subtitle.Text changes in any case, and the
                // method returns true even when no file was written.
                if (File.Exists(subtitle.FilePath))
                {
                    File.WriteAllText(subtitle.FilePath, text);
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("CutSubtitle: ", ex);
                return false;
            }
        }

        /// <summary>
        /// Applies the subtitle mapping to Vm.VideoIntervals. It returns an empty list, not the
        /// originals, when nothing is excluded, and each kept copy keeps IsIncluded and Title.
        /// </summary>
        public List<TimeInterval> CutVideoIntervals()
        {
            var newIntervals = new List<TimeInterval>(Vm.VideoIntervals.Count);

            var intervals = Vm.AllIntervals.Where(i => !i.IsIncluded).ToList();
            if (intervals.Count == 0)
                return newIntervals;

            double timeOffset = 0;

            TimeInterval interval = intervals.FirstOrDefault();
            intervals.RemoveAt(0);
            foreach (var item in Vm.VideoIntervals)
            {
                while (item.Start > interval?.End)
                {
                    timeOffset += interval.Length;

                    interval = intervals.FirstOrDefault();
                    if (intervals.Count > 0)
                    {
                        intervals.RemoveAt(0);
                    }
                }

                if (interval == null || item.End < interval.Start)
                {
                    // No more cut region so add this interval as is.
                    newIntervals.Add(new TimeInterval
                    {
                        Start = item.Start - timeOffset,
                        End = item.End - timeOffset,
                        IsIncluded = item.IsIncluded,
                        Title = item.Title,
                    });
                }
            }

            return newIntervals;
        }
        #endregion Editor Functions

        /// <summary>
        /// One ffmpeg run for a single slice of the source. Its progress item is registered when it
        /// is built, so the parent knows every weight before any part runs.
        /// </summary>
        private class CutPartOp
        {
            private readonly VideoEditorBusinessLogic businessLogic;
            private readonly TimeInterval interval;
            private readonly bool reencode;
            private readonly ProgressItem progress;
            public CutPartOp(
                VideoEditorBusinessLogic businessLogic, 
                string outputPath, 
                TimeInterval interval, 
                bool reencode,
                ProgressCollection parentProgress)
            {
                this.businessLogic = businessLogic;
                this.OutputPath = outputPath;
                this.interval = interval;
                this.reencode = reencode;

                // Re-encoding counts 20 times the slice length, so a 3 s re-encoded slice weighs
                // 60 while a copied one weighs 3.
                this.progress = new ProgressItem() {Weight = reencode ? 20 * interval.Length : interval.Length};
                parentProgress?.Add(this.progress);
            }
            public string OutputPath { get; }

            public async Task RunAsync()
            {
                var vm = businessLogic.Vm;
                // Re-encoding adds no codec options, so ffmpeg's defaults apply. A copy with
                // cropping copies only audio, because video must pass through the filter, and a
                // copy without cropping copies all streams.
                var codec = reencode ? "" : (vm.Cropper.CanCrop ? " -c:a copy" : " -c copy");
                var actualStart = vm.SnapToFrame(10);

                // Add '-ss' before '-i' for avoiding 'Non-monotonous DTS in output stream' error
                var cmd =
                    interval.Start > actualStart
                    ? $"-ss {FFMpegHelper.ToString(interval.Start - actualStart)} -i \"{vm.FilePath}\" -ss {FFMpegHelper.ToString(actualStart)} -t {FFMpegHelper.ToString(interval.Length)}{businessLogic.CropFilter}{codec} \"{OutputPath}\""
                    : $"-i \"{vm.FilePath}\" -ss {FFMpegHelper.ToString(interval.Start)} -t {FFMpegHelper.ToString(interval.Length)}{businessLogic.CropFilter}{codec} \"{OutputPath}\"";

                Logger.Info($"CutPart for interval {this.interval}, reencode = {this.reencode}:\n{cmd}");

                await FFMpegHelper.RunFFMpegAsync(cmd, progress, interval);
            }
        }
    }
}
