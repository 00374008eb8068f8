/*
 * Builds the session info of one site from server data, turning missing texts into empty strings
 * and copying the browser and player-app lists. Blank instruction and help texts can then be
 * filled from the site's method info, and MatchesUrl decides by host name whether a url belongs to
 * the site.
 */
using System.Collections.Generic;

namespace Capture
{
    /// <summary>
    /// Session info of one site, built from the server's site data.
    /// </summary>
    public class SiteSessionInfo : CaptureSessionInfo
    {
        public SiteSessionInfo(Server_CaptureSiteData site)
            : base(site.Method)
        {
            // Set false for every info built from site data.
            IsMethod = false;
            SiteName = site.Name ?? string.Empty;
            SiteSourceKey = site.SourceKey ?? string.Empty;
            // A site without a group name is grouped under its own name.
            GroupName = string.IsNullOrEmpty(site.GroupName) ? SiteName : site.GroupName;
            Url = site.Url ?? string.Empty;

            Instructions = site.Text1 ?? string.Empty;
            HelpSection_TipsAndTricks = site.HelpSection1 ?? string.Empty;
            HelpSection_NotDetected = site.HelpSection2 ?? string.Empty;
            HelpSection_Failed = site.HelpSection3 ?? string.Empty;

            MaxVideoHeight = site.MaxVideoHeight;
            MovieNameQuality = site.MovieNameQuality;
            PlayerName = site.PlayerName ?? string.Empty;
            EnableHighSpeedHooking = site.EnableHighSpeedHooking;
            HideInitialTagsDialog = site.HideInitialTagsDialog;
            AudiobooksAvailable = site.AudiobooksAvailable;
            AllowMultiplePlayersInstances = site.AllowMultiplePlayersInstances;
            ReduceScreenResolution = site.ReduceScreenResolution;
            // Copied into new lists, so later changes to the server data's lists do not reach this
            // info; null becomes an empty list.
            Browsers = site.Browsers != null ? new List<SiteHintBrowser>(site.Browsers) : new List<SiteHintBrowser>();
            PlayerApps = site.PlayerApps != null ? new List<SiteHintPlayerApp>(site.PlayerApps) : new List<SiteHintPlayerApp>();
            PlayerType = site.PlayerType;
        }

        /// <summary>
        /// Texts the server did not give for the site are taken from its method.
        /// </summary>
        public void setDefaultMethodDataIfNeeded(CaptureSessionInfo methodInfo)
        {
            if (methodInfo == null)
            {
                return;
            }

            // Each text is checked alone, and null and empty both count as missing, so a site can
            // set some help sections and take the rest from its method.
            if (string.IsNullOrEmpty(Instructions))
            {
                Instructions = methodInfo.Instructions;
            }

            if (string.IsNullOrEmpty(HelpSection_TipsAndTricks))
            {
                HelpSection_TipsAndTricks = methodInfo.HelpSection_TipsAndTricks;
            }

            if (string.IsNullOrEmpty(HelpSection_NotDetected))
            {
                HelpSection_NotDetected = methodInfo.HelpSection_NotDetected;
            }

            if (string.IsNullOrEmpty(HelpSection_Failed))
            {
                HelpSection_Failed = methodInfo.HelpSection_Failed;
            }
        }

        /// <summary>
        /// True when the url belongs to this site (same host, or a sub-domain of it).
        /// </summary>
        public bool MatchesUrl(string url)
        {
            var siteHost = SiteHintHelper.GetHost(Url);
            var host = SiteHintHelper.GetHost(url);
            if (string.IsNullOrEmpty(siteHost) || string.IsNullOrEmpty(host))
            {
                return false;
            }

            return host == siteHost || host.EndsWith("." + siteHost);
        }
    }
}
