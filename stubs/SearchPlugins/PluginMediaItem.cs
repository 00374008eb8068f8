// Stand-in for the engine's search plugin host: a piece of media one plugin can find (what the
// plugin would report when it searches for a text that matches it).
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

        /// <summary>
        /// A search text matches when every word of it occurs in "artist title album", ignoring
        /// case.
        /// </summary>
        public bool Matches(string searchString)
        {
            if (string.IsNullOrWhiteSpace(searchString))
                return false;
            string haystack = ((Artist ?? "") + " " + (Title ?? "") + " " + (Album ?? "")).ToLowerInvariant();
            foreach (string word in searchString.ToLowerInvariant().Split(new[] { ' ', '\t', '-' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                if (!haystack.Contains(word))
                    return false;
            }
            return true;
        }
    }
}
