/*
 * Manages which account the application is logged in with: either a fixed anonymous account built
 * from configuration, or a named account whose credentials are stored in configuration and
 * restored on the next start. Every switch first goes through setCurrentAccount, which writes the
 * stored credentials. updateDataModelWithCurrentAccount then publishes the state to the shared
 * TormeraLoginDataModel, and a new TormeraSession session follows. The constructor only prepares
 * the account; firstLogin creates the first session. Facebook login maps an access token to an
 * account through FacebookAPI and may fall back to a password prompt; successful logins and
 * sign-outs notify subscribers and TormeraSync.
 */
using System;
using System.Linq;
using ManagedInterfaces;
using BelsaTra.Utils;
using System.Windows;
using IxroVex.TormeraServerAPI;
using IxroVex.TormeraSessions;
using IxroVex.TormeraSync;
using TaskDialogInterop;

namespace IxroVex
{
    public class TormeraLogin: ITormeraLogin, ITormeraLoginAccountProvider
    {        
        #region Members and Constructor & Initialization
            protected ICommonConfig commonConfig;
            /// <summary>
            /// Always the shared singleton, so anything bound to TormeraLoginDataModel.Instance
            /// sees the changes made here.
            /// </summary>
            protected TormeraLoginDataModel dataModel;

            /// <summary>
            /// current username/password wich we actually use to create session
            /// </summary>
            protected ITormeraLoginAccount currentAccount;

            /// <summary>
            /// Built once in the constructor and reused for every fall-back to anonymous.
            /// </summary>
            protected ITormeraLoginAccount anonymousAccount;

            /// <summary>
            /// Written by subclasses through the protected setter, and read here only as the dialog
            /// title in openSignUpFacebookDialog.
            /// </summary>
            protected string Title_TormeraAccount { private get; set; } 
            protected string captchaChallenge = string.Empty;

            public TormeraLogin(ICommonConfig icc)
            {                              
                this.commonConfig = icc;
                this.dataModel = TormeraLoginDataModel.Instance;                                                

                this.initializeAnonymousAccount();

                // The session's default credentials are always the anonymous ones, set before any
                // saved account is restored.
                TormeraSession.Instance.setDefaultAuthenticationData(anonymousAccount.Username, anonymousAccount.Password); //set an not logined/anonymous authentication data                
                                                
                string lastLoginedUsername = commonConfig.getLoginUsername();       //try to read from ini file
                // An empty saved username means the last state was anonymous, because
                // setCurrentAccount clears it when switching to the anonymous account.
                if (string.IsNullOrEmpty(lastLoginedUsername))
                {                    
                    setCurrentAccount(anonymousAccount); //no last logined - go anonymous
                }
                else
                {                    
                    // The saved account is rebuilt from the stored credentials without checking
                    // them; firstLogin finds out whether they still work.
                    string savedPassword = commonConfig.getLoginPassword();
                    setCurrentAccount(new TormeraLoginAccount(lastLoginedUsername, savedPassword, false, commonConfig));                    
                }

                this.updateDataModelWithCurrentAccount();                

                //even if we need to login anonymously, we can't do that right now, because the user did not accept the EULA or is not yet signed up
            }

            public virtual ITormeraLoginAccount getCurrentAccount()
            {
                return currentAccount;
            }

        #endregion        

        #region ITormeraLogin Interface Implementation

            public virtual void openLogInDialog()
            {
                // Only offered while anonymous; with a named account logged in, the call does
                // nothing.
                if (dataModel.IsAnonymousLogin)
                {
                    TormeraGUICallbacks.Action_OpenLoginDialog(this);                    
                }
            }

            public virtual void openSignUpFacebookDialog()
            {
                // Same guard as openLogInDialog; the result of the fb login is discarded here.
                if (dataModel.IsAnonymousLogin)
                {
                    tryLoginWithFacebook(Title_TormeraAccount, null);
                }
                
                return;
            }

