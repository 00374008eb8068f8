// Stands in for the opened-sources monitor of the capture engine (the kernel's C++ layer): it
// watches which capture sources (site hint source keys) the user has open and, while started,
// reports the whole list to its listener on every change.
using System.Collections.Generic;
using ManagedInterfaces;

namespace CaptureEngine
{
    public class OpenedSourcesMonitor : IOpenedSourcesMonitorCS
    {
        private readonly object monitorLock = new object();
        private readonly List<string> openedSources = new List<string>();
        private IOpenedSourcesMonitorListenerCS listener;
        private bool isStarted;

        public void SetListener(IOpenedSourcesMonitorListenerCS listener)
        {
            lock (monitorLock)
                this.listener = listener;
        }

        /// <summary>
        /// Starts reporting; the current list is reported at once.
        /// </summary>
        public void Start()
        {
            lock (monitorLock)
                isStarted = true;
            report();
        }

        public void Stop()
        {
            lock (monitorLock)
                isStarted = false;
        }

        public bool IsStarted
        {
            get { lock (monitorLock) return isStarted; }
        }

        /// <summary>
        /// A source (site) was opened, e.g. its page in a browser or its player app.
        /// </summary>
        public void SourceOpened(string sourceKey)
        {
            if (string.IsNullOrEmpty(sourceKey))
                return;
            lock (monitorLock)
            {
                if (openedSources.Contains(sourceKey))
                    return;
                openedSources.Add(sourceKey);
            }
            report();
        }

        public List<string> GetOpenedSources()
        {
            lock (monitorLock)
                return new List<string>(openedSources);
        }

        private void report()
        {
            IOpenedSourcesMonitorListenerCS target;
            List<string> keys;
            lock (monitorLock)
            {
                if (!isStarted || listener == null)
                    return;
                target = listener;
                keys = new List<string>(openedSources);
            }
            target.OnStateChanged(keys);
        }
    }
}
