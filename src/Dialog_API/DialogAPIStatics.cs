using ManagedInterfaces;

namespace Dialog_API
{
    /// <summary>
    /// Values the Dialog API shares with the rest of the program: the edition (view) running and
    /// the one preferred (a test drive may differ).
    /// </summary>
    public static class DialogAPIStatics
    {
        public static TormeraViewType ActiveTormeraView { get; set; } = TormeraViewType.Undefined;
        public static TormeraViewType PreferredTormeraView { get; set; } = TormeraViewType.Undefined;

        private static string dialogServerUrl;
        private static string dialogServerUrlStash;

        /// <summary>
        /// Base URL of the dialog server. Unless set, it is the base (scheme, host, port) of the
        /// program's server setting; empty when that cannot be built.
        /// </summary>
        public static string DialogServerUrl
        {
            get { return !string.IsNullOrEmpty(dialogServerUrl) ? dialogServerUrl : programServerBase(); }
            set { dialogServerUrl = value; }
        }

        /// <summary>Dialog server of Stash PCs; unless set, the same as DialogServerUrl.</summary>
        public static string DialogServerUrlStash
        {
            get { return !string.IsNullOrEmpty(dialogServerUrlStash) ? dialogServerUrlStash : DialogServerUrl; }
            set { dialogServerUrlStash = value; }
        }

        private static string programServerBase()
        {
            try
            {
                return IxroVex.TormeraServerAPI.TormeraServerBaseAPI.CreateHttpBuilder().Uri.GetLeftPart(System.UriPartial.Authority);
            }
            catch (System.Exception)
            {
                return string.Empty;
            }
        }
    }
}
