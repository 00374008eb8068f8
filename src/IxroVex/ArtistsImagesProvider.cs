using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using IxroVex.Utils;

namespace IxroVex
{
    /// <summary>
    /// Loads artist and cover pictures (server-relative paths or full urls) through the server
    /// image cache and hands them to the caller when they are there. A picture asked for again
    /// while it loads is loaded once; every caller is told.
    /// </summary>
    public class ArtistsImagesProvider
    {
        public static ArtistsImagesProvider Instance { get; } = new ArtistsImagesProvider();

        private readonly Dictionary<string, List<Action<BitmapImage>>> pending = new Dictionary<string, List<Action<BitmapImage>>>();
        private readonly Dictionary<string, CachedServerImage> loaders = new Dictionary<string, CachedServerImage>();

        private ArtistsImagesProvider()
        {
        }

        public void getBitmapImage(string imagePath, Action<BitmapImage> onLoaded)
        {
            if (string.IsNullOrEmpty(imagePath) || onLoaded == null)
                return;

            lock (pending)
            {
                List<Action<BitmapImage>> callbacks;
                if (pending.TryGetValue(imagePath, out callbacks))
                {
                    callbacks.Add(onLoaded);
                    return;
                }
                pending[imagePath] = new List<Action<BitmapImage>> { onLoaded };
            }

            var loader = new CachedServerImage(imagePath, image => onImageLoaded(imagePath, image));
            lock (pending)
            {
                loaders[imagePath] = loader;
            }
            // Reading the image starts the download.
            var started = loader.Image;
        }

        private void onImageLoaded(string imagePath, BitmapImage image)
        {
            List<Action<BitmapImage>> callbacks;
            lock (pending)
            {
                if (!pending.TryGetValue(imagePath, out callbacks))
                    return;
                pending.Remove(imagePath);
                loaders.Remove(imagePath);
            }
            foreach (var callback in callbacks)
                callback(image);
        }
    }
}
