/*
 * Keeps a disk cache of downloaded files keyed by an input string. entryMap holds per-key metadata
 * (path, times, access count, size), and taskMap holds one download task per key, so concurrent
 * Get calls for the same key await a shared result. LoadAsync rebuilds both maps from a
 * tab-separated index file and deletes expired or missing entries; SaveAsync writes entryMap back,
 * with retries. Get maps the key to an MD5-based path, records the access and awaits the download,
 * which writes to a temporary file before copying into place. CleanupAsync evicts entries until
 * the total size is under the limit, then saves the index.
 */
using log4net;
using BelsaTra.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading.Tasks;

namespace IxroVex.Utils {
    public class DownloadCache {
        /// <summary>
        /// The callback must write the content for input into the file at localPath; Download
        /// treats a thrown exception, or no file afterwards, as failure.
        /// </summary>
        public delegate Task DownloadFuncAsync(string input, string localPath);

        static ILog logger = LogManager.GetLogger(typeof(DownloadCache));

        static readonly TimeSpan DEFAULT_EXPIRATION_INTERVAL = TimeSpan.FromDays(14); // 14 days
        readonly string baseDir;
        readonly string indexFilePath;
        /// <summary>
        /// Only CleanupAsync checks this limit, so the cache can grow past it between cleanups.
        /// </summary>
        readonly int maxSizeMB;
        readonly TimeSpan expirationInterval;

        readonly ConcurrentDictionary<string, Entry> entryMap;

        /// <summary>
        /// Each task resolves to the local path, or to null on failure; storing the task instead of
        /// the path is what lets later callers share a download that is still running.
        /// </summary>
        readonly ConcurrentDictionary<string, Task<string>> taskMap;


        class Entry {
            internal string Key;
            internal string LocalPath;
            internal DateTime CreationTime;
            internal DateTime LastAccess;
            internal int AccessCount;
            internal long Size;

            /// <summary>
            /// Expects exactly six tab-separated fields in WriteToAsync's order. A wrong field
            /// count, or a date or number that won't parse, yields null, so LoadAsync skips blank
            /// and bad lines. A trailing carriage return from CRLF line endings stays on the size
            /// field, and long.Parse accepts it as trailing white space.
            /// </summary>
            internal static Entry Parse(string line) {
                var parts = line.Split("\t".ToCharArray());
                if (parts.Length != 6) return null;

                var entry = new Entry();
                int index = 0;
                try {
                    entry.Key = parts[index++];
                    entry.LocalPath = parts[index++];
                    entry.CreationTime = DateTime.Parse(parts[index++]);
                    entry.LastAccess = DateTime.Parse(parts[index++]);
                    entry.AccessCount = int.Parse(parts[index++]);
                    entry.Size = long.Parse(parts[index++]);
                    return entry;
                } catch (Exception) {
                    logger.WarnFormat("Failed to parse line: " + line);
                }
                return null;
            }

            internal Task WriteToAsync(StreamWriter f) {
                // Times are written to the second with no time zone, so they are read back as
                // local time and lose their sub-second part.
                string s = string.Join("\t", Key, LocalPath,
                    CreationTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    LastAccess.ToString("yyyy-MM-dd HH:mm:ss"),
                    AccessCount, Size);
                return f.WriteLineAsync(s);
            }

            Entry() { }

            /// <summary>
            /// Merges a duplicate index line into this entry by keeping the later LastAccess and
            /// adding the counts (counts 3 and 2 give 5). CreationTime, LocalPath and Size stay as
            /// they were on the first line.
            /// </summary>
            internal Entry Update(Entry other) {
                // Locks on the entry, as Accessed does, so a merge and a concurrent access don't
                // lose a count increment.
                lock (this) {
                    LastAccess = (LastAccess >= other.LastAccess) ? LastAccess : other.LastAccess;
                    AccessCount += other.AccessCount;
                }
                return this;
            }

            /// <summary>
            /// New entries start with Size 0 and AccessCount 0. Download sets Size, and the
            /// Accessed call in Get counts the first use.
            /// </summary>
            internal Entry(string key, string localPath) {
                Key = key;
                LocalPath = localPath;
                CreationTime = DateTime.Now;
                LastAccess = this.CreationTime;
            }

            /// <summary>
            /// Expiry is measured from CreationTime, not from last access, so a file used daily
            /// still expires after the interval; a file missing from disk is invalid at once.
            /// </summary>
            internal bool IsValid(TimeSpan expirationInterval) {
                if (!File.Exists(LocalPath)) return false;
                return
                    (DateTime.Now - this.CreationTime) <= expirationInterval;
            }

            internal void Accessed() {
                lock (this) {
                    LastAccess = DateTime.Now;
                    AccessCount++;
                }
            }
        }

