// Replaces BelsaTra.RSControls.SkinHelper of the maker's RSControls library: loads the skin (a XAML resource
// dictionary of the resources assembly) into the application resources, keeps the image accent colour
// resources in step with the picture shown, and switches the main window's background brush off and on
// (a web player window shows through it).
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace BelsaTra.RSControls
{
    public static class SkinHelper
    {
        /// <summary>Pack URI of a skin's dictionary; {0} is the skin name.</summary>
        public static string SkinUriFormat = "/TormeraResources;component/Skins/{0}.xaml";

        /// <summary>Resource keys set by UpdateImageAccentColorBrushes.</summary>
        public const string ImageAccentColorKey = "Color_ImageAccent";
        public const string ImageAccentBrushKey = "Brush_ImageAccent";
        public const string ImageAccentLightBrushKey = "Brush_ImageAccentLight";
        public const string ImageAccentDarkBrushKey = "Brush_ImageAccentDark";

        private static ResourceDictionary currentSkin;
        private static CancellationTokenSource accentCts;
        private static Brush savedMainWindowBackground;
        private static bool mainWindowBackgroundDisabled;

        /// <summary>The name of the skin loaded last.</summary>
        public static string CurrentSkinName { get; private set; }

        /// <summary>Replaces the skin dictionary in the application resources by the one of the skin name.</summary>
        public static void LoadSkin(string skinName)
        {
            if (string.IsNullOrEmpty(skinName))
                return;
            var app = Application.Current;
            if (app == null)
                return;
            try
            {
                var dict = new ResourceDictionary { Source = new Uri(string.Format(SkinUriFormat, skinName.ToLowerInvariant()), UriKind.Relative) };
                var merged = app.Resources.MergedDictionaries;
                if (currentSkin != null)
                    merged.Remove(currentSkin);
                merged.Add(dict);
                currentSkin = dict;
                CurrentSkinName = skinName;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("SkinHelper: cannot load skin '" + skinName + "': " + ex.Message);
            }
        }

        /// <summary>
        /// Computes the accent colour in the background (an earlier computation still running is cancelled) and
        /// sets the accent colour and brushes; when no colour comes out, the skin's own accent resources apply again.
        /// </summary>
        public static void UpdateImageAccentColorBrushes(Func<CancellationToken, Color?> computeColor)
        {
            if (computeColor == null)
                return;
            var app = Application.Current;
            if (app == null)
                return;
            var dispatcher = app.Dispatcher;

            var cts = new CancellationTokenSource();
            var previous = Interlocked.Exchange(ref accentCts, cts);
            if (previous != null)
                previous.Cancel();
            var ct = cts.Token;

            Task.Run(() => computeColor(ct), ct).ContinueWith(t =>
            {
                if (ct.IsCancellationRequested)
                    return;
                Color? color = t.Status == TaskStatus.RanToCompletion ? t.Result : null;
                dispatcher.BeginInvoke(new Action(() =>
                {
                    if (!ct.IsCancellationRequested)
                        ApplyAccentColor(app.Resources, color);
                }));
            }, TaskScheduler.Default);
        }

        private static void ApplyAccentColor(ResourceDictionary resources, Color? color)
        {
            if (!color.HasValue)
            {
                resources.Remove(ImageAccentColorKey);
                resources.Remove(ImageAccentBrushKey);
                resources.Remove(ImageAccentLightBrushKey);
                resources.Remove(ImageAccentDarkBrushKey);
                return;
            }
            Color c = color.Value;
            resources[ImageAccentColorKey] = c;
            resources[ImageAccentBrushKey] = Frozen(new SolidColorBrush(c));
            resources[ImageAccentLightBrushKey] = Frozen(new SolidColorBrush(Blend(c, Colors.White, 0.4)));
            resources[ImageAccentDarkBrushKey] = Frozen(new SolidColorBrush(Blend(c, Colors.Black, 0.4)));
        }

        private static Brush Frozen(Brush b)
        {
            b.Freeze();
            return b;
        }

        private static Color Blend(Color c, Color with, double amount)
        {
            return Color.FromArgb(c.A,
                (byte)(c.R + (with.R - c.R) * amount),
                (byte)(c.G + (with.G - c.G) * amount),
                (byte)(c.B + (with.B - c.B) * amount));
        }

        /// <summary>Makes the main window's background transparent (remembering the brush).</summary>
        public static void DisableMainWindowBackgroundBrush()
        {
            var window = Application.Current != null ? Application.Current.MainWindow : null;
            if (window == null || mainWindowBackgroundDisabled)
                return;
            savedMainWindowBackground = window.Background;
            window.Background = Brushes.Transparent;
            mainWindowBackgroundDisabled = true;
        }

        /// <summary>Gives the main window its background brush back.</summary>
        public static void EnableMainWindowBackgroundBrush()
        {
            var window = Application.Current != null ? Application.Current.MainWindow : null;
            if (window == null || !mainWindowBackgroundDisabled)
                return;
            window.Background = savedMainWindowBackground;
            savedMainWindowBackground = null;
            mainWindowBackgroundDisabled = false;
        }
    }
}
