using System;
using System.Collections.Generic;
using System.Windows;
using ManagedConfig;
using ManagedInterfaces;
using Dialog_API;
using IxroVex.TormeraEvents;
using IxroVex.TormeraServerAPI;
using BelsaTra.BaseServicesNet;
using BelsaTra.Utils;

namespace IxroVex
{
	/// <summary>
	/// The program's kernel: registers the settings, sets up the engine (stand-in), licence
	/// manager, features validator, edition view, login and post-processing, initialises and starts
	/// every component of IxroVexComponents and stops them again at exit.
	/// <see cref="Start"/> runs the whole start without a window (as a test does);
	/// the application class passes its main window.
	/// </summary>
	public class IxroVexKernel : TormeraKernelBase, ITelveToLicenseManagerListener
	{
		/// <summary>
		/// The engine's features (stand-in under stubs/UnmanagedEngine).
		/// </summary>
		public static IUnmanagedFeatures Features { get; private set; }

		public static IFeaturesValidator FeaturesValidator { get; private set; }

		/// <summary>
		/// The running kernel.
		/// </summary>
		public static IxroVexKernel Instance { get; private set; }

		private const int WM_POWERBROADCAST = 0x0218;

		private readonly TormeraComponentsHost componentsHost;
		private ITormeraInterfaces tormeraInterfaces;
		private TormeraLicenseManager licenseManager;
		private TormeraLogin tormeraLogin;
		private PostProcessing.PostProcessingQueue postProcessingQueue;
		private IxroVexView view;
		private IDialogLauncher dialogLauncher;
		private bool appWasStartedByICE;
		private DateTime startTime = DateTime.Now;

		public IxroVexKernel() : this(IxroVexComponents.CreateAll())
		{
		}

		public IxroVexKernel(List<ITormeraComponent> components)
		{
			componentsHost = new TormeraComponentsHost(components);
			m_ticksAtStartup = Environment.TickCount;
			Instance = this;
		}

		public TormeraComponentsHost ComponentsHost => componentsHost;

		#region start

		/// <summary>
		/// Parses the command line the program was started with.
		/// </summary>
		public void applyCommandLine(string[] args)
		{
			if (args == null)
				return;
			foreach (string arg in args)
			{
				string a = arg.Trim().ToLowerInvariant();
				if (a == "-windowsstartup" || a == "-autostart")
					isWindowsStartup = true;
				else if (a == "-startedbyinstaller" || a == "-installer")
					TormeraInfo.Instance.IsStartedByInstaller = true;
				else if (a == "-ice")
					appWasStartedByICE = true;
				else if (a == "-tormeratesttool")
					TormeraInfo.Instance.IsNotifierAllowed = false;
				else if (a.StartsWith("-importfrom:"))
					importFromLocalDataFolder = arg.Trim().Substring("-importfrom:".Length).Trim('"');
				else if (a.StartsWith("-importregistryfrom:"))
					importFromRegistryPath = arg.Trim().Substring("-importregistryfrom:".Length).Trim('"');
			}
		}

		private string importFromLocalDataFolder;
		private string importFromRegistryPath;

		/// <summary>
		/// Started to take over an older installation (see -importfrom).
		/// </summary>
		public bool IsUpdateOfOlderVersion => !string.IsNullOrEmpty(importFromLocalDataFolder) || !string.IsNullOrEmpty(importFromRegistryPath);

		/// <summary>
		/// Takes over the settings and user data of an older installation (the installer starts the
		/// program with -importfrom:&lt;old local data folder&gt; and -importregistryfrom:&lt;old registry
		/// root&gt;): the old root's keys (Common ...) become the settings USER.Common... Runs before
		/// the components (the radio reads the old ripping buffers folder).
		/// </summary>
		private void importFromOlderVersion()
		{
			if (!string.IsNullOrEmpty(importFromRegistryPath))
			{
				ImportFromOlderVersion.importRegistryValues(importFromRegistryPath, "USER");
			}
			if (!string.IsNullOrEmpty(importFromLocalDataFolder))
			{
				ImportFromOlderVersion.importFiles(importFromLocalDataFolder, GenUtils.LocalAppDataRoot);
			}
		}