        public DownloadCache(string baseDir, int maxSizeMB = 3, TimeSpan? expirationInterval = null) {
            this.baseDir = baseDir;
            this.indexFilePath = Path.Combine(baseDir, "index.txt");
            this.maxSizeMB = maxSizeMB;
            // With no interval given, entries expire after 14 days.
            this.expirationInterval = (expirationInterval == null) ? DEFAULT_EXPIRATION_INTERVAL : expirationInterval.Value;
            this.entryMap = new ConcurrentDictionary<string, Entry>();
            this.taskMap = new ConcurrentDictionary<string, Task<string>>();
        }

        public void Clear() {
            entryMap.Clear();
            taskMap.Clear();
        }

        public async Task LoadAsync() {
            // Both maps are cleared first, so loading replaces the in-memory state instead of
            // merging with it; with no index file the cache starts empty.
            Clear();
            if (!File.Exists(indexFilePath)) return;

            using (StreamReader reader = new StreamReader(indexFilePath)) {
                string text = await reader.ReadToEndAsync().ConfigureAwait(false);
                var lines = text.Split("\n".ToCharArray());
                foreach (var line in lines) {
                    var entry = Entry.Parse(line);
                    if (entry == null) continue;

                    if (entry.IsValid(this.expirationInterval)) {
                        // Valid entries get a completed task, so Get returns their path without
                        // downloading again.
                        taskMap[entry.Key] = Task.FromResult(entry.LocalPath);
                        entryMap.AddOrUpdate(entry.Key, (_) => entry, (_, e) => e.Update(entry));
                    } else {
                        Console.WriteLine($"removed too old: {entry.LocalPath}");
                        // The expired file is deleted and its entry is left out of the maps, so
                        // the next SaveAsync drops it from the index.
                        File.Delete(entry.LocalPath);
                    }
                }
            }
        }

        public async Task SaveAsync() {
            // Makes up to three attempts one second apart; after the third failure only an error
            // is logged, and no exception reaches the caller.
            for (int i = 0; i < 3; ++i) {
                if (await TrySaveAsync()) return;
                await Task.Delay(1000);
            }
            logger.ErrorFormat("Failed to save image cache data");
        }

        async Task<bool> TrySaveAsync() {
            try {
                Directory.CreateDirectory(baseDir);
                // The writer truncates the old index and writes one line per entry currently in
                // entryMap.
                using (StreamWriter writer = new StreamWriter(indexFilePath)) {
                    foreach (var e in entryMap.Values) {
                        await e.WriteToAsync(writer).ConfigureAwait(false);
                    }
                }
                return true;
            } catch (Exception ex) {
                logger.WarnFormat("Failed to save image cache data: {0}", ex.Message);
                // Logs permissions for the file and its folder to help explain why the write
                // failed.
                LogPathAccessInfo(indexFilePath);
                LogPathAccessInfo(baseDir);
                return false;
            }
        }

        public async Task<string> Get(string input, DownloadFuncAsync downloadFuncAsync) {
            // A null or blank input returns null without touching either map.
            if (string.IsNullOrWhiteSpace(input)) return null;

            string localPath = MapToLocalPath(input, baseDir);
            // GetOrAdd keeps an existing entry, so an entry loaded from the index keeps its
            // CreationTime and therefore its expiry.
            var entry = entryMap.GetOrAdd(input, (_) => new Entry(input, localPath));
            entry.Accessed();

            // Only a key with no stored task starts a download; every other caller awaits the
            // stored task.
            var task = taskMap.GetOrAdd(input, (_) => Download(entry, downloadFuncAsync));
            string r = await task.ConfigureAwait(false);

            // Removing the failed task lets the next Get for this key try again instead of getting
            // null forever; the entry itself stays in entryMap with its previous Size.
            if (r == null) {
                taskMap.TryRemove(input, out _);
            }
            return r;
        }

        /// <summary>
        /// Shards files into subfolders named by the first two characters of the input's MD5 hash;
        /// for example, a hash starting "ab" maps to baseDir\ab\&lt;hash&gt;.jpg.
        /// </summary>
        string MapToLocalPath(string uri, string baseDir) {
            string hash = GenUtils.CalculateMD5Hash(uri);
            string dir = hash.Substring(0, 2);
            string localDir = string.Format("{0}\\{1}", baseDir, dir);
            try {
                Directory.CreateDirectory(localDir);
            } catch (Exception ex) {
                LogPathAccessInfo(localDir);
                LogPathAccessInfo(baseDir);
                // Rethrows after logging, so the failure propagates out of Get.
                throw ex;
            }            
            string ext = "jpg";
            return string.Format("{0}\\{1}.{2}", localDir, hash, ext);
        }

