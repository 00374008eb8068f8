/*
 * Finds, on a background thread, the byte offset where a start pattern first occurs in a binary
 * file and where an end pattern last occurs, each pattern given as a Base64 string from a
 * TrackBaseRealignment event. The constructor captures the file name and both patterns and starts
 * the thread at once. The thread runs the forward start search, then the backward end search, then
 * raises _jobsDone. Callers poll _jobsDone, then read _startIndex and _endIndex, where -1 means
 * not found, not openable or skipped. Cancel clears a shared flag that is checked between the two
 * searches and inside the end search.
 */
using jData.events;
using log4net;
using BelsaTra.Utils;
using System;
using System.IO;
using System.Threading;

namespace IxroVex
{
    public class TrackCutRealignamentTask
    {
        /// <summary>
        /// Set only after both searches finish, including after an exception; check it before
        /// trusting the two indexes.
        /// </summary>
        public volatile bool _jobsDone = false;
        private Thread runThread;

        public TrackBaseRealignment ev { get; private set; }

        /// <summary>
        /// Offset of the first byte of the first start-pattern match, or -1.
        /// </summary>
        public long _startIndex = -1;
        /// <summary>
        /// Offset of the first byte of the last end-pattern match, or -1.
        /// </summary>
        public long _endIndex = -1;

        /// <summary>
        /// Written by Cancel on the caller's thread and read by the worker; volatile so the worker
        /// sees the change.
        /// </summary>
        private volatile bool wasNotCanceled = true;

        private string fileName;
        private string startCharSeq;
        private string endCharSeq;
        private string songId;

        public TrackCutRealignamentTask(string fileNm, TrackBaseRealignment ev)
        {
            this.fileName = fileNm;
            this.ev = ev;
            this.startCharSeq = ev.positionBegin.characteristicSequence;
            this.endCharSeq = ev.positionEnd.characteristicSequence;
            this.songId = ev.songID;

            // The search starts here, so the task is already running when the constructor returns.
            Start();
        }

        private void Start()
        {
            runThread = new Thread(RunThreadFunc);
            runThread.IsBackground = true; // to be deleted when application exits
            runThread.Start();
        }

        public void Cancel()
        {
            wasNotCanceled = false;
        }

        private long FindStartIndex()
        {
            if (string.IsNullOrEmpty(startCharSeq))
                return -1;

            byte[] startBytes = Convert.FromBase64String(startCharSeq);
            int partLength = startBytes.Length;

            FileStream fs = null;
            BinaryReader reader = null;
            long startIndex = -1;

            // Opening is retried every 500 ms for about 3 s, for example while another process
            // still holds the file; unlike the end search, this loop does not check Cancel.
            DateTime firstAttempt = DateTime.Now;
            while (fs == null)
            {
                try
                {
                    fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                }
                catch (Exception ex) { Logger.Instance().WriteLog(LogLevels.logERROR, "TrackCutRealignamentTask.FindStartIndex for " + songId + ": cannot open input file '" + fileName + "', ex=" + ex.Message); }

                if (fs == null)
                {
                    if ((DateTime.Now - firstAttempt).TotalSeconds >= 3)
                    {
                        Logger.Instance().WriteLog(LogLevels.logERROR, "TrackCutRealignamentTask.FindStartIndex for " + songId + ": cannot open input file '" + fileName + "', gave up after 3 seconds");
                        return -1;
                    }

                    Thread.Sleep(500);
                }
            }

            reader = new BinaryReader(fs);
            reader.BaseStream.Position = 0;

            bool foundAtLeastOnce = false;
            long foundPos = reader.BaseStream.Position;
            int countIndex = 0;
            while (reader.BaseStream.Position < fs.Length)
            {
                byte readByte = reader.ReadByte();
                // countIndex counts how many pattern bytes have matched in a row.
                if (readByte == startBytes[countIndex])
                {
                    if (!foundAtLeastOnce)
                    {
                        // Position is already past the byte just read, so foundPos is one more
                        // than the offset of the match's first byte.
                        foundPos = reader.BaseStream.Position;
                        foundAtLeastOnce = true;
                    }
                    countIndex++;
                }
                else
                {
                    countIndex = 0;
                    if (foundAtLeastOnce)
                    {
                        foundAtLeastOnce = false;
                        // Rewinding to one past the partial match's first byte lets overlapping
                        // candidates be retried; for example, pattern AAB over AAAB fails at the
                        // third A, restarts at offset 1 and matches there.
                        reader.BaseStream.Position = foundPos;
                    }
                }
                if (countIndex == partLength)
                {
                    // Example: a 3-byte pattern at offsets 10 to 12 gives foundPos 11, so the
                    // result is 10.
                    startIndex = foundPos - 1;
                    break;
                }
            }

            if (reader != null) reader.Close();
            if (fs != null) fs.Close();

            return startIndex;

        }

