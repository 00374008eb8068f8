/*
 * Opens web pages in the system's default handler. The two artist searches URL-encode the name
 * into a search address and do nothing for a null or empty name. Every path, static links
 * included, goes through openUrl, which logs any failure and swallows it instead of throwing.
 */
using System;
using System.Diagnostics;
using System.Web;
using ManagedConfig;
using BelsaTra.Utils;

namespace IxroVex.Utils
{
    public static class BrowsingHelper
    {  
        public static void SearchOnWikipediaForArtist(String artist)
        {
            if (!String.IsNullOrEmpty(artist))
            {
                // The Wikipedia language comes from the shared config, so search results follow
                // the app's configured language.
                openUrl(string.Format("http://wikipedia.org/search-redirect.php?language={0}&search={1}", CommonConfig.Instance.Language, HttpUtility.UrlEncode(artist)));
            }
        }

        public static void SearchOnGoogleForArtist(String artist)
        {
            if (!String.IsNullOrEmpty(artist))
            {
                openUrl(string.Format("http://google.com/search?btnI=1&q={0}", HttpUtility.UrlEncode(artist)));
            }
        }

        public static void openUrl(string url)
        {
            try
            {
                // UriBuilder turns the string into an absolute URI; a malformed url throws here
                // and lands in the catch, as does a failure to launch the handler.
                Process.Start(new UriBuilder(url).Uri.AbsoluteUri);
            }
            catch(Exception e)
            {
                UserDataEvents.LogBrowsingError(url, e.Message);
                Logger.Instance().WriteLog(LogLevels.warning, "BrowsingHelper.openUrl exception on url=" + url + ", exception=" + e.Message);
            }
        }

        public static void openStaticLink(string url)
        {
            // The query is appended with '?', so url is expected to have no query string of its
            // own.
            openUrl(url + "?lang=" + LanguageSupport.CurrentLanguage + "&partner=" + ConfigUpdate.Instance.PartnerId);
        }
    }
}
