using System;
using System.Windows;

namespace ManagedInterfaces
{
    /// <summary>
    /// Sign-in of the program: the first sign-in at start, the sign-in dialogs and the account
    /// change notification. It is also the account provider the server API opens sessions for.
    /// </summary>
    public interface ITormeraLogin : ITormeraLoginAccountProvider
    {
        void openLogInDialog();

        void openSignUpFacebookDialog();

        /// <summary>
        /// Signs in with the stored account at start, or with the anonymous account.
        /// </summary>
        void firstLogin();

        bool logIn(string username, string password, LoginErrorMessageType errorMessageType);

        bool tryLoginWithFacebook(string title, Window parentWindow);

        bool disconnectFb();

        void signOut(IntPtr parentHwnd);

        bool isValidUsername(string username);

        /// <summary>
        /// Raised with the new account and whether the synchronised data is kept.
        /// </summary>
        event Action<ITormeraLoginAccount, bool> TormeraAccountChanged;
    }
}
