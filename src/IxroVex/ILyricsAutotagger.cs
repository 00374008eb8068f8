/*
 * Lyrics lookup contract where addSong returns a uint id that is later used to poll completion,
 * fetch lyrics or remove the song.
 */
using System.Collections.Generic;

namespace IxroVex
{
    public interface ILyricsAutotagger
    {
        bool isRunning();
        void stopTagging();

        uint addSong(string artist, string title);
        void removeSong(uint songId);

        IEnumerable<uint> checkIfFinished(IEnumerable<uint> songIds);
        bool checkIfFinished(uint songId);

        string getLyrics(uint songId);
    }
}
