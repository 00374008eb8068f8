// Replaces RSControls.DominantColorHelper of the maker's RSControls library: finds the dominant colour of a
// picture (file, URL or in-memory image). The picture is scaled down, its pixels are counted in colour buckets
// (vivid colours count more than grey, near-black and near-white ones) and the average colour of the fullest
// bucket is the result; null when the picture cannot be read or the work was cancelled.
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RSControls
{
    public static class DominantColorHelper
    {
        private const int SampleSize = 64;

        public static Color? GetDominantColor(CancellationToken ct, string pathOrUrl)
        {
            if (string.IsNullOrEmpty(pathOrUrl))
                return null;
            try
            {
                byte[] data;
                Uri uri;
                if (Uri.TryCreate(pathOrUrl, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                {
                    using (var client = new WebClient())
                        data = client.DownloadData(uri);
                }
                else
                {
                    string path = uri != null && uri.IsFile ? uri.LocalPath : pathOrUrl;
                    if (!File.Exists(path))
                        return null;
                    data = File.ReadAllBytes(path);
                }
                ct.ThrowIfCancellationRequested();
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.DecodePixelWidth = SampleSize;
                image.StreamSource = new MemoryStream(data);
                image.EndInit();
                image.Freeze();
                return GetDominantColor(ct, image);
            }
            catch (OperationCanceledException)
            {
                return null;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("DominantColorHelper: cannot read '" + pathOrUrl + "': " + ex.Message);
                return null;
            }
        }

        public static Color? GetDominantColor(CancellationToken ct, ImageSource picture)
        {
            var source = picture as BitmapSource;
            if (source == null || ct.IsCancellationRequested)
                return null;
            try
            {
                if (!source.IsFrozen && !source.CheckAccess())
                {
                    var original = source;
                    source = original.Dispatcher.Invoke(new Func<BitmapSource>(() =>
                    {
                        var copy = original.Clone();
                        copy.Freeze();
                        return copy;
                    }));
                }
                return Compute(ct, source);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("DominantColorHelper: " + ex.Message);
                return null;
            }
        }

        private static Color? Compute(CancellationToken ct, BitmapSource source)
        {
            BitmapSource small = source;
            if (source.PixelWidth > SampleSize || source.PixelHeight > SampleSize)
            {
                double scale = (double)SampleSize / Math.Max(source.PixelWidth, source.PixelHeight);
                small = new TransformedBitmap(source, new ScaleTransform(scale, scale));
            }
            var bgra = new FormatConvertedBitmap(small, PixelFormats.Bgra32, null, 0);
            int w = bgra.PixelWidth, h = bgra.PixelHeight;
            if (w == 0 || h == 0)
                return null;
            var pixels = new byte[w * h * 4];
            bgra.CopyPixels(pixels, w * 4, 0);

            // 4 bits per channel
            var weight = new double[4096];
            var sumR = new double[4096];
            var sumG = new double[4096];
            var sumB = new double[4096];
            for (int i = 0; i < pixels.Length; i += 4)
            {
                if ((i & 0xFFF) == 0 && ct.IsCancellationRequested)
                    return null;
                byte b = pixels[i], g = pixels[i + 1], r = pixels[i + 2], a = pixels[i + 3];
                if (a < 128)
                    continue;
                int max = Math.Max(r, Math.Max(g, b));
                int min = Math.Min(r, Math.Min(g, b));
                double saturation = max == 0 ? 0 : (max - min) / (double)max;
                double brightness = max / 255.0;
                double wgt = 1.0 + 3.0 * saturation;
                if (brightness < 0.15 || (brightness > 0.95 && saturation < 0.1))
                    wgt *= 0.1;
                int bucket = ((r >> 4) << 8) | ((g >> 4) << 4) | (b >> 4);
                weight[bucket] += wgt;
                sumR[bucket] += r * wgt;
                sumG[bucket] += g * wgt;
                sumB[bucket] += b * wgt;
            }
            int best = -1;
            for (int k = 0; k < weight.Length; k++)
                if (weight[k] > 0 && (best < 0 || weight[k] > weight[best]))
                    best = k;
            if (best < 0)
                return null;
            return Color.FromRgb((byte)(sumR[best] / weight[best]), (byte)(sumG[best] / weight[best]), (byte)(sumB[best] / weight[best]));
        }
    }
}
