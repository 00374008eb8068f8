/*
 * Wraps one remote image with a file path in a temp cache folder and loads it lazily. The first
 * read of Image or Image_16_9_ratio hands Path, Uri and the ImageLoaded callback to
 * CachedImageLoader.TryLoad. When the callback fires, it stores the bitmap and calls Notify with
 * the property name. If requested at construction, it also stores a copy cropped to a ratio that
 * resources can configure. The crop keeps the horizontal centre of wide images and mostly the top
 * of tall ones.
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
    public class CachedImage : CachedImageBase
    {
        /// <summary>
        /// Set only when the constructor could build a cache path. The first read of either image
        /// property clears it, so the load starts at most once per instance.
        /// </summary>
        private bool isImageLoadingAllowed;
        private bool also_create_16_9_ratio;

        #region constructors

        public CachedImage(string uri, bool also_create_16_9_ratio = false)
            : base()
        {
            // Path stays empty when uri is null or empty, or when building the file name throws.
            // In both cases isImageLoadingAllowed stays false and no image is ever loaded.
            Path = string.Empty;
            Uri = uri;
            this.also_create_16_9_ratio = also_create_16_9_ratio;
            if (!String.IsNullOrEmpty(Uri))
            {
                try
                {
                    var filename = StringUtils.getValidFileName(uri);
                    // Leading separators are trimmed because Path.Combine discards CacheFolder
                    // when its second argument is rooted.
                    Path = System.IO.Path.Combine(CacheFolder, filename.TrimStart(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar));

                    isImageLoadingAllowed = true;
                }
                catch (Exception)
                {
                    // protect empty filenames
                    // protect invalid characters in path name
                    // protect invalid character in uri
                }
            }
        }

        #endregion

        #region Properties

        private ImageSource image;
        public override ImageSource Image
        {
            get
            {
                // Both getters share one flag, so whichever property is read first starts the
                // single load, and ImageLoaded fills both. Until the callback arrives, the getter
                // returns null.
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

        private ImageSource image_16_9_ratio;
        public ImageSource Image_16_9_ratio
        {
            get
            {
                if (isImageLoadingAllowed)
                {
                    isImageLoadingAllowed = false;
                    CachedImageLoader.TryLoad(Path, Uri, ImageLoaded);
                }
                return image_16_9_ratio;
            }
            protected set
            {
                image_16_9_ratio = value;
                Notify("Image_16_9_ratio");
            }
        }            

        #endregion


        private void ImageLoaded(BitmapImage bitmapImage)
        {
            Image = bitmapImage;
            if(also_create_16_9_ratio)
            {
                // Only instances constructed with also_create_16_9_ratio get a cropped copy;
                // otherwise Image_16_9_ratio stays null.
                Image_16_9_ratio = getCroppedBitmap_16_9_ratio(bitmapImage);
            }

        }

        public static string CacheFolder { get; private set; }
        static CachedImage()
        {
            // One folder in the user's temp directory is shared by all instances;
            // CachedImageLoader creates it when it first writes a file there.
            CacheFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "TormeraCachedImages");
        }


        /// <summary>
        /// Falls back to defaultValue when the resource does not exist. An existing resource must
        /// hold a boxed double for the cast to succeed.
        /// </summary>
        private static double GetResourceDouble(string key, double defaultValue)
        {
            if (GUIUtils.ExistsResource(key))
            {
                return (double)GUIUtils.GetResource(key);
            }

            return defaultValue;
        }

        static private ImageSource getCroppedBitmap_16_9_ratio(BitmapImage bitmapImage)
        {
            try
            {
                if (bitmapImage != null && bitmapImage.Width > 0 && bitmapImage.Height > 0)
                {
                    var sourceRatio = bitmapImage.Width / bitmapImage.Height;

                    // Without resource overrides the target is 16:10, a ratio of 1.6.
                    var desiredRatio_Width = GetResourceDouble("Double_CroppedBitmap_DesiredRatio_Width", 16);
                    var desiredRatio_Height = GetResourceDouble("Double_CroppedBitmap_DesiredRatio_Height", 10);

                    var desiredRatio = desiredRatio_Width / desiredRatio_Height;

                    var intWidth = (int)bitmapImage.Width;
                    var intHeight = (int)bitmapImage.Height;

                    // A source within 0.05 of the target ratio is returned uncropped; for example,
                    // 1280x800 has exactly 1.6.
                    if (Math.Abs(sourceRatio - desiredRatio) < 0.05)
                    {
                        return bitmapImage;
                    }
                    else if (sourceRatio > desiredRatio)
                    {
                        // Crop left and right

                        var desiredWidth = (int)Math.Abs(desiredRatio_Width) * intHeight / (int)Math.Abs(desiredRatio_Height);
                        // The ratio parts are truncated to int before use. A 1920x1080 source
                        // (ratio 1.78) gives desiredWidth 16*1080/10 = 1728, and the rect is
                        // centred at x = (1920-1728)/2 = 96.
                        return new CroppedBitmap(bitmapImage,
                            new System.Windows.Int32Rect((intWidth - desiredWidth) / 2, 0,
                                desiredWidth, intHeight));
                    }
                    else
                    {
                        // Crop above and below
                        var desiredHeight = (int)Math.Abs(desiredRatio_Height) * intWidth / (int)Math.Abs(desiredRatio_Width);

                        // Only a quarter of the excess height is cut from the top and the rest
                        // from the bottom, which keeps the upper part. A 1000x1000 source gives
                        // desiredHeight 10*1000/16 = 625 and topOffset (1000-625)/4 = 93.
                        var topOffset = (intHeight - desiredHeight) / 4;

                        return new CroppedBitmap(bitmapImage,
                             new System.Windows.Int32Rect(0, topOffset,
                                intWidth, desiredHeight));
                    }
                }
            }
            catch (ArgumentException)
            {
                Logger.Instance().WriteLog(LogLevels.UI_EVENT, "getCroppedBitmap_16_9_ratio failed");
            }

            // Null or zero-size bitmaps, and crops that threw ArgumentException, come back
            // unmodified.
            return bitmapImage;
        }
    }
}
