// Replaces BelsaTra.Utils.ImageUtils of the maker's BelsaTra.Utils library: loads bitmaps for the views.
// Images from files and streams are read completely and frozen, so they can be used on any thread;
// a file that is missing or cannot be decoded gives null.
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace BelsaTra.Utils
{
    public static class ImageUtils
    {
        public static BitmapImage GetImageFromFile(string path)
        {
            return GetImageFromFile(path, BitmapCreateOptions.None);
        }

        /// <summary>With ignoreImageCache the file is read again even when WPF holds an image of the same path.</summary>
        public static BitmapImage GetImageFromFile(string path, bool ignoreImageCache)
        {
            return GetImageFromFile(path, ignoreImageCache ? BitmapCreateOptions.IgnoreImageCache : BitmapCreateOptions.None);
        }

        public static BitmapImage GetImageFromFile(string path, BitmapCreateOptions createOptions)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;
            try
            {
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    return GetImageFromStream(stream, createOptions);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance().WriteLog(LogLevels.logWARN, "ImageUtils: cannot load image '" + path + "': " + ex.Message);
                return null;
            }
        }

        public static BitmapImage GetImageFromStream(Stream stream, BitmapCreateOptions createOptions)
        {
            if (stream == null)
                return null;
            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.CreateOptions = createOptions;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch (Exception ex)
            {
                Logger.Instance().WriteLog(LogLevels.logWARN, "ImageUtils: cannot decode image: " + ex.Message);
                return null;
            }
        }

        /// <summary>An image that WPF downloads from the URL (null for an empty or invalid URL).</summary>
        public static BitmapImage GetImageFromUrl(string url)
        {
            Uri uri;
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out uri))
                return null;
            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.UriSource = uri;
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                return image;
            }
            catch (Exception ex)
            {
                Logger.Instance().WriteLog(LogLevels.logWARN, "ImageUtils: cannot load image from '" + url + "': " + ex.Message);
                return null;
            }
        }
    }
}
