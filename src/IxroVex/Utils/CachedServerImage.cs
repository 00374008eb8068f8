/*
 * Resolves a server image reference, absolute or relative to the server base address, into a
 * download uri and a file path in its own temp cache folder. It then loads the image lazily
 * through CachedImageLoader on the first read of Image. When the load completes, ImageLoaded
 * stores the bitmap and forwards it to an optional callback given at construction.
 * getLocalFilePath gets a local file for a server uri synchronously.
 */
using System;
using System.IO;
using System.Windows.Media;
using SolneTor;
using BelsaTra.Utils;
using System.Windows.Media.Imaging;
using Utils;

namespace IxroVex.Utils
{
    public class CachedServerImage : CachedImageBase
    {
        #region constructors

        private Action<BitmapImage> onImageLoaded;

        public CachedServerImage(string uri, Action<BitmapImage> onImageLoaded = null)
            : base()
        {
            this.onImageLoaded = onImageLoaded;

            // check url is already absolute
            Uri absoluteUri;
            // An absolute uri is used in the form Uri normalises it to. Anything else is treated
            // as a path under the base that TormeraServerBaseAPI builds.
            var isAbsoluteUriCreated = System.Uri.TryCreate(uri, UriKind.Absolute, out absoluteUri);
            string resultUri = null;

            if (isAbsoluteUriCreated)
            {
                resultUri = absoluteUri.AbsoluteUri;
            }
            else if (!String.IsNullOrEmpty(uri))
            {
                // check for leading slash
                if (uri.StartsWith(@"/"))
                {
                    // One leading slash is removed before encoding. For example, "/img/a b.png"
                    // becomes "img/a b.png", and the builder path becomes "img/a%20b.png".
                    uri = uri.Substring(1);
                }

                // try combine absolute uri
                try
                {
                    var builder = TormeraServerAPI.TormeraServerBaseAPI.CreateHttpBuilder();
                    builder.Path = System.Web.HttpUtility.UrlPathEncode(uri);
                    resultUri = builder.Uri.AbsoluteUri;
                }
                catch (Exception)
                {
                    // protect empty filenames
                    // protect invalid characters in path name
                    // protect invalid character in uri
                }
            }

            if (resultUri != null)
            {
                // The file name comes from the uri string before encoding (slash-stripped when
                // relative), not from resultUri. If no uri could be resolved, loading stays
                // disabled.
                initPathAndUri(StringUtils.getValidFileName(uri), resultUri);
            }
        }

        /// <summary>
        /// Sets Path, Uri and the load flag only when both parts are non-empty.
        /// </summary>
        private void initPathAndUri(string fileName, string uri)
        {
            if (!String.IsNullOrEmpty(fileName) && !String.IsNullOrEmpty(uri))
            {
                Path = System.IO.Path.Combine(CacheFolder, fileName.TrimStart(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar));
                Uri = uri;

                isImageLoadingAllowed = true;
            }
        }

        #endregion

        #region Properties
        private bool isImageLoadingAllowed;
        private ImageSource image;
        public override ImageSource Image
        {
            get
            {
                // The first read starts the shared loader once; null is returned until ImageLoaded
                // sets the image.
                if (isImageLoadingAllowed)
                {
                    isImageLoadingAllowed = false;
                    CachedImageLoader.TryLoad(Path, Uri, ImageLoaded);
                }
                return image;
            }
            protected set
            {
                image = value;
                Notify("Image");
            }
        }
        #endregion

        private void ImageLoaded(BitmapImage bitmapImage)
        {
            Image = bitmapImage;

            // The optional callback runs after Image is set and gets the same bitmap, which is
            // null when loading failed.
            if (onImageLoaded != null)
            {
                onImageLoaded(bitmapImage);
            }
        }

        public static string CacheFolder { get; private set; }
        static CachedServerImage()
        {
            // This folder is separate from CachedImage.CacheFolder, so files of the two classes
            // lie in different directories.
            CacheFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "TormeraServerCachedImages");
        }

        public static string getLocalFilePath(string serverUri)
        {
            if (string.IsNullOrEmpty(serverUri))
            {
                return string.Empty;
            }

            var cachedServerImage = new CachedServerImage(serverUri);
            // Unlike getImage_Sync, an existing file is reused regardless of its age. The path is
            // returned even when the download fails and no file exists.
            if (!File.Exists(cachedServerImage.Path))
            {
                CachedImageLoader.getImageThenCacheAndStoreLocally(cachedServerImage.Uri, cachedServerImage.Path);
            }
            return cachedServerImage.Path;
        }
    }
}
