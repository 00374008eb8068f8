/*
 * Links the main WPF window with a separate notifier process through window messages. Initialize,
 * when the notifier is allowed, subscribes to session, player, stop-all and window events, builds
 * the outgoing queue around the main window handle, hooks incoming commands and starts a
 * background thread. That thread first may launch the notifier and then drains the queue. An
 * incoming ready message supplies the notifier's window handle, informs listeners and watches the
 * process for exit. Closing the window queues a shutdown notice, stops the notifier unless
 * autostart is on, and joins the thread, which sends what is still queued. Members that use
 * messagesList need Initialize to have run.
 */
using System.Collections.Generic;
using System.Diagnostics;
using ManagedInterfaces;
using BelsaTra.Utils;
using System;
using IxroVex.TormeraSessions;
using System.Windows;
using System.Threading;
using System.Windows.Interop;

namespace IxroVex
{
    public class TormeraNotifier
    {
        /// <summary>
        /// Created eagerly; the private constructor keeps this the only instance.
        /// </summary>
        public static TormeraNotifier Instance { get; }= new TormeraNotifier();
        
        private NotifierCommandsDispatcher dispatcher;
        private TormeraNotifierMessagesList messagesList = null;
        /// <summary>
        /// Read and written only through ShouldStopOperationalThread, under lock(this).
        /// </summary>
        private bool shouldStopOperationalThread = false;

        /// <summary>
        /// Guarded by a lock on the list itself; listeners are called while that lock is held.
        /// </summary>
        private List<ITormeraNotifierListener> listeners = new List<ITormeraNotifierListener>();
        
        private TormeraNotifier()
        {
            
        }


        public void Initialize(Window mainWnd)
        {
            // When not allowed, nothing is set up and messagesList stays null.
            if (!TormeraInfo.Instance.IsNotifierAllowed)
                return;

            // subscribes for availablity of player commands
            TormeraSessions.TormeraSession.Instance.TormeraSessionChanged += onNewTormeraSession;
            // The handlers read messagesList when they run, not when subscribed, so they rely on
            // the assignment a few lines below.
            GlobalPlayer.GlobalPlayerControlsDataModel.Instance.PlayerCommandState.PlayerCommandStateChanged += (s,e) => { messagesList.ReportPlayerFunctionsAvailability(); };

            mainWnd.Loaded += (s, e) => { onMainWndLoaded(); };
            mainWnd.Closed += (s, e) => { ShuttingDown(); };
            MainWndCommands.Instance.StopAllCommandAvailableChanged += (s, e) => { messagesList.ReportStopAllAvailableState(); };

            // The window handle must already exist; otherwise Handle is zero and FromHwnd returns
            // no source to hook.
            WindowInteropHelper interopHelper = new WindowInteropHelper(mainWnd);
            messagesList = new TormeraNotifierMessagesList(interopHelper.Handle);

            dispatcher = new NotifierCommandsDispatcher(OnTormeraNotifierReady);
            HwndSource hwndSource = HwndSource.FromHwnd(interopHelper.Handle);
            hwndSource.AddHook(dispatcher.HwndSourceHookHandler);

            startOperationalThread();
        }

        public void StartTormeraNotifier()
        {
            // Passes isInitializing false, so the notifier is launched whenever it is not running.
            if (TormeraInfo.Instance.IsNotifierAllowed)
            {
                StartTormeraTray(false);
            }
        }

        public void StopTormeraNotifier()
        {
            if (!TormeraInfo.Instance.IsNotifierAllowed)
                return;

            // Try few times to send shut down message
            int tries = 0;
            // tries++ < 5 allows at most five close requests 500 ms apart, about 2.5 s; each
            // request is sent directly rather than queued, so it works while the queue is busy or
            // closed.
            while (TormeraNotifierUtils.IsNotifierRunning() && tries++ < 5)
            {
                messagesList.SendNotifierCloseCommand();
                Thread.Sleep(500);
            }

            // Whatever is still running after the requests is killed; a kill that fails is only
            // logged.
            Process tormeraTray = TormeraNotifierUtils.GetTormeraNotifierProcess();
            if (tormeraTray != null)
            {
                try
                {
                    tormeraTray.Kill();
                }
                catch (Exception ex)
                {
                    Logger.kernelLog.Warn("Exception while killing TormeraNotifier process: '" + ex.Message + "'");
                }
            }
        }

        public void addListener(ITormeraNotifierListener listener)
        {
            lock (this.listeners)
            {
                this.listeners.Add(listener);
            }
        }

        public void removeListener(ITormeraNotifierListener listener)
        {
            lock (this.listeners)
            {
                this.listeners.Remove(listener);
            }
        }

        public void OnLicenseChanged()
        {
            if (TormeraInfo.Instance.IsNotifierAllowed)
                messagesList.ReportLicenseChanged();
        }

        #region Private methods

        private void onMainWndLoaded()
        {
            // Queued together once the window has loaded, so the notifier learns startup state,
            // player functions and stop-all state.
            messagesList.ReportStartupComplete();
            messagesList.ReportPlayerFunctionsAvailability();
            messagesList.ReportStopAllAvailableState();
        }

        private void onNewTormeraSession(bool accountChanged)
        {
            // Session changes that keep the same account send nothing.
            if (accountChanged)
            {
                messagesList.ReportAccountChanged();
            }
        }