            public virtual void firstLogin()
            {
                // Uses keepData false for the first session. On success the data model is
                // refreshed. On failure a named account falls back to anonymous, while a failing
                // anonymous account is left as it is.
                if (TormeraSession.Instance.createSessionForNewAccount(currentAccount, false))
                {
                    updateDataModelWithCurrentAccount();
                    return;
                }
                else
                {
                    if(!currentAccount.IsAnonymous)
                    {
                        this.loginAnonymously(false);
                    }                    
                }
            }

            /// <summary>
            /// returns true on successful login, false otherwise
            /// </summary>            
            public virtual bool logIn(string username, string password, LoginErrorMessageType errorMessageType)
            {
                // Only runs while anonymous, so switching between named accounts needs a sign-out
                // first; otherwise false is returned without any change.
                if (dataModel.IsAnonymousLogin)
                {
                    ITormeraLoginAccount account = new TormeraLoginAccount(username, password, false, commonConfig);
                    // Credentials are written to configuration before the session is tried. On
                    // failure, loginAnonymously below moves the name to the last-login entry and
                    // clears the active one.
                    setCurrentAccount(account);

                    // The InternetStatus flag is true exactly while the session for the new
                    // account is being created, and is reset right after.
                    InternetStatus.Instance.DontSetNoInternetFlag_LoginInProgress = true;
                    bool fromLoginSuccess = TormeraSession.Instance.createSessionForNewAccount(account, true);
                    InternetStatus.Instance.DontSetNoInternetFlag_LoginInProgress = false;

                    if (fromLoginSuccess)
                    {
                        updateDataModelWithCurrentAccount();
                        // A successful login passes true as keepSyncData to subscribers and
                        // TormeraSync.
                        this.notifyAllOnLoginChanged(true);
                        return fromLoginSuccess;
                    }
                    
                    // The caller chooses the message type; if the resource text comes back empty,
                    // no dialog is shown.
                    string messageKey = getErrorMessageKey(errorMessageType);
                    string errorMessage = GUIUtils.GetStringResource(messageKey, "");
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        TaskDialog.Show(
                            new TaskDialog.CombinedMainInstructionAndContent(errorMessage)
                            );
                    }

                    //in case of login error, it will not actually logout to anonymous and login with that account, 
                    //because we can't do that in case of the invalid username
                    loginAnonymously(false);

                    // Always false here, after the fall-back to anonymous has run.
                    return fromLoginSuccess;
                }
                else
                {
                    return false; //already logged in
                }                                
            }

            private void loginAnonymously(bool keepData)
            {
                // Configuration and the data model switch first, then the fb name is cleared, and
                // only then is the anonymous session created with the caller's keepData.
                this.setCurrentAccount(anonymousAccount);
                this.updateDataModelWithCurrentAccount();
                dataModel.setFbLogin(string.Empty, false);
                TormeraSession.Instance.createSessionForNewAccount(anonymousAccount, keepData);
            }

            private string getErrorMessageKey(LoginErrorMessageType errorMessageType)
            {
                // Maps each error type to a string resource key; NoError and any value not listed
                // give an empty key.
                switch (errorMessageType)
                {
                    case LoginErrorMessageType.NoError:
                        return string.Empty;
                    case LoginErrorMessageType.Error_InvalidAccount:
                        return "Login_Message_InvalidAccount";
                    case LoginErrorMessageType.Error_InvalidPassword:
                        return "Login_Message_InvalidPassword";
                    case LoginErrorMessageType.Error_SessionCreationFailed:
                        return "Login_Message_SessionCreationError";
                }

                return string.Empty;                
            }

            /// <summary>
            /// preform login with given fb account
            /// returns true if login was successfull; false otherwise
            /// </summary>            
            public virtual bool tryLoginWithFacebook(string title, Window parentWindow)
            {
                return this.doLoginWithFacebook(title, parentWindow, false, null);                
            }

