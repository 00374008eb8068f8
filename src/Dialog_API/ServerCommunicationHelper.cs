/*
 * Talks to the dialog server over HTTP. doAPICall builds a versioned, session-bound URL for a call
 * type, POSTs a signed JSON body and returns the response text. abortAPICall can cancel that call
 * from another thread through a shared static request field. GetBuyNowXML separately fetches a
 * document from a given URL with a plain GET. Request and response failures are logged and come
 * back as null.
 */
using IxroVex;
using IxroVex.TormeraServerAPI;
using IxroVex.Utils;
using ManagedInterfaces;
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using BelsaTra.Utils;

namespace Dialog_API
{
    class ServerCommunicationHelper
    {
        private const string apiVersion = "1.1";

        public const string CallType_ClientInfo = "clientinfo";
        public const string CallType_GetAction = "getaction";
        public const string CallType_RestrictedFeature = "restrictedfeature";

        /// <summary>
        /// Example: base "srv//", session "S" and call type "getaction" give
        /// "srv/1.1/S/dialog/getaction". All trailing slashes are trimmed, so exactly one slash
        /// separates the base from the version.
        /// </summary>
        private static string BuildAPICallURL(string callType)
        {
            string urlBase = DialogAPIStatics.DialogServerUrl;
            // Stash PCs use their own server base.
            if (TormeraInfo.Instance.IsStashPC)
                urlBase = DialogAPIStatics.DialogServerUrlStash;

            string url = urlBase;
            while (url.EndsWith("/"))
                url = url.Substring(0, url.Length - 1);
            url += "/";

            url += apiVersion;
            url += "/";
            string sessionId = TormeraServerBaseAPI.GetCurrentSession()?.TormeraSessionID;
            // Without a session no valid URL exists, so an empty string is returned and doAPICall
            // skips the call.
            if (string.IsNullOrEmpty(sessionId))
            {
                Logger.Instance().DialogAPILog(LogLevels.logERROR, "SessionId is EMPTY!");
                return "";
            }
            url += sessionId;
            url += "/dialog/";
            url += callType;

            Logger.Instance().DialogAPILog(LogLevels.logVERBOSE, "URL to server: " + url);
            return url;
        }

        static object syncObject = new object();
        /// <summary>
        /// Shared by all calls so that abortAPICall can reach the current request; syncObject
        /// guards the assignments to it.
        /// </summary>
        static HttpWebRequest request = null;
        public static string doAPICall(string callType, string jsonData)
        {
            string url= BuildAPICallURL(callType);

            // Returns "" when no URL could be built, but null when the request or response fails,
            // so callers see two kinds of empty result.
            if(string.IsNullOrEmpty(url))
            {
                Logger.Instance().DialogAPILog(LogLevels.logERROR, "Server URL is EMPTY, the call will not be made. Return string will be empty!");
                return "";
            }

            Logger.Instance().DialogAPILog(LogLevels.logVERBOSE, "Sending json: " + jsonData);

            try
            {
                lock (syncObject)
                {
                    request = WebRequest.Create(url) as HttpWebRequest;
                }
                // Each call uses a fresh connection. There is no 100-continue wait before the body
                // and no keep-alive, and a zero lease timeout keeps the pooled connection from
                // being reused.
                request.ServicePoint.Expect100Continue = false;
                request.ServicePoint.ConnectionLeaseTimeout = 0;
                request.Method = "POST";
                request.KeepAlive = false;

                TormeraViewsSignature viewsSignature = new TormeraViewsSignature(url, null, null);
                // The signature header replaces the whole header collection. It has to be set
                // before GetRequestStream, after which headers can no longer change.
                request.Headers = viewsSignature.GetAuthentificationHeader();

                if (!string.IsNullOrEmpty(jsonData))
                {
                    // The body is written as UTF-8 without a byte order mark; an empty or null
                    // body sends the POST with no content.
                    using (StreamWriter requestWriter = new StreamWriter(request.GetRequestStream(), new UTF8Encoding(false)))
                    {
                        requestWriter.Write(jsonData);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance().DialogAPILog(LogLevels.logERROR, string.Format("Cannot create DialogAPI request {0}; reason: {1}", callType, ex.Message));
                // A failed setup clears the field, which also skips the response step below.
                lock (syncObject)
                {
                    request = null;
                }
            }

            HttpWebResponse response = null;
            string content = null;
            if (request != null)
            {
                try
                {
                    response = request.GetResponse() as HttpWebResponse;

                    using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    {
                        content = sr.ReadToEnd();
                        Logger.Instance().DialogAPILog(LogLevels.logVERBOSE, "Received: " + content);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance().DialogAPILog(LogLevels.logERROR, string.Format("Cannot obtain DialogAPI server response for {0}; reason: {1}", callType, ex.Message));
                }
                // The request is aborted after reading, whether or not reading succeeded.
                request.Abort();
            }

            if(response != null)
                response.Close();

            // Cleared last, so a later abortAPICall does not act on a finished request.
            lock (syncObject)
            {
                request = null;
            }

            return content;
        }

        public static void abortAPICall()
        {
            lock (syncObject)
            {
                if(request != null)
                    request.Abort();
            }
        }




        ///////////////////////////////////////////
        ///SERVER CALLS
        ///
        public static string GetBuyNowXML(string url)
        {
            Logger.Instance().DialogAPILog(LogLevels.logVERBOSE, "GetBuyNowXML: " + url);

            // Unlike doAPICall, this returns null for an empty URL and adds no session or
            // signature.
            if (string.IsNullOrEmpty(url))
            {
                Logger.Instance().DialogAPILog(LogLevels.logERROR, "Server URL is EMPTY, the call will not be made. Return string will be empty!");
                return null;
            }

            string content = null;
            try
            {
                HttpWebRequest request =  WebRequest.Create(url) as HttpWebRequest;
                // Asks for content in the current culture's IETF language tag, for example
                // "de-DE".
                request.Headers.Add(HttpRequestHeader.AcceptLanguage, CultureInfo.CurrentCulture.IetfLanguageTag);
                request.Method = "GET";
                request.ContentType = "text/xml; encoding='utf-8'";
                request.ServicePoint.Expect100Continue = false;

                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                {
                    using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    {
                        content = sr.ReadToEnd();
                        Logger.Instance().DialogAPILog(LogLevels.logVERBOSE, "Received: " + content);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including an HTTP error status thrown by GetResponse, is logged and
                // leaves the result null.
                Logger.Instance().DialogAPILog(LogLevels.logERROR, "Failed reading from server the BuyNow xml. Error: " + ex.Message);
            }

            return content;
        }
    }
}
