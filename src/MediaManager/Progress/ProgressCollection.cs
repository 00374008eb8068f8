using System.Collections.Generic;
using System.Linq;

namespace MediaManager.Progress
{
	/// <summary>
	/// Progress made of several items: its value is the weighted mean of theirs, and stopping,
	/// pausing or resuming it does the same to each of them.
	/// </summary>
	public class ProgressCollection : ProgressItem
	{
		private readonly List<ProgressItem> items = new List<ProgressItem>();

		public IReadOnlyList<ProgressItem> Items
		{
			get { lock (items) { return items.ToList(); } }
		}

		public void Add(ProgressItem item)
		{
			if (item == null)
				return;
			lock (items)
			{
				items.Add(item);
			}
			item.ProgressChanged += (s, e) => recompute();
			if (IsStopped)
				item.Stop();
			recompute();
		}

		private void recompute()
		{
			List<ProgressItem> snapshot;
			lock (items)
			{
				snapshot = items.ToList();
			}
			double totalWeight = snapshot.Sum(i => i.Weight);
			base.Value = totalWeight > 0 ? snapshot.Sum(i => i.Weight * i.Value) / totalWeight : 0;
		}

		/// <summary>
		/// Setting the value of the whole (for example back to 0 for a new pass) sets every item.
		/// </summary>
		public override double Value
		{
			get { return base.Value; }
			set
			{
				foreach (var item in Items)
					item.Value = value;
				base.Value = value;
			}
		}

		public override void Stop()
		{
			base.Stop();
			foreach (var item in Items)
				item.Stop();
		}

		public override void Pause()
		{
			base.Pause();
			foreach (var item in Items)
				item.Pause();
		}

		public override void Resume()
		{
			base.Resume();
			foreach (var item in Items)
				item.Resume();
		}
	}
}
