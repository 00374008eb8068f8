/*
 * Gates access to an opened-sources monitor behind an initialized flag. Init stores the monitor
 * and, like Activate, sets the flag and raises OnCaptureOpenedSourceInitialized only if that event
 * has a subscriber at that moment. Until then, SetListener, StartOpenedSourcesListener and
 * StopOpenedSourcesListener do nothing. A consumer therefore subscribes before Init, or calls
 * Activate after subscribing.
 */
using ManagedInterfaces;

namespace Capture
{
    public class CaptureOpenedSourceInfo : BindableObject
    {
        private IOpenedSourcesMonitorCS openedSourcesMonitor = null;
        public bool IsInitialized { get; private set; } = false;

        /// <summary>
        /// Reflects only the last start or stop that reached the monitor, and stays NONE until one
        /// does.
        /// </summary>
        public OpenedSourcesListenerState ListenerState { get; private set; } = OpenedSourcesListenerState.NONE;
        public CaptureOpenedSourceInfo()
        {

        }
        #region Initialization
        public void Init(IOpenedSourcesMonitorCS openedSourcesMonitor)
        {
            this.openedSourcesMonitor = openedSourcesMonitor;
            NotifyAboutCaptureOpenedSourceInitialized();
        }

        public void Activate()
        {
            // Once initialized, Activate never raises the event again, whereas each Init call
            // raises it to the current subscribers.
            if (!IsInitialized)
            {
                NotifyAboutCaptureOpenedSourceInitialized();
            }
        }
        #endregion

        #region Callbacks topic from CaptureOpenedSource
        private void NotifyAboutCaptureOpenedSourceInitialized()
        {
            // With no subscriber the flag stays false, so a later Activate can still complete
            // initialization.
            if (OnCaptureOpenedSourceInitialized != null)
            {
                IsInitialized = true;
                OnCaptureOpenedSourceInitialized?.Invoke();
            }
        }
        #endregion

        #region Exposed to CaptureMVC
        public void SetListener(OpenedSourcesMonitorEventsListener eventListener)
        {
            // IsInitialized can be true with a null monitor when Init received null, hence both
            // checks.
            if (IsInitialized && openedSourcesMonitor != null)
            {
                openedSourcesMonitor.SetListener(eventListener);
            }
        }

        public void StartOpenedSourcesListener()
        {
            if (IsInitialized && openedSourcesMonitor != null)
            {
                openedSourcesMonitor.Start();
                ListenerState = OpenedSourcesListenerState.STARTED;
            }
        }

        public void StopOpenedSourcesListener()
        {
            if (IsInitialized && openedSourcesMonitor != null)
            {
                openedSourcesMonitor.Stop();
                ListenerState = OpenedSourcesListenerState.STOPPED;
            }
        }

        #endregion

        #region Events

        //this event will be consumed by internal classes
        public delegate void CaptureOpenedSourceInitialized();
        public event CaptureOpenedSourceInitialized OnCaptureOpenedSourceInitialized;
        #endregion

    }
}
