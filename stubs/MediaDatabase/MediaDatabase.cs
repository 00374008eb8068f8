// Stand-in for the media database of the unmanaged engine (the database behind the media manager /
// music organizer). It holds the media files it is given (AddFile, AddFolder reads only the file names
// of the folder's media files: "Artist - Title.ext"; no tag reading, no audio/video work), the devices,
// the user playlists and the recording sessions, in memory. Changed is raised after every change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MediaManager.Model;

namespace MediaDatabase
{
    public class MediaDatabase
    {
        public static readonly string[] AudioExtensions = { ".mp3", ".m4a", ".aac", ".wma", ".ogg", ".flac", ".wav", ".opus" };
        public static readonly string[] VideoExtensions = { ".mp4", ".m4v", ".mkv", ".avi", ".wmv", ".webm", ".mov", ".flv" };

        private readonly object sync = new object();
        private readonly Dictionary<string, MediaFile> files = new Dictionary<string, MediaFile>();
        private readonly List<Device> devices = new List<Device>();
        private readonly List<UserPlaylist> playlists = new List<UserPlaylist>();
        private readonly Dictionary<int, string> sessions = new Dictionary<int, string>();
        private int nextFileId = 1;
        private int nextSessionId = 1;

        public event EventHandler Changed;

        public MediaDatabase()
        {
            devices.Add(new Device(Device.PC_DEVICE_ID, Environment.MachineName, Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), true));
            devices.Add(new Device(Device.SEARCH_RESULTS_DEVICE_ID, "Search results", null, true));
        }

        private void raiseChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        #region devices
        public List<Device> GetDevices()
        {
            lock (sync) { return devices.ToList(); }
        }

        public Device GetDevice(string id)
        {
            lock (sync) { return devices.FirstOrDefault(d => d.Id == id); }
        }

        public Device PcDevice { get { return GetDevice(Device.PC_DEVICE_ID); } }
        public Device SearchResultsDevice { get { return GetDevice(Device.SEARCH_RESULTS_DEVICE_ID); } }

        public void AddDevice(Device device)
        {
            if (device == null || string.IsNullOrEmpty(device.Id))
                return;
            lock (sync)
            {
                devices.RemoveAll(d => d.Id == device.Id);
                devices.Add(device);
            }
            raiseChanged();
        }

        public void RemoveDevice(string id)
        {
            lock (sync)
            {
                devices.RemoveAll(d => d.Id == id && !d.IsPc && !d.IsSearchResultsDevice);
            }
            raiseChanged();
        }
        #endregion

        #region files
        /// <summary>
        /// Stores the file; it gets an id (and a TormeraId if it has none) and the PC device if it
        /// names none. A file with the same local path is replaced.
        /// </summary>
        public MediaFile AddFile(MediaFile file)
        {
            MediaFile added = addFile(file);
            if (added != null)
                raiseChanged();
            return added;
        }

        private MediaFile addFile(MediaFile file)
        {
            if (file == null)
                return null;
            lock (sync)
            {
                if (!string.IsNullOrEmpty(file.Path))
                {
                    var samePath = files.Values.FirstOrDefault(f => string.Equals(f.Path, file.Path, StringComparison.OrdinalIgnoreCase));
                    if (samePath != null)
                        files.Remove(samePath.Id);
                }
                if (string.IsNullOrEmpty(file.Id) || files.ContainsKey(file.Id))
                    file.Id = (nextFileId++).ToString();
                if (string.IsNullOrEmpty(file.TormeraId))
                    file.TormeraId = "MO-" + file.Id;
                if (file.Device == null)
                    file.Device = file.IsSearchResult ? SearchResultsDeviceUnlocked() : PcDeviceUnlocked();
                files[file.Id] = file;
            }
            return file;
        }

        private Device PcDeviceUnlocked() { return devices.FirstOrDefault(d => d.Id == Device.PC_DEVICE_ID); }
        private Device SearchResultsDeviceUnlocked() { return devices.FirstOrDefault(d => d.Id == Device.SEARCH_RESULTS_DEVICE_ID); }

        /// <summary>
        /// Adds the media files of the folder (and its subfolders): artist and title from the file
        /// name "Artist - Title", otherwise the name is the title. Returns the files added.
        /// </summary>
        public List<MediaFile> AddFolder(string folder, bool recursive = true)
        {
            var added = new List<MediaFile>();
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return added;
            foreach (string path in enumerateFiles(folder, recursive))
            {
                string ext = Path.GetExtension(path).ToLowerInvariant();
                bool isAudio = AudioExtensions.Contains(ext);
                bool isVideo = VideoExtensions.Contains(ext);
                if (!isAudio && !isVideo)
                    continue;
                string name = Path.GetFileNameWithoutExtension(path);
                string artist = null, title = name;
                int sep = name.IndexOf(" - ", StringComparison.Ordinal);
                if (sep > 0)
                {
                    artist = name.Substring(0, sep).Trim();
                    title = name.Substring(sep + 3).Trim();
                }
                var file = new MediaFile
                {
                    Artist = artist,
                    Title = title,
                    IsVideo = isVideo,
                    FileInfo = new RealFileInfo(path),
                };
                try { file.Size = new FileInfo(path).Length; } catch (Exception) { }
                added.Add(addFile(file));
            }
            if (added.Count > 0)
                raiseChanged();
            return added;
        }

