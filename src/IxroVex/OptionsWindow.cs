/*
 * Builds the options dialog in code: a list of pages on the left and a host on the right whose
 * content is rebuilt from scratch each time a page is shown. Every action on a page (sign in or
 * out, Facebook link, licence key) runs and then shows the same page again, so the page reflects
 * the new state. Skin and zoom changes are written to config at once and pushed to the main
 * window; the server address is applied with its own button. Register hands a factory to
 * TormeraOptionsDialogHelper, which creates a new window for each opening.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using ManagedConfig;
using ManagedInterfaces;
using BelsaTra.Utils;
using IxroVex.TormeraServerAPI;

namespace IxroVex
{
	/// <summary>
	/// The options dialog of the start: account and licence (sign in/out, Facebook link, licences,
	/// licence key), user interface (skin, zoom) and general (server address). Its state is an
	/// OptionsDataModel; TormeraOptionsDialogHelper opens it.
	/// </summary>
	public class OptionsWindow : Window
	{
		/// <summary>
		/// Null when the registered login isn't a TormeraLogin; account actions then only refresh
		/// the page.
		/// </summary>
		private readonly TormeraLogin login;
		/// <summary>
		/// Serves as owner and zoom target. Without it, the dialog uses the default start position
		/// and the zoom section is left out.
		/// </summary>
		private readonly MainWndBase mainWindow;
		private readonly ListBox pages = new ListBox { MinWidth = 160, Margin = new Thickness(0, 0, 8, 0) };
		private readonly ContentControl pageHost = new ContentControl { MinWidth = 360, MinHeight = 240 };

		public OptionsDataModel DataModel { get; } = new OptionsDataModel();

		public OptionsWindow(TormeraLogin login, MainWndBase mainWindow, EOptionsPages firstPage)
		{
			this.login = login;
			this.mainWindow = mainWindow;
			Title = GUIUtils.GetStringResource("Options_Title", "Options");
			SizeToContent = SizeToContent.WidthAndHeight;
			if (mainWindow != null)
			{
				Owner = mainWindow;
				WindowStartupLocation = WindowStartupLocation.CenterOwner;
			}

			DataModel.VisiblePages = new List<EOptionsPages> { EOptionsPages.AccountLicence, EOptionsPages.UserInterface, EOptionsPages.General };
			foreach (EOptionsPages p in DataModel.VisiblePages)
				pages.Items.Add(p);
			// Runs for every selection, including the first one, which is set at the end of the
			// constructor.
			pages.SelectionChanged += (s, e) => { if (pages.SelectedItem is EOptionsPages) showPage((EOptionsPages)pages.SelectedItem); };

			DockPanel root = new DockPanel { Margin = new Thickness(12) };
			Button close = new Button { Content = GUIUtils.GetStringResource("Options_Close", "Close"), MinWidth = 75, IsCancel = true, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
			close.Click += (s, e) => Close();
			root.Children.Add(close);
			DockPanel.SetDock(close, Dock.Bottom);
			root.Children.Add(pages);
			DockPanel.SetDock(pages, Dock.Left);
			root.Children.Add(pageHost);
			Content = root;

			// Set last, once the host is in place, so the handler renders the first page. A
			// requested page that isn't in the list opens account and licence instead.
			pages.SelectedItem = DataModel.VisiblePages.Contains(firstPage) ? firstPage : EOptionsPages.AccountLicence;
		}

		private void showPage(EOptionsPages page)
		{
			DataModel.CurrentPage = page;
			// The header text comes from the resource named after the page, falling back to the
			// enum name.
			DataModel.CurrentPageHeader = GUIUtils.GetStringResource("Options_Page_" + page, page.ToString());
			StackPanel panel = new StackPanel();
			panel.Children.Add(new TextBlock { Text = DataModel.CurrentPageHeader, FontSize = 15, Margin = new Thickness(0, 0, 0, 8) });
			switch (page)
			{
				case EOptionsPages.AccountLicence: fillAccountPage(panel); break;
				case EOptionsPages.UserInterface: fillUserInterfacePage(panel); break;
				// General and any other page end up here.
				default: fillGeneralPage(panel); break;
			}
			pageHost.Content = panel;
		}

		private void fillAccountPage(StackPanel panel)
		{
			TormeraLoginDataModel account = TormeraLoginDataModel.Instance;
			panel.Children.Add(new TextBlock
			{
				Text = account.IsAnonymousLogin ? GUIUtils.GetStringResource("Options_NotSignedIn", "Not signed in")
					: string.Format(GUIUtils.GetStringResource("Options_SignedInAs", "Signed in as {0}"), account.LoginedUsername),
				Margin = new Thickness(0, 0, 0, 4)
			});
			if (account.SignInButtonState != 2)
			{
				Button signInOut = new Button
				{
					Content = account.IsAnonymousLogin ? GUIUtils.GetStringResource("Login_SignIn", "Sign in") : GUIUtils.GetStringResource("Login_SignOut", "Sign out"),
					HorizontalAlignment = HorizontalAlignment.Left, MinWidth = 100, Margin = new Thickness(0, 0, 0, 4)
				};
				signInOut.Click += (s, e) =>
				{
					// Reads the login state at click time rather than from the captured account,
					// which may be out of date after an earlier action.
					if (TormeraLoginDataModel.Instance.IsAnonymousLogin)
						login?.openLogInDialog();
					else
						login?.signOut(new WindowInteropHelper(this).Handle);
					showPage(EOptionsPages.AccountLicence);
				};
				panel.Children.Add(signInOut);
			}
			// Facebook linking is offered only to a signed-in user.
			if (!account.IsAnonymousLogin)
			{
				Button facebook = new Button
				{
					Content = account.IsFbLogined ? GUIUtils.GetStringResource("Login_FB_Disconnect", "Disconnect Facebook") : GUIUtils.GetStringResource("Login_FB_Connect", "Connect Facebook"),
					HorizontalAlignment = HorizontalAlignment.Left, MinWidth = 100, Margin = new Thickness(0, 0, 0, 8)
				};
				facebook.Click += (s, e) =>
				{
					if (TormeraLoginDataModel.Instance.IsFbLogined)
						login?.disconnectFb();
					else
						login?.tryLoginWithFacebook(Title, this);
					showPage(EOptionsPages.AccountLicence);
				};
				panel.Children.Add(facebook);
			}

			panel.Children.Add(new TextBlock { Text = GUIUtils.GetStringResource("Options_Licences", "Licences"), FontWeight = FontWeights.Bold, Margin = new Thickness(0, 8, 0, 4) });
			// A missing licence manager gives an empty list, which shows as unregistered.
			List<LicenseData> licences = LicensesManager.Instance?.getLicensesDisplayList() ?? new List<LicenseData>();
			if (licences.Count == 0)
			{
				panel.Children.Add(new TextBlock { Text = GUIUtils.GetStringResource("Options_Unregistered", "Unregistered version") });
			}
			foreach (LicenseData l in licences)
			{
				panel.Children.Add(new TextBlock { Text = l.DisplayString });
			}
			Button enterKey = new Button { Content = GUIUtils.GetStringResource("License_Title", "Enter licence key"), HorizontalAlignment = HorizontalAlignment.Left, MinWidth = 100, Margin = new Thickness(0, 8, 0, 0) };
			enterKey.Click += (s, e) =>
			{
				LicensesManager.Instance?.openEditLicenseDlg(new LicenseEditDialogParams { owner = this });
				showPage(EOptionsPages.AccountLicence);
			};
			panel.Children.Add(enterKey);
		}

		private void fillUserInterfacePage(StackPanel panel)
		{
			panel.Children.Add(new TextBlock { Text = GUIUtils.GetStringResource("Options_Skin", "Skin") });
			ComboBox skins = new ComboBox { MinWidth = 200, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 2, 0, 8), DisplayMemberPath = "DisplayedValue" };
			List<SkinFrameStrings> available = TormeraView.Instance?.getAvailableSkinList() ?? new List<SkinFrameStrings>();
			foreach (SkinFrameStrings skin in available)
				skins.Items.Add(skin);
			// Selected before the handler is attached, so showing the current skin doesn't reload
			// it. If no name matches case-insensitively, nothing is selected.
			skins.SelectedItem = available.FirstOrDefault(x => string.Equals(x.SkinName, CommonConfig.Instance.CurrentSkinName, StringComparison.OrdinalIgnoreCase));
			skins.SelectionChanged += (s, e) =>
			{
				SkinFrameStrings chosen = skins.SelectedItem as SkinFrameStrings;
				// Picking the skin already in use does nothing.
				if (chosen == null || string.Equals(chosen.SkinName, CommonConfig.Instance.CurrentSkinName, StringComparison.OrdinalIgnoreCase))
					return;
				CommonConfig.Instance.CurrentSkinName = chosen.SkinName;
				mainWindow?.LoadWpfSkin();
			};
			panel.Children.Add(skins);

			if (mainWindow != null)
			{
				panel.Children.Add(new TextBlock { Text = GUIUtils.GetStringResource("Options_Zoom", "Zoom") });
				ComboBox zooms = new ComboBox { MinWidth = 120, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 2, 0, 8), DisplayMemberPath = "DisplayedValue" };
				List<ZoomFactorStrings> factors = mainWindow.getZoomFactorList();
				foreach (ZoomFactorStrings z in factors)
					zooms.Items.Add(z);
				int percent = BelsaTra.BaseServicesNet.Config.Instance.GetInt(IxroVexKernel.key_AppZoomPercent);
				// A stored 110 selects the factor whose value times 100 rounds to 110. The
				// rounding is needed because a double product such as 1.1 × 100 need not land
				// exactly on the integer.
				zooms.SelectedItem = factors.FirstOrDefault(z => (int)Math.Round(z.ZoomFactor * 100) == percent);
				zooms.SelectionChanged += (s, e) =>
				{
					ZoomFactorStrings chosen = zooms.SelectedItem as ZoomFactorStrings;
					if (chosen == null)
						return;
					int newPercent = (int)Math.Round(chosen.ZoomFactor * 100);
					// Config is written before the window re-zooms, so the stored value and the
					// applied value agree.
					BelsaTra.BaseServicesNet.Config.Instance.Set(IxroVexKernel.key_AppZoomPercent, newPercent);
					mainWindow.ZoomHasChangeInOptions(newPercent);
				};
				panel.Children.Add(zooms);
			}
		}

		private void fillGeneralPage(StackPanel panel)
		{
			panel.Children.Add(new TextBlock { Text = GUIUtils.GetStringResource("Options_ServerAddress", "Server address (host:port)") });
			TextBox address = new TextBox { Text = CommonConfig.Instance.TormeraServerAddress ?? string.Empty, MinWidth = 240, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 2, 0, 8) };
			panel.Children.Add(address);
			Button apply = new Button { Content = GUIUtils.GetStringResource("Options_Apply", "Apply"), MinWidth = 75, HorizontalAlignment = HorizontalAlignment.Left };
			apply.Click += (s, e) =>
			{
				string value = address.Text.Trim();
				// Compares the trimmed text; a blank or unchanged address is ignored.
				if (value.Length == 0 || value == CommonConfig.Instance.TormeraServerAddress)
					return;
				// The address is saved before anything else. Discovery and the new session then
				// run on a worker thread so the dialog isn't held up, using the first server
				// found.
				CommonConfig.Instance.TormeraServerAddress = value;
				// a new address takes effect with a new discovery and a session on the server it names
				System.Threading.Tasks.Task.Run(() => TormeraSessions.TormeraSession.Instance.createNewSession(DiscoveryAPI.DiscoverServers().FirstOrDefault()));
			};
			panel.Children.Add(apply);
		}

		/// <summary>
		/// Lets TormeraOptionsDialogHelper open this dialog.
		/// </summary>
		public static void Register(Func<ITormeraLogin> login, Func<MainWndBase> mainWindow)
		{
			// The factories are called on each opening, so the current login and main window are
			// used. A modal opening blocks until the dialog closes.
			TormeraOptionsDialogHelper.setOptionsDialogOpener((page, modal) =>
			{
				OptionsWindow w = new OptionsWindow(login() as TormeraLogin, mainWindow(), page);
				if (modal)
					w.ShowDialog();
				else
					w.Show();
			});
		}
	}
}
