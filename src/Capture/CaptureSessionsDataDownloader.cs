using System;
using System.IO;
using System.Net;
using System.Text;
using BelsaTra.Utils;

namespace Capture
{
    /// <summary>
    /// Fetches the capture-session data (methods' texts, sites, disclaimer, browser scripts) from
    /// the program's server: GET http://&lt;server&gt;/capture/sessions?apiversion=3.0, the server
    /// taken from the server address setting.
    /// </summary>
    public static class CaptureSessionsDataDownloader
    {
        public const string Path = "capture/sessions";
        public const int TimeoutMilliseconds = 15000;

        /// <summary>
        /// The server's JSON text, or null when no server is set or it does not answer.
        /// </summary>
        public static string Download()
        {
            var server = IxroVex.TormeraServerAPI.DiscoveryAPI.GetConfiguredServer();
            if (string.IsNullOrEmpty(server))
            {
                return null;
            }

            var url = "http://" + server + "/" + Path + "?apiversion=" + IxroVex.TormeraServerAPI.TormeraServerBaseAPI.API_VERSION;
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = TimeoutMilliseconds;
                request.ReadWriteTimeout = TimeoutMilliseconds;
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                Logger.Instance().WriteLog(LogLevels.logWARN, "CaptureSessionsDataDownloader: " + url + ": " + e.Message);
                return null;
            }
        }
    }
}
