using System;
using System.Collections.Generic;
using System.Linq;
using BelsaTra.Utils;
using Newtonsoft.Json.Linq;

namespace Capture
{
    /// <summary>
    /// Finds the site hint (SiteSessionInfo) of a url among a data model's sites, picks browsers
    /// and the highest video quality for a set of sites, and parses the server's capture-session
    /// data (methods, sites, disclaimer) into Server_CaptureSessionsData.
    /// </summary>
    public class SiteHintHelper
    {
        private readonly Func<List<SiteSessionInfo>> getSites;

        public SiteHintHelper(CommonAudioVideoDataModel dataModel)
            : this(() => dataModel.getAllSites())
        {
        }

        public SiteHintHelper(Func<List<SiteSessionInfo>> getSites)
        {
            this.getSites = getSites;
        }

        /// <summary>
        /// The site whose url matches the host of the given url (or one of its sub-domains); null
        /// when none does or the url is not a valid absolute url.
        /// </summary>
        public SiteSessionInfo GetSiteHintByUrl(string url)
        {
            if (string.IsNullOrEmpty(GetHost(url)))
            {
                return null;
            }

            SiteSessionInfo best = null;
            foreach (var site in getSites())
            {
                if (site.MatchesUrl(url))
                {
                    // The most specific site wins: www.example.com before example.com.
                    if (best == null || GetHost(site.Url).Length > GetHost(best.Url).Length)
                    {
                        best = site;
                    }
                }
            }

            return best;
        }

        /// <summary>
        /// Browsers that every given site supports, installed ones only, the default browser
        /// first. No sites gives no browsers.
        /// </summary>
        public List<SiteHintBrowser> GetCompatibleBrowsers(List<SiteSessionInfo> sites)
        {
            var result = new List<SiteHintBrowser>();
            if (sites == null || sites.Count == 0)
            {
                return result;
            }

            IEnumerable<SiteHintBrowser> common = sites[0].Browsers ?? new List<SiteHintBrowser>();
            foreach (var site in sites.Skip(1))
            {
                common = common.Intersect(site.Browsers ?? new List<SiteHintBrowser>());
            }

            result.AddRange(common.Where(b => b.IsInstalled).OrderByDescending(b => b.IsDefault));
            return result;
        }

        /// <summary>
        /// The site with the highest maximum video height; the first of equal ones. Null for no
        /// sites.
        /// </summary>
        public SiteSessionInfo GetMaxVideoHeightSite(List<SiteSessionInfo> sites)
        {
            SiteSessionInfo best = null;
            if (sites != null)
            {
                foreach (var site in sites)
                {
                    if (best == null || site.MaxVideoHeight > best.MaxVideoHeight)
                    {
                        best = site;
                    }
                }
            }

            return best;
        }

        /// <summary>
        /// Lower-case host without a leading "www."; empty for anything that is not an absolute
        /// url. A url without scheme is read as http.
        /// </summary>
        public static string GetHost(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return string.Empty;
            }

            var text = url.Trim();
            if (!text.Contains("://"))
            {
                text = "http://" + text;
            }

            Uri uri;
            if (!Uri.TryCreate(text, UriKind.Absolute, out uri) || string.IsNullOrEmpty(uri.Host))
            {
                return string.Empty;
            }

            var host = uri.Host.ToLowerInvariant();
            return host.StartsWith("www.") ? host.Substring(4) : host;
        }

        #region server data

