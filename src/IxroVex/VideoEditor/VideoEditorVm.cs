/*
 * View model for a video-editing timeline. It holds the clip's duration, the visible window
 * (CurrentInterval), the edit intervals, the video intervals and the key-frame times, and derives
 * from them what the timeline draws: grid lines, position markers, per-frame and key-frame ticks,
 * and thumbnail slots. Setting TotalTime resets the window and the intervals to the whole clip.
 * Changes to the window, the intervals or the pixel sizes raise notifications for dependent
 * properties and schedule a deferred recomputation of ThumbnailPositions. Zoom and Offset move the
 * window and keep it inside 0..TotalTime. The cropper created in the constructor supplies the
 * thumbnail aspect ratio and the crop state used by CanApply and ReencodeWholeVideo.
 */
using GalaSoft.MvvmLight;
using ManagedInterfaces;
using BelsaTra.RSControls.Chart;
using BelsaTra.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using IxroVex.VideoEditor.Internal;
using log4net;

namespace IxroVex.VideoEditor {
    public class VideoEditorVm : BindableObject {

        /// <summary>
        /// Exposes the business-logic logger here so the nested AudioItem can report length
        /// mismatches.
        /// </summary>
        public static ILog Logger => VideoEditorBusinessLogic.Logger;

        public enum PlaybackStates {
            Playing,
            Paused,
            Stopped,
        }

        public enum MarkerType {
            Interval,
            Ad,
            Other,
        }

        public class AudioData : BindableObject {
            private ZoomLevel zoomLevel;

            public ZoomLevel ZoomLevel {
                get { return zoomLevel; }
                // IsVisible is derived from zoomLevel, so it is notified together with ZoomLevel.
                set { SetAndNotify(ref zoomLevel, value, "ZoomLevel", "IsVisible"); }
            }

            private List<AudioItem> audioItems = new List<AudioItem>();

            public List<AudioItem> AudioItems {
                get { return audioItems; }
                set { SetAndNotify(ref audioItems, value); }
            }
            
            /// <summary>
            /// CurrentInterval's setter rebuilds the zoom level from the visible start and end, so
            /// the audio is shown or hidden as the user zooms.
            /// </summary>
            public bool IsVisible {
                get { return zoomLevel.Width < 900; }
            }
        }

        public class AudioItem : BindableObject {
            private bool isLoading;
            /// <summary>
            /// Starts as an empty array so Length can be read before any samples are loaded.
            /// </summary>
            private short[] values = new short[0];

            public AudioItem(TimeInterval timeInterval, double sampleTime) {
                TimeInterval = timeInterval;
                SampleTime = sampleTime;
            }

            public TimeInterval TimeInterval { get; }

            public double SampleTime { get; }

            public double TimeOffset => TimeInterval.Start;

            public double TimeLength => TimeInterval.Length;

            public short[] Values {
                get { return values; }
                set {
                    // The new array is stored even when its length is wrong; a mismatch is only
                    // logged. The expected count is TimeLength / SampleTime rounded, e.g. 2 s at
                    // 0.001 s per sample gives 2000. The check runs only when the value actually
                    // changed.
                    if (SetAndNotify(ref values, value) && values.Length != Math.Round(TimeLength / SampleTime)) {
                        Logger.Error($"Mismatch values length: {value.Length}, expected {Math.Round(TimeLength / SampleTime)}");
                    }
                }
            }

            public bool IsLoading {
                get { return isLoading; }
                set { SetAndNotify(ref isLoading, value); }
            }

            /// <summary>
            /// Copies the interval and the sample array, and writes the field directly, so the copy
            /// skips the length check and raises no notification. IsLoading is not copied and stays
            /// false.
            /// </summary>
            public AudioItem Clone => new AudioItem(TimeInterval.Clone, SampleTime) {values = values.ToArray() };
        }

        public AudioData Audio { get; private set; } = new AudioData();

        /// <summary>
        /// Starts at -1; SnapToFrame passes -1 through unchanged, along with 0 and the total time.
        /// </summary>
        double tempPosition = -1;

