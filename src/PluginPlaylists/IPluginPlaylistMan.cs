using System.Collections.Generic;

namespace PluginPlaylists
{
    /// <summary>
    /// Functions with playlists for particular plugin.
    /// </summary>
    public interface IPluginPlaylistMan
    {
        /// <summary>
        /// Creates the new playlist.
        /// </summary>
        /// <param name="pluginName">Name of the plugin for operating.</param>
        /// <param name="title">The title of the new playlist.</param>
        /// <param name="description">The description of the new playlist.</param>
        /// <param name="items">Items which are part pf the playlist.</param>
        /// <returns>True if the playlist is created successfully; otherwise - false.</returns>
        bool Create(string pluginName, string title, string description, List<string> items);

        /// <summary>
        /// Gets the information about created playlist.
        /// </summary>
        /// <param name="pluginName">Name of the plugin for operating.</param>
        /// <param name="playlistCreated">The created playlist.</param>

        /// <returns>True if the operation was successful; otherwise- false.</returns>
        bool FetchCreated(string pluginName, out PlaylistInfo playlistCreated);

        /// <summary>
        /// Removes the specified playlist.
        /// </summary><param name="pluginName">Name of the plugin for operating.</param>
        /// <param name="playlistId">The identifier of the playlist which will be removed.</param>
        /// <returns>True if the playlist was removed successfully; otherwise - false.</returns>
        bool Remove(string pluginName, string playlistId);

        /// <summary>
        /// Updates the specified playlist.
        /// </summary>
        /// <param name="pluginName">Name of the plugin for operating.</param>
        /// <param name="playlistId">The identifier of the playlist which will be updated.</param>
        /// <param name="title">The new title of the playlist.</param>
        /// <param name="description">The new description of the playlist.</param>
        /// <returns>True if the playlist was updated successfully; otherwise - false.</returns>
        bool Update(string pluginName, string playlistId, string title, string description);

        /// <summary>
        /// Gets the playlists for the current subscription service.
        /// </summary>
        /// <param name="pluginName">Name of the plugin for operating.</param>
        /// <returns>True if the registration was successful; otherwise - false</returns>
        bool GetAllPlaylists(string pluginName);

        /// <summary>
        /// Fetches the playlists which was registered for the current subscription service.
        /// </summary>
        /// <param name="pluginName">Name of the plugin for operating.</param>
        /// <param name="playlists">The fetched list.</param>
        void FetchPlaylists(string pluginName, out List<PlaylistInfo> playlists);

        /// <summary>
        /// Gets the items of the playlist for the current subscription service.
        /// </summary>
        /// <param name="pluginName">Name of the plugin for operating.</param>
        /// <param name="playlistUrl">The URL of the playlist.</param>
        /// <returns>True if the registration was successful; otherwise - false</returns>
        bool GetPlaylistItems(string pluginName, string playlistUrl);

        /// <summary>
        /// Fetches the playlist items which was registered for the current subscription service.
        /// </summary>
        /// <param name="pluginName">Name of the plugin for operating.</param>
        /// <param name="playlistItems">The fetched list.</param>
        void FetchPlaylistItems(string pluginName, out List<TrackInfo> playlistItems);

        /// <summary>
        /// Gets the item of the playlist for the current subscription service.
        /// </summary>
        /// <param name="pluginName">Name of the plugin for operating.</param>
        /// <param name="playlistUrl">The URL of the playlist.</param>
        /// <param name="playlistId">The identifier of the playlist.</param>
        /// <param name="info">The playlist item.</param>
        /// <returns>True if the operation was successful; otherwise - false</returns>
        bool GetPlaylistInfo(string pluginName, string playlistUrl, string playlistId, out PlaylistInfo info);

        /// <summary>
        /// Calculates the overall status of the subscription plugin.
        /// </summary>
        /// <param name="pluginName">Name of the plugin for operating.</param>
        /// <returns>One of the predefined values.</returns>
        EPluginStatus GetPluginStatus(string pluginName);

        /// <summary>
        /// Changes the states of all subscriptions which are currently in progress to cancelled.
        /// </summary>
        /// <param name="pluginName">Name of the plugin for operating.</param>
        void Abort(string pluginName);

    }
}
