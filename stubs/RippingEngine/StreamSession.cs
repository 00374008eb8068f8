// Stands in for the ripping engine (the unmanaged AC stream writer, silence detector and audio
// cutter that the radio ripping threads drive). A session "connects" to a stream mirror (any
// absolute http/https/icy URL is accepted), counts the bytes a stream of the station's bitrate
// delivers over time, keeps the characteristic byte sequences it marks at track changes, and
// writes cut files that hold those sequences around a zero filler. No audio is fetched, decoded,
// played or cut.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace RippingEngine
{
    public class StreamSession
    {
        /// <summary>Most filler bytes a cut file gets between its begin and end sequence.</summary>
        public static int MaxFillerBytes = 64 * 1024;
        /// <summary>Pause of one read, so a ripping loop does not spin.</summary>
        public static int ReadIntervalMilliseconds = 100;

        private readonly object sync = new object();
        private readonly Dictionary<string, long> markers = new Dictionary<string, long>();
        private DateTime lastRead;
        private long totalBytes;

        public StreamSession(string streamUID, int bitrateKbps)
        {
            StreamUID = streamUID;
            BitrateKbps = bitrateKbps > 0 ? bitrateKbps : 128;
        }

        public string StreamUID { get; private set; }
        public int BitrateKbps { get; private set; }
        public bool IsConnected { get; private set; }
        public bool IsPaused { get; set; }
        public int Volume { get; set; } = 100;
        public bool IsMuted { get; set; }

        public long TotalBytes
        {
            get { lock (sync) { return totalBytes; } }
        }

        /// <summary>
        /// Accepts a well-formed absolute http, https or icy URL; anything else is refused with
        /// HTTP status 400.
        /// </summary>
        public bool Connect(string mirrorUrl, out string icyHeader, out string httpStatus)
        {
            Uri uri;
            if (!string.IsNullOrEmpty(mirrorUrl) && Uri.TryCreate(mirrorUrl, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == "icy"))
            {
                lock (sync)
                {
                    IsConnected = true;
                    lastRead = DateTime.Now;
                }
                icyHeader = "ICY 200 OK\r\nicy-br:" + BitrateKbps + "\r\nicy-url:" + mirrorUrl + "\r\n";
                httpStatus = "200";
                return true;
            }
            icyHeader = null;
            httpStatus = "400";
            return false;
        }

        public void Disconnect()
        {
            lock (sync)
            {
                IsConnected = false;
            }
        }

        /// <summary>
        /// Waits one read interval and returns the bytes the stream delivered since the last read
        /// (bitrate times elapsed time); -1 when not connected.
        /// </summary>
        public int Read()
        {
            if (!IsConnected)
            {
                return -1;
            }
            Thread.Sleep(ReadIntervalMilliseconds);
            lock (sync)
            {
                if (!IsConnected)
                {
                    return -1;
                }
                var now = DateTime.Now;
                long bytes = (long)((now - lastRead).TotalSeconds * BitrateKbps * 1000 / 8);
                if (bytes <= 0)
                {
                    return 0;
                }
                lastRead = now;
                totalBytes += bytes;
                return (int)Math.Min(bytes, int.MaxValue);
            }
        }

        /// <summary>
        /// Marks the current stream position with a new characteristic sequence; returns its
        /// base64 form.
        /// </summary>
        public string MarkSequence()
        {
            var seq = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
            lock (sync)
            {
                markers[seq] = totalBytes;
            }
            return seq;
        }

        /// <summary>Stream position of a marked sequence, or -1.</summary>
        public long FindSequence(string base64Sequence)
        {
            if (string.IsNullOrEmpty(base64Sequence))
            {
                return -1;
            }
            lock (sync)
            {
                long pos;
                return markers.TryGetValue(base64Sequence, out pos) ? pos : -1;
            }
        }

        /// <summary>The marked sequence at the position (the nearest one), or null.</summary>
        public string SequenceAt(long position)
        {
            lock (sync)
            {
                if (markers.Count == 0)
                {
                    return null;
                }
                return markers.OrderBy(m => Math.Abs(m.Value - position)).First().Key;
            }
        }

        /// <summary>Milliseconds of stream between two positions at the session's bitrate.</summary>
        public int DurationMilliseconds(long beginPosition, long endPosition)
        {
            long bytes = Math.Max(0, endPosition - beginPosition);
            return (int)Math.Min(int.MaxValue, bytes * 8 / BitrateKbps);
        }

        /// <summary>
        /// Writes the raw cut of [begin, end) to the file: the begin sequence, a zero filler and
        /// the end sequence. Returns the cut's id, or null when the file cannot be written.
        /// </summary>
        public string CutTrack(long beginPosition, long endPosition, string filePath)
        {
            if (endPosition <= beginPosition || string.IsNullOrEmpty(filePath))
            {
                return null;
            }
            try
            {
                var dir = Path.GetDirectoryName(filePath);
                if (!string.IsNullOrEmpty(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                byte[] begin = sequenceBytes(SequenceAt(beginPosition));
                byte[] end = sequenceBytes(SequenceAt(endPosition));
                int filler = (int)Math.Min(MaxFillerBytes, endPosition - beginPosition);
                using (var fs = File.Create(filePath))
                {
                    fs.Write(begin, 0, begin.Length);
                    fs.Write(new byte[filler], 0, filler);
                    fs.Write(end, 0, end.Length);
                }
                return Guid.NewGuid().ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static byte[] sequenceBytes(string base64)
        {
            try
            {
                if (!string.IsNullOrEmpty(base64))
                {
                    return Convert.FromBase64String(base64);
                }
            }
            catch (FormatException)
            {
            }
            return Guid.NewGuid().ToByteArray();
        }

        /// <summary>
        /// The final cut: keeps bytes [begin, end) of the file (end -1: to the file's end).
        /// False when the file is missing or the range is empty.
        /// </summary>
        public static bool CutFile(string filePath, long beginPosition, long endPosition)
        {
            try
            {
                if (!File.Exists(filePath))
                {
                    return false;
                }
                byte[] all = File.ReadAllBytes(filePath);
                long begin = Math.Max(0, beginPosition);
                long end = endPosition < 0 ? all.Length : Math.Min(all.Length, endPosition);
                if (end <= begin)
                {
                    return false;
                }
                var kept = new byte[end - begin];
                Array.Copy(all, begin, kept, 0, kept.Length);
                File.WriteAllBytes(filePath, kept);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>A file the engine cannot read or that is empty counts as damaged.</summary>
        public static bool IsDamaged(string filePath)
        {
            try
            {
                return !File.Exists(filePath) || new FileInfo(filePath).Length == 0;
            }
            catch (Exception)
            {
                return true;
            }
        }
    }
}