        private string filePath;

        private bool isLoading;

        private double totalTime;

        private double currentPosition;

        private TimeInterval currentInterval = new TimeInterval();

        private List<TimeInterval> allIntervals = new List<TimeInterval>();

        private List<TimeInterval> videoIntervals = new List<TimeInterval>();

        private PlaybackStates playbackState = PlaybackStates.Stopped;

        /// <summary>
        /// Stays null until key frames are assigned; KeyFrameIntervals checks for this.
        /// </summary>
        private List<double> allKeyFramePositions;

        private double totalWidthInPixels;

        private double thumbnailHeightInPixels;

        private double toolTipThumbnailPosition;

        private double mainThumbnailPosition;

        private MouseModes mouseMode;

        private double zoomValue;

        /// <summary>
        /// Guards against re-entry: Zoom assigns ZoomValue, whose setter would otherwise call Zoom
        /// again.
        /// </summary>
        private bool zooming;
        private bool reencodeWholeVideo;
        private readonly VideoCropperVm cropper;

        public VideoEditorVm() {
            // The cropper receives this instance, and ThumbnailWidthInPixels, CanApply and
            // ReencodeWholeVideo read from it.
            cropper = new VideoCropperVm(this);
        }

        public string FilePath {
            get { return filePath; }
            set { SetAndNotify(ref filePath, value);
            }
        }
        
        public bool IsLoading {
            get { return isLoading; }
            set { SetAndNotify(ref isLoading, value); }
        }

        public double TotalTime {
            get { return totalTime; }
            set {
                // A new duration resets the visible window to the whole clip and replaces the
                // intervals with one interval that spans it.
                if (SetAndNotify(ref totalTime, value, "TotalTime", "TotalInterval")) {
                    CurrentInterval = new TimeInterval(0, value);
                    AllIntervals = new List<TimeInterval>{new TimeInterval(0, value)};
                }
            }
        }

        public double Framerate { get; set; }

        public int MainVideoStreamIndex { get; set; }

        /// <summary>
        /// Returns 0 while the framerate is unset, which avoids dividing by zero.
        /// </summary>
        public double FrameLength => Framerate == 0 ? 0 : 1 / Framerate;

        public double CurrentPosition {
            get { return currentPosition; }
            set {
                if (SetAndNotify(ref currentPosition, value)) {
                    Console.WriteLine($"New CurrentPosition: {value}");
                }
            }
        }
        
        public double TempPosition {
            get { return tempPosition; }
            set { SetAndNotify(ref tempPosition, value); }
        }

        public IEnumerable<double> Separators {
            get {
                // Collects 0, the total and every interval start and end, then sorts them and
                // drops duplicates. For example, a total of 10 with intervals [0,4] and [4,10]
                // gives 0, 4, 10.
                var values = new List<double> {0, totalTime};
                values.AddRange(allIntervals.Select(i => i.Start));
                values.AddRange(allIntervals.Select(i => i.End));
                values.Sort();
                return values.Distinct().ToList();
            }
        }

        /// <summary>
        /// Video intervals are written second, so where a time is both an interval bound and a
        /// video bound, its marker is Other.
        /// </summary>
        public Dictionary<double, MarkerType> PositionMarkers {
            get {
                var result = new Dictionary<double, MarkerType>();
                foreach (var interval in allIntervals) {
                    result[interval.Start] = MarkerType.Interval;
                    result[interval.End] = MarkerType.Interval;
                }
                foreach (var interval in videoIntervals) {
                    result[interval.Start] = MarkerType.Other;
                    result[interval.End] = MarkerType.Other;
                }
                return result;
            }
        }

        public List<double> AllKeyFramePositions {
            get { return allKeyFramePositions; }
            internal set { SetAndNotify(ref allKeyFramePositions, value, "AllKeyFramePositions", "KeyFrameIntervals"); }
        }

