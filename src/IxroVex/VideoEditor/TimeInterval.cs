/*
 * Models a start/end span in seconds with change notification, a flag marking whether the span is
 * included, and static helpers that edit an ordered list of spans. Comparisons use the Eps
 * tolerance, so times that differ only by rounding count as equal. NewInterval splits the span
 * holding the new start around the new span and passes the result to CleanUpIntervals, which drops
 * empty and contained spans, sorts, and trims the edited span's neighbours. MergeIntervals joins
 * adjacent spans that share the same IsIncluded flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ManagedInterfaces;

namespace IxroVex.VideoEditor
{
	public class TimeInterval : BindableObject, IComparable<TimeInterval>
	{
		public const double Eps = 0.000_001d;

		private double start;
		private double end;
		private bool isIncluded = true;

		public TimeInterval()
		{
		}

		public TimeInterval(double start, double end)
		{
			this.start = start;
			this.end = end;
		}

		public string Title { get; set; }

		public double Start
		{
			get => start;
			// Length is derived from start and end, so it is notified too.
			set => SetAndNotify(ref start, value, nameof(Start), nameof(Length));
		}
		public double End
		{
			get => end;
			set => SetAndNotify(ref end, value, nameof(End), nameof(Length));
		}

		public double Length => end - start;
		public double Middle => (start + end) / 2;

		public bool IsIncluded
		{
			get => isIncluded;
			set => SetAndNotify(ref isIncluded, value);
		}

		/// <summary>
		/// Copies the times, inclusion flag and title into a new object, so edits to the copy leave
		/// the source unchanged.
		/// </summary>
		public TimeInterval Clone => new TimeInterval(Start, end) { isIncluded = isIncluded, Title = Title };

		public bool Contains(double time)
		{
			// Both ends are inclusive and widened by Eps; e.g. [1, 2] contains 2.0000005.
			return time >= start - Eps && time <= end + Eps;
		}

		public bool ContainsExclusively(double time)
		{
			// Half-open, with the end shrunk by Eps, so a time on a shared boundary belongs only
			// to the later span.
			return time >= start - Eps && time < end - Eps;
		}

		public bool Contains(TimeInterval interval)
		{
			return Contains(interval.start) && Contains(interval.end);
		}

		public void Offset(double delta)
		{
			start += delta;
			end += delta;
			// The fields are set directly without per-property notification, so one NotifyAll
			// reports the change.
			NotifyAll();
		}

		public bool SameTime(TimeInterval other)
		{
			return Math.Abs(start - other.start) <= Eps && Math.Abs(end - other.end) <= Eps;
		}
		
		/// <summary>
		/// Removes from the passed list itself and changes the neighbours' bounds in place, but
		/// returns a new sorted list. If editedInterval is no longer present after cleanup, no
		/// trimming happens.
		/// </summary>
		public static List<TimeInterval> CleanUpIntervals(TimeInterval editedInterval, List<TimeInterval> list)
		{
			// remove invalid and overlapping
			list.RemoveAll(i => i.End <= i.Start);
			list.Where(i => list.Any(i1 => i1 != i && i1.Contains(i))).ToList().ForEach(i => list.Remove(i));
			// sort by start time
			list = list.OrderBy(i => i.Start).ToList();
			// fix start/end times between adjacent intervals
			int ind = list.IndexOf(editedInterval);
			if (ind < 0)
				return list;
			if (ind > 0)
			{
				// Neighbours yield to the edited span; e.g. [0,5] before an edited [3,8] becomes
				// [0,3].
				if (list[ind - 1].End > editedInterval.Start)
					list[ind - 1].End = editedInterval.Start;
			}
			if (ind < list.Count - 1)
			{
				if (list[ind + 1].Start < editedInterval.End)
					list[ind + 1].Start = editedInterval.End;
			}

			return list;
		}
		
		public static List<TimeInterval> MergeIntervals(List<TimeInterval> list)
		{
			list = list.OrderBy(i => i.Start).ToList();
			// Walks backward so that RemoveAt never shifts an index still to be visited; e.g.
			// included [0,2],[2,4] then excluded [4,6] gives [0,4],[4,6]. The kept items are
			// modified in place.
			for (int i = list.Count - 1; i > 0; i--)
			{
				if (list[i - 1].IsIncluded == list[i].IsIncluded)
				{
					list[i - 1].End = list[i].End;
					list.RemoveAt(i);
				}
			}

			return list;
		}

		public static List<TimeInterval> NewInterval(TimeInterval newInterval, List<TimeInterval> currentIntevals)
		{
			// Works on clones, so the caller's list is left unchanged; newInterval itself is
			// inserted without cloning.
			var ret = currentIntevals.Select(i => i.Clone).ToList();
			int ind = ret.FindIndex(i => i.Contains(newInterval.Start));
			if (ind < 0)
				return ret;
			double savedEnd = ret[ind].End;
			// Splits the containing span, e.g. [0,10] with new [3,5] gives [0,3],[3,5],[5,10], the
			// remainder keeping the original flag. If the new span ends past the old end, the
			// remainder is inverted and CleanUpIntervals drops it.
			ret[ind].End = newInterval.Start;
			ret.Insert(ind + 1, newInterval);
			ret.Insert(ind + 2, new TimeInterval(newInterval.End, savedEnd) { IsIncluded = ret[ind].IsIncluded });
			return CleanUpIntervals(newInterval, ret);
		}

		public override string ToString()
		{
			return $"{start:0.0000} - {end:0.0000}";
		}

		public int CompareTo(TimeInterval other)
		{
			// Orders by start time only; End is ignored.
			return start.CompareTo(other.start);
		}
	}
}
