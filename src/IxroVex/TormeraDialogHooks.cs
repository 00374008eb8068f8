using System;
using System.Linq;
using System.Windows;
using ManagedInterfaces;
using BelsaTra.Utils;
using IxroVex.TaskDialogs;

namespace IxroVex
{
	/// <summary>
	/// Sets the GUI hooks of TormeraGUICallbacks that the start provides: sign-in, password
	/// question, Facebook token (stand-in: the user enters the token), licence key entry, the
	/// questions before a recording starts and the about box.
	/// </summary>
	public static class TormeraDialogHooks
	{
		public static void Register(Func<Window> mainWindow)
		{
			TormeraGUICallbacks.Action_OpenLoginDialog = login => SignInWindow.Show(login, null, mainWindow());
			TormeraGUICallbacks.Action_ShowLoginDialogWithAboKey = (login, userName, aboKey) =>
			{
				SignInWindow.Show(login, userName, mainWindow());
				if (!string.IsNullOrEmpty(aboKey))
					LicensesManager.Instance?.RegisterLicense(aboKey);
			};
			// The server creates an account on the first sign-in with a new name.
			TormeraGUICallbacks.Action_CreateNewUserAndLogIn = (login, owner) => SignInWindow.Show(login, null, owner ?? mainWindow());
			TormeraGUICallbacks.Action_AskPassword = (userName, parent) =>
				TextInputWindow.Ask(GUIUtils.GetStringResource("Login_Title", "Sign in"),
					string.Format(GUIUtils.GetStringResource("Login_AskPassword", "Password of {0}:"), userName), string.Empty, true, parent ?? mainWindow());
			TormeraGUICallbacks.Action_GetFacebookAccessToken = (title, showTokenExpiredMessage) =>
				TextInputWindow.Ask(title, showTokenExpiredMessage
					? GUIUtils.GetStringResource("Login_Message_FB_InvalidOrExpiredToken", "The Facebook sign-in expired. Facebook access token:")
					: GUIUtils.GetStringResource("Login_FacebookToken", "Facebook access token:"), string.Empty, false, mainWindow());

			// questions before a recording starts (capture)
			TormeraGUICallbacks.Func_ShowComputerRunningOnBatteryDialog = () => askYesNo(mainWindow(),
				GUIUtils.GetStringResource("Capture_OnBattery_Question", "The computer runs on battery. Recording may stop when the battery runs low. Start recording anyway?"));
			TormeraGUICallbacks.Func_ShowRAMLimitsWarningDialog = videoConfig => askYesNo(mainWindow(),
				GUIUtils.GetStringResource("Capture_LowMemory_Question", "This computer has less memory than video recording needs, so the recording may stutter. Start recording anyway?"));
			TormeraGUICallbacks.Func_ShowIncompatibleApplicationsDialog = (config, applications) => askYesNo(mainWindow(),
				GUIUtils.GetStringResource("Capture_IncompatibleApps_Question", "These programs may disturb the recording:") + "\n\n"
				+ string.Join("\n", (applications ?? new System.Collections.Generic.List<Capture.IIncompatibleApplication>()).Select(a => a.Name))
				+ "\n\n" + GUIUtils.GetStringResource("Capture_StartAnyway_Question", "Start recording anyway?"));
			// the site login check before a TV programme plays: is the user logged in to the site?
			Capture.CaptureUICallbacks.Func_ShowCheckLoginDialogAsync = (url, script) => System.Threading.Tasks.Task.FromResult(askYesNo(mainWindow(),
				string.Format(GUIUtils.GetStringResource("Capture_CheckLogin_Question", "This programme plays only when you are logged in to its site:\n{0}\n\nAre you logged in there?"), url)));
			TormeraGUICallbacks.Action_ShowAbout = () => TaskDialog.ShowMessage(
				TormeraInfo.Instance.AppName4GUI + "\n" + GUIUtils.GetStringResource("About_Version", "Version") + " " + TormeraInfo.Instance.AppVersion
				+ (LicensesManager.Instance != null && LicensesManager.Instance.IsDemoLicense() ? "\n" + GUIUtils.GetStringResource("Options_Unregistered", "Unregistered version") : string.Empty),
				GUIUtils.GetStringResource("About_Title", "About"), TaskDialogCommonButtons.Close, mainWindow());

			Action<LicenseEditDialogParams> licenseDialog = p => showLicenseKeyDialog(p, mainWindow());
			TormeraGUICallbacks.Action_ShowLicenseEditDialog = licenseDialog;
			TormeraGUICallbacks.Action_ShowProductActivationDialog = licenseDialog;
		}

		private static bool askYesNo(Window owner, string question)
		{
			return TaskDialog.ShowMessage(question, TaskDialogCommonButtons.YesNo, owner) == TaskDialogSimpleResult.Yes;
		}

		/// <summary>
		/// Asks for a licence key and registers it; the licence check decides whether it counts.
		/// </summary>
		private static void showLicenseKeyDialog(LicenseEditDialogParams p, Window mainWindow)
		{
			p = p ?? new LicenseEditDialogParams();
			string key = TextInputWindow.Ask(p.captionOverride ?? GUIUtils.GetStringResource("License_Title", "Enter licence key"),
				p.contentOveride ?? GUIUtils.GetStringResource("License_Prompt", "Licence key:"), string.Empty, false, p.owner ?? mainWindow);
			if (!string.IsNullOrWhiteSpace(key) && LicensesManager.Instance != null)
			{
				bool wasDemo = LicensesManager.Instance.IsDemoLicense();
				LicensesManager.Instance.RegisterLicense(key.Trim());
				if (wasDemo && LicensesManager.Instance.IsDemoLicense())
				{
					TaskDialog.ShowMessage(GUIUtils.GetStringResource("License_NotAccepted", "The licence key was not accepted."),
						TaskDialogCommonButtons.Close, p.owner ?? mainWindow);
				}
			}
			p.actionAfterDialogClosing?.Invoke();
		}
	}
}