        public IEnumerable<double> GridLines {
            get {
                var factor = 1;
                if (currentInterval.Length > 90 * 60) {
                    factor = 60 * 60;
                } else if (currentInterval.Length > 90) {
                    factor = 60;
                }
                var list = GridLineHelper.GetGridLines(currentInterval.Start / factor, currentInterval.End / factor, 6).Select(v => v * factor).ToList();
                
                // With fewer than two lines there is no spacing to measure, so the edges are not
                // added.
                if (list.Count < 2) {
                    return list;
                }

                var diff = list[1] - list[0];
                if (list.First() - currentInterval.Start < 0.3 * diff) {
                    list.RemoveAt(0);
                }
                if (currentInterval.End - list.Last() < 0.3 * diff) {
                    list.RemoveAt(list.Count - 1);
                }
                
                list.Insert(0, currentInterval.Start);
                list.Add(currentInterval.End);

                return list;
            }
        }

        public TimeInterval CurrentInterval {
            get { return currentInterval; }
            set {
                // A changed window resets the audio zoom to the full short sample range, notifies
                // everything derived from the window, and reschedules the thumbnails.
                var changed = SetAndNotify(ref currentInterval, value);
                if (changed) {
                    Audio.ZoomLevel = new ZoomLevel(value.Start, value.End, short.MinValue, short.MaxValue);
                    Notify("GridLines");
                    Notify("ShortRangeInterval");
                    Notify("IsShortRangeVisible");
                    Notify("ThumbnailIntervals");
                    Notify("FrameIntervals");
                    Notify("KeyFrameIntervals");
                    NotifyPixelRelatedProperties();
                    
                    Console.WriteLine($"New CurrentInterval: {currentInterval}");
                }
            }
        }

        public TimeInterval TotalInterval => new TimeInterval(0, totalTime);

        public TimeInterval ShortRangeInterval {
            get {
                // Builds a window ten times the current length, centred on the current middle,
                // then shifts it back inside 0..total and clips it if it is longer. With a total
                // of 100 and a current window of 2..4, it starts as -7..13 and is shifted to
                // 0..20.
                var result = new TimeInterval(currentInterval.Middle - currentInterval.Length * 5, currentInterval.Middle + currentInterval.Length * 5);
                if (result.Start < 0) {
                    result.Offset(-result.Start);
                    result.End = Math.Min(result.End, totalTime);
                }
                if (result.End > totalTime) {
                    result.Offset(totalTime - result.End);
                    result.Start = Math.Max(0, result.Start);
                }
                return result;
            }
        }

        public bool IsShortRangeVisible {
            // Shown only when the clip is more than 20 times longer than the window; checking
            // Length > 0 first avoids dividing by zero.
            get { return currentInterval.Length > 0 && totalTime / currentInterval.Length > 20; }
        }
        
        public List<TimeInterval> AllIntervals {
            get { return allIntervals; }
            set {
                // Editing the list in place does not go through this setter, so the derived
                // properties refresh only when a list is assigned.
                var changed = SetAndNotify(ref allIntervals, value);
                if (changed) {
                    Notify("Separators");
                    Notify("FrameIntervals");
                    Notify("KeyFrameIntervals");
                    Notify("PositionMarkers");
                    Notify("ThumbnailIntervals");
                    Notify("CanApply");
                    RefreshThumbnailPositions();
                }
            }
        }

        public List<TimeInterval> FrameIntervals {
            get {
                var list = new List<TimeInterval>();
                var framerate = Framerate;
                // Frame ticks appear only when a frame is at least 20 px wide. t starts at the
                // frame boundary at or before the window start: with 25 fps and a start of 1.03,
                // floor(25.75)/25 gives 1.0, and that tick spans 1.004..1.036 (10% to 90% of the
                // frame). A frame gets a tick only when some interval satisfies
                // ContainsExclusively(t), and the tick copies that interval's IsIncluded.
                if (framerate == 0 || PixelsPerFrame < 20) {
                    return list;
                }
                var t = Math.Floor(currentInterval.Start * framerate) / framerate;
                while (t < currentInterval.End) {
                    var interval = allIntervals.FirstOrDefault(i => i.ContainsExclusively(t));
                    if (interval != null) {
                        list.Add(new TimeInterval(t + 0.1 / framerate, t + 0.9 / framerate) { IsIncluded = interval.IsIncluded });
                    }
                    t += 1 / framerate;
                }
                return list;
            }
        }

