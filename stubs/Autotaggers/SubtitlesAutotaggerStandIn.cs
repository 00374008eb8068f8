// Stands in for the kernel's subtitles autotagger (search, download and synchronisation of
// subtitles on an online subtitle database). It answers from a local catalogue folder instead:
// <catalog>/Subtitles/<title>[.SxxEyy].<language>.srt; no service is contacted and no audio is
// analysed (Synchronize hands the subtitle on unchanged).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using IxroVex;
using ManagedInterfaces;
using MOP;

namespace Autotaggers
{
    public class SubtitlesAutotaggerStandIn : ISubtitlesAutotagger
    {
        private static readonly Regex nameRegex = new Regex(@"^(?<title>.+?)(\.S(?<season>\d+)E(?<episode>\d+))?\.(?<lang>[A-Za-z]{2,3}(-[A-Za-z]{2})?)$");

        private readonly string catalogFolder;
        private volatile bool stopRequested;

        public SubtitlesAutotaggerStandIn(string catalogFolder)
        {
            this.catalogFolder = catalogFolder;
        }

        public static string DefaultCatalogFolder
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AutotaggerCatalog"); }
        }

        private static int? number(string text)
        {
            int value;
            return int.TryParse(text, out value) ? value : (int?)null;
        }

        /// <summary>
        /// Subtitles whose title contains the searched title (case ignored); for a TV series the
        /// season and episode must match too.
        /// </summary>
        public List<SubtitleSearchResult> Search(MovieAutotaggingSearchInput searchInput, int limit)
        {
            stopRequested = false;
            var results = new List<SubtitleSearchResult>();
            string folder = Path.Combine(catalogFolder, "Subtitles");
            if (searchInput == null || string.IsNullOrWhiteSpace(searchInput.Title) || !Directory.Exists(folder))
                return results;

            foreach (var file in Directory.GetFiles(folder, "*.srt").OrderBy(f => f))
            {
                if (stopRequested || results.Count >= limit)
                    break;
                var m = nameRegex.Match(Path.GetFileNameWithoutExtension(file));
                if (!m.Success || m.Groups["title"].Value.IndexOf(searchInput.Title.Trim(), StringComparison.OrdinalIgnoreCase) < 0)
                    continue;
                if (searchInput.IsTVSeries)
                {
                    if (!m.Groups["season"].Success || number(m.Groups["season"].Value) != number(searchInput.SeasonNr)
                        || number(m.Groups["episode"].Value) != number(searchInput.EpisodeNr))
                        continue;
                }
                results.Add(new SubtitleSearchResult
                {
                    Id = file,
                    Title = m.Groups["title"].Value,
                    Language = m.Groups["lang"].Value,
                    PageUrl = new Uri(file).AbsoluteUri,
                });
            }
            return results;
        }

        /// <summary>
        /// Copies the subtitle to a temporary file, as the download does; null for an unknown one.
        /// </summary>
        public SubtitleDownloadResult Download(SubtitleSearchResult subtitle)
        {
            if (subtitle == null || string.IsNullOrEmpty(subtitle.Id) || !File.Exists(subtitle.Id))
                return null;
            string target = Path.Combine(Path.GetTempPath(), "subtitle_" + Guid.NewGuid().ToString("N") + ".srt");
            File.Copy(subtitle.Id, target);
            return new SubtitleDownloadResult { FilePath = target };
        }

        /// <summary>
        /// The timing is left as it is: the subtitle is written to the output unchanged.
        /// </summary>
        public void Synchronize(SubtitleSyncInfo syncInfo, IMoProgressItem progress)
        {
            if (syncInfo == null || !File.Exists(syncInfo.SubtitleFilePath))
                return;
            string output = string.IsNullOrEmpty(syncInfo.OutputFilePath) ? syncInfo.SubtitleFilePath : syncInfo.OutputFilePath;
            if (!string.Equals(output, syncInfo.SubtitleFilePath, StringComparison.OrdinalIgnoreCase))
                File.Copy(syncInfo.SubtitleFilePath, output, true);
        }

        public void Stop()
        {
            stopRequested = true;
        }
    }
}
