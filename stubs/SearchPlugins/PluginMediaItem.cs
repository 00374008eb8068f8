// Stand-in for the engine's search plugin host: a piece of media one plugin found (what the
// plugin's site lists for the text it searched).
using System.Collections.Generic;

namespace SearchPlugins
{
    public class PluginMediaItem
    {
        public string Plugin { get; set; }
        public string Artist { get; set; }
        public string Title { get; set; }
        public string Album { get; set; }
        public int DurationInSeconds { get; set; }
        public string PageUrl { get; set; }
        public string MediaUrl { get; set; }
        public string PictureUrl { get; set; }
        public int Bitrate { get; set; }
        public bool IsVideo { get; set; }
        /// <summary>
        /// Formats the plugin can deliver besides the default one (id -> display text).
        /// </summary>
        public Dictionary<string, string> AlternativeFormats { get; } = new Dictionary<string, string>();
    }
}
