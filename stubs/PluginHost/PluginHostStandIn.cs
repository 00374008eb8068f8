// Stands in for the unmanaged plugin host (the search plugins' playlist functions of streaming
// services). It keeps each plugin's playlists in memory and answers each request at once, as
// the host reports a finished request; no service is contacted.
using System;
using System.Collections.Generic;
using System.Linq;
using PluginPlaylists;

namespace PluginHost
{
    public class PluginHostStandIn : IPluginPlaylistMan
    {
        private class PluginState
        {
            public readonly List<PlaylistInfo> Playlists = new List<PlaylistInfo>();
            public readonly Dictionary<string, List<TrackInfo>> Items = new Dictionary<string, List<TrackInfo>>();
            public PlaylistInfo LastCreated;
            public List<PlaylistInfo> FetchedPlaylists = new List<PlaylistInfo>();
            public List<TrackInfo> FetchedItems = new List<TrackInfo>();
            public EPluginStatus Status = EPluginStatus.COMPLETED;
        }

        private readonly object syncObject = new object();
        private readonly Dictionary<string, PluginState> plugins = new Dictionary<string, PluginState>(StringComparer.OrdinalIgnoreCase);
        private int nextId = 1;

        /// <summary>
        /// The plugins the stand-in knows; others fail like a plugin that is not installed.
        /// </summary>
        public PluginHostStandIn(params string[] pluginNames)
        {
            foreach (var name in pluginNames)
                plugins[name] = new PluginState();
        }

        private PluginState get(string pluginName)
        {
            PluginState state;
            return pluginName != null && plugins.TryGetValue(pluginName, out state) ? state : null;
        }

        /// <summary>
        /// Items are "artist - title" texts.
        /// </summary>
        public bool Create(string pluginName, string title, string description, List<string> items)
        {
            lock (syncObject)
            {
                var state = get(pluginName);
                if (state == null || string.IsNullOrEmpty(title))
                    return false;
                string id = (nextId++).ToString();
                var info = new PlaylistInfo { Id = id, Title = title, Description = description };
                state.Playlists.Add(info);
                state.Items[id] = items.Select((text, i) =>
                {
                    var parts = text.Split(new[] { " - " }, 2, StringSplitOptions.None);
                    return new TrackInfo
                    {
                        Id = id + "." + (i + 1),
                        Artist = parts.Length == 2 ? parts[0] : string.Empty,
                        Title = parts.Length == 2 ? parts[1] : text,
                        Duration = string.Empty,
                    };
                }).ToList();
                state.LastCreated = info;
                state.Status = EPluginStatus.COMPLETED;
                return true;
            }
        }

        public bool FetchCreated(string pluginName, out PlaylistInfo playlistCreated)
        {
            lock (syncObject)
            {
                var state = get(pluginName);
                playlistCreated = state?.LastCreated;
                return playlistCreated != null;
            }
        }

        public bool Remove(string pluginName, string playlistId)
        {
            lock (syncObject)
            {
                var state = get(pluginName);
                if (state == null)
                    return false;
                state.Items.Remove(playlistId);
                return state.Playlists.RemoveAll(p => p.Id == playlistId) > 0;
            }
        }

        public bool Update(string pluginName, string playlistId, string title, string description)
        {
            lock (syncObject)
            {
                var playlist = get(pluginName)?.Playlists.FirstOrDefault(p => p.Id == playlistId);
                if (playlist == null)
                    return false;
                playlist.Title = title;
                playlist.Description = description;
                return true;
            }
        }

        public bool GetAllPlaylists(string pluginName)
        {
            lock (syncObject)
            {
                var state = get(pluginName);
                if (state == null)
                    return false;
                state.FetchedPlaylists = state.Playlists.Select(p => new PlaylistInfo { Id = p.Id, Title = p.Title, Description = p.Description, Thumbnail = p.Thumbnail }).ToList();
                state.Status = EPluginStatus.COMPLETED;
                return true;
            }
        }

        public void FetchPlaylists(string pluginName, out List<PlaylistInfo> playlists)
        {
            lock (syncObject)
                playlists = get(pluginName)?.FetchedPlaylists ?? new List<PlaylistInfo>();
        }

        public bool GetPlaylistItems(string pluginName, string playlistUrl)
        {
            lock (syncObject)
            {
                var state = get(pluginName);
                string id = playlistUrl?.Split('/').LastOrDefault();
                List<TrackInfo> items;
                if (state == null || id == null || !state.Items.TryGetValue(id, out items))
                {
                    if (state != null)
                        state.Status = EPluginStatus.FAILED;
                    return false;
                }
                state.FetchedItems = new List<TrackInfo>(items);
                state.Status = EPluginStatus.COMPLETED;
                return true;
            }
        }

        public void FetchPlaylistItems(string pluginName, out List<TrackInfo> playlistItems)
        {
            lock (syncObject)
                playlistItems = get(pluginName)?.FetchedItems ?? new List<TrackInfo>();
        }

        public bool GetPlaylistInfo(string pluginName, string playlistUrl, string playlistId, out PlaylistInfo info)
        {
            lock (syncObject)
            {
                string id = !string.IsNullOrEmpty(playlistId) ? playlistId : playlistUrl?.Split('/').LastOrDefault();
                info = get(pluginName)?.Playlists.FirstOrDefault(p => p.Id == id);
                return info != null;
            }
        }

        public EPluginStatus GetPluginStatus(string pluginName)
        {
            lock (syncObject)
                return get(pluginName)?.Status ?? EPluginStatus.FAILED;
        }

        public void Abort(string pluginName)
        {
            lock (syncObject)
            {
                var state = get(pluginName);
                if (state != null)
                    state.Status = EPluginStatus.CANCELED;
            }
        }
    }
}
