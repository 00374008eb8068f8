using System;
using System.Threading;
using ManagedInterfaces;

namespace MediaManager.Progress
{
	/// <summary>
	/// Progress of one job of the media organizer, 0..1. Weight is its share when several items
	/// make up a ProgressCollection. The job calls CheckStopOrPaused between steps: it waits
	/// while the item is paused and throws OperationCanceledException once it is stopped.
	/// </summary>
	public class ProgressItem : BindableObject, IMoProgressItem
	{
		private readonly ManualResetEventSlim notPaused = new ManualResetEventSlim(true);

		public event EventHandler ProgressChanged;

		public double Weight { get; set; } = 1.0;

		private double value;
		public virtual double Value
		{
			get { return value; }
			set
			{
				double clamped = double.IsNaN(value) ? 0 : Math.Max(0, Math.Min(1, value));
				if (SetAndNotify(ref this.value, clamped, nameof(Value)))
					ProgressChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		private bool isStopped;
		public bool IsStopped
		{
			get { return isStopped; }
			private set { SetAndNotify(ref isStopped, value, nameof(IsStopped)); }
		}

		public bool IsPaused
		{
			get { return !notPaused.IsSet; }
		}

		public virtual void Stop()
		{
			IsStopped = true;
			notPaused.Set();
		}

		public virtual void Pause()
		{
			notPaused.Reset();
			Notify(nameof(IsPaused));
		}

		public virtual void Resume()
		{
			notPaused.Set();
			Notify(nameof(IsPaused));
		}

		public void CheckStopOrPaused()
		{
			if (IsStopped)
				throw new OperationCanceledException();
			notPaused.Wait();
			if (IsStopped)
				throw new OperationCanceledException();
		}
	}
}
