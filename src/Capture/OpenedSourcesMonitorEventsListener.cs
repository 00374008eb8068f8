/*
 * Relays monitor state changes to OnOpenedSourcesMonitorStateChanged subscribers, passing the same
 * list of source keys through. One event is raised per OnStateChanged call, synchronously on the
 * calling thread.
 */
using ManagedInterfaces;
using System.Collections.Generic;

namespace Capture
{
    /// <summary>
    /// CLR proxy implementation that will receive from C++ layer the callbacks
    /// </summary>
    public class OpenedSourcesMonitorEventsListener : IOpenedSourcesMonitorListenerCS
    {
        public OpenedSourcesMonitorEventsListener()
        {

        }
        #region Invoked by C++ layer
        public void OnStateChanged(List<string> sourceKeys)
        {
            // With no subscriber the notification is dropped.
            OnOpenedSourcesMonitorStateChanged?.Invoke(sourceKeys);
        }

        #endregion

        #region Expose external events to other listeners
        public delegate void OpenedSourcesMonitorStateChanged(List<string> sourceKeys);
        public event OpenedSourcesMonitorStateChanged OnOpenedSourcesMonitorStateChanged;
        #endregion
    }
}
