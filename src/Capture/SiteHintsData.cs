/*
 * Plain containers for capture settings that arrive from a server: help text per method, per-site
 * settings that extend it, and the whole set together with a disclaimer. The data model copies
 * them into its session infos, where an empty text field leaves the existing help untouched.
 */
using System.Collections.Generic;

namespace Capture
{
    public class Server_CaptureMethodData
    {
        public CaptureSessionMethod Method { get; private set; }

        public Server_CaptureMethodData(CaptureSessionMethod method)
        {
            this.Method = method;
        }

        /// <summary>
        /// Empty by default; an empty value counts as not supplied and leaves the current help text
        /// in place.
        /// </summary>
        public string Text1 = string.Empty;
        public string HelpSection1 = string.Empty;
        public string HelpSection2 = string.Empty;
        public string HelpSection3 = string.Empty;
    }

    public class Server_CaptureSiteData : Server_CaptureMethodData
    {
        public string Url = string.Empty;
        public string Name = string.Empty;
        public string SourceKey = string.Empty;
        public string GroupName = string.Empty;
        /// <summary>
        /// Defaults to 720 when the server does not set it.
        /// </summary>
        public int MaxVideoHeight = 720;
        public ManagedInterfaces.MovieNameQuality MovieNameQuality;
        public string PlayerName = string.Empty;
        public bool EnableHighSpeedHooking;
        public bool HideInitialTagsDialog;
        public bool AudiobooksAvailable;
        public bool AllowMultiplePlayersInstances;
        public bool ReduceScreenResolution;
        public List<SiteHintBrowser> Browsers = new List<SiteHintBrowser>();
        public List<SiteHintPlayerApp> PlayerApps = new List<SiteHintPlayerApp>();
        public SiteHintPlayerType PlayerType;

        /// <summary>
        /// Only name, URL, method and source key are required; every other field keeps its default.
        /// </summary>
        public Server_CaptureSiteData(string name, string url, CaptureSessionMethod method, string sourceKey)
            : base(method)
        {
            this.Name = name;
            this.Url = url;
            this.SourceKey = sourceKey;
        }
    }
    

    public class Server_CaptureSessionsData
    {
        public List<Server_CaptureMethodData> Server_Methods { get; private set; }
        public List<Server_CaptureSiteData> Server_Sites { get; private set; }
        public SiteHintsDisclaimer Server_Disclaimer = new SiteHintsDisclaimer();

        /// <summary>
        /// Both lists start empty. Loading an empty set therefore applies only the method defaults
        /// and leaves the site list empty.
        /// </summary>
        public Server_CaptureSessionsData()
        {
            this.Server_Methods = new List<Server_CaptureMethodData>();
            this.Server_Sites = new List<Server_CaptureSiteData>();
        }
    }

}