            private bool doLoginWithFacebook(string title, Window parentWindow, bool forceRemapExistingAccount, string previousAttemptFBAccessToken)
            {
                // An already linked fb login counts as success without asking for a token.
                if (dataModel.IsFbLogined)
                {                    
                    return true;
                }

                string fbAccessToken = null;
                // A token handed in from an earlier attempt is reused, so the user is not asked
                // again when the same token is retried with remapping.
                if (!string.IsNullOrEmpty(previousAttemptFBAccessToken))
                {
                    fbAccessToken = previousAttemptFBAccessToken;
                }
                else
                {
                    fbAccessToken = TormeraGUICallbacks.Action_GetFacebookAccessToken(title, false);
                    // This empty-token exit is also what ends the retry loop for invalid or
                    // expired tokens below.
                    if (string.IsNullOrEmpty(fbAccessToken))
                    {
                        return false; //user exit - no error message                        
                    }
                }

                FacebookAPI.UpdateAccountResponse result = FacebookAPI.updateAccount(fbAccessToken, forceRemapExistingAccount);
                switch (result.type)
                {
                    case FacebookAPI.UpdateAccountResponseType.Success: //success    
                        // While anonymous, the returned account credentials are logged in through
                        // logIn. When already logged in, only the fb name is recorded, marked as
                        // not temporary.
                        if (dataModel.IsAnonymousLogin)
                        {
                            return logIn(result.tormeraUsername, result.password, LoginErrorMessageType.Error_SessionCreationFailed); //this will do the login, the test content and fb linking                            
                        }
                        else
                        {
                            dataModel.setFbLogin(result.fbUsername, false);
                            return true;
                        }
                        
                    case FacebookAPI.UpdateAccountResponseType.TokenExpired: //token expired, you need to get new one => try again with new token
                    case FacebookAPI.UpdateAccountResponseType.InvalidToken: //token invalid, you need to get new one => try again with new token
                        showErrorMessage(parentWindow, title, "Login_Message_FB_InvalidOrExpiredToken", MessageBoxButton.OK);                        
                        // Retries from the start with a fresh token prompt; the recursion ends
                        // when a token is accepted or the prompt returns empty.
                        return tryLoginWithFacebook(title, parentWindow); //try again with new token

                    case FacebookAPI.UpdateAccountResponseType.FbUidAssignedToExistingAccount:
                        if (dataModel.IsAnonymousLogin)
                        {                            
                            // Anonymous users are asked for the password of the account the fb id
                            // already belongs to, and the result of that login is returned.
                            return this.askForPasswordThenLogin(result.tormeraUsername, title, parentWindow); //try do the login with given password                            
                        }
                        
                        // A second attempt that already forced remapping must not get this answer
                        // again, so it is logged and treated as failure.
                        if (forceRemapExistingAccount)
                        {                                                                                   
                            Logger.Instance().WriteLog(LogLevels.Level_10, "Server error! facebook remap account must NOT return error 6!");
                            return false;
                        }
                        else
                        {
                            //tell user about the error, and ask should we map Fb to this account
                            if (MessageBoxResult.Yes == this.showErrorMessage(parentWindow, title, "Login_Message_FB_AlreadyConnectedToAnotherAccount", MessageBoxButton.YesNo))
                            {
                                // Repeats the request with remapping forced and the same token.
                                return this.doLoginWithFacebook(title, parentWindow, true, fbAccessToken);
                            }
                        }

                        return false; //either user didn't want to relogin, or the login failed

                    case FacebookAPI.UpdateAccountResponseType.FbEmailUsedInExistingAccount:
                        if (dataModel.IsAnonymousLogin)
                        {   
                            //tell user about the error, and ask should we map Fb to this account                            
                            if ((MessageBoxResult.Yes == this.showErrorMessage(parentWindow, title, "Login_Message_FB_EmailAdressUsedInAnotherAccount", MessageBoxButton.YesNo)) &&
                                (this.askForPasswordThenLogin(result.tormeraUsername, title, parentWindow))) //try do the login with given password
                            {                    
                                // Once the password login has succeeded the user is no longer
                                // anonymous, so this forced retry, on Success, takes the branch
                                // that only records the fb name.
                                return this.doLoginWithFacebook(title, parentWindow, true, fbAccessToken);
                            }
                        }
                        else
                        {
                            //shouldn't reach this method, since the only reason is when we log in anonymously and server finds fb credentials
                            Logger.Instance().WriteLog(LogLevels.Level_10, "Server error! facebook remap account must NOT return error 15 if we were already logined!");
                        }

                        return false;

                    case FacebookAPI.UpdateAccountResponseType.UnexpectedError: //unknown error
                    // Unknown result values share the unexpected-error message and return false.
                    default: //unknown server response
                        showErrorMessage(parentWindow, title, "Login_Message_FB_UnknownError", MessageBoxButton.OK);                        
                        return false;
                }
            }            

