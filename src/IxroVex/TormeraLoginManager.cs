/*
 * A singleton that switches the application between the anonymous account and a signed-in account.
 * Each switch creates a new server session, saves the account to configuration, and notifies
 * TormeraAccountChanged subscribers and then TormeraSync, passing whether synchronized user data
 * is kept. firstLogin runs at startup. logIn works only while anonymous, and signOut asks the user
 * whether to keep data. readAccountFromRegistry restores an account from configuration, telling
 * token logins from password logins.
 */
using System;
using System.Net.NetworkInformation;
using System.Windows;
using IxroVex.TormeraServerAPI;
using IxroVex.TormeraSessions;
using IxroVex.TormeraSync;
using IxroVex.Common;
using IxroVex.TaskDialogs;
using IxroVex.Utils;
using fastJSON;
using ManagedConfig;
using ManagedInterfaces;
using BelsaTra.Utils;
using RSControls;
using JSON = fastJSON.JSON;
using MessageBox = System.Windows.MessageBox;

namespace IxroVex
{
    public class TormeraLoginManager
    {
        /// <summary>
        /// Created eagerly; the private constructor keeps this the only instance.
        /// </summary>
        public static TormeraLoginManager Instance { get; private set; } = new TormeraLoginManager();

        /// <summary>
        /// notifies registered listeners on login change
        /// </summary>
        /// <param name="keepSyncData"></param>
        private void notifyAllOnLoginChanged(bool keepSyncData)
        {
            // Reads the current session's account, so this must run after the new session exists.
            UserDataEvents.AccountLogin(TormeraSession.Instance.CurrentAccount.Username);;

            // notify others
            Logger.Instance().WriteLog(LogLevels.PRIO_LOG_DEBUG, "TormeraLoginManager: notify listeners (TormeraShare) on account change BEGIN");
            // Subscribers run synchronously on the calling thread, before TormeraSync is told of
            // the change.
            TormeraAccountChanged?.Invoke(keepSyncData);
            Logger.Instance().WriteLog(LogLevels.PRIO_LOG_DEBUG, "TormeraLoginManager: notify listeners (TormeraShare) on account change END");

            Logger.Instance().WriteLog(LogLevels.PRIO_LOG_DEBUG, "TormeraLoginManager: notify TormeraSync on account change BEGIN");
            TormeraSync.TormeraSync.Instance().onAccountChanged(keepSyncData);
            Logger.Instance().WriteLog(LogLevels.PRIO_LOG_DEBUG, "TormeraLoginManager: notify TormeraSync on account change END");
        }

        private TormeraLoginDataModel dataModel = TormeraLoginDataModel.Instance;

        private TormeraLoginManager()
        {
        }

        public void firstLogin()
        {
            // The callback is registered before the first session is opened, so a forced logout
            // during startup can already show its message.
            TormeraSessionBase.ActionShowMessageOnForceLogout = ShowMessageOnForceLogout;
            TormeraSession.Instance.createNewSession(null, false, null, TormeraSessionBase.NewSessionRequestReason.Startup);
        }

        public bool logIn(TormeraLoginAccount newAccount)
        {
            // A signed-in user must sign out first; otherwise nothing is attempted and false is
            // returned.
            if (!TormeraSession.Instance.CurrentAccount.IsAnonymous)
            {
                return false;
            }

            // The flag brackets only the blocking session request, so connection checks made
            // meanwhile do not mark the app as offline.
            InternetStatus.Instance.DontSetNoInternetFlag_LoginInProgress = true; // don't say that we are offline while the user is signing in
            SessionAPI.InitSessionResponseType sessionCreationStatus = TormeraSession.Instance.createNewSession(newAccount, true, null, TormeraSessionBase.NewSessionRequestReason.AccountChange);
            InternetStatus.Instance.DontSetNoInternetFlag_LoginInProgress = false; // the login request is finished so now we want to know if we are offline again

            if (sessionCreationStatus == SessionAPI.InitSessionResponseType.OK)
            {
                // The account is saved only after a successful session, taken from CurrentAccount
                // as the session now holds it.
                saveAccountDataInRegistry(TormeraSession.Instance.CurrentAccount);

                notifyAllOnLoginChanged(true);
                return true;
            }

            // An authentication failure shows the invalid-account text, and any other non-OK
            // status shows the generic error. If the resource is missing or empty, no dialog
            // appears.
            string resourceKey = sessionCreationStatus == SessionAPI.InitSessionResponseType.AuthenticationFailure ? "Login_Message_InvalidAccount" : "Login_Message_SessionCreationError";
            string message = GUIUtils.GetStringResource(resourceKey);
            if (!string.IsNullOrEmpty(message))
            {
                TaskDialog.Show(new MainInstructionAndContent(message, MainInstructionAndContent.Separator.EmptyLine));
            }

            return false;
        }

