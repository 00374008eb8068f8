// Stand-in for the engine's search plugin manager (the unmanaged plugin host behind
// SearchPluginsStore and IBackgroundSearcher). It knows the plugins it is given (RegisterPlugin,
// or the file "SearchPlugins.txt" next to the program: one plugin a line,
// "name;infoString;hasVideo;hasDownloadEx[;imagePath]"); a plugin searches its site, which the
// server stand-in plays (pages/{plugin}?text=...), and reports the media listed there.
// A download succeeds when the plugin is installed and the page it is given is there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using IxroVex.TormeraServerAPI;
using Newtonsoft.Json.Linq;

namespace SearchPlugins
{
    public class SearchPluginManager
    {
        public const string PLUGINS_FILE_NAME = "SearchPlugins.txt";

        private static readonly Lazy<SearchPluginManager> instance = new Lazy<SearchPluginManager>(() => new SearchPluginManager(true));
        public static SearchPluginManager Instance { get { return instance.Value; } }

        private readonly object sync = new object();
        private readonly List<SearchPluginDescription> plugins = new List<SearchPluginDescription>();
        private readonly List<PluginMediaItem> media = new List<PluginMediaItem>();

        public SearchPluginManager(bool readPluginsFile)
        {
            if (readPluginsFile)
                loadPluginsFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, PLUGINS_FILE_NAME));
            IsInitialized = true;
        }

        /// <summary>
        /// The host reports ready once its plugins are loaded.
        /// </summary>
        public bool IsInitialized { get; private set; }

        private void loadPluginsFile(string path)
        {
            if (!File.Exists(path))
                return;
            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                string[] f = line.Split(';');
                if (f.Length < 4 && !(f.Length >= 2 && line.Contains("Version=")))
                    continue;
                // The info string itself contains ';', so it is everything between the name and
                // the last two (or three) flags.
                int flagsStart = f.Length - 2;
                string imagePath = null;
                if (f.Length >= 5 && !isBool(f[f.Length - 1]))
                {
                    imagePath = f[f.Length - 1];
                    flagsStart = f.Length - 3;
                }
                RegisterPlugin(new SearchPluginDescription
                {
                    Name = f[0],
                    InfoString = string.Join(";", f.Skip(1).Take(flagsStart - 1)) + ";",
                    HasVideo = parseBool(f[flagsStart]),
                    HasDownloadEx = parseBool(f[flagsStart + 1]),
                    ImagePath = imagePath
                });
            }
        }

        private static bool isBool(string s)
        {
            bool b;
            return bool.TryParse(s.Trim(), out b) || s.Trim() == "0" || s.Trim() == "1";
        }

        private static bool parseBool(string s)
        {
            s = s.Trim();
            return s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase);
        }

        public void RegisterPlugin(SearchPluginDescription plugin)
        {
            if (plugin == null || string.IsNullOrEmpty(plugin.Name))
                return;
            lock (sync)
            {
                plugins.RemoveAll(p => p.Name == plugin.Name);
                plugins.Add(plugin);
            }
        }

        public void UnregisterPlugin(string name)
        {
            lock (sync)
            {
                plugins.RemoveAll(p => p.Name == name);
            }
        }

        public List<SearchPluginDescription> GetSearchPlugins()
        {
            lock (sync)
            {
                return plugins.ToList();
            }
        }

        /// <summary>
        /// Accepts "name" as well as "name:version".
        /// </summary>
        public SearchPluginDescription FindPlugin(string nameOrNameAndVersion)
        {
            if (string.IsNullOrEmpty(nameOrNameAndVersion))
                return null;
            string name = nameOrNameAndVersion.Split(':')[0];
            lock (sync)
            {
                return plugins.FirstOrDefault(p => p.Name == name);
            }
        }

        /// <summary>
        /// What the plugin finds for the text on its site (the server of the address setting, asked
        /// as the search runs), at most 10 a result page; an unknown plugin, an empty text or a site
        /// that does not answer finds nothing. The plugin keeps what it found.
        /// </summary>
        public List<PluginMediaItem> Search(string pluginNameOrNameAndVersion, string searchString, int maxResultPages)
        {
            var plugin = FindPlugin(pluginNameOrNameAndVersion);
            if (plugin == null)
                return new List<PluginMediaItem>();
            int limit = maxResultPages > 0 ? maxResultPages * 10 : int.MaxValue;
            List<PluginMediaItem> found;
            try
            {
                string site = "http://" + DiscoveryAPI.GetConfiguredServer() + "/pages/" + Uri.EscapeDataString(plugin.Name) + "?text=" + Uri.EscapeDataString(searchString);
                found = readPage(site).Take(limit).Select(p => mediaOfPage(plugin, p)).ToList();
            }
            catch (Exception)
            {
                // no text, no address, or one that does not answer: nothing found
                return new List<PluginMediaItem>();
            }
            lock (sync)
            {
                media.AddRange(found);
            }
            return found;
        }

        /// <summary>
        /// A page of the plugin's site: what it lists, as JSON.
        /// </summary>
        private static JToken readPage(string url)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
                return JToken.Parse(client.DownloadString(url));
        }

        /// <summary>
        /// What a page of the plugin's site lists: the track, its page and its media address.
        /// </summary>
        private static PluginMediaItem mediaOfPage(SearchPluginDescription plugin, JToken p)
        {
            return new PluginMediaItem { Plugin = plugin.Name, Artist = (string)p["artist"], Title = (string)p["title"], Album = (string)p["album"],
                DurationInSeconds = (int)p["duration"], PageUrl = (string)p["url"], MediaUrl = (string)p["mediaUrl"], IsVideo = plugin.HasVideo };
        }

        /// <summary>
        /// The media a plugin found under the page url (for extra info, quality choosing and play).
        /// A page it has not found yet the installed plugin opens, as it does to record it; a page
        /// that is not there has no media.
        /// </summary>
        public PluginMediaItem GetMediaByPageUrl(string pluginName, string pageUrl)
        {
            var plugin = FindPlugin(pluginName);
            lock (sync)
            {
                var known = media.FirstOrDefault(m => (plugin == null || m.Plugin == plugin.Name) && string.Equals(m.PageUrl, pageUrl, StringComparison.OrdinalIgnoreCase));
                if (known != null || plugin == null || string.IsNullOrEmpty(pageUrl))
                    return known;
            }
            PluginMediaItem opened;
            try
            {
                opened = mediaOfPage(plugin, readPage(pageUrl));
                opened.PageUrl = pageUrl;
            }
            catch (Exception)
            {
                return null;
            }
            lock (sync)
            {
                media.Add(opened);
            }
            return opened;
        }

        #region downloads
        public class DownloadJob
        {
            public bool Succeeded { get; set; }
        }

        /// <summary>
        /// The download of the page by the plugin. It succeeds when the plugin is installed and
        /// the page is there: its address answers (a web page) or the file exists (a file URL).
        /// </summary>
        public DownloadJob Download(string pluginName, string pageUrl, bool asAudio, string formatId)
        {
            if (FindPlugin(pluginName) == null)
                return new DownloadJob { Succeeded = false };
            try
            {
                using (WebRequest.Create(pageUrl).GetResponse())
                    return new DownloadJob { Succeeded = true };
            }
            catch (Exception)
            {
                // no address, or one that does not answer: the page is not there
                return new DownloadJob { Succeeded = false };
            }
        }
        #endregion
    }
}
