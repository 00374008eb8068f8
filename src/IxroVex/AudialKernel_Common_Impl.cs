/*
 * Provides the common lifecycle of the application kernel, which concrete kernels fill in through
 * the abstract hooks. The lifecycle covers startup initialization, the first login, business-logic
 * setup, reacting to configuration changes, suspend and resume, and the ordered shutdown in
 * exitTormera. Startup runs initializeComponentsAndInterfaces, then initAllBusinessLogics, then
 * startAllOperations. The flag set by startAllOperations later decides whether shutdown stops
 * components, shows license dialogs and sends usage statistics. Configuration and internet events
 * can come from other threads, so they are forwarded to the UI dispatcher. TormeraStatus is a
 * shared singleton of shutdown-related flags that exitTormera reads.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using IxroVex.TormeraServerAPI;
using IxroVex.TormeraSessions;
using IxroVex.Utils;
using Dialog_API;
using ManagedConfig;
using ManagedInterfaces;
using BelsaTra.BaseServicesNet;
using BelsaTra.Utils;

namespace IxroVex
{
    /// <summary>
    /// Concrete kernels implement the abstract hooks. The shared code here fixes the order in which
    /// those hooks are called.
    /// </summary>
    public abstract class TormeraKernelBase : ITormeraKernel
    {
        /// <summary>
        /// The engine features of the running kernel.
        /// </summary>
        public static IUnmanagedFeatures Features => IxroVexKernel.Features;

        /// <summary>
        /// The features validator of the running kernel.
        /// </summary>
        public static IFeaturesValidator FeaturesValidator => IxroVexKernel.FeaturesValidator;

        /// <summary>
        /// Subclasses may subscribe this to TormeraSession.TormeraSessionChanged. onKernelDestroyed
        /// unsubscribes it when it is non-null.
        /// </summary>
        protected Action<bool> tormeraNotifier_OnNewTormeraSession;


        protected MainWndBase tormeraWpfWindow;

        /// <summary>
        /// Guards exitTormera against re-entry. It is reset only when the user cancels the exit.
        /// </summary>
        private bool exitTormeraInProgress = false;

        /// <summary>
        /// exitTormera is running (the main window's close then belongs to it).
        /// </summary>
        public bool IsExitInProgress => exitTormeraInProgress;

        /// <summary>
        /// Set only by startAllOperations. It gates usage statistics, component shutdown and the
        /// license dialogs at exit.
        /// </summary>
        protected bool tormeraOperationsWereStarted = false;

        protected int m_ticksAtStartup = 0;

        public bool isWindowsStartup { get; protected set; } = false;

        protected TabButtonSelectionModel tabSelectionModel = new TabButtonSelectionModel();

        /// <summary>
        /// These are Windows power-broadcast event codes, matched in processPowerBroadcast.
        /// </summary>
        private const int PBT_APMSUSPEND = 4;
        private const int PBT_APMRESUMECRITICAL = 6;
        private const int PBT_APMRESUMESUSPEND = 7;
        private const int PBT_APMRESUMEAUTOMATIC = 18;

        #region Abstract methods

        /**********************************************************************************************
        * 
        * Abstract methods
        * 
        ***********************************************************************************************/
        protected abstract bool CanExitApp();

        protected abstract void setTormeraStateForCrashHandlerOnShutdown();

        protected abstract void showLicenseDialogOnAppClose();

        protected abstract void sendUsageStatistics();

        protected abstract void StopComponentsBeforeClosing();

        protected abstract void AfterGuiWasClosed();

        protected abstract void StopAllComponents(bool isWeakStopAll);

        /// <summary>
        /// When a device is lost, recording is blocked in the UI. Components are stopped with a
        /// non-weak stop all, but only if some tab currently has an action.
        /// </summary>
        public override void onDeviceBecameUnavailable(string deviceName)
        {
            MainWndStatus.Instance.UnavailableDeviceName = deviceName;
            MainWndStatus.Instance.CannotRecordAnything = true;
            if (AllActionsActivityStatesHandler.Instance.IsStopAllEnabled)
            {
                StopAllComponents(false);
            }
        }

        public abstract TormeraView getCurrentTormeraView();

        public abstract bool initSkin();

        protected abstract void showAppStartDialog_FromDialogAPI();

        public abstract void CorrectlyPositionMainWindow();

        public abstract void saveAppWindowState(AppWindowState appWindowState);

        protected abstract void initializeUnmanagedComponentsAndInterfaces();

        protected abstract void initializeDialogAPI(IDialogLauncher launcher);

        protected abstract bool InitBusinessLogicInDlls(ITormeraSyncUiService tormeraSyncUiService);

        protected abstract void setMaxDownloadsLimitInGlobalDownloader();

        public abstract IntPtr HwndSourceHookHandler(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled);


        #endregion // Abstract


        #region Implementation of common methods

        /// <summary>
        /// The list is static, so registered delegates are shared by every kernel instance and are
        /// never removed.
        /// </summary>
        private static List<CanExitTormeraDelegate> actionsThatCouldPreventTormeraExit = new List<CanExitTormeraDelegate>();
        public delegate bool CanExitTormeraDelegate();

        public static void addActionThatCanPreventTormeraExit(CanExitTormeraDelegate deleg)
        {
            actionsThatCouldPreventTormeraExit.Add(deleg);
        }

        /**********************************************************************************************
        * 
        * Public interface provided for outside functionality
        * 
        ***********************************************************************************************/
        public void afterGuiWasClosed()
        {
            if (tormeraOperationsWereStarted)
            {
                sendUsageStatistics();
            }

            CommonConfig.Instance.AppGuiTab = (int)MainWndStatus.Instance.CurrentTabSelection;

            AfterGuiWasClosed();
        }

        /// <summary>
        /// Delegates are asked in registration order, and the first one returning false stops the
        /// loop, so later delegates are not called. CanExitApp is consulted only if every delegate
        /// agrees, or if none are registered.
        /// </summary>
        public bool canExitTormera()
        {
            foreach (var deleg in actionsThatCouldPreventTormeraExit)
            {
                if (!deleg())
                {
                    return false;
                }
            }

            return CanExitApp();
        }

        /**********************************************************************************************
         *
         * Application closing methods
         *
         ***********************************************************************************************/
        public void exitTormera(bool askUserAboutRunningActivities)
        {
            // A second call while an exit is underway returns at once. This covers, for example, a
            // close request queued while the license dialogs are still shown.
            if (exitTormeraInProgress)
            {
                return;
            }
            exitTormeraInProgress = true;

            if (askUserAboutRunningActivities && !canExitTormera())
            {
                CommonConfig.Instance.IsRestartInProgress = false;
                exitTormeraInProgress = false;
                return;
            }

            // The crash-handler state is set before any closing step, so a crash during shutdown
            // is recorded as happening on shutdown.
            setTormeraStateForCrashHandlerOnShutdown();

            Logger.Instance().WriteLog(LogLevels.logINFO, "Exit Tormera - 1. DialogAPI.Instance.TormeraIsClosing\n");
            DialogAPI.Instance.TormeraIsClosing(CommonConfig.Instance.IsRestartInProgress);

            // Without a main window, only the crash-handler state and the DialogAPI notification
            // happen.
            if (tormeraWpfWindow != null)
            {
                Logger.Instance().WriteLog(LogLevels.logINFO, "Exit Tormera - 2. Stop main window's tabs and close other windows");
                tormeraWpfWindow.stopBeforeClosing();

                if (tormeraOperationsWereStarted)
                {
                    Logger.Instance().WriteLog(LogLevels.logINFO, "Exit Tormera - 3. Stop operations in all components");
                    StopComponentsBeforeClosing();


                    // During a Windows logoff or shutdown, both the license dialogs and the
                    // additional dialog are skipped.
                    if (TormeraStatus.Instance.ShutDownInProgress)
                    {
                        Logger.Instance().WriteLog(LogLevels.logINFO, "Logoff or shutdown windows, no license dlg shown.");
                    }
                    else
                    {
                        Logger.Instance().WriteLog(LogLevels.logINFO, "Exit Tormera - 4. Show license dialogs");
                        showLicenseDialogOnAppClose();

                        DialogAPI.Instance.ShowAdditionalDialog();
                    }

                }

                Logger.Instance().WriteLog(LogLevels.logINFO, "Exit Tormera - 5. Close main window\n");

                // The other windows are hidden before the main window closes.
                GUIUtils.HideAllOpenedWindows(tormeraWpfWindow);
                tormeraWpfWindow.Close();
            }
        }

        public void invokeCloseApplication()
        {
            // Posted to the dispatcher so the exit runs on the UI thread after the current call
            // returns. It never asks the user.
            UIDispatcher.Dispatcher.BeginInvoke(new Action(() => exitTormera(false)));
        }

        public override void restartTormera()
        {
            // The flag is set before exit so DialogAPI.TormeraIsClosing sees it as a restart.
            // Unlike invokeCloseApplication, this asks the user first.
            CommonConfig.Instance.IsRestartInProgress = true;

            UIDispatcher.Dispatcher.BeginInvoke(new Action(() => exitTormera(true)));
        }

        /**********************************************************************************************
         *
         * Application startup methods
         *
         ***********************************************************************************************/

        public override void onDeviceBecameAvailable()
        {
            MainWndStatus.Instance.CannotRecordAnything = false;
        }

        /// <summary>
        /// Must be called by the subclass on teardown. It removes the session handler subscribed
        /// during startup.
        /// </summary>
        protected void onKernelDestroyed()
        {
            if(tormeraNotifier_OnNewTormeraSession != null)
            {
                TormeraSession.Instance.TormeraSessionChanged -= tormeraNotifier_OnNewTormeraSession;
            }
        }

        public TabButtonSelectionModel getTabSelectionModel()
        {
            return tabSelectionModel;
        }

        public override bool isValidComponent(ETabButtonsSelection tab)
        {
            return tabSelectionModel.isValidComponent(tab);
        }

        /// <summary>
        /// The order matters. Unmanaged components come first, then the session is initialized from
        /// config. The first login runs as a background task registered with StartupTaskManager.
        /// Config listening starts last.
        /// </summary>
        public void initializeComponentsAndInterfaces(IDialogLauncher dialogAPILauncher)
        {
            initializeUnmanagedComponentsAndInterfaces();

            TormeraSession.Instance.InitializeTormeraSessionInstance(GetTormeraInterfaces().getTormeraConfig());

            Task t = TaskUtil.Exec("dofirstLogin", () => dofirstLogin(dialogAPILauncher));            
            StartupTaskManager.Instance.Register(t);

            StartListeningToConfig();
        }

        /// <summary>
        /// The parameter is typed object and cast back to IDialogLauncher. The server API must be
        /// initialized before firstLogin, and the dialog API is set up only after login completes.
        /// </summary>
        public void dofirstLogin(object dialogAPILauncher)
        {
            TormeraServerBaseAPI.InitializeServerAPI(GetTormeraInterfaces().getTormeraConfig(), GetTormeraInterfaces().getTormeraLogin());
            GetTormeraInterfaces().getTormeraLogin().firstLogin();

            initializeDialogAPI((IDialogLauncher)dialogAPILauncher);
        }

        /// <summary>
        /// If the DLL business logic fails to initialize, the method returns false before Airplay
        /// is started. The download limit and the concept init have already run by then.
        /// </summary>
        public bool initAllBusinessLogics(ITormeraSyncUiService tormeraSyncUiService)
        {
            setMaxDownloadsLimitInGlobalDownloader();
            
            TormeraConcept.init(GetTormeraInterfaces().getTormeraConfig());

            if (!InitBusinessLogicInDlls(tormeraSyncUiService))
                return false;

            AirplayBusinessLogic.Instance.StartAirplay();

            return true;
        }

        protected void startAllOperations()
        {
            // From here on, a reconnecting internet connection re-triggers the app-start dialog
            // flow through DialogAPI.
            InternetStatus.Instance.addInternetReconnectedAction(onInternetIsBack);

            tormeraOperationsWereStarted = true;
        }

        /// <summary>
        /// Returns true only when the music recorder view is active and its trial has ended, after
        /// showing the buy-now dialog. The caller can use the result to stop further startup steps.
        /// </summary>
        protected bool checkEllemexRegistration_TrialEnded()
        {
            if (TormeraInfo.Instance.IsTormeraMusicRecorderView &&
                TormeraInfo.Instance.MusicRecorder_EllemexRegistration == EllemexRegistration.TrialEnded)
            {
                // trial ended - buy now
                EnumTormeraFeatures feature = EnumTormeraFeatures.EAppRecordFunctionality;
                Dialog_API.DialogAPI.Instance.ShowBuyNowDialog(feature);
                return true;
            }
            return false;
        }

        private void onInternetIsBack()
        {
            UIDispatcher.BeginInvoke(() => DialogAPI.Instance.onInternetIsBack(showAppStartDialog_FromDialogAPI));
        }

        /**********************************************************************************************
         *
         * Application closing methods
         *
         ***********************************************************************************************/

        public void uninitializeComponents()
        {
            // Concept data is saved before config listening stops and before the sessions are
            // closed.
            TormeraConcept.save(GetTormeraInterfaces().getTormeraConfig());

            EndListeningToConfig();

            AirplayBusinessLogic.Instance.StopAirplay();

            TormeraSession.Instance.CloseTormeraSessions();
        }

        /// <summary>
        /// Code for reacting to changes in the configs
        /// </summary>
        private bool isListening = false;
        private void StartListeningToConfig()
        {
            // The guard prevents subscribing twice, which would make every change run twice.
            if (!isListening)
            {
                Config.Instance.Changed += ConfigKeysHaveChange;
                isListening = true;
            }
        }

        private void EndListeningToConfig()
        {
            if (isListening)
            {
                Config.Instance.Changed -= ConfigKeysHaveChange;
                isListening = false;
            }
        }

        private void ConfigKeysHaveChange(object sender, EventArgs args)
        {
            // The Changed event may be raised off the UI thread, so handling is posted to the
            // dispatcher. A non-ConfigChangeEventArgs argument becomes null and causes no action.
            UIDispatcher.BeginInvoke(() => ConfigKeysHaveChangeImpl(args as ConfigChangeEventArgs));
        }

        private void ConfigKeysHaveChangeImpl(ConfigChangeEventArgs arg)
        {
            bool refreshState      = false;

            if (arg != null && arg.NewValues != null)
            {
                // Each changed max-download key reapplies the limit immediately. Any number of
                // visible-tab keys collapse into a single refresh.
                foreach (string key in arg.NewValues.Keys)
                {
                    if (VisibleTabsConfig.Instance.IsKeyMine(key))
                    {
                        refreshState = true;
                    }
                    else if (key == "USER.PostProcessing_Settings.MaxDownloadLimit")
                    {
                        setMaxDownloadsLimitInGlobalDownloader();
                    }
                }
            }

            if (refreshState)
            {
                // The tab refresh is posted again at Input priority, so it runs after the current
                // dispatcher work.
                UIDispatcher.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action( () =>
                {                    
                    onShowHideLeftPaneTabs();
                }));
            }
        }
        

        private void onShowHideLeftPaneTabs()
        {
            foreach (var btn in tabSelectionModel.getAllTabButtons())
            {
                // Visibility is looked up by the enum value's name. A hidden tab gets
                // IsButtonVisible false.
                btn.IsButtonVisible = !VisibleTabsConfig.Instance.GetTabHidden(btn.TabButtonsSelection.ToString());
            }

            if (tormeraWpfWindow != null)
                tormeraWpfWindow.reinitTabButtons(tabSelectionModel);
        }
        
        public void onMarketingSettingsChanged()
        {
            DialogAPI.Instance.mainWndFooterWebCtrlDataModel.onCfgChanged();
        }

        /**********************************************************************************************
        * 
        * suspend - resume
        * 
        ***********************************************************************************************/
        private bool showResumeSuspendMsg = false;

        private void onSystemIsSuspending()
        {
            // Only Green (running) actions are recorded, not Yellow ones. The weak stop all that
            // follows could otherwise make the flag read false.
            showResumeSuspendMsg = IxroVex.AllActionsActivityStatesHandler.Instance.IsAnyActionRunning;
            StopAllComponents(true);
        }

        private void onSystemResumingAfterSuspension()
        {
            OnSystemResumingAfterSuspension(showResumeSuspendMsg);
            // Clearing the flag after use means that when several resume events arrive, only the
            // first passes true.
            showResumeSuspendMsg = false;
        }

        public void processPowerBroadcast(int wParam)
        {    
            switch (wParam)
            {
                case PBT_APMSUSPEND:
                    onSystemIsSuspending();
                    UserDataEvents.SuspendSession();
                    Logger.Instance().WriteLog(LogLevels.logINFO, "ENTERING SUSPEND MODE");
                    // The thread monitor is stopped only on suspend and restarted only on
                    // automatic resume. The other resume codes only run the resume handler.
                    tormeraWpfWindow.StopThreadMonitor();
                    break;
                case PBT_APMRESUMECRITICAL:
                case PBT_APMRESUMESUSPEND:
                    onSystemResumingAfterSuspension();
                    break;
                // Only this code resumes the user-data session and restarts the thread monitor.
                case PBT_APMRESUMEAUTOMATIC:
                    onSystemResumingAfterSuspension();
                    UserDataEvents.ResumeSession();
                    Logger.Instance().WriteLog(LogLevels.logINFO, "WOKE UP FROM SUSPEND MODE");
                    tormeraWpfWindow.StartThreadMonitor();
                    break;
            }
        }

        protected abstract void OnSystemResumingAfterSuspension(bool showResumeSuspendMsg);

        #endregion // Implementation
        public abstract bool IsAllowingDisturbingCO();

    }

    /// <summary>
    /// A singleton of shutdown-related flags. exitTormera reads ShutDownInProgress to skip dialogs
    /// during a Windows logoff.
    /// </summary>
    public class TormeraStatus : BindableObject
    {
        public static TormeraStatus Instance { get; private set; } = new TormeraStatus();

        private TormeraStatus()
        {
            ShutDownInProgress = false;
            IsCriticalOperationInProgress = false;
            IsShutDownByICE = false;
        }

        public bool ShutDownInProgress { get; set; }

        public bool IsCriticalOperationInProgress { get; set; }

        public bool IsShutDownByICE { get; set; }

    }
}