        private void StartTormeraTray(bool isInitializing)
        {
            // The tray window handle is looked up again even when the process is not started. It
            // may be zero until WM_TORMERA_NOTIFIER_READY supplies it.
            if (!TormeraNotifierUtils.IsNotifierRunning())
            {
                // Tray to start minimized only in case we've been started with -start_tormeranotifier or -TormeraTestTool
                bool shouldStartMinimized = ManagedConfig.CommonConfig.Instance.StartTormeraNotifier || ManagedConfig.CommonConfig.Instance.IsInMessagingTestToolMode;
                // This equals !isInitializing || shouldStartMinimized: with both config flags
                // false, the thread's startup call launches nothing, while StartTormeraNotifier
                // always does.
                if (!isInitializing || (isInitializing && shouldStartMinimized))
                {    
                    try
                    {
                        // Started by relative file name; any failure, such as a missing file, is
                        // only logged at debug level.
                        Process.Start("TormeraNotifier.exe");
                    }
                    catch (Exception)
                    {
                        Logger.kernelLog.Debug("TormeraNotifier does not exist");
                    }
                }
            }        
            messagesList.SetAudialNotifierWnd(TormeraNotifierUtils.FindTormeraTrayWnd());
        }

        bool ShouldStopOperationalThread
        {
            get { lock (this) { return shouldStopOperationalThread; } }
            set { lock (this) { shouldStopOperationalThread = value; } }
        }

        private void OperationalThreadFunc()
        {
            // The launch check runs on this thread so Initialize does not wait for it.
            StartTormeraTray(true);

            while (!ShouldStopOperationalThread)
            {
                // One message per pass; the 150 ms sleep happens only when the queue is empty, so
                // a backlog goes out back to back.
                if (!(messagesList.sendNextMessage()))
                    Thread.Sleep(150);
            }

            // Send whatever is still queued, such as SHUTTING_DOWN, before the thread exits.
            while (messagesList.sendNextMessage())
            {
            }
        }

        private Thread m_OperationalThread;
        private void startOperationalThread()
        {
            m_OperationalThread = new Thread(OperationalThreadFunc);
            m_OperationalThread.SetApartmentState(ApartmentState.STA); // needed for moveString call
            // As a background thread it does not keep the process alive.
            m_OperationalThread.IsBackground = true;
            m_OperationalThread.Start();
        }

        /// <summary>
        /// Order matters: the flag and Join let the thread send what is still queued, and only then
        /// does Close free the rest and make later posts free their data at once.
        /// </summary>
        private void stopOperationalThread()
        {
            if (m_OperationalThread != null)
            {
                ShouldStopOperationalThread = true;
                m_OperationalThread.Join();
                m_OperationalThread = null;
                messagesList.Close();
            }
        }

        /// <summary>
        /// Subscribed only inside Initialize, after the allowed check, so dispatcher and
        /// messagesList are set. Closing the dispatcher first makes commands arriving during
        /// shutdown pass unhandled, and SHUTTING_DOWN is queued before the notifier is asked to
        /// close.
        /// </summary>
        private void ShuttingDown()
        {
            dispatcher.Close();
            messagesList.ReportShutDown();

            // keep running in autostart mode
            if (!TormeraNotifierUtils.isAutoStartWithWindowsEnabled())
                StopTormeraNotifier();
            else
                Debug.WriteLine("TormeraTray remains started in autostart mode");

            stopOperationalThread();
        }

        private void notifyTormeraNotifierStarted()
        {
            lock (this.listeners)
            {
                // Runs on the thread of the hook that received the ready message.
                foreach (var listener in listeners)
                {
                    listener.onTormeraNotifierStarted();
                }
            }
        }

        private void notifyTormeraNotifierStopped()
        {
            lock (this.listeners)
            {
                // Runs on the Exited handler's thread, which is not necessarily the UI thread.
                foreach (var listener in listeners)
                {
                    listener.onTormeraNotifierStopped();
                }
            }
        }


        /// <summary>
        /// Called through the dispatcher with the sender's window handle; once the handle is
        /// stored, queued messages can reach the notifier, and the current player and stop-all
        /// states are queued again for it.
        /// </summary>
        private void OnTormeraNotifierReady(IntPtr hWnd)
        {
            Logger.kernelLog.Debug($"TormeraNotifier is ready with main window handle: {hWnd}");
            messagesList.SetAudialNotifierWnd(hWnd);

            notifyTormeraNotifierStarted();

            Process notifierProcess = ProcessUtils.GetProcessByName("TormeraNotifier", true);
            if (notifierProcess != null)
            {
                // Exited is raised only with EnableRaisingEvents on; each ready message attaches a
                // handler to a freshly fetched Process object.
                notifierProcess.EnableRaisingEvents = true;
                notifierProcess.Exited += (s, e) => { tormeraTrayProcess_Exited(); };
            }

            messagesList.ReportPlayerFunctionsAvailability();
            messagesList.ReportStopAllAvailableState();
        }

        private void tormeraTrayProcess_Exited()
        {
            // With the handle zero, messages popped from the queue are logged and dropped until
            // the next ready message.
            messagesList.InvalidateTormeraTrayWnd();

            notifyTormeraNotifierStopped();
        }


        #endregion
    }
}
