/*
 * Loads bitmaps for cache paths in three tiers: a weak in-memory cache, a file on disk up to a day
 * old, and a download that refreshes both. TryLoad records the caller's callback per path and
 * starts a BackgroundWorker whose DoWork runs getImage_Sync. RunWorkerCompleted then hands the
 * result to every callback gathered for that path while it was pending. A second request with a
 * callback, for a path already pending, joins that load instead of starting another. The lock on
 * cachedImages guards both static dictionaries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using Utils;
using BelsaTra.Utils;
using log4net;

namespace IxroVex.Utils
{
    public class CachedImageLoader
    {
        /// <summary>
        /// Holds decoded images through weak references keyed by local cache path, so the garbage
        /// collector can reclaim images nothing else holds.
        /// </summary>
        private static Dictionary<string, WeakReference> cachedImages = new Dictionary<string, WeakReference>();
        /// <summary>
        /// Holds the combined callback delegate for each path still loading. An entry lives from
        /// TryLoad until RunWorkerCompleted removes it.
        /// </summary>
        private static Dictionary<string, ImageLoadingCompletedEventHandler> pendingImages = new Dictionary<string, ImageLoadingCompletedEventHandler>();

        static CachedImageLoader()
        {
        }

        public delegate void ImageLoadingCompletedEventHandler(BitmapImage image);

        /// <summary>
        /// Carries a request into the background worker and brings the decoded image back to
        /// RunWorkerCompleted; the image is null when loading failed.
        /// </summary>
        private class Job
        {
            public Job(string path, string uri)
            {
                ImagePath = path;
                SourceUri = uri;
                Image = null;
            }
            public string ImagePath { get; private set; }
            public string SourceUri { get; private set; }
            public BitmapImage Image { get; set; }
        }
        
        public static void TryLoad(string imagePath, string sourceUri, ImageLoadingCompletedEventHandler completed)
        {
            using (new HpcHelperNET(("CachedImageLoader")))
            {

                // An empty path is rejected because the path is the key of both dictionaries.
                if (string.IsNullOrEmpty(imagePath))
                    throw new ArgumentNullException("imagePath");

                lock (cachedImages)
                {
                    // An entry whose image was collected is dropped here. A live entry is not
                    // returned from this method; getImage_Sync finds it again on the worker.
                    if (cachedImages.ContainsKey(imagePath) && cachedImages[imagePath].Target == null)
                    {
                        cachedImages.Remove(imagePath);
                    }

                    // A non-null callback for a path already loading is merged into the pending
                    // delegate and no second worker starts. A callback equal to one already
                    // registered (same target and method) is not added twice.
                    if (pendingImages.ContainsKey(imagePath))
                    {
                        // add delegate to pending task
                        if (completed != null)
                        {
                            if (!pendingImages[imagePath].GetInvocationList().Any(item => completed.Equals(item)))
                            {
                                pendingImages[imagePath] = pendingImages[imagePath] + completed;
                            }
                            return;
                        }
                    }
                    else
                    {
                        // start certain task
                        if (!String.IsNullOrEmpty(sourceUri))
                        {
                            // With an empty sourceUri nothing is registered, so the worker still
                            // runs but its result reaches no callback.
                            pendingImages[imagePath] = completed;
                        }
                    }
                }
                // Ensure Workerthreads are initialized
                TormeraThreadPools.EnsureEnoughWorkerThreads();

                // RunWorkerCompleted runs through the synchronization context current when
                // RunWorkerAsync is called. On the WPF UI thread, that is the UI thread.
                var worker = new BackgroundWorker();
                worker.DoWork += DoWork;
                worker.RunWorkerCompleted += RunWorkerCompleted;
                worker.RunWorkerAsync(new Job(imagePath, sourceUri));
            }
        }
        private static void Cache(string imagePath, BitmapImage bitmapImage)
        {
            lock (cachedImages)
            {
                cachedImages[imagePath] = new WeakReference(bitmapImage);
            }
        }
        private static void DoWork(object sender, DoWorkEventArgs e)
        {
            var job = e.Argument as Job;

            job.Image = getImage_Sync(job.ImagePath, job.SourceUri);

            e.Result = job;
        }

        public static BitmapImage getImage_Sync(string imagePath, string sourceUri)
        {
            try
            {
                // Dead weak references are purged on every lookup, including the dead entries
                // Cache stores when a decode yields null.
                lock (cachedImages)
                {
                    // trace the graveyard here
                    cachedImages.Where(item => item.Value.Target == null)
                        .ToList()
                        .ForEach(item => cachedImages.Remove(item.Key));

                    if (cachedImages.ContainsKey(imagePath) && cachedImages[imagePath].Target != null)
                    {
                        // found in lazy memory cache
                        return cachedImages[imagePath].Target as BitmapImage;
                    }
                }

                if (File.Exists(imagePath))
                {
                    // A file on disk is reused for 24 hours from its creation time. A file created
                    // 30 hours ago is skipped, and the image is downloaded again, overwriting it.
                    if ((DateTime.Now - File.GetCreationTime(imagePath)).TotalHours < 24) // up to one day
                    {
                        // found in file cache
                        var imgFromFile = ImageUtils.GetImageFromFile(imagePath, BitmapCreateOptions.IgnoreColorProfile);

                        if (imgFromFile != null)
                        {
                            Cache(imagePath, imgFromFile);
                            return imgFromFile;
                        }
                    }
                }

                return getImageThenCacheAndStoreLocally(sourceUri, imagePath);
            }
            catch (Exception)
            {
                // Any failure yields null, and callbacks receive that null as the image.
                return null;
            }
        }

        /// <summary>
        /// Uses CachedImage only to derive the cache path for sourceUri. The path is returned even
        /// when nothing could be loaded or stored.
        /// </summary>
        public static string getImagePath_Sync(string sourceUri)
        {
            var cachedImage = new CachedImage(sourceUri);
            getImage_Sync(cachedImage.Path, sourceUri);
            return cachedImage.Path;
        }

        public static BitmapImage getImageThenCacheAndStoreLocally(string sourceUri, string localPath)
        {
            BitmapImage bitmapImage = null;

            try
            {
                using (var myClient = new WebClient())
                {
                    UriBuilder builder = new UriBuilder(sourceUri);

                    byte[] myDataBuffer = myClient.DownloadData(builder.Uri);
                    if (myDataBuffer != null)
                    {
                        bitmapImage = ImageUtils.GetImageFromStream(new MemoryStream(myDataBuffer), BitmapCreateOptions.IgnoreColorProfile);
                        // update lazy memory cache
                        Cache(localPath, bitmapImage);

                        // store in file cache
                        if (bitmapImage != null)
                        {
                            if (!Directory.Exists(Path.GetDirectoryName(localPath)))
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(localPath));
                            }
                            using (var fileOut = File.Create(Path.GetFullPath(localPath)))
                            {
                                fileOut.Write(myDataBuffer, 0, myDataBuffer.Length);
                            }
                            // The creation time is set explicitly so the 24-hour window in
                            // getImage_Sync counts from this download, also when an existing file
                            // was overwritten.
                            File.SetCreationTime(localPath, DateTime.Now);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Errors are swallowed. If the file write fails after decoding, the decoded image is
            // still returned and stays in the memory cache; a failed download or decode returns
            // null.
            return bitmapImage;
        }

        static void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null && e.Result != null && e.Result is Job)
            {
                // delegate to GUI
                var job = e.Result as Job;

                ImageLoadingCompletedEventHandler[] callbacks = null;

                // Callbacks are taken, and the pending entry removed, under the lock; they are
                // invoked only after the lock is released. A callback that calls TryLoad for the
                // same path therefore starts a new load.
                lock (cachedImages)
                {
                    if (pendingImages.ContainsKey(job.ImagePath))
                    {
                        callbacks = pendingImages[job.ImagePath].GetInvocationList().Select(item => item as ImageLoadingCompletedEventHandler).ToArray();
                        pendingImages.Remove(job.ImagePath);
                    }
                }

                if (callbacks != null)
                {
                    foreach (var callback in callbacks)
                    {
                        if (callback != null)
                        {
                            callback(job.Image);
                        }
                    }
                }
            }
        }
    }
}
