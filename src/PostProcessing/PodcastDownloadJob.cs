/*
 * Runs one podcast episode download as a post-processing queue job. startJob first resolves the
 * episode's download URL through the supplied function and hands it to the item, then builds a
 * file name from the item's description and the URL's extension and starts an asynchronous
 * WebClient download. Progress events and the completion handler update progress and state under
 * one lock, which getState and getJobProgress read from the queue's side. stopJob cancels a
 * running download, and releaseJob disposes the client and cleans up.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;

namespace PostProcessing
{
    /// <summary>
    /// Downloads one podcast episode into the podcast folder. The episode's URL is asked for when
    /// the job starts (the server knows it by episode UID) and handed to the item.
    /// </summary>
    public class PodcastDownloadJob : PPQJob
    {
        private static log4net.ILog logger = log4net.LogManager.GetLogger("PPQ");

        private readonly IPodcastItem4PPQ podcastItem;
        /// <summary>
        /// Maps an episode UID to its download URL; when it is null, the job fails at start.
        /// </summary>
        private readonly Func<string, string> downloadUrlResolver;
        private readonly string targetFolder;
        private readonly object syncObject = new object();

        private JobStateType state = JobStateType.JobStateQueued;
        private WebClient client;
        private string targetPath;
        private int progress;

        public PodcastDownloadJob(IPodcastItem4PPQ podcastItem, Func<string, string> downloadUrlResolver, string targetFolder)
        {
            this.podcastItem = podcastItem;
            this.downloadUrlResolver = downloadUrlResolver;
            this.targetFolder = targetFolder;
        }

        public string TargetPath
        {
            get { return targetPath; }
        }

        public override JobStateType getState()
        {
            lock (syncObject)
                return state;
        }

        public override bool startJob()
        {
            string url = null;
            try
            {
                // A resolver that throws is logged and treated like a missing URL.
                url = downloadUrlResolver != null ? downloadUrlResolver(podcastItem.getEpisodeUID()) : null;
            }
            catch (Exception e)
            {
                logger.Warn("no download url for episode " + podcastItem.getEpisodeUID() + ": " + e.Message);
            }

            if (string.IsNullOrEmpty(url))
            {
                setState(JobStateType.JobStateFinishedUnsuccessful);
                return false;
            }
            podcastItem.setDownloadUrl(url);

            try
            {
                Directory.CreateDirectory(targetFolder);
                // E.g. description "Ep 1" and a URL path ending in ".m4a" give "Ep 1.m4a" in the
                // target folder.
                targetPath = Path.Combine(targetFolder, safeFileName(podcastItem.getDescription()) + extensionOf(url));

                client = new WebClient();
                // Kept for getJobProgress, which reads it under the same lock.
                client.DownloadProgressChanged += (s, e) => { lock (syncObject) progress = e.ProgressPercentage; };
                client.DownloadFileCompleted += onDownloadCompleted;
                // Set before the download starts, so a quick completion is not overwritten by
                // Active afterwards.
                setState(JobStateType.JobStateActive);
                // Returns at once; onDownloadCompleted sets the final state.
                client.DownloadFileAsync(new Uri(url), targetPath);
                return true;
            }
            catch (Exception e)
            {
                // A malformed URL or a folder that cannot be created ends the job as unsuccessful.
                logger.Warn("download of " + url + " not started: " + e.Message);
                setState(JobStateType.JobStateFinishedUnsuccessful);
                return false;
            }
        }

        private void onDownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // A CancelAsync from stopJob arrives here as Cancelled, checked before any error.
            if (e.Cancelled)
            {
                setState(JobStateType.JobStateCancelled);
            }
            else if (e.Error != null)
            {
                logger.Warn("download of episode " + podcastItem.getEpisodeUID() + " failed: " + e.Error.Message);
                setState(JobStateType.JobStateFinishedUnsuccessful);
            }
            else
            {
                setState(JobStateType.JobStateFinishedSuccessful);
            }
        }

        public override bool stopJob()
        {
            var c = client;
            // A busy client is cancelled and its completion handler sets Cancelled; without a
            // running download the state is set here directly.
            if (c != null && c.IsBusy)
                c.CancelAsync();
            else
                setState(JobStateType.JobStateCancelled);
            return true;
        }

        public override void releaseJob()
        {
            var c = client;
            // Cleared before disposing, so a second release finds no client to dispose.
            client = null;
            if (c != null)
                c.Dispose();
            // A cancelled or failed download leaves no partial file behind.
            if (getState() != JobStateType.JobStateFinishedSuccessful && targetPath != null && File.Exists(targetPath))
            {
                try { File.Delete(targetPath); } catch (IOException) { }
            }
        }

        public override void getJobProgress(PPQJobProgressInfo info)
        {
            lock (syncObject)
            {
                info.progress = progress;
                info.statusText = string.Format("{0}%", progress);
                info.tooltipText = podcastItem.getDescription();
            }
        }

        public override void writeJobResultTo(SolneTor.TormeraItemData itemData)
        {
            itemData.currentFilePath = targetPath;
        }

        private void setState(JobStateType newState)
        {
            lock (syncObject)
                state = newState;
        }

        /// <summary>
        /// Example: "Show---Ep: 1/2" gives "Show---Ep_ 1_2".
        /// </summary>
        private static string safeFileName(string name)
        {
            // A null or empty description becomes "episode".
            if (string.IsNullOrEmpty(name))
                name = "episode";
            var invalid = Path.GetInvalidFileNameChars();
            return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }

        private static string extensionOf(string url)
        {
            try
            {
                // Only the URL's path is used, so a query string does not end up in the extension;
                // no extension, or a URL that does not parse, gives ".mp3".
                string ext = Path.GetExtension(new Uri(url).AbsolutePath);
                return string.IsNullOrEmpty(ext) ? ".mp3" : ext;
            }
            catch (UriFormatException)
            {
                return ".mp3";
            }
        }
    }
}