        public List<TimeInterval> KeyFrameIntervals {
            get {
                var list = new List<TimeInterval>();
                var frameLength = FrameLength;
                // The threshold here is 5 px per frame. Every key frame is listed, not only the
                // visible ones. A tick is marked included when any included interval contains its
                // position.
                if (frameLength == 0 || PixelsPerFrame < 5) {
                    return list;
                }
                if (allKeyFramePositions != null) {
                    foreach (var pos in allKeyFramePositions) {
                        list.Add(new TimeInterval(pos + 0.1 * frameLength, pos + 0.9 * frameLength) { IsIncluded = allIntervals.Any(i => i.IsIncluded && i.ContainsExclusively(pos)) });
                    }
                }
                return list;
            }
        }
        
        public List<TimeInterval> VideoIntervals {
            get { return videoIntervals; }
            set {
                var changed = SetAndNotify(ref videoIntervals, value);
                if (changed) {
                    Notify("PositionMarkers");
                    Notify("ThumbnailIntervals");
                    RefreshThumbnailPositions();
                }
            }
        }

        public List<TimeInterval> ThumbnailIntervals {
            get {
                var separators = Separators.ToList();
                foreach (var videoInterval in videoIntervals) {
                    // Separators that fall inside a video interval are removed and replaced by its
                    // bounds, so each video interval becomes a single segment. For separators 0,
                    // 5, 10 and a video interval 3..7, this gives [0,3], [3,7], [7,10].
                    separators.RemoveAll(videoInterval.Contains);
                    separators.Add(videoInterval.Start);
                    separators.Add(videoInterval.End);
                }
                separators.Sort();
                
                var list = new List<TimeInterval>();
                for (var i = 1; i < separators.Count; i++) {
                    list.Add(new TimeInterval(separators[i - 1], separators[i]));
                }
                return list;
            }
        }

        private void RefreshThumbnailPositions() {
            // The recomputation is deferred through DelayHelper instead of running inside the
            // setter that triggered it.
            DelayHelper.Delay(20, OnRefreshThumbnailPositions);
        }

        private void OnRefreshThumbnailPositions() {
            // Merges the sorted new positions into the existing collection in place, so unchanged
            // entries stay and the view sees only inserts and removals. For current [0,2,4] and
            // new [2,3]: 0 is removed, 2 is kept, 3 is inserted before 4, and the surplus 4 is
            // trimmed at the end. This relies on the collection staying sorted, which holds as
            // long as this method is its only writer.
            var newPositions = ComputeThumbnailPositions();
            newPositions.Sort();
            var currentPositions = ThumbnailPositions;
            for (var i = 0; i < newPositions.Count; i++) {
                var pos = newPositions[i];
                while (i < currentPositions.Count && currentPositions[i] < pos) {
                    currentPositions.RemoveAt(i);
                }
                if (i >= currentPositions.Count) {
                    currentPositions.Add(pos);
                } else if (currentPositions[i] != pos) {
                    currentPositions.Insert(i, pos);
                }
            }
            while (currentPositions.Count > newPositions.Count) {
                currentPositions.RemoveAt(currentPositions.Count - 1);
            }
        }

        private List<double> ComputeThumbnailPositions() {
            var list = new List<double>();
            var thumbnailWidth = ThumbnailWidth;
            // The negated test also returns an empty list when the width is NaN.
            if (!(thumbnailWidth > 0)) {
                return list;
            }
            // For each segment that overlaps the window, the method steps by one thumbnail width
            // from the segment start and keeps the slots whose thumbnail reaches into the window.
            // With the segment 0..10, a width of 3 and the window 4..8, the slot at 0 ends before
            // 4 and is skipped, 3 and 6 are kept, and 9 stops the loop.
            foreach (var interval in ThumbnailIntervals) {
                if (interval.End < currentInterval.Start || interval.Start > CurrentInterval.End) {
                    continue;
                }
                var t = interval.Start;
                while (t < interval.End) {
                    if (t > currentInterval.End) {
                        break;
                    }
                    if (t + thumbnailWidth >= currentInterval.Start) {
                        list.Add(t);
                    }
                    t += thumbnailWidth;
                }
            }
            return list;
        }

