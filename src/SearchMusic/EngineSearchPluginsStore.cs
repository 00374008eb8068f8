using System.Collections.Generic;
using SearchPlugins;

namespace SearchMusic
{
    /// <summary>
    /// The plugins store of the music search, filled from the engine's search plugin manager:
    /// every installed plugin becomes a SearchPluginInfo (new ones selected for search), changed
    /// info strings update the version, and plugins no longer installed are dropped by the base.
    /// </summary>
    public class EngineSearchPluginsStore : SearchPluginsStore
    {
        private readonly SearchPluginManager pluginManager;

        public EngineSearchPluginsStore(SearchPluginManager pluginManager)
        {
            this.pluginManager = pluginManager;
        }

        protected override bool IsPluginsManagerInitialized()
        {
            return pluginManager != null && pluginManager.IsInitialized;
        }

        protected override bool AddOrUpdateSearchPlugins(ICollection<string> allSearchPluginNames)
        {
            bool changed = false;
            if (pluginManager == null)
                return false;

            foreach (SearchPluginDescription plugin in pluginManager.GetSearchPlugins())
            {
                allSearchPluginNames.Add(plugin.Name);

                SearchPluginInfo info = FindSearchPlugin(plugin.Name);
                if (info == null)
                {
                    info = SearchPluginInfo.BuildNormalPluginInfo(plugin.Name, plugin.InfoString, plugin.ImagePath, plugin.HasDownloadEx, plugin.HasVideo);
                    info.UrlForFavIconsCache = plugin.FavIconUrl;
                    info.HasLocalPlayerFunctionality = plugin.HasLocalPlayer;
                    info.IsSelectedForSearch = true;
                    info.IsShowingResults = true;
                    AddNewSearchPlugin(info);
                    changed = true;
                }
                else if (UpdateSearchPlugin(info, plugin.InfoString))
                {
                    changed = true;
                }
            }
            return changed;
        }
    }
}
