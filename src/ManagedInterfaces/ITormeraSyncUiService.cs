namespace ManagedInterfaces
{
    /// <summary>
    /// The user interface side of the synchronisation of the user's data (wishlists, favourites)
    /// with the server account.
    /// </summary>
    public interface ITormeraSyncUiService
    {
        /// <summary>
        /// Asks whether the data synchronised so far is kept when the account changes to
        /// newAccount.
        /// </summary>
        bool askKeepSyncData(ITormeraLoginAccount newAccount);

        /// <summary>
        /// Shows that synchronisation is running or has ended.
        /// </summary>
        void onSyncStateChanged(bool isSyncing);
    }
}
