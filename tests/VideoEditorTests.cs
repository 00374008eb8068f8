/*
 * Integration tests of the video editor. Most tests run ffmpeg to make small clips, open them with
 * VideoEditorBusinessLogic, and check probing, cutting, cropping, shifting of ads and subtitles,
 * timeline dragging, key-frame marks and preview playback. The static constructor points the
 * editor's app-data root at a per-process temp folder before the editor class initializes. Each
 * test then works in its own random subfolder, which Dispose deletes, and the class fixture
 * deletes the whole root. Waits on background work go through Until, which polls a condition for
 * up to five seconds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GlobalPlayer;
using IxroVex.VideoEditor;
using IxroVex.VideoEditor.Internal;
using Xunit;

namespace IxroVex.Tests
{
    /// <summary>
    /// IClassFixture makes xUnit build one SessionRoot for the whole class and dispose it after the
    /// class's tests, so Root is removed once, after each test's own folder.
    /// </summary>
    public class VideoEditorTests : IDisposable, IClassFixture<VideoEditorTests.SessionRoot>
    {
        // The editor's session folders go below this root, which is read once a process; it is this process's own, as
        // an editor deletes every other session folder it finds (a held folder survives that on Windows only).
        static readonly string Root = Path.Combine(Path.GetTempPath(), "IxroVex.Tests.VideoEditor-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// This is an instance field, and xUnit creates a new instance for each test, so every test
        /// gets a fresh subfolder; MakeVideo writes clip.mp4 into it.
        /// </summary>
        readonly string dir = Path.Combine(Root, Path.GetRandomFileName());

        public class SessionRoot : IDisposable
        {
            public void Dispose()
            {
                // An IOException, such as one caused by a file still open below Root, is swallowed
                // so that cleanup does not fail the run.
                try { Directory.Delete(Root, true); } catch (IOException) { }
            }
        }

        static VideoEditorTests()
        {
            // The root must be set before the editor's static constructor runs, because the editor
            // reads it once per process; forcing that constructor here fixes the order.
            BelsaTra.Utils.GenUtils.LocalAppDataRoot = Root;
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(VideoEditorBusinessLogic).TypeHandle);
        }

        public VideoEditorTests(SessionRoot root)
        {
            Directory.CreateDirectory(dir);
            // The value is set again for each test, since the static constructor runs only once
            // per process.
            BelsaTra.Utils.GenUtils.LocalAppDataRoot = Root;
        }

        public void Dispose()
        {
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// Renders a test pattern of the given length, 320x240 at 25 fps, with a key frame every
        /// keyFrameDistance frames (-g). The default of 50 puts key frames at 0, 2, 4 s and so on.
        /// The -y flag overwrites clip.mp4, so a second call in the same test replaces the first
        /// clip.
        /// </summary>
        string MakeVideo(int seconds, int keyFrameDistance = 50)
        {
            string file = Path.Combine(dir, "clip.mp4");
            var p = Process.Start(new ProcessStartInfo("ffmpeg",
                $"-v error -f lavfi -i testsrc=size=320x240:rate=25:duration={seconds} -c:v mpeg4 -g {keyFrameDistance} -y \"{file}\"") { UseShellExecute = false });
            // The test waits for ffmpeg to exit before the file is used; only the file's existence
            // is checked, not the exit code.
            p.WaitForExit();
            Assert.True(File.Exists(file));
            return file;
        }

        /// <summary>Saves as the editor's view does, which takes the output while the session holds it.</summary>
        static async Task<FFMpegHelper.VideoFileInfo> Save(VideoEditorBusinessLogic editor)
        {
            FFMpegHelper.VideoFileInfo output = null;
            // The output is probed inside the Saved handler, before SaveAsync returns; if Saved is
            // never raised, Save returns null.
            editor.Saved += (s, e) => output = FFMpegHelper.GetVideoInfo(editor.OutputPath);
            Assert.True(await editor.SaveAsync(null));
            Assert.False(Directory.Exists(editor.CurrentSessionFolder)); // the session is deleted
            return output;
        }

        [Fact]
        public async Task EditorOpensARealVideoAndSavesACutWithItsAdsShifted()
        {
            string file = MakeVideo(20);
            var ads = new List<FragmentToSkip> { new FragmentToSkip { startTime = 12, endTime = 14, title = "Ad" } };
            var editor = new VideoEditorBusinessLogic(file, ads);
            await editor.InitializeAsync();
            var vm = editor.Vm;
            Assert.Equal(320, vm.Cropper.OriginalSize.Width);
            Assert.Equal(240, vm.Cropper.OriginalSize.Height);
            Assert.Equal(25, vm.Framerate);
            Assert.Equal(20, vm.TotalTime, 1);
            // The single ad, 12–14 s, becomes the only video interval.
            Assert.Equal(12, vm.VideoIntervals.Single().Start);
            // key frames every 2 s (-g 50), as ffprobe reports them
            Assert.Equal(6, await editor.FramesManager.GetNextKeyFrame(5.2), 2);
            Assert.Equal(8, await editor.FramesManager.GetPrevKeyFrame(9.1), 2);

            // Excluding 5.2–9.2 removes 4 s from 20 s, which leaves the 16 s checked below.
            vm.AllIntervals = new List<TimeInterval> { new TimeInterval(0, 5.2), new TimeInterval(5.2, 9.2) { IsIncluded = false }, new TimeInterval(9.2, 20) };
            Assert.Equal(16, (await Save(editor)).Duration, 0);
            Assert.Equal(20, FFMpegHelper.GetVideoInfo(file).Duration, 0); // the source stays
            // The ad at 12–14 lies after the removed 4 s, so it moves to 8–10.
            var ad = editor.CutVideoIntervals().Single();
            Assert.Equal(8, ad.Start, 3);
            Assert.Equal(10, ad.End, 3);
        }

        [Fact]
        public async Task AFileFfprobeCannotReadLeavesNothingToSave()
        {
            string file = Path.Combine(dir, "broken.mp4");
            File.WriteAllText(file, "not a video");
            var editor = new VideoEditorBusinessLogic(file, null);
            await editor.InitializeAsync();
            // An unreadable file still ends loading, with TotalTime 0, and SaveAsync then reports
            // false and leaves the source bytes untouched.
            Assert.False(editor.Vm.IsLoading);
            Assert.Equal(0, editor.Vm.TotalTime);
            Assert.False(await editor.SaveAsync(null));
            Assert.Equal("not a video", File.ReadAllText(file));
        }

        [Fact]
        public void SubtitlesAndAdsAfterACutMoveEarlierAndThoseInsideItAreDropped()
        {
            var editor = new VideoEditorBusinessLogic("movie.mp4", null);
            editor.Vm.TotalTime = 60;
            // The first interval, 12–14, falls inside the cut 10–20 and is dropped. The ad at
            // 30–35 moves 10 s earlier, to 20–25, and keeps its title.
            editor.Vm.VideoIntervals = new List<TimeInterval> { new TimeInterval(12, 14), new TimeInterval(30, 35) { Title = "Ad" } };
            editor.Vm.AllIntervals = new List<TimeInterval> { new TimeInterval(0, 10), new TimeInterval(10, 20) { IsIncluded = false }, new TimeInterval(20, 60) };

            var ad = editor.CutVideoIntervals().Single();
            Assert.Equal(20, ad.Start);
            Assert.Equal(25, ad.End);
            Assert.Equal("Ad", ad.Title);

            var subtitle = new SubtitleFile { Name = "en", FilePath = Path.Combine(dir, "none.srt") };
            // a decoded start of the track, replaced at once by the whole track: only the last text's items stay
            subtitle.Text = "1\n00:00:01,000 --> 00:00:01,500\nstart\n";
            subtitle.Text = "1\n00:00:05,000 --> 00:00:06,000\nbefore\n\n2\n00:00:15,000 --> 00:00:16,000\ncut away\n\n3\n00:00:25,500 --> 00:00:26,000\nafter\n";
            Assert.True(editor.CutSubtitle(subtitle));
            // Items is read only after the parsing of the text set above has finished.
            subtitle.WaitForParsing();
            Assert.Equal(new[] { "before", "after" }, subtitle.Items.Select(i => i.Text).ToArray());
            // The item at 15 s falls in the cut and is dropped; "after", at 25.5 s, becomes 15.5 s
            // and is renumbered as item 2.
            Assert.Equal(2, subtitle.Items[1].Index);
            Assert.Equal(15.5, subtitle.Items[1].StartTime, 3);
            // At 15.7 s the time is inside 15.5–16, but 10 s lies between "before" (5–6) and
            // "after", so no item is found.
            Assert.Equal("after", subtitle.GetSubtitleItem(15.7).Text);
            Assert.Null(subtitle.GetSubtitleItem(10));
        }

        [Fact]
        public async Task AnEmbeddedSubtitleTrackIsFoundAndDecodedWholeForAShortVideo()
        {
            string srt = Path.Combine(dir, "in.srt"), mkv = Path.Combine(dir, "movie.mkv");
            File.WriteAllText(srt, "1\n00:00:01,000 --> 00:00:02,500\nHello\n\n2\n00:00:03,000 --> 00:00:04,000\nWorld\n");
            // Muxes a 5 s clip with the srt as a subtitle stream tagged eng; the video is stream
            // 0, so the subtitle is stream 1, which is the EmbeddedIndex checked below.
            Process.Start(new ProcessStartInfo("ffmpeg", $"-v error -f lavfi -i testsrc=size=160x120:rate=25:duration=5 -i \"{srt}\" " +
                $"-c:v mpeg4 -c:s srt -metadata:s:s:0 language=eng -y \"{mkv}\"") { UseShellExecute = false }).WaitForExit();
            var media = new MediaManager.Model.MediaFile { FileInfo = new MediaManager.Model.RealFileInfo(mkv), Duration = TimeSpan.FromSeconds(5), IsVideo = true };

            var subtitle = FFMpegHelper.GetSubtitles(mkv).Single();
            Assert.Equal("eng", subtitle.Language);
            Assert.Equal(1, subtitle.EmbeddedIndex);
            Assert.Equal(SubtitleFile.SubtitleTypes.EmbeddedNotDecoded, subtitle.SubtitleType);
            subtitle.MediaFile = media;
            Assert.True(await subtitle.LoadAsync(System.Threading.CancellationToken.None, false));
            Assert.Equal(SubtitleFile.SubtitleTypes.EmbeddedDecoded, subtitle.SubtitleType);
            subtitle.WaitForParsing();
            Assert.Equal("Hello", subtitle.GetSubtitleItem(1.5).Text);
            Assert.Equal("World", subtitle.GetSubtitleItem(3.2).Text);

            // No EmbeddedIndex is set here.
            var noTrack = new SubtitleFile { MediaFile = media, SubtitleType = SubtitleFile.SubtitleTypes.EmbeddedNotDecoded };
            Assert.False(await noTrack.LoadAsync(System.Threading.CancellationToken.None, false)); // no stream index: nothing to decode
            Assert.Null(noTrack.Text);
        }

        [Fact]
        public void DraggingInNewIntervalModeMarksACutSnappedToFrames()
        {
            var editor = new VideoEditorBusinessLogic("movie.mp4", null);
            var vm = editor.Vm;
            vm.Framerate = 25;
            vm.TotalTime = 20;
            // A 1000 px timeline over 20 s gives 50 px per second.
            vm.TotalWidthInPixels = 1000; // the timeline as the view lays it out
            Assert.False(vm.CanCut);

            editor.EnterNewIntervalMode();
            editor.MouseDown(5.01);
            editor.MouseMove(9.03);
            editor.MouseUp(9.03);
            // At 25 fps a frame lasts 0.04 s. The drag start 5.01 (125.25 frames) lands on frame
            // 125, which is 5.00 s, and the end 9.03 (225.75 frames) lands on frame 226, which is
            // 9.04 s.
            Assert.Equal(new[] { "0-5 True", "5-9.04 False", "9.04-20 True" }, vm.AllIntervals.Select(i => $"{i.Start}-{i.End} {i.IsIncluded}").ToArray());
            Assert.True(vm.CanCut);
            Assert.Equal(MouseModes.ChangePosition, vm.MouseMode);

            // a range started inside a cut is kept again
            editor.EnterNewIntervalMode();
            editor.MouseDown(6);
            editor.MouseMove(7);
            editor.MouseUp(7);
            // The drag 6–7 lies inside the excluded 5–9.04, so it splits that cut and makes 6–7
            // included.
            Assert.Equal(new[] { "0-5 True", "5-6 False", "6-7 True", "7-9.04 False", "9.04-20 True" }, vm.AllIntervals.Select(i => $"{i.Start}-{i.End} {i.IsIncluded}").ToArray());
        }

        [Fact]
        public async Task ACropPresetIsSavedAloneOrWithACut()
        {
            string file = MakeVideo(4);
            var editor = new VideoEditorBusinessLogic(file, null);
            await editor.InitializeAsync();
            var cropper = editor.Vm.Cropper;
            // On 320x240, 16:9 at full width is 320x180, centred vertically at (240 − 180) / 2 =
            // 30.
            cropper.MainAspectRatios.Single(a => a.Size == new System.Windows.Size(16, 9)).SelectCommand.Execute(null);
            Assert.Equal(new System.Windows.Rect(0, 30, 320, 180), cropper.CropRect);
            var cropped = await Save(editor); // crop only
            Assert.Equal(new[] { 320, 180 }, new[] { cropped.Width, cropped.Height });
            Assert.Equal(4, cropped.Duration, 0);

            // Save deleted the first session, so a new editor is opened on the unchanged source
            // for the second save.
            editor = new VideoEditorBusinessLogic(file, null);
            await editor.InitializeAsync();
            editor.Vm.Cropper.SelectedAspectRatio = editor.Vm.Cropper.MainAspectRatios.Single(a => a.Size == new System.Windows.Size(21, 9));
            editor.Vm.AllIntervals = new List<TimeInterval> { new TimeInterval(0, 1), new TimeInterval(1, 2) { IsIncluded = false }, new TimeInterval(2, 4) };
            var both = await Save(editor); // cut and crop
            // Cutting 1–2 s from 4 s leaves 3 s. At 21:9, 320 wide is about 137 high, and the
            // saved file is 136 high.
            Assert.Equal(new[] { 320, 136 }, new[] { both.Width, both.Height });
            Assert.Equal(3, both.Duration, 0);
            // After saving, selecting Auto still resets the crop on this editor.
            editor.Vm.Cropper.MainAspectRatios.Single(a => a.Type == VideoCropperVm.AspectRatioType.Auto).SelectCommand.Execute(null);
            Assert.Equal(new System.Windows.Rect(0, 0, 320, 240), editor.Vm.Cropper.CropRect); // Auto is the whole frame
        }

        [Fact]
        public async Task KeyFrameMarksOfARangeWhoseProbeAFastScrollCancelledComeWithTheNextViewOfIt()
        {
            // With -g 1, a 125 s clip at 25 fps has 3125 key frames.
            var editor = new VideoEditorBusinessLogic(MakeVideo(125, 1), null); // every frame a key frame: a probe takes a while
            await editor.InitializeAsync();
            var vm = editor.Vm;
            int marksChanged = 0;
            vm.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(vm.AllKeyFramePositions)) marksChanged++; };
            // A range counts as marked only when some mark lies strictly inside it, and not while
            // AllKeyFramePositions is null.
            Func<double, double, bool> marked = (from, to) => vm.AllKeyFramePositions?.Any(t => t > from && t < to) == true;

            vm.CurrentInterval = new TimeInterval(10, 20); // key frames of 5..25 are probed
            Until(() => marked(20, 25));
            int before = marksChanged;
            vm.CurrentInterval = new TimeInterval(30, 70); // 25..90 is probed, next to 5..25
            // This waits for any further change of the marks after the 20–25 ones had appeared.
            Until(() => marksChanged > before);
            vm.CurrentInterval = new TimeInterval(110, 120); // scrolled on, perhaps before that probe ended
            Until(() => marked(110, 120));
            vm.CurrentInterval = new TimeInterval(30, 70);
            // Returning to 30–70 must mark 45–55 even if the probe for that range was cut short by
            // the scroll to 110–120.
            Until(() => marked(45, 55));
        }

        [Fact]
        public void PreviewSkipsCutAwayPartsAndStopsPastTheEnd()
        {
            var editor = new VideoEditorBusinessLogic("movie.mp4", null);
            var position = TimeSpan.Zero;
            int plays = 0, stops = 0;
            // A stub player: play and stop are counted, pause is null, and the position getter and
            // setter act on the local position.
            editor.SetPlayerCommands(() => plays++, null, () => stops++, () => position, p => position = p);
            var vm = editor.Vm;
            vm.TotalTime = 20;
            vm.AllIntervals = new List<TimeInterval> { new TimeInterval(0, 5), new TimeInterval(5, 9) { IsIncluded = false }, new TimeInterval(9, 20) };
            vm.CurrentPosition = 4;

            vm.PlayCommand.Execute(null);
            Assert.Equal(1, plays);
            Assert.Equal(4, position.TotalSeconds);
            // A position of 5.5 falls in the excluded 5–9, so the editor is expected to move it to
            // 9 on its own; Until polls for that.
            position = TimeSpan.FromSeconds(5.5); // the player reached the cut
            Until(() => position.TotalSeconds == 9);
            Assert.Equal(VideoEditorVm.PlaybackStates.Playing, vm.PlaybackState);
            // At 21 s the position is past TotalTime of 20, so playback is expected to stop once.
            position = TimeSpan.FromSeconds(21);
            Until(() => stops == 1);
            Assert.Equal(VideoEditorVm.PlaybackStates.Stopped, vm.PlaybackState);
        }

        /// <summary>
        /// Polls every 20 ms until the condition holds or 5 s have passed, then evaluates the
        /// condition once more, so a wait that timed out fails the test.
        /// </summary>
        static void Until(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 5000)
                System.Threading.Thread.Sleep(20);
            Assert.True(condition());
        }
    }
}
