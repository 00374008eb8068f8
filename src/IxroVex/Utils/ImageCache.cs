using System;
using System.IO;
using System.Net;
using BelsaTra.Utils;

namespace IxroVex.Utils
{
    /// <summary>
    /// Local copies of server images (station logos ...) for code that needs a file rather than
    /// an ImageSource. A relative URI is resolved against the program's server. Files stay in the
    /// cache folder; a failed download gives an empty path and is tried again on the next call.
    /// </summary>
    public class ImageCache
    {
        private static readonly ImageCache instance = new ImageCache();
        public static ImageCache Instance { get { return instance; } }

        private readonly object sync = new object();

        public string CacheFolder { get; private set; }

        private ImageCache()
        {
            CacheFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "TormeraImageCache");
        }

        /// <summary>
        /// Resolves a server relative URI; null when it cannot be resolved.
        /// </summary>
        public static string ResolveUri(string uri)
        {
            if (string.IsNullOrEmpty(uri))
            {
                return null;
            }
            Uri absolute;
            if (System.Uri.TryCreate(uri, UriKind.Absolute, out absolute))
            {
                return absolute.AbsoluteUri;
            }
            try
            {
                var builder = TormeraServerAPI.TormeraServerBaseAPI.CreateHttpBuilder();
                builder.Path = System.Web.HttpUtility.UrlPathEncode(uri.TrimStart('/'));
                return builder.Uri.AbsoluteUri;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The local file of the image, downloading it first when needed (blocking). Empty when
        /// there is no URI or the download failed.
        /// </summary>
        public string GetLocalPathSync(string uri)
        {
            if (string.IsNullOrEmpty(uri))
            {
                return string.Empty;
            }
            string localPath;
            try
            {
                localPath = System.IO.Path.Combine(CacheFolder, StringUtils.getValidFileName(uri).TrimStart('/', '\\'));
            }
            catch (Exception)
            {
                return string.Empty;
            }
            lock (sync)
            {
                if (File.Exists(localPath))
                {
                    return localPath;
                }
                var source = ResolveUri(uri);
                if (source == null)
                {
                    return string.Empty;
                }
                try
                {
                    Directory.CreateDirectory(CacheFolder);
                    using (var client = new WebClient())
                    {
                        client.DownloadFile(source, localPath);
                    }
                    return localPath;
                }
                catch (Exception ex)
                {
                    Logger.Instance().WriteLog(LogLevels.UI_EVENT, "ImageCache: download of " + source + " failed: " + ex.Message);
                    try { if (File.Exists(localPath)) File.Delete(localPath); } catch (Exception) { }
                    return string.Empty;
                }
            }
        }
    }
}