        public void signOut(Window parent)
        {
            TaskDialogOptions options = TaskDialogOptions.Default;

            options.Owner = parent;

            options.Title = GUIUtils.GetResource("KeepUserDataOnLogout_Title") as string;
            options.MainInstruction = GUIUtils.GetResource("KeepUserDataOnLogout_MainInstructions") as string;
            options.CommonButtons = TaskDialogCommonButtons.Cancel; // only cancel button as common button
            options.CommandButtons = new[] { GUIUtils.GetStringResource("KeepUserDataOnLogout_Button_KeepUserData"), GUIUtils.GetStringResource("KeepUserDataOnLogout_Button_ClearUserData")};
            // Index 1 is the clear-user-data button, so a fresh start is the default.
            options.DefaultButtonIndex = 1; // set fresh start as default button.

            TaskDialogResult dialogResult = TaskDialog.Show(options);
            // Cancel or closing the dialog gives no command result, so the account stays as it is.
            if (dialogResult.CommandButtonResult.HasValue)
            {
                // Index 0 is the keep-user-data button.
                bool keepSyncData = dialogResult.CommandButtonResult.Value == 0;

                TormeraLoginAccount anonymousAccount = TormeraSession.Instance.AnonymousAccount;
                TormeraSession.Instance.createNewSession(anonymousAccount, keepSyncData, null, TormeraSessionBase.NewSessionRequestReason.AccountChange);

                // Saving the anonymous account clears the stored username, password and token.
                saveAccountDataInRegistry(anonymousAccount);

                notifyAllOnLoginChanged(keepSyncData);
            }
        }

        private static void ShowMessageOnForceLogout()
        {
            // Skipped when the installer started the app. Otherwise the dialog is queued on the UI
            // dispatcher, so this callback can be raised from any thread.
            if (!TormeraInfo.Instance.IsStartedByInstaller) // do not show at startup when started by installer
            {
                UIDispatcher.BeginInvoke(() =>
                {
                    TaskDialog.ShowMessage(GUIUtils.GetStringResource("Login_Message_ForceLogout"), TormeraInfo.Instance.AppName4GUI, TaskDialogCommonButtons.OK, TaskDialogIcon.Information);
                });
            }
        }

        /// <summary>
        /// returns false if the username is not valid - for instance if a character is included which is used as a separator in the sync algorithm of RSSyncServerConnector
        /// </summary>
        /// <returns>true, if username is a valid username, false otherwise</returns>
        public bool isValidUsername(string username)
        {
            // Example: "a/b" and "c:d" are rejected, "user.name" is accepted.
            if (string.IsNullOrEmpty(username))
            {
                return false;
            }

            if (username.Contains(":"))
            {
                return false;
            }

            if (username.Contains("\\"))
            {
                return false;
            }

            if (username.Contains("/"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Registers an listener which can be used from any class to get notification on signin/out
        /// </summary>
        public event Action<bool> TormeraAccountChanged;

        /// <summary>
        /// Returns null when no username is stored. A stored token takes precedence; otherwise a
        /// password starting with "facebook_" is treated as a token, and any other password gives a
        /// standard account.
        /// </summary>
        public static TormeraLoginAccount readAccountFromRegistry()
        {
            string userName = CommonConfig.Instance.LoginUsername;
            if (string.IsNullOrEmpty(userName))
            {
                return null;
            }

            // read facebook token
            if (!string.IsNullOrEmpty(CommonConfig.Instance.FbAuthToken))
            {
                return new FacebookLoginAccount(userName, CommonConfig.Instance.FbAuthToken);
            }
            else
            {
                string password = RSConfigWrapper.Instance.getCommonConfig().getLoginPassword();

                // read facebook token
                if (password.StartsWith("facebook_"))
                {
                    // Replace removes every occurrence of the marker, not just the leading one:
                    // "facebook_abc" becomes "abc".
                    return new FacebookLoginAccount(userName, password.Replace("facebook_", string.Empty));
                }

                // read standard user
                return new TormeraLoginAccount(userName, password);
            }
        }

        /// <summary>
        /// Each branch clears the other kind of credential, so readAccountFromRegistry can tell
        /// token and password logins apart. Anonymous accounts store an empty username and
        /// password.
        /// </summary>
        private static void saveAccountDataInRegistry(TormeraLoginAccount account)
        {
            FacebookLoginAccount fbAccount = account as FacebookLoginAccount;

            if (fbAccount != null)
            {
                CommonConfig.Instance.LoginUsername = fbAccount.Username;
                CommonConfig.Instance.FbAuthToken = fbAccount.FbAuthToken;

                // reset standard user registry data
                RSConfigWrapper.Instance.getCommonConfig().setLoginPassword(String.Empty);
            }
            else
            {
                CommonConfig.Instance.LoginUsername = account.IsAnonymous ? String.Empty : account.Username;

                RSConfigWrapper.Instance.getCommonConfig().setLoginPassword(account.IsAnonymous ? String.Empty : account.Password);
                CommonConfig.Instance.FbAuthToken = String.Empty;
            }
        }
    }
}
