/*
 * Turns timeline mouse events into editing actions on the video editor's view model.
 * MouseModeHandler snaps times to frames unless a subclass turns that off, tracks the press time
 * and the last time, and calls the OnMouse hooks that subclasses override; New picks the subclass
 * for a MouseModes value. MoveHandler scrolls the view, MoveIntervalHandler drags the boundary
 * between two adjacent intervals, and NewIntervalHandler sweeps out a new interval that Cancel can
 * revert. NextMode names the mode to use after a gesture, which is ChangePosition unless
 * overridden.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace IxroVex.VideoEditor.Internal
{
	abstract class MouseModeHandler
	{
		protected bool isMouseDown;
		/// <summary>
		/// -1 means unset. initialTime is set only by the first MouseDown and is never reset here,
		/// so every drag is measured from a handler's first press.
		/// </summary>
		protected double initialTime = -1;
		protected double currentTime = -1;

		public MouseModeHandler(VideoEditorBusinessLogic businessLogic) {
			this.BusinessLogic = businessLogic;
		}

		public VideoEditorBusinessLogic BusinessLogic { get; }
		public VideoEditorVm Vm {
			get {
				return BusinessLogic.Vm;
			}
		}

		public virtual bool SnapToFrame {
			get {
				return true;
			}
		}
		public virtual MouseModes NextMode {
			get {
				return MouseModes.ChangePosition;
			}
		}

		public void MouseDown(double time) {
			isMouseDown = true;
			if(SnapToFrame) {
				time = Vm.SnapToFrame(time);
			}
			if(initialTime == -1) {
				initialTime = time;
			}
			currentTime = time;
			Console.WriteLine($"{GetType().Name} - Down: {time}");
			OnMouseDown(time);
		}
		protected virtual void OnMouseDown(double time) {
		}

		public void MouseUp(double time) {
			isMouseDown = false;
			if(SnapToFrame) {
				time = Vm.SnapToFrame(time);
			}
			OnMouseUp(time);
			// Reset after the hook, so OnMouseUp still sees the last move time.
			currentTime = -1;
		}
		protected virtual void OnMouseUp(double time) {
		}

		public void MouseMove(double time) {
			if(SnapToFrame) {
				time = Vm.SnapToFrame(time);
			}
			// Before any press, currentTime and initialTime are still -1, and both deltas are
			// measured from -1.
			double moveDelta = time - currentTime;
			currentTime = time;
			Console.WriteLine($"{GetType().Name} - Move: {time}");
			OnMouseMove(time);
			OnMouseMoveDelta(moveDelta, time - initialTime);
		}
		protected virtual void OnMouseMove(double time) {
		}
		protected virtual void OnMouseMoveDelta(double delta, double totalDelta) {
		}

		protected bool IsMovementDetected(double time) {
			// Movement counts only beyond 5 pixels from the press; at 50 px/s a 0.1 s drag is
			// exactly 5 px and does not count.
			return Math.Abs(GetDeltaInPixels(time)) > 5;
		}
		protected double GetDeltaInPixels(double time) {
			return (time - initialTime) * Vm.PixelsPerSecond;
		}


		public static MouseModeHandler New(VideoEditorBusinessLogic businessLogic, MouseModes mouseMode) {
			switch(mouseMode) {
			case MouseModes.ChangePosition:
				return new ChangePositionHandler(businessLogic);
			case MouseModes.Move:
				return new MoveHandler(businessLogic);
			case MouseModes.MoveInterval:
				return new MoveIntervalHandler(businessLogic);
			case MouseModes.NewInterval:
				return new NewIntervalHandler(businessLogic);
			}
			// Any other mode yields null.
			return null;
		}
	}

	class MoveHandler : MouseModeHandler
	{
		public MoveHandler(VideoEditorBusinessLogic businessLogic) : base(businessLogic) {
		}

		public override bool SnapToFrame {
			get {
				return false;
			}
		}

		protected override void OnMouseMoveDelta(double delta, double totalDelta) {
			// Passes the negated total drag since the press; for example, a drag 2 s to the right
			// calls Offset(-2).
			Vm.Offset(-totalDelta);
		}
	}

	class MoveIntervalHandler : MouseModeHandler
	{
		/// <summary>
		/// Index of the interval that ends at the pressed boundary, and of the one that starts
		/// there; -1 disables dragging.
		/// </summary>
		int firstIndex, secondIndex;
		List<TimeInterval> initialIntervals = new List<TimeInterval>();

		public MoveIntervalHandler(VideoEditorBusinessLogic businessLogic) : base(businessLogic) {
		}

		protected override void OnMouseDown(double time) {
			Vm.TempPosition = -1;
			initialIntervals = Vm.AllIntervals.ToList();
			firstIndex = initialIntervals.FindIndex(i => Math.Abs(i.End - time) < TimeInterval.Eps);
			secondIndex = initialIntervals.FindIndex(i => Math.Abs(i.Start - time) < TimeInterval.Eps);
			if(firstIndex == -1 && secondIndex == -1) {
				return;
			}
			// A boundary at either end of the list has only one neighbour, so an interval with the
			// opposite IsIncluded is added on the missing side, and the indices are kept pointing
			// at the right items.
			if(firstIndex == -1) {
				firstIndex = 0;
				initialIntervals.Insert(0, new TimeInterval(0, time) { IsIncluded = !initialIntervals[secondIndex].IsIncluded });
				secondIndex++;
			} else if(secondIndex == -1) {
				secondIndex = initialIntervals.Count;
				initialIntervals.Add(new TimeInterval(time, Vm.TotalTime) { IsIncluded = !initialIntervals[firstIndex].IsIncluded });
			}
		}

		protected override void OnMouseMove(double time) {
			if(firstIndex == -1 || secondIndex == -1) {
				return;
			}
			AutoScrollIfNearMargins(ref time, Vm);
			time = Math.Max(0, Math.Min(time, Vm.TotalTime));
			Vm.MainThumbnailPosition = time;
			// Each move starts again from the intervals captured at the press, so the result
			// depends only on the current time and not on earlier moves.
			var newIntervals = initialIntervals.Select(i => i.Clone).ToList();
			var interval1 = newIntervals[firstIndex];
			var interval2 = newIntervals[secondIndex];
			interval1.End = time;
			interval2.Start = time;
			// CleanUpIntervals gets the interval that grew: the left one when the drag passes to
			// the right of the press, otherwise the right one.
			Vm.AllIntervals = TimeInterval.CleanUpIntervals(time > initialTime ? interval1 : interval2, newIntervals);
		}

		/// <summary>
		/// Scrolls when time is within 30 pixels of either edge of the visible interval and shifts
		/// time by the same amount. For example, at 100 px/s with the view starting at 10 s, the
		/// margin is 10.3 s; time 10.1 s gives a delta of -0.2, so the view scrolls by -0.2 and
		/// time becomes 9.9.
		/// </summary>
		public static void AutoScrollIfNearMargins(ref double time, VideoEditorVm vm) {
			if(time == -1) {
				return;
			}
			var start = vm.CurrentInterval.Start + 30 / vm.PixelsPerSecond;
			var end = vm.CurrentInterval.End - 30 / vm.PixelsPerSecond;
			if(time < start) {
				// Scroll a bit
				double delta = time - start;
				vm.Offset(delta);
				time += delta;
			} else if(time > end) {
				// Scroll a bit
				double delta = time - end;
				vm.Offset(delta);
				time += delta;
			}
		}

		protected override void OnMouseUp(double time) {
			initialIntervals.Clear();
			firstIndex = secondIndex = -1;
			// Adjacent intervals left by the drag are merged once the button is released.
			Vm.AllIntervals = TimeInterval.MergeIntervals(Vm.AllIntervals.ToList());
		}
	}

	class NewIntervalHandler : MouseModeHandler
	{
		/// <summary>
		/// Set on the first press and never cleared here, so later presses don't capture the
		/// intervals again.
		/// </summary>
		bool isStarted;
		bool isNewIntervalIncluded;
		List<TimeInterval> initialIntervals = new List<TimeInterval>();
		protected Stopwatch stopwatch = new Stopwatch();

		public NewIntervalHandler(VideoEditorBusinessLogic businessLogic) : base(businessLogic) {
		}


		MouseModes nextMode = MouseModes.ChangePosition;
		public override MouseModes NextMode {
			get {
				return nextMode;
			}
		}

		protected override void OnMouseDown(double time) {
			if(isStarted) {
				return;
			}
			isStarted = true;
			stopwatch = Stopwatch.StartNew();
			var vm = Vm;
			initialIntervals = vm.AllIntervals.ToList();
			// The new interval is included only if the press lands in an excluded interval; it is
			// excluded when the press lands in an included interval or in none.
			isNewIntervalIncluded = initialIntervals.FirstOrDefault(i => i.Contains(time))?.IsIncluded == false;
		}

		protected override void OnMouseMove(double time) {
			var vm = Vm;
			if(vm.IsPlaying) {
				return;
			}
			vm.MainThumbnailPosition = time;
			if(!isStarted) {
				// Before a press, hovering shows a temporary position once the cursor is more than
				// 5 px from the current position.
				if(Math.Abs(time - vm.CurrentPosition) * vm.PixelsPerSecond > 5 && time != -1) {
					vm.TempPosition = time;
				} else {
					vm.TempPosition = -1;
				}
			} else {
				if(time != -1 && IsMovementDetected(time)) {
					MoveIntervalHandler.AutoScrollIfNearMargins(ref time, Vm);
					var interval = new TimeInterval(Math.Min(time, initialTime), Math.Max(time, initialTime)) { IsIncluded = isNewIntervalIncluded };
					// Built from the intervals captured at the press, so each move replaces the
					// previous preview instead of adding to it.
					vm.AllIntervals = TimeInterval.NewInterval(interval, initialIntervals);
					vm.TempPosition = -1;
				}
			}
		}

		protected override void OnMouseUp(double time) {
			// A click released within 2 s and under 5 px from the press keeps the handler in
			// NewInterval mode and stops the stopwatch; because it is stopped, the next release
			// takes the other branch, which ends the gesture and merges the intervals.
			if(stopwatch.Elapsed.TotalSeconds < 2 && stopwatch.IsRunning && Math.Abs(time - initialTime) * Vm.PixelsPerSecond < 5) {
				nextMode = MouseModes.NewInterval;
				stopwatch.Stop();
			} else {
				nextMode = MouseModes.ChangePosition;
				initialIntervals.Clear();
				Vm.AllIntervals = TimeInterval.MergeIntervals(Vm.AllIntervals.ToList());
			}
		}

		public void Cancel() {
			var vm = Vm;
			// Restores the intervals captured at the press, but only while they are still held; a
			// finished gesture has already cleared them.
			if(isStarted && initialIntervals.Count > 0) {
				vm.AllIntervals = initialIntervals.ToList();
				initialIntervals.Clear();
			}
		}
	}
}
