// Stand-in for the engine's search plugin host (part of the unmanaged engine): one installed search
// plugin as the plugin host describes it. No web access; see SearchPluginManager.
namespace SearchPlugins
{
    public class SearchPluginDescription
    {
        public string Name { get; set; }
        /// <summary>
        /// The plugin's info string, e.g. "Manual:1.00;Version=7350;SearchCDigita:1.6.1;".
        /// </summary>
        public string InfoString { get; set; }
        public string ImagePath { get; set; }
        public string FavIconUrl { get; set; }
        public bool HasVideo { get; set; }
        public bool HasDownloadEx { get; set; }
        public bool HasLocalPlayer { get; set; }
    }
}