        public async Task CleanupAsync() {
            double totalMB = ToMB(entryMap.Values.Select((f) => f.Size).Sum());
            // Below the limit nothing is evicted and the index is not saved.
            if (totalMB < maxSizeMB) return;
            // Eviction order is oldest LastAccess first, with ties broken by the lower
            // AccessCount.
            Queue<Entry> queue = new Queue<Entry>(entryMap.Values.OrderBy((e) => e.LastAccess).ThenBy((e) => e.AccessCount).ToList());
            // Stops once the total is at or below the limit: with a 3 MB limit and 4.5 MB cached,
            // removing two 1 MB entries leaves 2.5 MB.
            while (totalMB > maxSizeMB && queue.Count > 0) {
                Entry entry = queue.Dequeue();
                // Size is subtracted only when this call removed the entry, so a key removed
                // concurrently isn't counted twice.
                if (TryRemoveEntry(entry)) {
                    totalMB -= ToMB(entry.Size);
                }
            }
            await SaveAsync().ConfigureAwait(false);
        }

        bool TryRemoveEntry(Entry e) {
            try {
                // Only the caller whose TryRemove succeeds deletes the file and drops the key's
                // task.
                if (entryMap.TryRemove(e.Key, out _)) {
                    File.Delete(e.LocalPath);
                    taskMap.TryRemove(e.Key, out _);
                    logger.DebugFormat("Removed from cache: {0} (AccessCount={1}, LastAccess={2}", e.Key, e.AccessCount, e.LastAccess);
                    return true;
                }
            } catch (Exception) {
                logger.WarnFormat("Failed to delete: {0} from {1}", e.Key, e.LocalPath);
            }
            return false;
        }

        double ToMB(long size) {
            // Converts bytes to mebibytes: 1,572,864 bytes gives 1.5.
            return ((double)size) / 1024d / 1024d;
        }

        /// <summary>
        /// Produces the local path for entry, or null on failure. The download goes to a temporary
        /// path beside the target and is copied into place only once the file exists, so a partial
        /// download never sits at the final path.
        /// </summary>
        static async Task<string> Download(Entry entry, DownloadFuncAsync downloadFuncAsync) {
            var localPath = entry.LocalPath;
            // An old file at the target is deleted so the new download replaces it. If it can't be
            // deleted, that old file is returned as the result and nothing is downloaded.
            if (File.Exists(localPath)) {
                try {
                    File.Delete(localPath);
                } catch (Exception) {
                    logger.Error($"DownloadCache: cannot delete local file '{localPath}'. The local file will be used");
                    return localPath;
                }
            }
            var tempPath = $"{localPath}_";
            try {
                await downloadFuncAsync(entry.Key, tempPath).ConfigureAwait(false);
            } catch (Exception ex) {
                logger.Error($"DownloadCache: download failed for '{entry.Key}' in '{tempPath}' (ex={ex.Message})");
                return null;
            }

            // The callback can finish without creating a file; that counts as a failed download.
            if (!File.Exists(tempPath)) {
                logger.Error($"DownloadCache: no temp file found -> download failed for '{entry.Key}' in '{tempPath}')");
                return null;
            }
            try {
                // File.Copy does not overwrite; the target was deleted above, so the copy fails
                // only if a file has appeared there since.
                File.Copy(tempPath, localPath);
                entry.LocalPath = localPath;
                // The recorded size is what CleanupAsync adds up.
                entry.Size = new FileInfo(localPath).Length;
            } catch (Exception ex) {
                logger.Error($"DownloadCache: error copying temp file '{tempPath}' to '{localPath}', (ex={ex.Message})");
                return null;
            }
            try {
                // A leftover temp file is only logged; the download still counts as successful.
                File.Delete(tempPath);
            } catch (Exception ex) {
                logger.Error($"DownloadCache: error deleting temp file '{tempPath}' (ex={ex.Message})");
            }
            return localPath;
        }

        static string GetLocalPath(string input) {
            return "D:\\Temp\\" + input + ".png";
        }

        /// <summary>
        /// Writes path, existence, read-only flag, owner and access rules to the debug log. Errors
        /// while reading the access control list are ignored, so this diagnostic never throws from
        /// that part.
        /// </summary>
        static void LogPathAccessInfo(string path) {
            logger.Debug("Path: " + path);
            logger.Debug("IsFile: " + File.Exists(path));
            logger.Debug("IsDirectory: " + Directory.Exists(path));
            logger.Debug("IsReadOnly: " + new FileInfo(path).IsReadOnly);
            try {
                var account = typeof(NTAccount);
                var acl = File.GetAccessControl(path);
                logger.Debug("Owner: " + acl.GetOwner(account));

                var rules = acl.GetAccessRules(true, true, typeof(NTAccount));
                foreach (FileSystemAccessRule rule in rules) {
                    logger.Debug($"ACE: {rule.AccessControlType} | {rule.FileSystemRights} | {rule.IdentityReference} | IsInherited={rule.IsInherited}");
                }
            } catch (Exception) { }
        }
    }
}