		/// <summary>
		/// Everything the start does before the window: settings, installer hand-over, licence,
		/// edition view, login, post-processing.
		/// </summary>
		public void prepare()
		{
			RSConfigWrapper.RegisterAllConfigValues();
			Config.Instance.Register(key_AppGuiState, (int)EGuiState.Normal);
			Config.Instance.Register(key_AppZoomPercent, 100);
			importFromOlderVersion();

			// the view exists first: the installer hand-over sets the installed edition on it
			view = new IxroVexView();
			try
			{
				Installer.checkAndApplyTormeraSetupSettings();
				Installer.checkForEllemexLicense_2022();
			}
			catch (Exception ex)
			{
				Logger.Instance().WriteLog(LogLevels.logERROR, "Installer hand-over failed: " + ex.Message);
			}
			view.persistInstalledView();

			licenseManager = TormeraLicenseManager.Initialize();
			licenseManager.addListener(this);
			FeaturesValidator = new TormeraFeaturesValidator(licenseManager);
			view.selectEdition(licenseManager.getPreferredTormeraView());
			TormeraInfo.Instance.AppName4GUI = appNameOf(view);

			tormeraLogin = new IxroVexLogin(CommonConfig.Instance);
			postProcessingQueue = new PostProcessing.PostProcessingQueue();
			tormeraInterfaces = new TormeraInterfaces(RSConfigWrapper.Instance, tormeraLogin, licenseManager, FeaturesValidator, postProcessingQueue);

			view.initializeTabSelectionModel(tabSelectionModel, FeaturesValidator);
			Feedback.InitInstance(tormeraInterfaces);
		}

		/// <summary>
		/// The edition's name as its logo spells it (e.g. "Tormera One 2018").
		/// </summary>
		private static string appNameOf(TormeraView view)
		{
			string[] logo = view.getTormeraInAppLogo();
			string text = string.Concat(logo.Length > 3 ? logo[3] : null, logo.Length > 4 ? logo[4] : null, logo.Length > 5 ? logo[5] : null).Trim();
			if (text.Length == 0)
				return "Tormera " + view.getCurrentView();
			return System.Globalization.CultureInfo.InvariantCulture.TextInfo.ToTitleCase(text);
		}

		/// <summary>
		/// The whole start: prepare, initialise engine/session/login, initialise the components'
		/// business logic, start them and the server events. Without a window (mainWindow null)
		/// nothing is shown. Returns false when a component's business logic could not be created.
		/// </summary>
		public bool Start(MainWndBase mainWindow, IDialogLauncher launcher = null, ITormeraSyncUiService syncUiService = null)
		{
			dialogLauncher = launcher ?? new TormeraDialogLauncher();
			if (tormeraInterfaces == null)
				prepare();

			tormeraWpfWindow = mainWindow;
			tormeraNotifier_OnNewTormeraSession = onNewTormeraSession;
			TormeraSessions.TormeraSession.Instance.TormeraSessionChanged += tormeraNotifier_OnNewTormeraSession;

			initializeComponentsAndInterfaces(dialogLauncher);
			if (!initAllBusinessLogics(syncUiService))
			{
				Logger.Instance().WriteLog(LogLevels.logERROR, "IxroVexKernel: business logic initialisation failed");
				return false;
			}
			notifyComponents(ETormeraNotifications.AllComponentsInitialized);

			startComponents();
			startAllOperations();
			InternetStatus.Instance.addInternetReconnectedAction(() => notifyComponents(ETormeraNotifications.InternetReconnected));
			TormeraEventsFacade.Instance.Start();
			notifyComponents(ETormeraNotifications.AllOperationsStarted);
			return true;
		}

		private void startComponents()
		{
			componentsHost.startAll();
		}

		private void notifyComponents(ETormeraNotifications notification)
		{
			componentsHost.notifyAll(notification);
		}

		private void onNewTormeraSession(bool accountChanged)
		{
			notifyComponents(ETormeraNotifications.TormeraSessionChanged);
		}

		#endregion

		#region licence changes

		/// <summary>
		/// A licence was added or removed: refresh the edition flags, the buy-now button and demo
		/// link, the tray notifier and the engine's fingerprint manager.
		/// </summary>
		public void onLicenseWasChanged(TormeraViewType newView)
		{
			view?.updateLicenseDependentFlagsInTormeraView();
			if (tormeraWpfWindow != null)
			{
				UIDispatcher.BeginInvoke(() =>
				{
					tormeraWpfWindow.updateBuyNowButtonState();
					tormeraWpfWindow.updateDemoLinkState_OnLicenseChanged();
				});
				TormeraNotifier.Instance.OnLicenseChanged();
			}
			Features?.getFingerPrintManager()?.onLicenseChanged();
		}

		/// <summary>
		/// The edition changed (bought in the buy-now dialog): the program restarts as the new edition.
		/// </summary>
		public void restartTormeraOnActiveViewChanged()
		{
			restartTormera();
		}

