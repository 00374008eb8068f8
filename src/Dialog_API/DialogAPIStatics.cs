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

        /// <summary>
        /// Base URL of the dialog server: the base (scheme, host, port) of the program's server
        /// setting; empty when that cannot be built.
        /// </summary>
        public static string DialogServerUrl => programServerBase();

        /// <summary>Dialog server of Stash PCs: the same as DialogServerUrl.</summary>
        public static string DialogServerUrlStash => DialogServerUrl;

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
