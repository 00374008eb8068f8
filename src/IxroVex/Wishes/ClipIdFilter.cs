/*
 * Keeps two persistent sets of clip ids, audio and video, chosen everywhere by audioVideoFlag
 * (true selects audio). loadFiles points each set at a tab-separated file in a given folder and
 * reads the first field of every line into it. AddClipId appends new ids to both set and file,
 * clipWasDownloadedOnce tests membership, and clearResults empties set and file. Set and file work
 * is done under a lock on the single shared instance. The bindable counters
 * SuppressedSearchResults_Audio and SuppressedSearchResults_Video follow the set sizes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using log4net;
using BelsaTra.Utils;
using BelsaTra.BaseServices.DebugUtils;
using ManagedInterfaces;

namespace IxroVex.Wishes
{
    public class ClipIdFilter : BindableObject
    {
        private readonly ILog log = LogManager.GetLogger("Filters.ClipIdFilter");

        /// <summary>
        /// Holds the ids for audioVideoFlag true. Its filename stays null until loadFiles runs, and
        /// Save skips writing while it is null.
        /// </summary>
        private readonly HashSet<string> clipIds_Audio = new HashSet<string>();
        private string filename_Audio = null;

        private readonly HashSet<string> clipIds_Video = new HashSet<string>();
        private string filename_Video = null;

        /// <summary>
        /// The one instance is created when the class is first used; callers reach it through
        /// Instance.
        /// </summary>
        static ClipIdFilter()
        {
            Instance = new ClipIdFilter();
        }

        public static ClipIdFilter Instance { get; private set; }

        public void loadFiles(string dir)
        {
            filename_Audio = Path.Combine(dir, "clipIdFilter_Audio.txt");
            filename_Video = Path.Combine(dir, "clipIdFilter_Video.txt");
            // loadFile adds to the existing sets without clearing them, so a second call merges
            // the files' ids into what is already held.
            loadFile(true);
            loadFile(false);
        }

        private HashSet<string> getClipIDs(bool audioVideoFlag)
        {
            return audioVideoFlag ? clipIds_Audio : clipIds_Video;
        }

        private string getFilename(bool audioVideoFlag)
        {
            return audioVideoFlag ? filename_Audio : filename_Video;
        }

        public void clearResults(bool audioVideoFlag)
        {
            // Clearing memory and deleting the file happen under the lock that AddClipId also
            // takes, so no add can fall between them. The counter is reset after the lock is
            // released.
            lock (this)
            {
                // delete in memory
                if (audioVideoFlag)
                {
                    clipIds_Audio.Clear();
                }
                else
                {
                    clipIds_Video.Clear();
                }

                // delete file
                try
                {
                    var filename = getFilename(audioVideoFlag);
                    if (File.Exists(filename))
                    {
                        File.Delete(filename);
                    }
                }
                catch (IOException ex)
                {
                    // Only IOException is caught here; other exceptions from File.Delete reach the
                    // caller.
                    log.Error("failed to delete ClipIdFilter file: " + ex);
                }
            }

            // update GUI thread
            if (audioVideoFlag)
            {
                SuppressedSearchResults_Audio = 0;
            }
            else
            {
                SuppressedSearchResults_Video = 0;
            }
        }

        public int SuppressedSearchResults_Audio
        {
            get
            {
                return suppressedSearchResults_Audio;
            }
            private set
            {
                SetAndNotify(ref suppressedSearchResults_Audio, value, "SuppressedSearchResults_Audio");
            }
        }
        private int suppressedSearchResults_Audio = 0;

        public int SuppressedSearchResults_Video
        {
            get
            {
                return suppressedSearchResults_Video;
            }
            private set
            {
                SetAndNotify(ref suppressedSearchResults_Video, value, "SuppressedSearchResults_Video");
            }
        }
        private int suppressedSearchResults_Video = 0;

        public int getResultsCount(bool audioVideoFlag)
        {
            return audioVideoFlag ? SuppressedSearchResults_Audio : SuppressedSearchResults_Video;
        }

        private void loadFile(bool audioVideoFlag)
        {
            using (new ScopedTraceNET(("ClipIdFilter.loadFile")))
            {
                var container = getClipIDs(audioVideoFlag);
                var filename = getFilename(audioVideoFlag);

                lock (this)
                {
                    if (File.Exists(filename))
                    {
                        try
                        {
                            using (var file = File.OpenText(filename))
                            {
                                string line;
                                while ((line = file.ReadLine()) != null)
                                {
                                    var words = line.Split('\t');
                                    if (words.Length > 0)
                                    {
                                        // String.Split always returns at least one element, so
                                        // every line adds its first tab-separated field, and an
                                        // empty line adds an empty id.
                                        container.Add(words[0]);
                                    }
                                }
                            }

                            // update UI
                            if (audioVideoFlag)
                            {
                                // The counter shows distinct ids, so duplicate lines in the file
                                // count once.
                                SuppressedSearchResults_Audio = container.Count;
                            }
                            else
                            {
                                SuppressedSearchResults_Video = container.Count;
                            }
                        }
                        catch (IOException ex)
                        {
                            log.Error("failed to load ClipIdFilter file: " + ex);
                        }
                    }
                }
            }
        }

        public void AddClipId(string clipId, bool audioVideoFlag, string artist, string title, string reason)
        {
            if (!string.IsNullOrEmpty(clipId))
            {
                lock (this)
                {
                    // check if already exists
                    if (getClipIDs(audioVideoFlag).Contains(clipId))
                    {
                        log.WarnFormat("ClipFilterId.AddClipId: {0} clipId={1} already existed",
                            audioVideoFlag ? "AUDIO" : "VIDEO",
                            clipId);
                        return;
                    }

                    // update in memory
                    getClipIDs(audioVideoFlag).Add(clipId);

                    // update file
                    Save(clipId, audioVideoFlag, artist, title, reason);

                    // update GUI thread
                    if (audioVideoFlag)
                    {
                        // Adding one keeps the counter equal to the set size, because the id was
                        // new.
                        SuppressedSearchResults_Audio = SuppressedSearchResults_Audio + 1;
                    }
                    else
                    {
                        SuppressedSearchResults_Video = SuppressedSearchResults_Video + 1;
                    }
                    log.DebugFormat("ClipFilterId.AddClipId: added {0} clip={1}",
                        audioVideoFlag ? "AUDIO" : "VIDEO",
                        clipId);
                }
            }
        }

        public bool clipWasDownloadedOnce(string clipId, bool audioVideoFlag)
        {
            if (!string.IsNullOrEmpty(clipId))
            {
                lock (this)
                {
                    // Null or empty ids are reported as absent without taking the lock.
                    return getClipIDs(audioVideoFlag).Contains(clipId);
                }
            }

            return false;
        }

        private void Save(string clipId, bool audioVideoFlag, string artist, string title, string reason)
        {
            var filename = getFilename(audioVideoFlag);
            if (!string.IsNullOrEmpty(filename))
            {
                try
                {
                    using (var file = File.AppendText(filename))
                    {
                        // Each line holds clip id, artist, title, local time as yyyy-MM-dd
                        // HH:mm:ss, and reason, each followed by a tab, so lines end with a tab.
                        // loadFile reads back only the first field.
                        WriteField(file, clipId);
                        WriteField(file, artist);
                        WriteField(file, title);
                        WriteField(file, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        WriteField(file, reason);
                        file.WriteLine();
                    }
                }
                catch (IOException ex)
                {
                    // The id stays in the in-memory set even when this append fails.
                    log.Error("failed to append to ClipIdFilter file: " + ex);
                }
            }
        }

        /// <summary>
        /// write field with TAB separator.
        /// We need to convert any occurrence of a TAB to a space, because otherwise our
        /// simple parsing for the file format is defeated by the actual content
        /// </summary>
        private void WriteField(StreamWriter r, string value)
        {
            // A null value is written as an empty field.
            r.Write((value ?? string.Empty).Replace('\t', ' '));
            r.Write('\t');
        }
    }

}