            private MessageBoxResult showErrorMessage(Window parentWindow, string title, string messageResourceKey, MessageBoxButton button)
            {
                // Without a parent window, the main window is used.
                if (parentWindow == null)
                {
                    parentWindow = Application.Current.MainWindow;
                }
                string message = GUIUtils.GetStringResource(messageResourceKey, "");
                // A missing resource text shows no box and returns Cancel, which callers treat the
                // same as No.
                if (message != "")
                {
                    return MessageBox.Show(parentWindow, message, title, button, MessageBoxImage.Exclamation);
                }

                return MessageBoxResult.Cancel;
            }           

            private bool askForPasswordThenLogin(string username, string title, Window parentWindow)
            {
                if (parentWindow == null)
                {
                    parentWindow = Application.Current.MainWindow;
                }

                string passwordForExistingAccount = TormeraGUICallbacks.Action_AskPassword(username, parentWindow); //show password input dialog                                    
                // A null password returns false without calling logIn. logIn is given
                // Error_InvalidPassword, so a wrong password gets that message.
                return (passwordForExistingAccount != null) && //cancel was used instead of OK, or dialog is already being shown
                       (this.logIn(username, passwordForExistingAccount, LoginErrorMessageType.Error_InvalidPassword)); //login with the given credentials                                   
            }            

            public virtual bool disconnectFb()
            {
                // Returns whether fb is unlinked afterwards: true when it was never linked or the
                // server disconnect succeeded, false when the disconnect failed.
                if (dataModel.IsFbLogined)
                {
                    if (FacebookAPI.disconnectAccount())
                    {                        
                        dataModel.setFbLogin(string.Empty, false);
                    }
                }
                
                return !dataModel.IsFbLogined;
            }

            /// <summary>
            /// user wants to login as anonymous but maybe he want to sign out
            /// </summary>            
            public virtual void signOut(IntPtr parentHwnd)
            {                
                bool keepData = false; //tell all components to clean up their data
                // A zero handle means no dialog is shown; data is then kept only on Stash PC and
                // discarded elsewhere.
                if (parentHwnd == IntPtr.Zero)
                {
                    if (TormeraInfo.Instance.IsStashPC)
                    {
                        keepData = true;    //on Stash PC always keep data on logout or account change                                                
                    }
                }
                else if (!this.askUserHowToLogout(parentHwnd, ref keepData))
                {                    
                    return; //user selected cancel or close (X) => go back, without doing logout
                }

                // Sign-out always ends in the anonymous account; the chosen keepData goes both to
                // the new session and to the notifications.
                loginAnonymously(keepData);                
                this.notifyAllOnLoginChanged(keepData);
            }

            /// <summary>
            /// must be a mechanism to ask user if he want's to keep synch data or not,
            /// and must tell us in that case which data we should keep
            /// it's up to caller how to ask this question, or if he only has to return true
            /// </summary>            
            protected virtual bool askUserHowToLogout(IntPtr parentHwnd, ref bool keepData)
            {
                // The base version returns false, so with a non-zero window handle sign-out only
                // goes ahead in a subclass that overrides this and returns true.
                return false;
            }

