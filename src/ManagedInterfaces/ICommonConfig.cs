namespace ManagedInterfaces
{
    /// <summary>
    /// The common settings as the kernel's services see them (sign-in, server, marketing and view
    /// settings). ManagedConfig.CommonConfig implements it over the settings store.
    /// </summary>
    public interface ICommonConfig
    {
        string getLoginUsername();
        void setLoginUsername(string username);

        string getLastLoginUsername();
        void setLastLoginUsername(string username);

        string getLoginPassword();
        void setLoginPassword(string password);

        /// <summary>
        /// The id of this installation's anonymous account; never empty.
        /// </summary>
        string getAnonymousLoginUsername();

        /// <summary>
        /// The artists used last, one a line.
        /// </summary>
        string getLastUsedArtists();
        void setLastUsedArtists(string artists);

        bool getMarketingTormeraFooter();

        string getStashBuyNowURL();

        bool getTormeraServerEnableEncryption();

        bool getShowPinCategoriesWarningMessage();
        void setShowPinCategoriesWarningMessage(bool show);

        /// <summary>
        /// How the broadcast lists are shown (a BroadcastViewsMode.ViewAs value).
        /// </summary>
        int BroadcastViewsCurrentTilesMode { get; set; }
    }
}