        public ObservableCollection<double> ThumbnailPositions { get; } = new ObservableCollection<double>();
        
        public double TotalWidthInPixels {
            get { return totalWidthInPixels; }
            set {
                var changed = SetAndNotify(ref totalWidthInPixels, value);
                if (changed) {
                    NotifyPixelRelatedProperties();
                    // MinIntervalLength depends on the width, so the current zoom value is applied
                    // again, anchored at the window start.
                    Zoom(currentInterval.Start, zoomValue);
                }
            }
        }

        public double ThumbnailHeightInPixels {
            get { return thumbnailHeightInPixels; }
            set {
                var changed = SetAndNotify(ref thumbnailHeightInPixels, value);
                if (changed) {
                    NotifyPixelRelatedProperties();
                }
            }
        }

        /// <summary>
        /// The width of one thumbnail in pixels is its height scaled by the cropper's aspect ratio.
        /// </summary>
        public double ThumbnailWidthInPixels => thumbnailHeightInPixels * cropper.ThumbnailAspectRatio;

        /// <summary>
        /// Converts that pixel width into seconds at the current zoom.
        /// </summary>
        public double ThumbnailWidth => ThumbnailWidthInPixels / PixelsPerSecond;

        public double PixelsPerSecond => currentInterval.Length > 0 ? (totalWidthInPixels / currentInterval.Length) : 0;

        public double PixelsPerFrame => PixelsPerSecond / Framerate;

        internal void NotifyPixelRelatedProperties() {
            // Nothing is notified until both the width and the thumbnail height are known.
            if (totalWidthInPixels == 0 || thumbnailHeightInPixels == 0) {
                return;
            }
            Notify("PixelsPerSecond");
            Notify("PixelsPerFrame");
            Notify("ThumbnailWidth");
            Notify("ThumbnailWidthInPixels");
            RefreshThumbnailPositions();
        }        

        public double ToolTipThumbnailPosition {
            get { return toolTipThumbnailPosition; }
            set { SetAndNotify(ref toolTipThumbnailPosition, value); }
        }

        public double MainThumbnailPosition {
            get { return mainThumbnailPosition; }
            set { SetAndNotify(ref mainThumbnailPosition, value); }
        }
        
        public PlaybackStates PlaybackState {
            get { return playbackState; }
            set { SetAndNotify(ref playbackState, value, "PlaybackState", "IsPlaying"); }
        }

        public bool IsPlaying => playbackState == PlaybackStates.Playing;

        public ICommand PlayCommand { get; set; }

        public ICommand PauseCommand { get; set; }

        public ICommand StopCommand { get; set; }
        
        public MouseModes MouseMode {
            get { return mouseMode; }
            set { SetAndNotify(ref mouseMode, value); }
        }

        /// <summary>
        /// Sets the smallest window so that each frame is one thumbnail wide: 1000 px across with
        /// 100 px thumbnails at 25 fps gives 10 frames, which is 0.4 s.
        /// </summary>
        public double MinIntervalLength => totalWidthInPixels / ThumbnailWidthInPixels / Framerate;

        public double ZoomValue {
            get { return zoomValue; }
            set {
                // Values within 0.01 of either end snap to exactly 0 or 1, so Zoom's
                // exact-equality branches are reached. Zooming keeps the play position in place
                // when it is visible, and otherwise anchors at the window start.
                if (value < 0.01) {
                    value = 0;
                } else if (value > 0.99) {
                    value = 1;
                }
                var changed = SetAndNotify(ref zoomValue, value);
                if (changed) {
                    var zoomCenter = currentInterval.Contains(currentPosition) ? currentPosition : currentInterval.Start;
                    Zoom(zoomCenter, value);
                }
            }
        }

