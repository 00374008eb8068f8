// Stands in for the kernel's lyrics autotagger (a queue of songs whose lyrics are looked up
// online). It looks them up in a local catalogue folder instead, <catalog>/Lyrics/<artist> -
// <title>.txt; a song is finished as soon as it is added.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxroVex;

namespace Autotaggers
{
    public class LyricsAutotaggerStandIn : ILyricsAutotagger
    {
        private readonly object syncObject = new object();
        private readonly string folder;
        private readonly Dictionary<uint, string> lyrics = new Dictionary<uint, string>();
        private uint nextId = 1;

        public LyricsAutotaggerStandIn(string catalogFolder)
        {
            folder = Path.Combine(catalogFolder, "Lyrics");
        }

        /// <summary>
        /// Nothing is pending: every song is looked up when it is added.
        /// </summary>
        public bool isRunning()
        {
            return false;
        }

        public void stopTagging()
        {
        }

        public uint addSong(string artist, string title)
        {
            string text = string.Empty;
            string file = Path.Combine(folder, safe(artist) + " - " + safe(title) + ".txt");
            if (File.Exists(file))
                text = File.ReadAllText(file);
            lock (syncObject)
            {
                uint id = nextId++;
                lyrics[id] = text;
                return id;
            }
        }

        private static string safe(string text)
        {
            var invalid = Path.GetInvalidFileNameChars();
            return new string((text ?? string.Empty).Trim().Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }

        public void removeSong(uint songId)
        {
            lock (syncObject)
                lyrics.Remove(songId);
        }

        public IEnumerable<uint> checkIfFinished(IEnumerable<uint> songIds)
        {
            lock (syncObject)
                return songIds.Where(lyrics.ContainsKey).ToList();
        }

        public bool checkIfFinished(uint songId)
        {
            lock (syncObject)
                return lyrics.ContainsKey(songId);
        }

        /// <summary>
        /// Empty when no lyrics were found or the id is unknown.
        /// </summary>
        public string getLyrics(uint songId)
        {
            lock (syncObject)
            {
                string text;
                return lyrics.TryGetValue(songId, out text) ? text : string.Empty;
            }
        }
    }
}
