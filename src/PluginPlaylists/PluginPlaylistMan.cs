/*
 * Wraps a plugin host behind the same IPluginPlaylistMan interface and forwards every call
 * unchanged, passing on the plugin name, the arguments, the out values and the return value as the
 * host gives them. No state is kept here, so requests, status polls and fetches must come in
 * whatever order the host requires.
 */
using System.Collections.Generic;

namespace PluginPlaylists
{
    /// <summary>
    /// The playlist functions of the search plugins as the program uses them; each call is handed
    /// on to the plugin host. Asynchronous requests (GetAllPlaylists, GetPlaylistItems) are read
    /// with the Fetch methods once GetPluginStatus says COMPLETED.
    /// </summary>
    public class PluginPlaylistMan : IPluginPlaylistMan
    {
        /// <summary>
        /// The host that receives every call; it is not checked for null, so a null host fails at
        /// the first call.
        /// </summary>
        private readonly IPluginPlaylistMan pluginHost;

        public PluginPlaylistMan(IPluginPlaylistMan pluginHost)
        {
            this.pluginHost = pluginHost;
        }

        public bool Create(string pluginName, string title, string description, List<string> items) => pluginHost.Create(pluginName, title, description, items);

        public bool FetchCreated(string pluginName, out PlaylistInfo playlistCreated) => pluginHost.FetchCreated(pluginName, out playlistCreated);

        public bool Remove(string pluginName, string playlistId) => pluginHost.Remove(pluginName, playlistId);

        public bool Update(string pluginName, string playlistId, string title, string description) => pluginHost.Update(pluginName, playlistId, title, description);

        public bool GetAllPlaylists(string pluginName) => pluginHost.GetAllPlaylists(pluginName);

        /// <summary>
        /// Reads the list asked for by GetAllPlaylists; call it only once GetPluginStatus reports
        /// the request finished.
        /// </summary>
        public void FetchPlaylists(string pluginName, out List<PlaylistInfo> playlists) => pluginHost.FetchPlaylists(pluginName, out playlists);

        public bool GetPlaylistItems(string pluginName, string playlistUrl) => pluginHost.GetPlaylistItems(pluginName, playlistUrl);

        /// <summary>
        /// Reads the tracks asked for by GetPlaylistItems, under the same status rule as
        /// FetchPlaylists.
        /// </summary>
        public void FetchPlaylistItems(string pluginName, out List<TrackInfo> playlistItems) => pluginHost.FetchPlaylistItems(pluginName, out playlistItems);

        /// <summary>
        /// Unlike GetPlaylistItems, this gives its result at once through the out value, with no
        /// later fetch.
        /// </summary>
        public bool GetPlaylistInfo(string pluginName, string playlistUrl, string playlistId, out PlaylistInfo info) => pluginHost.GetPlaylistInfo(pluginName, playlistUrl, playlistId, out info);

        public EPluginStatus GetPluginStatus(string pluginName) => pluginHost.GetPluginStatus(pluginName);

        public void Abort(string pluginName) => pluginHost.Abort(pluginName);
    }
}
