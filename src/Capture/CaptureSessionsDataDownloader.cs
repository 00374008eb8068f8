using System;
using IxroVex.TormeraServerAPI;

namespace Capture
{
    /// <summary>
    /// Fetches the capture-session data (methods' texts, sites, disclaimer, browser scripts) from
    /// the program's server through the server API: GET capture/sessions?apiversion=3.0 on the
    /// server of the server address setting.
    /// </summary>
    public static class CaptureSessionsDataDownloader
    {
        public const string Path = "capture/sessions";

        private class CaptureSessionsAPI : TormeraServerBaseAPI
        {
            public const string Functionality = "capture";

            public CaptureSessionsAPI() : base(GET(Functionality, Path))
            {
            }

            public override bool UseSessionId => false;

            protected override void HandleError(Uri requestUrl)
            {
                // the configured server answers, not the session's: its failure starts no rediscovery
            }

            /// <summary>
            /// The text is handed on as it is; SiteHintHelper parses it.
            /// </summary>
            protected override object ProcessJSON(string jsonString)
            {
                return jsonString;
            }
        }

        /// <summary>
        /// The server's JSON text, or null when no server is set or it does not answer.
        /// </summary>
        public static string Download()
        {
            var server = DiscoveryAPI.GetConfiguredServer();
            if (string.IsNullOrEmpty(server))
            {
                return null;
            }

            var api = new CaptureSessionsAPI();
            api.Request(new SessionData(server, null).PrepareRequest(CaptureSessionsAPI.Functionality, Path, null, null, true, false).Uri);
            return api.Response as string;
        }
    }
}
