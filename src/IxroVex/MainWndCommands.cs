using System;
using System.ComponentModel;
using BelsaTra.Utils;

namespace IxroVex
{
	/// <summary>
	/// Commands on the main window that come from outside it (tray notifier, other processes):
	/// show, minimize, close, stop all jobs, show the update dialog. The start connects them to
	/// the main window and the kernel with <see cref="connect"/>.
	/// </summary>
	public class MainWndCommands
	{
		public static MainWndCommands Instance { get; } = new MainWndCommands();

		/// <summary>
		/// Where the main window goes when minimized (the notifier's setting).
		/// </summary>
		public enum MinimizeBehavior
		{
			MinimizeToTaskbar = 0,
			MinimizeToTray = 1
		}

		private MainWndBase mainWnd;
		private TormeraKernelBase kernel;
		private Action stopAllAction;
		private Action showUpdateDialogAction;

		private MainWndCommands()
		{
			AllActionsActivityStatesHandler.Instance.PropertyChanged += onActivityStatesChanged;
		}

		public MinimizeBehavior CurrentMinimizeBehavior { get; private set; } = MinimizeBehavior.MinimizeToTaskbar;

		/// <summary>
		/// Raised when StopAllCommandAvailable changes.
		/// </summary>
		public event EventHandler StopAllCommandAvailableChanged;

		/// <summary>
		/// Some job runs or waits, so stop-all has something to stop.
		/// </summary>
		public bool StopAllCommandAvailable => AllActionsActivityStatesHandler.Instance.IsStopAllEnabled;

		private void onActivityStatesChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e == null || string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "IsStopAllEnabled")
			{
				StopAllCommandAvailableChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Called by the start once the window and kernel exist.
		/// </summary>
		public void connect(MainWndBase mainWindow, TormeraKernelBase tormeraKernel, Action stopAll, Action showUpdateDialog)
		{
			mainWnd = mainWindow;
			kernel = tormeraKernel;
			stopAllAction = stopAll;
			showUpdateDialogAction = showUpdateDialog;
		}

		public void Activate()
		{
			UIDispatcher.BeginInvoke(() =>
			{
				if (mainWnd == null)
					return;
				mainWnd.MinimizeOrRestoreMainWndAsync(false);
				mainWnd.activateMainWnd();
			});
		}

		public void activateAndShowUpdateDialog()
		{
			Activate();
			UIDispatcher.BeginInvoke(() => showUpdateDialogAction?.Invoke());
		}

		public void Minimize()
		{
			UIDispatcher.BeginInvoke(() => mainWnd?.MinimizeOrRestoreMainWndAsync(true));
		}

		public void ChangeMinimizeBehavior(MinimizeBehavior behavior)
		{
			CurrentMinimizeBehavior = behavior;
			Logger.Instance().WriteLog(LogLevels.logINFO, "MainWndCommands: minimize behaviour " + behavior);
		}

		/// <summary>
		/// Stops every running or waiting job.
		/// </summary>
		public void StopAll()
		{
			if (!StopAllCommandAvailable)
				return;
			UIDispatcher.BeginInvoke(() => stopAllAction?.Invoke());
		}

		/// <summary>
		/// Closes the program without asking (as the tray's exit does).
		/// </summary>
		public void Close()
		{
			kernel?.invokeCloseApplication();
		}
	}
}
