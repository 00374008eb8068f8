using System;
using System.Windows;
using ManagedInterfaces;
using BelsaTra.Utils;
using IxroVex.TaskDialogs;

namespace IxroVex
{
	/// <summary>
	/// Sets the GUI hooks of TormeraGUICallbacks that the start provides: sign-in, password
	/// question, Facebook token (stand-in: the user enters the token), licence key entry, and the
	/// program's task dialog.
	/// </summary>
	public static class TormeraDialogHooks
	{
		public static void Register(Func<Window> mainWindow)
		{
			TaskDialog.NewTaskDialogImpl = new NewTaskDialogImpl();
			TaskDialog.UseNewImplementation = true;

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

			Action<LicenseEditDialogParams> licenseDialog = p => showLicenseKeyDialog(p, mainWindow());
			TormeraGUICallbacks.Action_ShowLicenseEditDialog = licenseDialog;
			TormeraGUICallbacks.Action_ShowProductActivationDialog = licenseDialog;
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
