using System;
using System.Windows;

namespace ManagedInterfaces
{
    /// <summary>
    /// Sign-in of the program: the first sign-in at start, signing in with a user name and
    /// password or with Facebook, and the account change notification. It is also the account
    /// provider the server API opens sessions for.
    /// </summary>
    public interface ITormeraLogin : ITormeraLoginAccountProvider
    {
        /// <summary>
        /// Signs in with the stored account at start, or with the anonymous account.
        /// </summary>
        void firstLogin();

        /// <summary>
        /// Signs in with the account; on failure the message of errorMessageType is shown.
        /// </summary>
        bool logIn(string username, string password, LoginErrorMessageType errorMessageType);

        bool tryLoginWithFacebook(string title, Window parentWindow);

        bool isValidUsername(string username);

        /// <summary>
        /// Raised with the new account and whether the synchronised data is kept.
        /// </summary>
        event Action<ITormeraLoginAccount, bool> TormeraAccountChanged;
    }
}