		#endregion

		#region TormeraKernelBase

		public override ITormeraInterfaces GetTormeraInterfaces()
		{
			return tormeraInterfaces;
		}

		protected override void initializeUnmanagedComponentsAndInterfaces()
		{
			Features = new UnmanagedEngine.UnmanagedFeaturesStandIn();
		}

		protected override void initializeDialogAPI(IDialogLauncher launcher)
		{
			try
			{
				string resolution = "1920x1080";
				try
				{
					resolution = (int)SystemParameters.PrimaryScreenWidth + "x" + (int)SystemParameters.PrimaryScreenHeight;
				}
				catch (Exception)
				{
					// no screen (headless)
				}
				DialogAPI.Instance.InitializeDialogAPI((int)view.getCurrentView(), tormeraInterfaces.getTormeraConfig(), licenseManager,
					Environment.Is64BitOperatingSystem, resolution, TormeraInfo.Instance.GetUUID(), launcher ?? dialogLauncher);

				// the client-info report of the start: with a window the answer is handled (start-up
				// dialogs, buttons) once the window is up; without one it is reported at once
				if (tormeraWpfWindow != null)
				{
					DialogAPI.Instance.BeginReportingToServerAsync(ciReason.normalStartup);
					UIDispatcher.BeginInvoke(() =>
					{
						DialogAPI.Instance.HandleAfterAsyncReporting();
						showAppStartDialog_FromDialogAPI();
						DialogAPI.Instance.ShowAdditionalDialog();
						DialogAPI.Instance.SetStartupOver();
					});
				}
				else
				{
					DialogAPI.Instance.ReportToServer(ciReason.normalStartup);
				}
			}
			catch (Exception ex)
			{
				Logger.Instance().WriteLog(LogLevels.logERROR, "initializeDialogAPI failed: " + ex.Message);
			}
		}

		protected override bool InitBusinessLogicInDlls(ITormeraSyncUiService tormeraSyncUiService)
		{
			TormeraSync.TormeraSync.Instance().UiService = tormeraSyncUiService;
			TormeraSettings settings = new TormeraSettings(tormeraInterfaces.getTormeraConfig(), isWindowsStartup);
			return componentsHost.initializeAll(settings, tormeraInterfaces, appWasStartedByICE);
		}

		/// <summary>
		/// This program has no global downloader to limit.
		/// </summary>
		protected override void setMaxDownloadsLimitInGlobalDownloader()
		{
		}

		protected override bool CanExitApp()
		{
			if (!AllActionsActivityStatesHandler.Instance.IsAnyActionRunning || tormeraWpfWindow == null)
				return true;
			TaskDialogs.TaskDialogSimpleResult r = TaskDialogs.TaskDialog.ShowMessage(
				GUIUtils.GetStringResource("Exit_JobsRunning_Question", "Jobs are still running. Stop them and exit?"),
				TaskDialogs.TaskDialogCommonButtons.YesNo, tormeraWpfWindow);
			return r == TaskDialogs.TaskDialogSimpleResult.Yes;
		}

		protected override void setTormeraStateForCrashHandlerOnShutdown()
		{
			TormeraStatus.Instance.IsCriticalOperationInProgress = false;
			Logger.Instance().WriteLog(LogLevels.logINFO, "IxroVexKernel: regular shutdown");
		}

		/// <summary>
		/// At exit the buy-now dialog of the exit (FEATURE_AOE) appears unless the licences enable
		/// that feature (or hide it); an ended Ellemex trial shows its own buy dialog instead.
		/// </summary>
		protected override void showLicenseDialogOnAppClose()
		{
			if (checkEllemexRegistration_TrialEnded())
				return;
			showBuyNowUnlessEnabled(EnumTormeraFeatures.FEATURE_AOE);
		}

		private static bool showBuyNowUnlessEnabled(EnumTormeraFeatures feature)
		{
			FeatureLimitationType limitation = FeatureLimitations.Instance.getCurrentFeatureLimitation(feature);
			if (limitation == FeatureLimitationType.Enabled || limitation == FeatureLimitationType.Invisible || limitation == FeatureLimitationType.Undefined)
				return false;
			Logger.Instance().WriteLog(LogLevels.logINFO, "IxroVexKernel: buy-now dialog for " + feature + " (" + limitation + ")");
			DialogAPI.Instance.ShowBuyNowDialog(feature);
			return true;
		}

		protected override void sendUsageStatistics()
		{
			UsageStatistics.ReportAggregateValue("AppSessionDurationSeconds", (int)(DateTime.Now - startTime).TotalSeconds);
		}

