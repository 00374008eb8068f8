/*
 * A WPF window built in code that fills the kernel's main-window role: a top bar with update,
 * buy-now and options buttons, and a left column of tab buttons rebuilt from the kernel's tab
 * model. The Dialog API drives the two top buttons through a refresh callback set in the
 * constructor, and the licence state drives the title. Tab switches are checked against the
 * current tab model unless forced, and the chosen tab is then published to MainWndStatus. Zoom is
 * a single scale transform over the whole window, picked from a fixed list of factors.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ManagedInterfaces;
using ManagedConfig;
using BelsaTra.Utils;

namespace IxroVex
{
	/// <summary>
	/// The program's main window: holds the tab buttons of the edition and does the window work
	/// the kernel asks for (zoom, position, minimize/restore, close).
	/// </summary>
	public class IxroVexMainWindow : MainWndBase
	{
		/// <summary>
		/// Set by reinitTabButtons. While it is null, SelectTab accepts any tab.
		/// </summary>
		private TabButtonSelectionModel tabSelectionModel;
		private readonly StackPanel tabButtonsPanel = new StackPanel { Orientation = Orientation.Vertical };
		/// <summary>
		/// Both Dialog API buttons start collapsed; only refreshDialogApiButtons shows them.
		/// </summary>
		private readonly Button buyNowButton = new Button { Margin = new Thickness(2), Visibility = Visibility.Collapsed };
		private readonly Button updateButton = new Button { Margin = new Thickness(2), Visibility = Visibility.Collapsed };
		private double zoomFactor = 1.0;
		/// <summary>
		/// Nesting counter: each pause adds one, and each unpause removes one but never takes it
		/// below zero.
		/// </summary>
		private int rotatingBackgroundsPauseCount;

		public IxroVexMainWindow(TormeraKernelBase kernel)
		{
			tormeraKernel = kernel;
			Title = TormeraInfo.Instance.AppName4GUI;
			Width = 1280;
			Height = 800;
			DockPanel root = new DockPanel();
			StackPanel topBar = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
			topBar.Children.Add(updateButton);
			topBar.Children.Add(buyNowButton);
			Button optionsButton = new Button { Content = GUIUtils.GetStringResource("Options_Title", "Options"), Margin = new Thickness(2) };
			optionsButton.Click += (s, e) => TormeraOptionsDialogHelper.openOptionsDialog(EOptionsPages.AccountLicence);
			topBar.Children.Add(optionsButton);
			root.Children.Add(topBar);
			DockPanel.SetDock(topBar, Dock.Top);
			root.Children.Add(tabButtonsPanel);
			DockPanel.SetDock(tabButtonsPanel, Dock.Left);
			Content = root;
			buyNowButton.Click += (s, e) => Dialog_API.DialogAPI.Instance.openBuyNowDialog();
			updateButton.Click += (s, e) => Dialog_API.DialogAPI.Instance.ShowUpdateDialog();
			// The Dialog API may call this from any thread, so the refresh is queued onto this
			// window's dispatcher, where its buttons can be touched.
			Dialog_API.DialogAPI.Instance.actionRefreshButtons = () => Dispatcher.BeginInvoke(new Action(refreshDialogApiButtons));
			Loaded += (s, e) => OnMainWndLoaded();
		}

		public override void ApplyNullChrome() { WindowStyle = WindowStyle.None; }

		public override void ApplyChrome() { WindowStyle = WindowStyle.SingleBorderWindow; }

		/// <summary>This window has no thread monitor, and keeps no list of the components' data models and business logics.</summary>
		public override void StartThreadMonitor() { }

		public override void StopThreadMonitor() { }

		public override void afterGuiIsDisplayed()
		{
			updateBuyNowButtonState();
		}

		public override void relayout()
		{
			// Marks the measure as stale and then runs layout at once, so sizes are current when
			// relayout returns.
			InvalidateMeasure();
			UpdateLayout();
		}

		public override void AddDataModel(object dataModel) { }

		public override void AddBusinessLogic(object bussinessLogic) { }

		public override void MinimizeOrRestoreMainWndAsync(bool bMinimize)
		{
			Dispatcher.BeginInvoke(new Action(() =>
			{
				WindowState = bMinimize ? WindowState.Minimized : WindowState.Normal;
				// Only the minimize-to-tray behaviour also removes the taskbar entry.
				if (bMinimize && MainWndCommands.Instance.CurrentMinimizeBehavior == MainWndCommands.MinimizeBehavior.MinimizeToTray)
					ShowInTaskbar = false;
			}));
		}

		public override void MoveMainWndToBottomRightAsync()
		{
			Dispatcher.BeginInvoke(new Action(() =>
			{
				// Queued, so ActualWidth and ActualHeight are read after pending layout. For
				// example, a work-area right edge of 1920 and a width of 1280 put Left at 640.
				Rect area = SystemParameters.WorkArea;
				Left = area.Right - ActualWidth;
				Top = area.Bottom - ActualHeight;
			}));
		}

		public override bool switchTab(ETabButtonsSelection newTab, bool requestedFromBusinessLogic, bool sendStatistics, bool forceAllowTabSwitch, bool useDispatcher)
		{
			// A queued switch returns true before SelectTab runs, so the caller doesn't learn of a
			// refusal. The direct path returns SelectTab's own answer.
			if (useDispatcher)
			{
				Dispatcher.BeginInvoke(new Action(() => SelectTab(newTab, forceAllowTabSwitch)));
				return true;
			}
			return SelectTab(newTab, forceAllowTabSwitch);
		}

		public override void PauseRotatingBackgrounds() { rotatingBackgroundsPauseCount++; }

		public override void UnPauseRotatingBackgrounds() { if (rotatingBackgroundsPauseCount > 0) rotatingBackgroundsPauseCount--; }

		public override void InitializeSizes(int registryZoom)
		{
			List<ZoomFactorStrings> zooms = getZoomFactorList();
			// For example, 125 gives 1.25, which is in the list. 130 gives 1.3, which isn't, so
			// the zoom falls back to 1.0. The 0.001 tolerance absorbs rounding in the double
			// division.
			double wanted = registryZoom / 100.0;
			if (!zooms.Exists(z => Math.Abs(z.ZoomFactor - wanted) < 0.001))
				wanted = 1.0;
			zoomFactor = wanted;
			GUIUtils.ZoomFactor = zoomFactor;
			// Scaling the window's layout scales every child with it, so no control is resized one
			// by one.
			LayoutTransform = new System.Windows.Media.ScaleTransform(zoomFactor, zoomFactor);
		}

		public override void ZoomHasChangeInOptions(int newPercent)
		{
			InitializeSizes(newPercent);
		}

		public override void initWindowState(AppWindowState windowState)
		{
			if (windowState == null)
				return;
			switch (windowState.userSelected_GuiState)
			{
				// Full screen has no window state of its own here and shows as maximized.
				case EGuiState.Maximized:
				case EGuiState.FullScreen:
					WindowState = WindowState.Maximized;
					break;
				case EGuiState.Minimized:
					WindowState = WindowState.Minimized;
					break;
				default:
					WindowState = WindowState.Normal;
					break;
			}
		}

		public override void updateBuyNowButtonState()
		{
			// A missing licence manager counts as demo, so the title gets the unregistered suffix.
			bool demo = LicensesManager.Instance == null || LicensesManager.Instance.IsDemoLicense();
			Title = TormeraInfo.Instance.AppName4GUI + (demo ? " (unregistered)" : string.Empty);
		}

		public override void updateDemoLinkState_OnLicenseChanged()
		{
			updateBuyNowButtonState();
			refreshDialogApiButtons();
		}

		/// <summary>
		/// The buy-now and update buttons as the Dialog API (server and licence) says.
		/// </summary>
		private void refreshDialogApiButtons()
		{
			Dialog_API.BuyNowButtonData buyNow = Dialog_API.DialogAPI.Instance.GetBuyNowButtonData();
			// A null reply or the NONE state hides the button. Otherwise an empty caption falls
			// back to the default text.
			bool showBuyNow = buyNow != null && buyNow.state != EnumBuyNowButtonStateType.BUY_BUTTON_TYPE_NONE;
			buyNowButton.Visibility = showBuyNow ? Visibility.Visible : Visibility.Collapsed;
			if (showBuyNow)
			{
				buyNowButton.Content = string.IsNullOrEmpty(buyNow.caption) ? "Buy now" : buyNow.caption;
				buyNowButton.ToolTip = buyNow.tooltip;
				buyNowButton.IsEnabled = buyNow.isEnabled;
			}
			Dialog_API.UpdateButtonData update = Dialog_API.DialogAPI.Instance.GetUpdateButtonData();
			bool showUpdate = update != null && update.IsVisible;
			updateButton.Visibility = showUpdate ? Visibility.Visible : Visibility.Collapsed;
			if (showUpdate)
			{
				updateButton.Content = string.IsNullOrEmpty(update.Caption) ? "Update" : update.Caption;
				updateButton.ToolTip = update.Tooltip;
			}
		}

		public override void OnMainWndLoaded()
		{
			activateMainWnd();
			afterGuiIsDisplayed();
		}

		public override void reinitTabButtons(TabButtonSelectionModel model)
		{
			tabSelectionModel = model;
			// The old buttons are always removed. A null model leaves the column empty and
			// SelectTab unchecked.
			tabButtonsPanel.Children.Clear();
			if (model == null)
				return;
			foreach (TabButtonSelectionData data in model.LstTabButtonSelectionData)
			{
				if (!data.IsButtonVisible)
					continue;
				ETabButtonsSelection tab = data.TabButtonsSelection;
				Button b = new Button { Content = tab.ToString(), Margin = new Thickness(2) };
				// tab is a fresh local on each pass, so each button selects its own tab. Clicks
				// are not forced, so the model's check applies.
				b.Click += (s, e) => SelectTab(tab, false);
				tabButtonsPanel.Children.Add(b);
			}
		}

		public override void RepositionMainWindow(Rect? rRegistry, bool wantFullScreen)
		{
			// An empty registry rectangle keeps the current bounds. The status always records the
			// bounds in effect afterwards.
			if (rRegistry.HasValue && !rRegistry.Value.IsEmpty)
			{
				Rect r = rRegistry.Value;
				Left = r.Left;
				Top = r.Top;
				Width = r.Width;
				Height = r.Height;
			}
			if (wantFullScreen)
				WindowState = WindowState.Maximized;
			MainWndStatus.Instance.MainWndRect = new Rect(Left, Top, Width, Height);
		}

		public override void stopBeforeClosing()
		{
			StopThreadMonitor();
			// Without an application, the loop runs over an empty collection. Only windows owned
			// by this one are closed.
			foreach (Window w in Application.Current?.Windows ?? new WindowCollection())
			{
				if (w != this && w.Owner == this)
					w.Close();
			}
		}

		public override void LoadWpfSkin()
		{
			// Resources are loaded first so that OnSkinChanged sees the new skin.
			TormeraResourcesLoader.LoadCurrentSkinResources();
			OnSkinChanged();
		}

		public override bool SelectTab(ETabButtonsSelection tabSelection, bool forceAllowTabSwitch)
		{
			if (!forceAllowTabSwitch && tabSelectionModel != null && !tabSelectionModel.isValidComponent(tabSelection))
				return false;
			activeTab = tabSelection;
			// The cast goes by number, so each tab value must match the TormeraTabViews member
			// with the same value.
			MainWndStatus.Instance.CurrentTabSelection = (TormeraTabViews)(int)tabSelection;
			return true;
		}

		public override List<ZoomFactorStrings> getZoomFactorList()
		{
			// These are the factors InitializeSizes accepts; any stored percent outside this list
			// falls back to 100.
			return new List<ZoomFactorStrings>
			{
				new ZoomFactorStrings(0.8), new ZoomFactorStrings(0.9), new ZoomFactorStrings(1.0),
				new ZoomFactorStrings(1.1), new ZoomFactorStrings(1.25), new ZoomFactorStrings(1.5)
			};
		}

		public override void showStationsRestrictionsDialog()
		{
			TormeraOptionsDialogHelper.openOptionsDialog(EOptionsPages.RadioWish);
		}

		public override void showFilterSettingsAdvancedDialog()
		{
			TormeraOptionsDialogHelper.openOptionsDialog(EOptionsPages.RadioWish);
		}
	}
}