        /// <summary>
        /// Parses the server's capture-session data:
        /// { "disclaimer": { "title", "text", "linkText", "linkUrl" },
        ///   "methods": [ { "method", "text1", "helpSection1", "helpSection2", "helpSection3" } ],
        ///   "sites": [ { "method", "name", "url", "sourceKey", "groupName", "maxVideoHeight", "movieNameQuality",
        ///                "playerName", "playerType", "enableHighSpeedHooking", "hideInitialTagsDialog",
        ///                "audiobooksAvailable", "allowMultiplePlayersInstances", "reduceScreenResolution",
        ///                "text1", "helpSection1..3",
        ///                "browsers": [ { "id", "name", "path", "isDefault", "isProtected", "highSpeedVideoRecording",
        ///                                "subtitleWorkaround", "advancedSplitting" } ],
        ///                "playerApps": [ { "id", "name", "path", "isProtected", "tagPolling", "maxAllowedInstances" } ] } ] }
        /// Methods and sites with an unknown method, and sites without a source key, are left out.
        /// Returns empty data for empty or invalid text.
        /// </summary>
        public static Server_CaptureSessionsData ParseCaptureSessionsData(string json)
        {
            var data = new Server_CaptureSessionsData();
            if (string.IsNullOrWhiteSpace(json))
            {
                return data;
            }

            JObject root;
            try
            {
                root = JObject.Parse(json);
            }
            catch (Exception e)
            {
                Logger.Instance().WriteLog(LogLevels.logERROR, "SiteHintHelper.ParseCaptureSessionsData(): " + e.Message);
                return data;
            }

            var disclaimer = root["disclaimer"] as JObject;
            if (disclaimer != null)
            {
                data.Server_Disclaimer.Title = str(disclaimer, "title");
                data.Server_Disclaimer.Text = str(disclaimer, "text");
                data.Server_Disclaimer.LinkText = str(disclaimer, "linkText");
                data.Server_Disclaimer.LinkUrl = str(disclaimer, "linkUrl");
            }

            var methods = root["methods"] as JArray;
            if (methods != null)
            {
                foreach (var m in methods.OfType<JObject>())
                {
                    CaptureSessionMethod method;
                    if (!parseMethod(str(m, "method"), out method))
                    {
                        continue;
                    }

                    var methodData = new Server_CaptureMethodData(method);
                    readTexts(m, methodData);
                    data.Server_Methods.Add(methodData);
                }
            }

            var sites = root["sites"] as JArray;
            if (sites != null)
            {
                foreach (var s in sites.OfType<JObject>())
                {
                    CaptureSessionMethod method;
                    var sourceKey = str(s, "sourceKey");
                    if (!parseMethod(str(s, "method"), out method) || string.IsNullOrEmpty(sourceKey))
                    {
                        continue;
                    }

                    var site = new Server_CaptureSiteData(str(s, "name"), str(s, "url"), method, sourceKey);
                    readTexts(s, site);
                    site.GroupName = str(s, "groupName");
                    site.MaxVideoHeight = integer(s, "maxVideoHeight", 720);
                    site.PlayerName = str(s, "playerName");
                    site.EnableHighSpeedHooking = flag(s, "enableHighSpeedHooking");
                    site.HideInitialTagsDialog = flag(s, "hideInitialTagsDialog");
                    site.AudiobooksAvailable = flag(s, "audiobooksAvailable");
                    site.AllowMultiplePlayersInstances = flag(s, "allowMultiplePlayersInstances");
                    site.ReduceScreenResolution = flag(s, "reduceScreenResolution");

                    ManagedInterfaces.MovieNameQuality quality;
                    if (Enum.TryParse(str(s, "movieNameQuality"), true, out quality))
                    {
                        site.MovieNameQuality = quality;
                    }

                    SiteHintPlayerType playerType;
                    if (Enum.TryParse(str(s, "playerType"), true, out playerType))
                    {
                        site.PlayerType = playerType;
                    }

                    var browsers = s["browsers"] as JArray;
                    if (browsers != null)
                    {
                        foreach (var b in browsers.OfType<JObject>())
                        {
                            var id = str(b, "id");
                            if (string.IsNullOrEmpty(id))
                            {
                                continue;
                            }

                            var browser = new ProcessSiteHintBrowser(id, str(b, "name"), str(b, "path"));
                            browser.IsDefault = flag(b, "isDefault");
                            browser.IsProtected = flag(b, "isProtected");
                            browser.IsHighSpeedVideoRecordingSupported = flag(b, "highSpeedVideoRecording");
                            browser.DoesSubtitleCaptureRequireWorkaround = flag(b, "subtitleWorkaround");
                            browser.IsAdvancedSplittingSupported = flag(b, "advancedSplitting");
                            site.Browsers.Add(browser);
                        }
                    }

                    var playerApps = s["playerApps"] as JArray;
                    if (playerApps != null)
                    {
                        foreach (var p in playerApps.OfType<JObject>())
                        {
                            var id = str(p, "id");
                            if (string.IsNullOrEmpty(id))
                            {
                                continue;
                            }

                            var app = new ProcessSiteHintPlayerApp(id, str(p, "name"), str(p, "path"));
                            app.IsProtected = flag(p, "isProtected");
                            app.IsTagPollingSupported = flag(p, "tagPolling");
                            app.MaxAllowedInstances = (uint)Math.Max(1, integer(p, "maxAllowedInstances", 1));
                            site.PlayerApps.Add(app);
                        }
                    }

                    data.Server_Sites.Add(site);
                }
            }

            return data;
        }

        /// <summary>
        /// The applications that disturb recording, from the "incompatibleApplications" list of
        /// the capture-session data: [ { "name", "processName", "audioCriticality", "videoCriticality" } ],
        /// criticality NONE, LOW or HIGH (NONE when missing). Entries without a process name are left out.
        /// </summary>
        public static List<IIncompatibleApplication> ParseIncompatibleApplications(string json)
        {
            var result = new List<IIncompatibleApplication>();
            if (string.IsNullOrWhiteSpace(json))
            {
                return result;
            }

            JArray apps;
            try
            {
                apps = JObject.Parse(json)["incompatibleApplications"] as JArray;
            }
            catch (Exception)
            {
                return result;
            }

            if (apps != null)
            {
                foreach (var a in apps.OfType<JObject>())
                {
                    var processName = str(a, "processName");
                    if (string.IsNullOrEmpty(processName))
                    {
                        continue;
                    }

                    CriticalityLevel audio, video;
                    if (!Enum.TryParse(str(a, "audioCriticality"), true, out audio)) audio = CriticalityLevel.NONE;
                    if (!Enum.TryParse(str(a, "videoCriticality"), true, out video)) video = CriticalityLevel.NONE;
                    result.Add(new IncompatibleApplication(str(a, "name"), processName, audio, video));
                }
            }

            return result;
        }

        private static void readTexts(JObject o, Server_CaptureMethodData target)
        {
            target.Text1 = str(o, "text1");
            target.HelpSection1 = str(o, "helpSection1");
            target.HelpSection2 = str(o, "helpSection2");
            target.HelpSection3 = str(o, "helpSection3");
        }

        private static bool parseMethod(string text, out CaptureSessionMethod method)
        {
            return Enum.TryParse(text, true, out method) && method != CaptureSessionMethod.None
                && Enum.IsDefined(typeof(CaptureSessionMethod), method);
        }

        private static string str(JObject o, string name)
        {
            var token = o[name];
            return token == null || token.Type == JTokenType.Null ? string.Empty : token.ToString();
        }

        private static bool flag(JObject o, string name)
        {
            var token = o[name];
            if (token == null)
            {
                return false;
            }

            if (token.Type == JTokenType.Boolean)
            {
                return token.Value<bool>();
            }

            var text = token.ToString();
            return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        private static int integer(JObject o, string name, int defaultValue)
        {
            int value;
            return int.TryParse(str(o, name), out value) ? value : defaultValue;
        }

        #endregion
    }
}
