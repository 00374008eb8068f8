/*
 * Holds captured items for a fixed number of seconds and then hands each one back through the
 * ItemRemoved event. Each AgeingCapturedItem records the clock when it is wrapped, and HasAged
 * compares the elapsed time with the configured seconds. The collection keeps these wrappers in a
 * list guarded by lock(this). A one-second DispatcherTimer is started by the first Add and stopped
 * once the list is empty. On each tick the aged wrappers are gathered, removed from the list, and
 * only then reported one by one through ItemRemoved.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;


namespace Capture
{
    /// <summary>
    /// The clock for an item starts when this wrapper is constructed, which the collection does
    /// inside Add.
    /// </summary>
    public class AgeingCapturedItem
    {
        private CapturedItem _item;
        private int _ageingTimeSec;
        /// <summary>
        /// Local-clock tick count, in 100 ns units, taken once in the constructor.
        /// </summary>
        private long _startAge;

        public AgeingCapturedItem(CapturedItem item, int ageingTimeSec)
        {
            _item = item;
            _ageingTimeSec = ageingTimeSec;
            _startAge = DateTime.Now.Ticks;
        }

        public CapturedItem Item
        {
            get { return _item; }
        }

        public Boolean HasAged()
        {
            TimeSpan agingTime = new TimeSpan(0, 0, _ageingTimeSec);

            TimeSpan agedTime = new TimeSpan(DateTime.Now.Ticks-_startAge);
            // An item counts as aged only when the elapsed time is strictly greater than the
            // limit, so with a 3 s limit an item exactly 3.0 s old is not yet aged.
            if (agedTime.CompareTo(agingTime) > 0)
            {
                return true;
            }
            
            return false;
        }
    }

    public class AgeingCapturedItemCollection
    {
        private Int32 _ageingTimeSec;
        private List<AgeingCapturedItem> _list;
        private DispatcherTimer _ageingTimer;

        public AgeingCapturedItemCollection(Int32 ageingTimeSec)
        {
            _ageingTimeSec = ageingTimeSec;
            _list = new List<AgeingCapturedItem>();

            // A DispatcherTimer raises Tick on the dispatcher of the thread that created it, so
            // the tick handler and every ItemRemoved handler run on that thread; the timer is
            // created stopped.
            _ageingTimer = new DispatcherTimer();
            _ageingTimer.Tick += _ageingTimer_Tick;
            _ageingTimer.Interval = new TimeSpan(0, 0, 1);
        }

        /// <summary>
        /// Items cleared here never raise ItemRemoved, and the timer stays off until the next Add.
        /// </summary>
        public void Cleanup()
        {
            StopTimer();
            Clear();
        }

        public void Add(CapturedItem item)
        {
            lock(this)
            {
                // An item already present, matched with ==, is skipped, so adding it again does
                // not reset its age.
                if (!Has(item))
                {
                    _list.Add(new AgeingCapturedItem(item, _ageingTimeSec));
                    // StartTimer does nothing if the timer is already running, so adds made while
                    // items are pending keep the existing tick rhythm.
                    StartTimer();
                }
            }
        }

        public void Remove(CapturedItem item)
        {
            lock (this)
            {
                AgeingCapturedItem ageingItem = Find(item);
                if (ageingItem != null)
                {
                    _list.Remove(ageingItem);
                }
            }
        }

        public Boolean Has(CapturedItem item)
        {
            lock (this)
            {
                foreach (AgeingCapturedItem i in _list)
                {
                    if (i.Item == item)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsEmpty()
        {
            lock (this)
            {
                return _list.Count == 0;
            }
        }

        /// <summary>
        /// Clear leaves the timer running; the next tick finds the list empty and stops it.
        /// </summary>
        public void Clear()
        {
            lock (this)
            {
                _list.Clear();
            }
        }

        public event ItemRemovedDelegate ItemRemoved;

        private AgeingCapturedItem Find(CapturedItem item)
        {
            lock(this)
            {
                foreach (AgeingCapturedItem i in _list)
                {
                    if (i.Item == item)
                    {
                        return i;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// This private overload takes the wrapper itself and is used by the tick handler; the
        /// public Remove takes the CapturedItem and looks up its wrapper first.
        /// </summary>
        private void Remove(AgeingCapturedItem ageingItem)
        {
            lock (this)
            {
                _list.Remove(ageingItem);
            }
        }

        /// <summary>
        /// The aged entries are copied into a separate list, so they can be removed afterwards
        /// without changing _list while it is being enumerated.
        /// </summary>
        private List<AgeingCapturedItem> CollectAllAged()
        {
            lock (this)
            {
                List<AgeingCapturedItem> aged = new List<AgeingCapturedItem>();
                foreach (AgeingCapturedItem i in _list)
                {
                    if (i.HasAged())
                    {
                        aged.Add(i);
                    }
                }
                return aged;
            }
        }
        
        private void StartTimer()
        {
            if (!_ageingTimer.IsEnabled)
            {
                _ageingTimer.Start();
            }
        }

        private void StopTimer()
        {
            if (_ageingTimer.IsEnabled)
            {
                _ageingTimer.Stop();
            }
        }

        void _ageingTimer_Tick(Object sender, EventArgs e)
        {
            // Timing example: with a 3 s limit and one-second ticks, an item is dropped on the
            // first tick after more than 3 s have passed, so roughly 3 to 4 s after it was added.
            List<AgeingCapturedItem> aged = CollectAllAged();
            foreach(AgeingCapturedItem i in aged)
            {
                Remove(i);
            }
            // The events are raised only after every aged entry has been removed, so a handler
            // that calls Has gets false for all of them.
            foreach(AgeingCapturedItem i in aged)
            {
                ItemRemoved(i.Item);
            }
            // The timer stops when nothing is left; the next Add starts it again.
            if (IsEmpty())
            {
                StopTimer();
            }
        }
    }
}
