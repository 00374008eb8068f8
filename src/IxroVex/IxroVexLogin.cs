using System;
using System.Windows;
using System.Windows.Interop;
using ManagedInterfaces;
using IxroVex.TaskDialogs;
using BelsaTra.Utils;

namespace IxroVex
{
	/// <summary>
	/// The login the kernel hands out: TormeraLogin with the sign-out question (keep the synced
	/// data of the account on this computer or start fresh), as the program's other login asks it.
	/// </summary>
	public class IxroVexLogin : TormeraLogin
	{
		public IxroVexLogin(ICommonConfig commonConfig) : base(commonConfig)
		{
			Title_TormeraAccount = GUIUtils.GetStringResource("Login_Title", "Tormera account");
		}

		/// <summary>
		/// False when the user cancelled; keepData tells whether the data stays.
		/// </summary>
		protected override bool askUserHowToLogout(IntPtr parentHwnd, ref bool keepData)
		{
			TaskDialogOptions options = TaskDialogOptions.Default;
			options.Owner = ownerOf(parentHwnd);
			options.Title = GUIUtils.GetStringResource("KeepUserDataOnLogout_Title", "Sign out");
			options.MainInstruction = GUIUtils.GetStringResource("KeepUserDataOnLogout_MainInstructions", "Keep your data on this computer?");
			options.CommonButtons = TaskDialogCommonButtons.Cancel;
			options.CommandButtons = new[]
			{
				GUIUtils.GetStringResource("KeepUserDataOnLogout_Button_KeepUserData", "Keep my data"),
				GUIUtils.GetStringResource("KeepUserDataOnLogout_Button_ClearUserData", "Start fresh")
			};
			options.DefaultButtonIndex = 1;

			TaskDialogResult result = TaskDialog.Show(options);
			if (result == null || !result.CommandButtonResult.HasValue)
				return false;
			keepData = result.CommandButtonResult.Value == 0;
			return true;
		}

		private static Window ownerOf(IntPtr hwnd)
		{
			if (Application.Current == null)
				return null;
			foreach (Window w in Application.Current.Windows)
			{
				if (new WindowInteropHelper(w).Handle == hwnd)
					return w;
			}
			return Application.Current.MainWindow;
		}
	}
}