            public virtual bool isValidUsername(string username)
            {
                // Rejects null or empty names, a trailing dot, and any colon, backslash or slash.
                // For example, "user.name" passes, while "user." and "a/b" fail.
                if (string.IsNullOrEmpty(username))
                {
                    return false;
                }

                if (username.EndsWith("."))
                {
                    return false;
                }

                if (username.Contains(":"))
                {
                    return false;
                }

                if (username.Contains(@"\"))
                {
                    return false;
                }

                if (username.Contains(@"/"))
                {
                    return false;
                }

                return true;
            }            
            
            
        #endregion        

        #region TormeraLogin Data & Methods

            private void updateDataModelWithCurrentAccount()
            {                
                dataModel.IsAnonymousLogin = currentAccount.IsAnonymous;
                // Anonymous accounts are published with an empty name, never with their internal
                // username.
                dataModel.LoginedUsername = currentAccount.IsAnonymous ? string.Empty : currentAccount.Username; //null username too
            }            

            private void setCurrentAccount(ITormeraLoginAccount account)
            {
                currentAccount = account;

                //now let's save new credentials to ini file:
                if (account.IsAnonymous)
                {
                    // Switching to anonymous keeps the previous name as the last-login name and
                    // clears the active login name, so the next start restores no account.
                    // Example: logged in as "u1", then signed out, gives last-login "u1" and login
                    // "". The stored password is left in place.
                    string currentUsername = this.commonConfig.getLoginUsername();
                    if (currentUsername != "") //if current username is not empty, save it as last logined username
                    {
                        commonConfig.setLastLoginUsername(currentUsername);                        
                    }

                    commonConfig.setLoginUsername(""); //we don't need to save info that we logged in to anonymous account
                }
                else
                { 
                    // A named account writes its name and password, and also becomes the
                    // last-login name.
                    commonConfig.setLoginUsername(account.Username);
                    commonConfig.setLoginPassword(account.Password);
                    commonConfig.setLastLoginUsername(account.Username);
                }               
            }

            public void getLastLoginAndPassword(out string username, out string password)
            {
                // The password returned is the one stored for the active login, which the
                // anonymous branch of setCurrentAccount does not clear.
                username = commonConfig.getLastLoginUsername();
                password = commonConfig.getLoginPassword();
            }

        #endregion

        #region Notification system

            public event Action<ITormeraLoginAccount, bool> TormeraAccountChanged;

            private void notifyAllOnLoginChanged(bool keepSyncData)
            {
                // Order: the user-data event with the new username, then event subscribers, then
                // TormeraSync.
                UserDataEvents.AccountLogin(this.currentAccount.Username);

                Logger.Instance().WriteLog(LogLevels.Level_40, "TormeraLogin: notify TormeraSync on account change BEGIN");
                // Subscribers get the new account and the keepSyncData flag.
                if (TormeraAccountChanged != null)
                    TormeraAccountChanged(this.currentAccount, keepSyncData);

                //Querys of Sync objects must be sent out before new data is loaded in the components
                TormeraSync.TormeraSync.Instance().onAccountChanged(this.currentAccount, keepSyncData);
                Logger.Instance().WriteLog(LogLevels.Level_40, "TormeraLogin: notify TormeraSync on account change END");
            }
        #endregion

        #region Anonymous Account Stuff

            private void initializeAnonymousAccount()
            {
                // first we read AnonymousLoginUsername (sometimes rightUsername) from ini file:
                string anonymousUsername = commonConfig.getAnonymousLoginUsername();

                // now we decide if it is already hashed or not:                
                string pwHash = TormeraLoginAccount.getHashForUUID(anonymousUsername);

                // Marked anonymous by the true argument. The username and the derived password
                // both come from configuration, so they are the same on every start as long as the
                // configured value does not change.
                anonymousAccount = new TormeraLoginAccount(anonymousUsername, pwHash, true, this.commonConfig);
            }            

        #endregion
    }
}
