using System.Collections.Generic;

namespace SolneTor
{
    /// <summary>
    /// Keeps the listeners of an item's state and tells them when the activity state or the
    /// processing state changes. A listener may be registered for one kind of change or for both.
    /// </summary>
    public class ActivityNotifier
    {
        /// <summary>
        /// Implemented by GUI items that mirror the state of a recording or download.
        /// </summary>
        public interface IStateChangeListener
        {
            void OnActivityStateChanged();
            void OnProcessingStateChanged();
        }

        private readonly object listenersLock = new object();
        private List<IStateChangeListener> activityListeners = new List<IStateChangeListener>();
        private List<IStateChangeListener> processingListeners = new List<IStateChangeListener>();

        /// <summary>
        /// A listener already registered is not added a second time.
        /// </summary>
        public void AddActivityChangeListener(IStateChangeListener listener)
        {
            if (listener == null)
                return;
            lock (listenersLock)
            {
                if (!activityListeners.Contains(listener))
                    activityListeners.Add(listener);
            }
        }

        public void AddProcessingStateChangeListener(IStateChangeListener listener)
        {
            if (listener == null)
                return;
            lock (listenersLock)
            {
                if (!processingListeners.Contains(listener))
                    processingListeners.Add(listener);
            }
        }

        public void RemoveActivityChangeListener(IStateChangeListener listener)
        {
            lock (listenersLock)
            {
                activityListeners.Remove(listener);
            }
        }

        public void RemoveProcessingStateChangeListener(IStateChangeListener listener)
        {
            lock (listenersLock)
            {
                processingListeners.Remove(listener);
            }
        }

        public void RemoveAllListeners()
        {
            lock (listenersLock)
            {
                activityListeners.Clear();
                processingListeners.Clear();
            }
        }

        /// <summary>
        /// Listeners are called on a copy of the list, so one may remove itself while it is told.
        /// </summary>
        protected virtual void NotifyActivityListeners()
        {
            List<IStateChangeListener> copy;
            lock (listenersLock)
            {
                copy = new List<IStateChangeListener>(activityListeners);
            }
            foreach (var listener in copy)
                listener.OnActivityStateChanged();
        }

        protected virtual void NotifyProcessingListeners()
        {
            List<IStateChangeListener> copy;
            lock (listenersLock)
            {
                copy = new List<IStateChangeListener>(processingListeners);
            }
            foreach (var listener in copy)
                listener.OnProcessingStateChanged();
        }
    }
}
