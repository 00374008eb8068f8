/*
 * Remembers, per podcast UID, the set of episode UIDs already recorded, and mirrors that map to an
 * XML file. The constructor loads the file once; each newly added episode rewrites the whole file,
 * while the queries only read the in-memory map. All access to the map goes through one lock, so
 * recording and queries may come from different threads. The shared Instance uses a file under
 * GenUtils.LocalAppDataRoot; other instances can use another path, and a null or empty path keeps
 * them in memory only.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Podcast
{
    /// <summary>
    /// The podcast episodes that were recorded into the media organizer, per podcast. Kept in a
    /// file of the user's local application data, so the automatic download of subscribed
    /// podcasts knows after a restart where to go on.
    /// </summary>
    public class PodcastRecordedEpisodes
    {
        private static log4net.ILog logger = log4net.LogManager.GetLogger("PodcastRecordedEpisodes");

        /// <summary>
        /// Built when the class is initialized, so the file is read before Instance is first used.
        /// </summary>
        public static PodcastRecordedEpisodes Instance { get; } = new PodcastRecordedEpisodes(defaultFilePath());

        /// <summary>
        /// File form: one entry per podcast with its recorded episode UIDs.
        /// </summary>
        public class RecordedPodcast
        {
            /// <summary>
            /// PodcastUID is written as an attribute of the entry, and each episode UID as its own
            /// Episode child element.
            /// </summary>
            [XmlAttribute]
            public string PodcastUID { get; set; }

            [XmlElement("Episode")]
            public List<string> EpisodeUIDs { get; set; } = new List<string>();
        }

        private readonly object syncObject = new object();
        private readonly string filePath;
        /// <summary>
        /// Maps a podcast UID to its episode UIDs; a key is never null or empty, since neither load
        /// nor onEpisodeRecorded adds one.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> recorded = new Dictionary<string, HashSet<string>>();

        public PodcastRecordedEpisodes(string filePath)
        {
            this.filePath = filePath;
            load();
        }

        private static string defaultFilePath()
        {
            return Path.Combine(BelsaTra.Utils.GenUtils.LocalAppDataRoot, "PodcastRecordedEpisodes.xml");
        }

        public bool IsRecorded(string podcastUID, string episodeUID)
        {
            lock (syncObject)
            {
                HashSet<string> episodes;
                // A null podcast UID is answered false before the lookup, since Dictionary would
                // throw on a null key.
                return podcastUID != null && recorded.TryGetValue(podcastUID, out episodes) && episodes.Contains(episodeUID);
            }
        }

        /// <summary>
        /// The number of recorded episodes of a podcast.
        /// </summary>
        public int Count(string podcastUID)
        {
            lock (syncObject)
            {
                HashSet<string> episodes;
                return podcastUID != null && recorded.TryGetValue(podcastUID, out episodes) ? episodes.Count : 0;
            }
        }

        public void onEpisodeRecorded(string podcastUID, string episodeUID)
        {
            // Null or empty UIDs are dropped without touching the map or the file.
            if (string.IsNullOrEmpty(podcastUID) || string.IsNullOrEmpty(episodeUID))
                return;
            lock (syncObject)
            {
                HashSet<string> episodes;
                if (!recorded.TryGetValue(podcastUID, out episodes))
                {
                    episodes = new HashSet<string>();
                    recorded[podcastUID] = episodes;
                }
                // HashSet.Add returns false for an episode already known, so a repeat does not
                // rewrite the file.
                if (!episodes.Add(episodeUID))
                    return;
                // Saving inside the lock keeps two writers from interleaving and keeps the file in
                // step with the map.
                save();
            }
        }

        private void load()
        {
            try
            {
                if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                    return;
                using (var stream = File.OpenRead(filePath))
                {
                    // If the file holds two entries with the same PodcastUID, the later one
                    // replaces the earlier rather than merging.
                    var list = (List<RecordedPodcast>)new XmlSerializer(typeof(List<RecordedPodcast>)).Deserialize(stream);
                    foreach (var podcast in list.Where(p => !string.IsNullOrEmpty(p.PodcastUID)))
                        recorded[podcast.PodcastUID] = new HashSet<string>(podcast.EpisodeUIDs);
                }
            }
            catch (Exception e)
            {
                // A read or parse failure only logs; the map stays empty, so every episode counts
                // as not yet recorded.
                logger.Warn("recorded podcast episodes not read from " + filePath + ": " + e.Message);
            }
        }

        private void save()
        {
            try
            {
                if (string.IsNullOrEmpty(filePath))
                    return;
                // Creates the folder on the first save.
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                var list = recorded.Select(p => new RecordedPodcast { PodcastUID = p.Key, EpisodeUIDs = p.Value.ToList() }).ToList();
                // File.Create truncates the old file; if writing fails, the map still holds the
                // episode and the next new episode writes it again.
                using (var stream = File.Create(filePath))
                {
                    new XmlSerializer(typeof(List<RecordedPodcast>)).Serialize(stream, list);
                }
            }
            catch (Exception e)
            {
                logger.Warn("recorded podcast episodes not written to " + filePath + ": " + e.Message);
            }
        }
    }
}
