using System;
using System.Windows;
using System.Windows.Interop;
using IxroVex.DebuggingTool;
using IxroVex.TaskDialogs;
using BelsaTra.Utils;

namespace IxroVex
{
	/// <summary>
	/// The WPF application: creates the kernel, the main window, loads resources and skin, and
	/// runs the start (initializeComponentsAndInterfaces, initAllBusinessLogics, startAllOperations);
	/// at the end stops the kernel.
	/// </summary>
	public class App : Application
	{
		private IxroVexKernel kernel;
		private IxroVexMainWindow mainWindow;

		[STAThread]
		public static void Main(string[] args)
		{
			App app = new App();
			app.ShutdownMode = ShutdownMode.OnMainWindowClose;
			app.Run();
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			UIDispatcher.Dispatcher = Dispatcher;

			kernel = new IxroVexKernel();
			kernel.applyCommandLine(e.Args);
			kernel.prepare();

			// GUI hooks: sign-in, password, Facebook token and licence key forms.
			TormeraDialogHooks.Register(() => mainWindow);
			OptionsWindow.Register(() => kernel.GetTormeraInterfaces().getTormeraLogin(), () => mainWindow);

			kernel.initSkin();
			// the API/event log of the debug window: only when asked for (debug_settings.txt
			// "DebugWindow=1" or -debugwindow)
			if (Utils.DebugSettings.GetInt("DebugWindow", 0) != 0 || Array.Exists(e.Args, x => string.Equals(x, "-debugwindow", StringComparison.OrdinalIgnoreCase)))
				DebugWindowVm.Instance.Initialize();

			mainWindow = new IxroVexMainWindow(kernel);
			MainWindow = mainWindow;
			mainWindow.InitializeSizes(BelsaTra.BaseServicesNet.Config.Instance.GetInt(IxroVexKernel.key_AppZoomPercent));
			mainWindow.initWindowState(IxroVexKernel.loadAppWindowState());
			MainWndCommands.Instance.connect(mainWindow, kernel, kernel.StopAll, () => Dialog_API.DialogAPI.Instance.ShowUpdateDialog());

			mainWindow.SourceInitialized += (s, a) =>
			{
				HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(mainWindow).Handle);
				source?.AddHook(kernel.HwndSourceHookHandler);
			};
			mainWindow.Closed += Feedback.Instance.TriggerPostSessionFeedback;
			mainWindow.Closed += (s, a) => kernel.afterGuiWasClosed();
			mainWindow.Closing += (s, a) =>
			{
				// closing the window (X, Alt+F4) runs the kernel's exit sequence, which asks about
				// running jobs and closes the window itself at its end
				if (!kernel.IsExitInProgress)
				{
					a.Cancel = true;
					Dispatcher.BeginInvoke(new Action(() => kernel.exitTormera(true)));
					return;
				}
				kernel.saveAppWindowState(new AppWindowState
				{
					userSelected_GuiState = mainWindow.WindowState == WindowState.Maximized ? EGuiState.Maximized : EGuiState.Normal
				});
			};

			mainWindow.Show();
			TormeraNotifier.Instance.Initialize(mainWindow);
			TormeraNotifier.Instance.StartTormeraNotifier();
			if (TormeraInfo.Instance.IsStartedByInstaller && TormeraInfo.Instance.IsNotifierAllowed)
			{
				// first start after setup: the tray notifier starts with Windows (an update keeps the
				// user's choice)
				try
				{
					TormeraNotifierUtils.checkAutoStartWithWindows(kernel.IsUpdateOfOlderVersion);
				}
				catch (Exception ex)
				{
					Logger.Instance().WriteLog(LogLevels.logERROR, "App: notifier autostart: " + ex.Message);
				}
			}

			mainWindow.reinitTabButtons(kernel.getTabSelectionModel());
			if (!kernel.Start(mainWindow))
			{
				Logger.Instance().WriteLog(LogLevels.logERROR, "App: the start failed");
			}
			// the tab the user left at the last exit
			ManagedInterfaces.ETabButtonsSelection lastTab = (ManagedInterfaces.ETabButtonsSelection)ManagedConfig.CommonConfig.Instance.AppGuiTab;
			if (!kernel.isValidComponent(lastTab) || !mainWindow.SelectTab(lastTab, false))
				mainWindow.SelectTab(ManagedInterfaces.ETabButtonsSelection.BUTTON_DASHBOARD, true);
			connectTabNavigation();
			TormeraSearchStarter.Register(() => mainWindow);
			Installer.initCommunicator();
			Installer.signalExitInstaller();
		}

		/// <summary>
		/// Windows logs off or shuts down: the program closes without licence dialogs.
		/// </summary>
		protected override void OnSessionEnding(SessionEndingCancelEventArgs e)
		{
			base.OnSessionEnding(e);
			TormeraStatus.Instance.ShutDownInProgress = true;
			Dialog_API.DialogAPI.Instance.WindowsShuttingDown();
			kernel?.invokeCloseApplication();
		}

		/// <summary>
		/// Items of the Dialog API (and other tabs) that open a view of another tab: the tab is
		/// selected and the tab's logic navigates to the item.
		/// </summary>
		private void connectTabNavigation()
		{
			Dialog_API.DialogAPI.NavigateToItemFromOtherTab = (tab, item, text) =>
			{
				UIDispatcher.BeginInvoke(() =>
				{
					mainWindow.SelectTab(tab, true);
					if (item is Dialog_API.MusicSearchItem)
					{
						// the tab (search or wishes) is selected already
						TormeraSearchStarter.startSearch(Dialog_API.DialogAPI.createSearchProposal((Dialog_API.MusicSearchItem)item), () => null);
					}
					else if (item is Dialog_API.BroadcastNavigation)
					{
						if (tab == ManagedInterfaces.ETabButtonsSelection.BUTTON_RADIO)
							kernel.ComponentsHost.getComponent<IxroVex.AutoRipContext.RadioTormeraComponent>()?.getBusinessLogic()?.doServerRequest(ServerRequestType.navigate, item);
						else if (tab == ManagedInterfaces.ETabButtonsSelection.BUTTON_VIDEOS)
							kernel.ComponentsHost.getComponent<TVPrograms.TVProgramsTormeraComponent>()?.getBusinessLogic()?.doServerRequest(ServerRequestType.navigate, item);
					}
				});
			};
		}
	}
}