		protected override void StopComponentsBeforeClosing()
		{
			notifyComponents(ETormeraNotifications.TormeraClosing);
		}

		protected override void AfterGuiWasClosed()
		{
			Shutdown();
			if (CommonConfig.Instance.IsRestartInProgress)
			{
				CommonConfig.Instance.IsRestartInProgress = false;
				restartProcess();
			}
		}

		/// <summary>
		/// Starts the program again (restart after a change of edition or a restart request).
		/// </summary>
		private void restartProcess()
		{
			try
			{
				string exe = System.Reflection.Assembly.GetEntryAssembly()?.Location;
				if (!string.IsNullOrEmpty(exe))
				{
					System.Diagnostics.Process.Start(exe);
				}
			}
			catch (Exception ex)
			{
				Logger.Instance().WriteLog(LogLevels.logERROR, "IxroVexKernel: restart failed: " + ex.Message);
			}
		}

		/// <summary>
		/// Stops and uninitialises everything (also for a start without window).
		/// </summary>
		public void Shutdown()
		{
			TormeraEventsFacade.Instance.Stop();
			componentsHost.uninitializeAll();
			uninitializeComponents();
			onKernelDestroyed();
			try
			{
				postProcessingQueue?.Dispose();
			}
			catch (Exception)
			{
			}
		}

		protected override void StopAllComponents(bool isWeakStopAll)
		{
			notifyComponents(isWeakStopAll ? ETormeraNotifications.SystemSuspending : ETormeraNotifications.TormeraClosing);
		}

		/// <summary>
		/// Stop-all from the GUI or the tray.
		/// </summary>
		public void StopAll()
		{
			StopAllComponents(false);
		}

		public override TormeraView getCurrentTormeraView()
		{
			return view;
		}

		public override bool initSkin()
		{
			try
			{
				TormeraResourcesLoader.Load();
				return true;
			}
			catch (Exception ex)
			{
				Logger.Instance().WriteLog(LogLevels.logERROR, "initSkin failed: " + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// The dialog of the start: an ended Ellemex trial's buy dialog, else the start buy-now
		/// (FEATURE_AOS) unless the licences enable it. (The Dialog API's additional dialog follows,
		/// as in DialogAPI.onInternetIsBack; it skips itself when a buy-now was shown.)
		/// </summary>
		protected override void showAppStartDialog_FromDialogAPI()
		{
			if (!checkEllemexRegistration_TrialEnded())
			{
				showBuyNowUnlessEnabled(EnumTormeraFeatures.FEATURE_AOS);
			}
		}

		public override void CorrectlyPositionMainWindow()
		{
			tormeraWpfWindow?.RepositionMainWindow(MainWndStatus.Instance.MainWndRect, false);
		}

		/// <summary>
		/// Settings of the main window kept by the kernel.
		/// </summary>
		public const string key_AppGuiState = "USER.Common.AppGuiState";
		public const string key_AppZoomPercent = "USER.Common.AppZoomPercent";

		public override void saveAppWindowState(AppWindowState appWindowState)
		{
			if (appWindowState == null)
				return;
			Config.Instance.Set(key_AppGuiState, (int)appWindowState.userSelected_GuiState);
		}

		/// <summary>
		/// The window state saved at the last exit.
		/// </summary>
		public static AppWindowState loadAppWindowState()
		{
			AppWindowState state = new AppWindowState();
			int saved = Config.Instance.GetInt(key_AppGuiState);
			state.userSelected_GuiState = Enum.IsDefined(typeof(EGuiState), saved) ? (EGuiState)saved : EGuiState.Normal;
			return state;
		}

		public override IntPtr HwndSourceHookHandler(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			if (msg == WM_POWERBROADCAST)
			{
				processPowerBroadcast(wParam.ToInt32());
			}
			return IntPtr.Zero;
		}

		protected override void OnSystemResumingAfterSuspension(bool showResumeSuspendMsg)
		{
			notifyComponents(ETormeraNotifications.SystemResumed);
			if (showResumeSuspendMsg && tormeraWpfWindow != null)
			{
				TaskDialogs.TaskDialog.ShowMessage(GUIUtils.GetStringResource("Resume_JobsStopped_Message", "Jobs were stopped when the computer went to sleep."), tormeraWpfWindow);
			}
		}

		public override bool IsAllowingDisturbingCO()
		{
			return !AllActionsActivityStatesHandler.Instance.IsAnyActionRunning;
		}

		#endregion
	}
}