        public void Zoom(double position, double zoomLevel) {
            if (zooming || totalTime == 0) {
                return;
            }
            zooming = true;
            double finalIntervalLength;
            // Zoom values 0 and 1 map to the whole clip and to MinIntervalLength. Between them the
            // length is interpolated on a log2 scale, so equal slider steps scale the window by
            // equal factors. With a total of 1024 s and a minimum of 1 s, a zoom of 0.5 gives 2^5
            // = 32 s.
            if (zoomLevel == 0) {
                finalIntervalLength = totalTime;
            } else if (zoomLevel == 1) {
                finalIntervalLength = MinIntervalLength;
            } else {
                var logTotal = Math.Log(totalTime, 2);
                var logMinLength = Math.Log(MinIntervalLength, 2);
                finalIntervalLength = Math.Pow(2, logTotal - zoomLevel * (logTotal - logMinLength));
            }
            OnZoom(position, finalIntervalLength);
            // Keeps ZoomValue in step when Zoom is called directly; the zooming flag stops its
            // setter from zooming again.
            ZoomValue = zoomLevel;
            zooming = false;
        }

        private void OnZoom(double position, double finalIntervalLength) {
            if (finalIntervalLength < MinIntervalLength) {
                finalIntervalLength = MinIntervalLength;
            }
            if (finalIntervalLength > totalTime) {
                finalIntervalLength = totalTime;
            }
            // Scales the distances from the anchor so the anchor keeps its relative place on
            // screen. For the window 0..10, anchor 5 and a new length of 4, this gives 3..7. The
            // length is clamped to the total first, so a single shift then fits the window into
            // 0..total.
            double start = position - (position - currentInterval.Start) * finalIntervalLength / currentInterval.Length;
            double end = position + (currentInterval.End - position) * finalIntervalLength / currentInterval.Length;
            if (start < 0) {
                end -= start;
                start = 0;
            } else if (end > totalTime) {
                start -= (end - totalTime);
                end = totalTime;
            }
            CurrentInterval = new TimeInterval(start, end);
        }

        public void Offset(double delta) {
            if (delta == 0) {
                return;
            }
            // Clamps the move so the window stays inside 0..total. A start that would land within
            // 0.001 of zero snaps to exactly 0: from a start of 2, a delta of -1.9995 becomes -2.
            if (currentInterval.Start + delta < 0.001) {
                delta = -currentInterval.Start;
            }
            if (currentInterval.End + delta > totalTime - 0.001) {
                delta = totalTime - currentInterval.End;
            }
            CurrentInterval = new TimeInterval(currentInterval.Start + delta, currentInterval.End + delta);
        }

        public bool ReencodeWholeVideo {
            // Reads true whenever the cropper can crop, whatever value was stored.
            get { return reencodeWholeVideo || cropper.CanCrop; }
            set { SetAndNotify(ref reencodeWholeVideo, value); }
        }

        /// <summary>
        /// Cutting is possible once any interval is marked excluded; CanApply is notified from the
        /// AllIntervals setter.
        /// </summary>
        public bool CanCut => allIntervals.Any(i => !i.IsIncluded);
        
        public bool CanApply => CanCut || cropper.CanCrop;

        public VideoCropperVm Cropper => cropper;

        public double SnapToFrame(double time) {
            // Rounds to the nearest frame boundary, e.g. 1.03 at 25 fps becomes 26/25 = 1.04. The
            // values 0, the total and -1 are returned unchanged, as is any time while the
            // framerate is unknown.
            if (time != totalTime && time != 0 && time != -1 && Framerate > 0) {
                time = Math.Round(time * Framerate) / Framerate;
            }
            return time;
        }

        /// <summary>
        /// Re-exposes the base Notify to the rest of the assembly so other classes can raise
        /// notifications on this view model.
        /// </summary>
        internal new void Notify(string propertyName) {
            base.Notify(propertyName);
        }
    }
}
