using System;
using System.Collections.Generic;

namespace PluginPlaylists
{
    /// <summary>
    /// The playlist functions of the search plugins as the program uses them. Each call goes to
    /// the plugin host; a call without a plugin name or one the host throws on fails (false,
    /// FAILED, empty lists) and is logged. Asynchronous requests (GetAllPlaylists,
    /// GetPlaylistItems) are read with the Fetch methods once GetPluginStatus says COMPLETED.
    /// </summary>
    public class PluginPlaylistMan : IPluginPlaylistMan
    {
        private static log4net.ILog logger = log4net.LogManager.GetLogger("PluginPlaylists");

        private readonly IPluginPlaylistMan pluginHost;

        public PluginPlaylistMan(IPluginPlaylistMan pluginHost)
        {
            this.pluginHost = pluginHost;
        }

        private bool call(string pluginName, string what, Func<bool> action)
        {
            if (pluginHost == null || string.IsNullOrEmpty(pluginName))
                return false;
            try
            {
                bool ok = action();
                if (!ok)
                    logger.Info(what + " failed for plugin " + pluginName);
                return ok;
            }
            catch (Exception e)
            {
                logger.Error(what + " failed for plugin " + pluginName, e);
                return false;
            }
        }

        public bool Create(string pluginName, string title, string description, List<string> items)
        {
            return call(pluginName, "Create", () => pluginHost.Create(pluginName, title ?? string.Empty, description ?? string.Empty, items ?? new List<string>()));
        }

        public bool FetchCreated(string pluginName, out PlaylistInfo playlistCreated)
        {
            PlaylistInfo created = null;
            bool ok = call(pluginName, "FetchCreated", () => pluginHost.FetchCreated(pluginName, out created));
            playlistCreated = ok ? created : null;
            return ok;
        }

        public bool Remove(string pluginName, string playlistId)
        {
            return !string.IsNullOrEmpty(playlistId) && call(pluginName, "Remove", () => pluginHost.Remove(pluginName, playlistId));
        }

        public bool Update(string pluginName, string playlistId, string title, string description)
        {
            return !string.IsNullOrEmpty(playlistId) && call(pluginName, "Update", () => pluginHost.Update(pluginName, playlistId, title ?? string.Empty, description ?? string.Empty));
        }

        public bool GetAllPlaylists(string pluginName)
        {
            return call(pluginName, "GetAllPlaylists", () => pluginHost.GetAllPlaylists(pluginName));
        }

        public void FetchPlaylists(string pluginName, out List<PlaylistInfo> playlists)
        {
            List<PlaylistInfo> fetched = null;
            call(pluginName, "FetchPlaylists", () => { pluginHost.FetchPlaylists(pluginName, out fetched); return true; });
            playlists = fetched ?? new List<PlaylistInfo>();
        }

        public bool GetPlaylistItems(string pluginName, string playlistUrl)
        {
            return !string.IsNullOrEmpty(playlistUrl) && call(pluginName, "GetPlaylistItems", () => pluginHost.GetPlaylistItems(pluginName, playlistUrl));
        }

        public void FetchPlaylistItems(string pluginName, out List<TrackInfo> playlistItems)
        {
            List<TrackInfo> fetched = null;
            call(pluginName, "FetchPlaylistItems", () => { pluginHost.FetchPlaylistItems(pluginName, out fetched); return true; });
            playlistItems = fetched ?? new List<TrackInfo>();
        }

        public bool GetPlaylistInfo(string pluginName, string playlistUrl, string playlistId, out PlaylistInfo info)
        {
            PlaylistInfo found = null;
            bool ok = call(pluginName, "GetPlaylistInfo", () => pluginHost.GetPlaylistInfo(pluginName, playlistUrl, playlistId, out found));
            info = ok ? found : null;
            return ok;
        }

        public EPluginStatus GetPluginStatus(string pluginName)
        {
            if (pluginHost == null || string.IsNullOrEmpty(pluginName))
                return EPluginStatus.FAILED;
            try
            {
                return pluginHost.GetPluginStatus(pluginName);
            }
            catch (Exception e)
            {
                logger.Error("GetPluginStatus failed for plugin " + pluginName, e);
                return EPluginStatus.FAILED;
            }
        }

        public void Abort(string pluginName)
        {
            call(pluginName, "Abort", () => { pluginHost.Abort(pluginName); return true; });
        }
    }
}