        /// <summary>
        /// Files of the folder (and subfolders); folders that cannot be read are left out.
        /// </summary>
        private static IEnumerable<string> enumerateFiles(string folder, bool recursive)
        {
            var pending = new Stack<string>();
            pending.Push(folder);
            while (pending.Count > 0)
            {
                string dir = pending.Pop();
                string[] filesOfDir, subDirs;
                try
                {
                    filesOfDir = Directory.GetFiles(dir);
                    subDirs = recursive ? Directory.GetDirectories(dir) : new string[0];
                }
                catch (Exception)
                {
                    continue;
                }
                foreach (string f in filesOfDir)
                    yield return f;
                foreach (string d in subDirs)
                    pending.Push(d);
            }
        }

        public bool RemoveFile(string id)
        {
            bool removed;
            lock (sync)
            {
                removed = files.Remove(id);
                if (removed)
                    foreach (var playlist in playlists)
                        playlist.Entries.RemoveAll(e => e.File?.Id == id);
            }
            if (removed)
                raiseChanged();
            return removed;
        }

        public MediaFile GetFile(string id)
        {
            lock (sync)
            {
                MediaFile file;
                return id != null && files.TryGetValue(id, out file) ? file : null;
            }
        }

        public MediaFile GetFileByTormeraId(string tormeraId)
        {
            lock (sync) { return files.Values.FirstOrDefault(f => f.TormeraId == tormeraId); }
        }

        public MediaFile GetFileByPath(string path)
        {
            lock (sync) { return files.Values.FirstOrDefault(f => string.Equals(f.Path, path, StringComparison.OrdinalIgnoreCase)); }
        }

        public List<MediaFile> GetFiles()
        {
            lock (sync) { return files.Values.OrderBy(f => int.TryParse(f.Id, out var n) ? n : int.MaxValue).ToList(); }
        }

        /// <summary>
        /// Tells the database that tags of a file changed.
        /// </summary>
        public void UpdateFile(MediaFile file)
        {
            if (file != null && GetFile(file.Id) != null)
                raiseChanged();
        }
        #endregion

        #region playlists
        public List<UserPlaylist> GetPlaylists()
        {
            lock (sync) { return playlists.ToList(); }
        }

        public UserPlaylist CreatePlaylist(string name)
        {
            var playlist = new UserPlaylist { Id = Guid.NewGuid().ToString("N"), Name = name };
            lock (sync) { playlists.Add(playlist); }
            raiseChanged();
            return playlist;
        }

        public UserPlaylist GetPlaylist(string id)
        {
            lock (sync) { return playlists.FirstOrDefault(p => p.Id == id); }
        }

        /// <summary>
        /// Inserts entries for the files at the index (-1 or beyond the end appends).
        /// </summary>
        public List<PlaylistEntry> InsertIntoPlaylist(UserPlaylist playlist, IEnumerable<MediaFile> newFiles, int index)
        {
            var entries = (newFiles ?? Enumerable.Empty<MediaFile>()).Where(f => f != null).Select(f => new PlaylistEntry(playlist, f)).ToList();
            if (playlist == null || entries.Count == 0)
                return entries;
            lock (sync)
            {
                if (index < 0 || index > playlist.Entries.Count)
                    index = playlist.Entries.Count;
                playlist.Entries.InsertRange(index, entries);
            }
            raiseChanged();
            return entries;
        }

        public void RemoveFromPlaylist(UserPlaylist playlist, IEnumerable<PlaylistEntry> entries)
        {
            if (playlist == null || entries == null)
                return;
            var ids = new HashSet<string>(entries.Select(e => e.Id));
            lock (sync)
            {
                playlist.Entries.RemoveAll(e => ids.Contains(e.Id));
            }
            raiseChanged();
        }
        #endregion

        #region sessions
        public int StartSession(string name)
        {
            lock (sync)
            {
                int id = nextSessionId++;
                sessions[id] = name ?? string.Empty;
                return id;
            }
        }

        public bool EndSession(int sessionId)
        {
            lock (sync) { return sessions.Remove(sessionId); }
        }

        public List<MediaFile> GetSessionFiles(int sessionId)
        {
            lock (sync) { return files.Values.Where(f => f.SessionId == sessionId).ToList(); }
        }
        #endregion
    }
}
