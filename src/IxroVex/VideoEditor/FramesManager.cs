/*
 * Extracts single video frames to bitmap files through ffmpeg, caches their paths by frame-snapped
 * time, and finds key frame positions through ffprobe. GetFrameAsync first looks in the cache
 * through GetExisingFrame, then falls back to GetFrameCore, which awaits the previous extraction
 * task before starting its own, so extractions run one after another. LoadFramesAsync walks an
 * interval in fixed steps through GetFrameAsync. Key frame lookups go to the nested
 * KeyFramesHelper, which loads key frames per interval into KeyFramesItem objects, publishes the
 * merged sorted list to the view model, and probes a 20-second window when a lookup misses the
 * loaded data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using log4net;
using ManagedInterfaces;

namespace IxroVex.VideoEditor
{
	public class FramesManager
	{
		/// <summary>
		/// Maps a snapped frame time in seconds to the bitmap path written for it; an entry is
		/// added only if the file existed after extraction.
		/// </summary>
		private readonly Dictionary<double, string> cachedFrames = new Dictionary<double, string>();
		private readonly VideoEditorBusinessLogic businessLogic;
		private readonly KeyFramesHelper keyFramesHelper;
		/// <summary>
		/// Last ffmpeg extraction started by GetFrameCore; the next call awaits it first so that
		/// extractions do not overlap.
		/// </summary>
		private Task<string> getOneFrameTask;

		public FramesManager(VideoEditorBusinessLogic businessLogic)
		{
			this.businessLogic = businessLogic;
			keyFramesHelper = new KeyFramesHelper(businessLogic);
		}

		public static ILog Logger => VideoEditorBusinessLogic.Logger;
		public VideoEditorVm Vm => businessLogic.Vm;
		/// <summary>
		/// A framerate above zero is taken as the sign that video info has loaded; GetExisingFrame
		/// returns null before that.
		/// </summary>
		public bool IsInitialized => Vm.Framerate > 0;
		public string InputFile => Vm.FilePath;
		
		/// <summary>
		/// Requests frames at Start, Start+step and so on while below End, one at a time; e.g. 10
		/// to 11 with step 0.25 requests 10, 10.25, 10.5 and 10.75. Errors, including cancellation,
		/// are logged and swallowed, so the caller never sees them.
		/// </summary>
		public async Task LoadFramesAsync(TimeInterval timeInterval, double distanceBetweenFrames,
			double tolerance = 0, CancellationToken cancellationToken = default(CancellationToken))
		{
			// A zero-length interval or a zero step returns at once; a zero step would otherwise
			// never advance time.
			if (timeInterval.Length == 0 || distanceBetweenFrames == 0)
				return;
			try
			{
				Logger.Info($"Loading frames for interval {timeInterval} with a step of {distanceBetweenFrames} s");
				Stopwatch sw = Stopwatch.StartNew();
				double time = timeInterval.Start;
				while (time < timeInterval.End)
				{
					await GetFrameAsync(time, tolerance, cancellationToken);
					time += distanceBetweenFrames;
				}
				// GetFrameCore catches cancellation itself and returns null, so the loop can run
				// to the end; this check turns a cancelled run into the logged error instead of
				// the timing message.
				cancellationToken.ThrowIfCancellationRequested();
				Logger.Info($"Loading frames took {sw.Elapsed.TotalSeconds:0.000} s");
			}
			catch (Exception ex)
			{
				Logger.Error("Loading frames error", ex);
			}
		}

		public string GetExisingFrame(double time, double tolerance = 0)
		{
			// Snapping first makes the lookup key match the keys stored by GetFrameAsync.
			time = Vm.SnapToFrame(time);
			if (!IsInitialized || double.IsNaN(time))
				return null;
			// Keys are sorted into an array on each call so that a binary search finds either the
			// exact key or the insertion point.
			double[] allTimes = new SortedSet<double>(cachedFrames.Keys).ToArray();
			int ind = Array.BinarySearch(allTimes, time);
			if (ind >= 0)
				return cachedFrames[allTimes[ind]];
			// The complement gives the index of the first key above time, whose neighbours are the
			// nearest later and earlier cached frames. E.g. keys [1.0, 2.0], time 1.9, tolerance
			// 0.2: ind is 1, 2.0-1.9 = 0.1 ≤ 0.2, so the frame at 2.0 is returned. A later key
			// matches at exactly the tolerance, an earlier key only when strictly closer.
			ind = ~ind;
			if (ind < allTimes.Length && allTimes[ind] - time <= tolerance)
				return cachedFrames[allTimes[ind]];
			if (ind > 0 && time - allTimes[ind - 1] < tolerance)
				return cachedFrames[allTimes[ind - 1]];
			return null;
		}

		public async Task<string> GetFrameAsync(double time, double tolerance = 0,
			CancellationToken cancellationToken = default(CancellationToken))
		{
			string outputFile;
			time = Vm.SnapToFrame(time);
			outputFile = GetExisingFrame(time, tolerance);
			if (outputFile != null)
				return outputFile;
			// On a miss ffmpeg runs; a failed or cancelled extraction returns null, which
			// File.Exists rejects, so nothing is cached and the next request tries again.
			outputFile = await GetFrameCore(time, cancellationToken);
			if (File.Exists(outputFile))
				cachedFrames[time] = outputFile;
			return outputFile;
		}

		private async Task<string> GetFrameCore(double time, CancellationToken cancellationToken)
		{
			TimeSpan span = TimeSpan.FromSeconds(time);
			string outputPath = Path.Combine(businessLogic.CurrentSessionFolder,
				$"frame_{span.Hours:00}{span.Minutes:00}{span.Seconds}_{span.Milliseconds:000}.bmp");
			Logger.Info($"Getting frame at sec {time:0.####} to file '{outputPath}'");
			// -ss placed before -i seeks in the input, -vframes 1 writes a single frame, and -f
			// image2 writes it as an image file.
			string args = "-ss " + FFMpegHelper.ToString(time)
							  + " -i \"" + Vm.FilePath + "\" -vframes 1 -f image2 \"" + outputPath + "\"";
			try
			{
				if (getOneFrameTask != null)
				{
					// The earlier task's failure is ignored here, since that task's own caller
					// already handles it.
					try { await getOneFrameTask; } catch (Exception) { }
				}
				cancellationToken.ThrowIfCancellationRequested();
				// The new task is stored before it is awaited, so any later call waits for this
				// one.
				var ret = await (getOneFrameTask = FFMpegHelper.RunFFMpegAsync(args, cancellationToken));
				if (!string.IsNullOrEmpty(ret))
					Logger.Info("FFMpeg result: " + ret);
				// The path is returned without checking that the file exists; GetFrameAsync does
				// that check before caching.
				return outputPath;
			}
			catch (OperationCanceledException)
			{
				Logger.Info($"Operation Canceled: Cannot get thumbnail at sec {time:0.####}");
			}
			catch (Exception ex)
			{
				Logger.Error($"Cannot get thumbnail at sec {time:0.####}", ex);
			}

			return null;
		}

		public Task<double> GetNextKeyFrame(double time)
		{
			return keyFramesHelper.GetNextKeyFrame(time);
		}

		public Task<double> GetPrevKeyFrame(double time)
		{
			return keyFramesHelper.GetPrevKeyFrame(time);
		}

		/// <summary>
		/// Holds frame-snapped key frame times found in one interval; the merging constructor spans
		/// from the first item's start to the second item's end and unites both sets.
		/// </summary>
		private class KeyFramesItem : BindableObject
		{
			private bool isLoading;
			public HashSet<double> KeyFramePositions { get; } = new HashSet<double>();

			public KeyFramesItem(TimeInterval timeInterval)
			{
				TimeInterval = timeInterval;
			}

			public KeyFramesItem(KeyFramesItem item1, KeyFramesItem item2)
			{
				TimeInterval = new TimeInterval(item1.TimeInterval.Start, item2.TimeInterval.End);
				KeyFramePositions.UnionWith(item1.KeyFramePositions);
				KeyFramePositions.UnionWith(item2.KeyFramePositions);
			}

			public TimeInterval TimeInterval { get; }

			public bool IsLoading
			{
				get => isLoading;
				set => SetAndNotify(ref isLoading, value);
			}
		}

		private class KeyFramesHelper : TimeIntervalHelper<KeyFramesItem>
		{
			public KeyFramesHelper(VideoEditorBusinessLogic businessLogic) : base(businessLogic)
			{
			}

			protected override bool Pass(TimeInterval timeInterval)
			{
				return timeInterval.Length < 120;
			}

			protected override KeyFramesItem CreateNewItem(TimeInterval timeInterval)
			{
				return new KeyFramesItem(timeInterval);
			}

			protected override KeyFramesItem MergeItems(KeyFramesItem item1, KeyFramesItem item2)
			{
				return new KeyFramesItem(item1, item2);
			}

			/// <summary>
			/// Has ffprobe read only the interval, decode only key frames (-skip_frame nokey) of
			/// the main video stream, and print one pts_time per line without key names; the times
			/// are then parsed and snapped to frames.
			/// </summary>
			protected override async Task RunAsync(TimeInterval timeInterval, KeyFramesItem item, CancellationToken cancellationToken)
			{
				Logger.Info($"Extracting the key frames for interval {timeInterval}");
				item.IsLoading = true;
				Stopwatch sw = Stopwatch.StartNew();
				string str = await FFMpegHelper.RunFFProbeAsync($"-loglevel error " +
					$"-read_intervals {FFMpegHelper.GetTimeSpan(timeInterval.Start)}%{FFMpegHelper.GetTimeSpan(timeInterval.End)} " +
					$"-skip_frame nokey -select_streams v:{businessLogic.Vm.MainVideoStreamIndex} " +
					$"-show_entries frame=pts_time -of default=nw=1:nk=1 \"{businessLogic.Vm.FilePath}\"", cancellationToken);
				Logger.Info($"Keyframes extracted in {sw.Elapsed.TotalSeconds:0.00} s");
				// parse str
				var k = str.Split("\n\r".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Select(s =>
					double.Parse(s, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
				double[] kSnapped = new double[k.Length];
				int misalignedCount = 0;
				double maxMisalignment = 0;
				for (int i = 0; i < k.Length; i++)
				{
					// Snapping puts key frames on the same grid as other frame times; a shift
					// above Eps is counted and the largest one is logged, e.g. a shift of 0.0125 s
					// is reported as 12 ms.
					double tAdjusted = businessLogic.Vm.SnapToFrame(k[i]);
					var diff = Math.Abs(tAdjusted - k[i]);
					if (diff > TimeInterval.Eps)
					{
						misalignedCount++;
						maxMisalignment = Math.Max(maxMisalignment, diff);
					}
					kSnapped[i] = tAdjusted;
				}

				if (misalignedCount > 0)
				{
					Logger.Info($"Warning: {misalignedCount} key frames were not aligned with real frames. Max distance: {(int)(maxMisalignment * 1000)} ms");
				}

				item.KeyFramePositions.UnionWith(kSnapped);
				item.IsLoading = false;
			}

			/// <summary>
			/// Rebuilds the view model's flat list: every item's positions united, duplicates
			/// removed, in ascending order.
			/// </summary>
			protected override void OnItemsChanged()
			{
				businessLogic.Vm.AllKeyFramePositions = Items.SelectMany(i => i.KeyFramePositions).Distinct().OrderBy(t => t).ToList();
			}

			public async Task<double> GetNextKeyFrame(double time)
			{
				try
				{
					// Uses the first loaded item whose interval contains time and takes its
					// smallest key frame at or after time.
					var nextKeyFrameInterval = Items.FirstOrDefault(i => i.TimeInterval.Contains(time));
					var keyFrameExisting = nextKeyFrameInterval?.KeyFramePositions.OrderBy(t => t).Where(t => t >= time).Take(1).ToList();
					if (keyFrameExisting?.Count == 1)
						return keyFrameExisting[0];
					// On a miss, probes [time, min(time+20, TotalTime)] into a separate item that
					// is not added to Items, so this result is not kept.
					Logger.Info($"GetNextKeyFrame({time}): no key frame was found in existing lists -> try to find a key frame in next 20 seconds");
					var newTimeInterval = new TimeInterval(time, Math.Min(time + 20, businessLogic.Vm.TotalTime));
					var newItem = new KeyFramesItem(newTimeInterval);
					await RunAsync(newTimeInterval, newItem, CancellationToken.None);
					var keyFramesNew = newItem.KeyFramePositions.OrderBy(t => t).Where(t => t >= time).Take(1).ToList();
					if (keyFramesNew.Count == 1)
						return keyFramesNew[0];
					Logger.Error($"GetNextKeyFrame({time}): Cannot detect the next key frame");
					// -1 signals not found or failure; callers must check for it.
					return -1;
				}
				catch (Exception ex)
				{
					Logger.Error(ex.Message, ex);
				}

				return -1;
			}
			public async Task<double> GetPrevKeyFrame(double time)
			{
				try
				{
					// At the very end of the video, the end time itself is returned.
					if (time == businessLogic.Vm.TotalTime)
						return time;
					var prevKeyFrameInterval = Items.FirstOrDefault(i => i.TimeInterval.Contains(time));
					var keyFrameExisting = prevKeyFrameInterval?.KeyFramePositions
						.OrderByDescending(t => t).Where(t => t <= time).Take(1).ToList();
					if (keyFrameExisting?.Count == 1)
						return keyFrameExisting[0];
					Logger.Info($"GetPrevKeyFrame({time}): no key frame was found in existing lists -> try to find a key frame in previous 20 seconds");
					// Probes [max(0, time-20), time] and takes the largest key frame at or before
					// time.
					var newTimeInterval = new TimeInterval(Math.Max(0, time - 20), time);
					var newItem = new KeyFramesItem(newTimeInterval);
					await RunAsync(newTimeInterval, newItem, CancellationToken.None);
					var keyFramesNew = newItem.KeyFramePositions.OrderByDescending(t => t).Where(t => t <= time).Take(1).ToList();
					if (keyFramesNew.Count == 1)
						return keyFramesNew[0];
					Logger.Error($"GetPrevKeyFrame({time}): Cannot detect the next key frame");
					return -1;
				}
				catch (Exception ex)
				{
					Logger.Error(ex.Message, ex);
				}

				return -1;
			}
		}
	}
}
