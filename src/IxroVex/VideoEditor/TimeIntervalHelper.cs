/*
 * Keeps a set of time intervals that do not overlap, each paired with an item that a subclass
 * creates and fills through RunAsync. Each change of the view model's current interval leads to
 * OnAdd, which widens and snaps that interval, trims it against the held ones, stores a new item
 * and awaits its work. A newer request cancels an older one, and a failed or cancelled run
 * restores the earlier set. After a run, intervals that touch end to start are merged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ManagedInterfaces;
using BelsaTra.Utils;

namespace IxroVex.VideoEditor
{
    abstract class TimeIntervalHelper<T>
    {
        protected readonly VideoEditorBusinessLogic businessLogic;

        public TimeIntervalHelper(VideoEditorBusinessLogic businessLogic)
        {
            this.businessLogic = businessLogic;

            // OnAdd reads CurrentInterval itself when it runs, after DelayHelper.Delay with 100.
            PropertyChangedHelper.IfPropertyChanged(businessLogic.Vm, () => DelayHelper.Delay(100, OnAdd), nameof(businessLogic.Vm.CurrentInterval));
        }

        public List<T> Items => dictionary.Values.ToList();
        protected abstract bool Pass(TimeInterval timeInterval);
        protected abstract T CreateNewItem(TimeInterval timeInterval);
        protected abstract T MergeItems(T item1, T item2);

        SortedDictionary<TimeInterval, T> dictionary = new SortedDictionary<TimeInterval, T>();
        Task currentTask;
        CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// A call that sees a different value after awaiting the old task knows that a newer call
        /// has taken over, and it quits.
        /// </summary>
        int revision;

        private async void OnAdd()
        {
            var timeInterval = businessLogic.Vm.CurrentInterval.Clone;

            // An interval of 12–18 (length 6) widens to 9–21, then snaps outward to multiples of 5
            // as 5–25, or to 5–22 if TotalTime is 22.
            double length = timeInterval.Length;
            timeInterval.Start -= length / 2;
            timeInterval.End += length / 2;

            timeInterval.Start = Math.Max(0, Math.Floor(timeInterval.Start / 5) * 5);
            timeInterval.End = Math.Min(Math.Ceiling(timeInterval.End / 5) * 5, businessLogic.Vm.TotalTime);

            if (timeInterval.Length == 0 || !Pass(timeInterval))
                return;

            revision++;
            int savedRevision = revision;

            // Errors of the cancelled task are swallowed here, because the call that started it
            // awaits the same task and handles them.
            if (currentTask != null && !currentTask.IsCompleted)
                try
                {
                    cancellationTokenSource.Cancel();
                    await currentTask;
                }
                catch (Exception)
                {
                }

            if (revision != savedRevision)
                return;

            // This shallow copy is what the catch restores, undoing both the removals and the new
            // item.
            var initialDictionary = new SortedDictionary<TimeInterval, T>(dictionary);

            var list = dictionary.Keys.OrderBy(t => t.Start).ToList();

            // A start inside a held interval moves to that interval's end, and an end inside one
            // moves to its start, so only uncovered time is processed.
            TimeInterval intersectedInterval = list.FirstOrDefault(t => t.Start < timeInterval.Start && t.End > timeInterval.Start);
            if (intersectedInterval != null)
                timeInterval.Start = intersectedInterval.End;
            
            intersectedInterval = list.FirstOrDefault(t => t.Start < timeInterval.End && t.End > timeInterval.End);
            if (intersectedInterval != null)
                timeInterval.End = intersectedInterval.Start;

            // Stops when trimming leaves nothing, or when the only held interval already covers
            // the same time.
            if (timeInterval.End <= timeInterval.Start || (list.Count == 1 && timeInterval.SameTime(list[0])))
                return;

            foreach (var t in list.ToList())
                if (timeInterval.Contains(t))
                {
                    list.Remove(t);
                    dictionary.Remove(t);
                }

            var item = CreateNewItem(timeInterval);

            dictionary[timeInterval] = item;
            NotifyItemsChanged();

            try
            {
                cancellationTokenSource = new CancellationTokenSource();
                await (currentTask = RunAsync(timeInterval, item, cancellationTokenSource.Token));

                bool merged = false;

                var tempDictionary = new SortedDictionary<TimeInterval, T>
                {
                    {dictionary.First().Key, dictionary.First().Value}
                };

                // Folds each interval into the previous one, in key order, when its start equals
                // the previous end: 0–10, 10–20 and 25–30 become 0–20 and 25–30.
                foreach (var pair in dictionary.Skip(1).ToList())
                {
                    var lastItem = tempDictionary.Last();
                    if (lastItem.Key.End == pair.Key.Start)
                    {
                        var newItem = MergeItems(lastItem.Value, pair.Value);
                        tempDictionary.Remove(lastItem.Key);
                        // The merged range goes into a copy of the key: the snapshot taken before
                        // this call shares the keys, and a cancel restores it.
                        var mergedKey = lastItem.Key.Clone;
                        mergedKey.End = pair.Key.End;
                        tempDictionary[mergedKey] = newItem;
                        merged = true;
                    }
                    else
                        tempDictionary[pair.Key] = pair.Value;
                }

                if (merged)
                    dictionary = tempDictionary;

                // A cancel requested by this point still rolls back through the catch, even when
                // RunAsync finished normally.
                cancellationTokenSource.Token.ThrowIfCancellationRequested();

                NotifyItemsChanged();
            }
            catch (Exception ex)
            {
                dictionary = initialDictionary;
                NotifyItemsChanged();

                VideoEditorBusinessLogic.Logger.Error($"Cannot extract audio layer at between {timeInterval}", ex);
            }
        }

        protected abstract Task RunAsync(TimeInterval timeInterval, T item, CancellationToken cancellationToken);

        public event EventHandler ItemsChanged;

        void NotifyItemsChanged()
        {
            ItemsChanged?.Invoke(this, EventArgs.Empty);
            OnItemsChanged();
        }

        protected virtual void OnItemsChanged()
        {
        }
    }
}