        /// <summary>
        /// Searches backward from the end so the last occurrence wins; like FindStartIndex, the
        /// result is the offset of the match's first byte.
        /// </summary>
        private long FindEndIndex()
        {
            if (string.IsNullOrEmpty(endCharSeq))
                return -1;

            byte[] endBytes = Convert.FromBase64String(endCharSeq);
            int partLength = endBytes.Length;

            FileStream fs = null;
            BinaryReader reader = null;
            long endIndex = -1;

            DateTime firstAttempt = DateTime.Now;
            // Cancel ends this retry loop with fs still null, and the scan below is then skipped,
            // returning -1.
            while (fs == null && wasNotCanceled)
            {
                try
                {
                    fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                }
                catch (Exception ex) { Logger.Instance().WriteLog(LogLevels.logERROR, "TrackCutRealignamentTask.FindEndIndex for " + songId + ": cannot open input file '" + fileName + "', ex=" + ex.Message); }

                if (fs == null)
                {
                    if ((DateTime.Now - firstAttempt).TotalSeconds >= 3)
                    {
                        Logger.Instance().WriteLog(LogLevels.logERROR, "TrackCutRealignamentTask.FindEndIndex for " + songId + ": cannot open input file, gave up after 3 seconds");
                        return -1;
                    }

                    Thread.Sleep(500);
                }
            }

            if (wasNotCanceled)
            {
                reader = new BinaryReader(fs);
                reader.BaseStream.Position = fs.Length; // start at end

                int countIndex = partLength - 1;
                bool foundAtLeastOnce = false;
                long foundPos = reader.BaseStream.Position;
                while (reader.BaseStream.Position > 0 && wasNotCanceled)
                {
                    // Step back, read (which advances by one), and step back again, so Position
                    // ends on the offset of the byte just compared.
                    reader.BaseStream.Position--;
                    byte readByte = reader.ReadByte();
                    reader.BaseStream.Position--;
                    // Bytes are compared from the pattern's last byte toward its first.
                    if (readByte == endBytes[countIndex])
                    {
                        if (!foundAtLeastOnce)
                        {
                            foundAtLeastOnce = true;
                            foundPos = reader.BaseStream.Position;
                        }
                        countIndex--;
                    }
                    else
                    {
                        countIndex = partLength - 1;
                        if (foundAtLeastOnce)
                        {
                            foundAtLeastOnce = false;
                            // The next iteration steps back from foundPos, so scanning resumes
                            // just before the byte where the failed partial match began.
                            reader.BaseStream.Position = foundPos;
                        }
                    }
                    if (countIndex < 0)
                    {
                        // Example: a 3-byte pattern ending at offset 99 of a 100-byte file gives
                        // foundPos 99 and endIndex 97.
                        endIndex = foundPos - partLength + 1;
                        break;
                    }
                    // Stops after the byte at offset 0 has been compared; a match ending there was
                    // already recorded above.
                    if (reader.BaseStream.Position == 0)
                        break;
                }
                if (reader != null) reader.Close();
            }

            if (fs != null) fs.Close();

            return endIndex;
        }

        private void RunThreadFunc()
        {
            try
            {
                // Cancel is checked before each search, so a cancel during the forward scan still
                // skips the end search.
                if (wasNotCanceled)
                    _startIndex = FindStartIndex();

                if (wasNotCanceled)
                    _endIndex = FindEndIndex();
            }
            catch (Exception ex)
            {
                // A bad sequence or an unreadable file counts as not found; the indexes stay -1.
                Logger.Instance().WriteLog(LogLevels.logERROR, "TrackCutRealignamentTask for " + songId + " failed: " + ex.Message);
            }

            // Set even when a search threw, so a caller polling this flag is not left waiting.
            _jobsDone = true;
        }
    }
}
