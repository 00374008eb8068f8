// Stands in for the DVD ripping engine (disc reading, decryption, ripping and recording of DVD
// titles). It reads the disc's VIDEO_TS folder: each title set VTS_nn_*.VOB is a title, its
// length estimated from the size (the engine reads it from the IFO files), languages are not
// known. A disc is reported protected when the folder holds no IFO files. Ripping an
// unprotected title copies its VOB files one after the other into one .vob file (the MPEG stream
// as it is on the disc); a protected title cannot be recorded here and the rip fails.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using DVDRip;

namespace DVDRipper
{
    public class DvdRipperEngineStandIn : IDvdRipperEngine
    {
        private static readonly Regex vobRegex = new Regex(@"^VTS_(\d\d)_([1-9])\.VOB$", RegexOptions.IgnoreCase);

        // A DVD's video is about 5 Mbit/s on average: bytes * 8 / 5,000,000 gives seconds.
        private const double bytesPerSecond = 5000000 / 8.0;

        private CancellationTokenSource cancellation;

        private static string videoTsFolder(string driveLetter)
        {
            if (string.IsNullOrEmpty(driveLetter))
                return null;
            string root = driveLetter.EndsWith(":") ? driveLetter + Path.DirectorySeparatorChar : driveLetter;
            string folder = Path.Combine(root, "VIDEO_TS");
            return Directory.Exists(folder) ? folder : null;
        }

        private static List<List<string>> titleSets(string folder)
        {
            return Directory.GetFiles(folder)
                .Select(f => new { File = f, Match = vobRegex.Match(Path.GetFileName(f)) })
                .Where(x => x.Match.Success)
                .GroupBy(x => x.Match.Groups[1].Value)
                .OrderBy(g => g.Key)
                .Select(g => g.OrderBy(x => x.Match.Groups[2].Value).Select(x => x.File).ToList())
                .ToList();
        }

        public DvdDiscInfo ReadDisc(string driveLetter)
        {
            var info = new DvdDiscInfo();
            string folder = videoTsFolder(driveLetter);
            if (folder == null)
                return info;

            var sets = titleSets(folder);
            info.IsDvd = sets.Count > 0;
            info.IsProtected = !Directory.GetFiles(folder, "*.IFO").Any() && !Directory.GetFiles(folder, "*.ifo").Any();
            info.VolumeName = new DirectoryInfo(Path.GetDirectoryName(folder) ?? folder).Name;
            for (int i = 0; i < sets.Count; i++)
            {
                long size = sets[i].Sum(f => new FileInfo(f).Length);
                info.Titles.Add(new DvdTitleInfo { Name = "Title " + (i + 1), DurationSeconds = (int)(size / bytesPerSecond) });
            }
            return info;
        }

        public bool StartRip(string driveLetter, int titleIndex, string audioLanguage, string subtitleLanguage, string outputFolder,
            Action<int> onProgress, Action<string> onFinished)
        {
            string folder = videoTsFolder(driveLetter);
            if (folder == null || string.IsNullOrEmpty(outputFolder))
                return false;
            var sets = titleSets(folder);
            if (titleIndex < 0 || titleIndex >= sets.Count)
                return false;
            if (!Directory.GetFiles(folder, "*.IFO").Any() && !Directory.GetFiles(folder, "*.ifo").Any())
                return false;

            var files = sets[titleIndex];
            cancellation = new CancellationTokenSource();
            var token = cancellation.Token;
            string target = Path.Combine(outputFolder, "Title " + (titleIndex + 1) + ".vob");
            Task.Run(() =>
            {
                try
                {
                    Directory.CreateDirectory(outputFolder);
                    long total = Math.Max(1, files.Sum(f => new FileInfo(f).Length));
                    long done = 0;
                    var buffer = new byte[1 << 20];
                    using (var output = File.Create(target))
                    {
                        foreach (var file in files)
                        {
                            using (var input = File.OpenRead(file))
                            {
                                int read;
                                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    token.ThrowIfCancellationRequested();
                                    output.Write(buffer, 0, read);
                                    done += read;
                                    onProgress((int)(100 * done / total));
                                }
                            }
                        }
                    }
                    onFinished(target);
                }
                catch (Exception)
                {
                    try { if (File.Exists(target)) File.Delete(target); } catch (IOException) { }
                    onFinished(null);
                }
            });
            return true;
        }

        public void StopRip()
        {
            cancellation?.Cancel();
        }
    }
}
