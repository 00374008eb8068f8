// Replaces BelsaTra.Utils.GUIUtils of the maker's BelsaTra.Utils library: access to the WPF application's
// resources (strings, images, styles), loading of resource dictionaries, the main window zoom factor.
// Without a WPF application (Mono) lookups find nothing: GetStringResource then gives the default (or the key).
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace BelsaTra.Utils
{
    public static class GUIUtils
    {
        private static double zoomFactor = 1.0;

        /// <summary>The zoom factor of the main window (1.0 = 100 %); the main window sets it when the zoom changes.</summary>
        public static double ZoomFactor
        {
            get { return zoomFactor; }
            set { zoomFactor = value > 0 ? value : 1.0; }
        }

        public static double GetZoomFactor()
        {
            return ZoomFactor;
        }

        /// <summary>The application resource of the key, or null.</summary>
        public static object GetResource(string key)
        {
            return GetResource(key, null);
        }

        /// <summary>The application resource of the key, or the default when there is none.</summary>
        public static object GetResource(string key, object defaultValue)
        {
            if (string.IsNullOrEmpty(key))
                return defaultValue;
            try
            {
                return FindResource(key) ?? defaultValue;
            }
            catch (Exception)
            {
                // no WPF (Mono)
                return defaultValue;
            }
        }

        public static bool ExistsResource(string key)
        {
            return GetResource(key, null) != null;
        }

        /// <summary>The string resource of the key; the key itself when there is none.</summary>
        public static string GetStringResource(string key)
        {
            return GetStringResource(key, key);
        }

        /// <summary>The string resource of the key; the default when there is none.</summary>
        public static string GetStringResource(string key, string defaultValue)
        {
            object value = GetResource(key, null);
            if (value == null)
                return defaultValue;
            return value as string ?? value.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static object FindResource(string key)
        {
            var app = Application.Current;
            if (app == null)
                return null;
            if (app.Dispatcher.CheckAccess())
                return app.TryFindResource(key);
            return app.Dispatcher.Invoke(new Func<object>(() => app.TryFindResource(key)));
        }

        /// <summary>
        /// Merges the XAML resource dictionary "path" of the assembly into the application resources
        /// (pack URI "/assembly;component/path"). A dictionary already merged is not merged twice.
        /// </summary>
        public static void LoadResourceDictionary(string assemblyName, string path)
        {
            var uri = new Uri("/" + assemblyName + ";component/" + path.Replace('\\', '/').TrimStart('/'), UriKind.Relative);
            try
            {
                MergeDictionary(uri);
            }
            catch (Exception ex)
            {
                Logger.Instance().WriteLog(LogLevels.logERROR, "GUIUtils: cannot load resource dictionary " + uri + ": " + ex.Message);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void MergeDictionary(Uri uri)
        {
            var app = Application.Current;
            if (app == null)
                throw new InvalidOperationException("no WPF application");
            var merged = app.Resources.MergedDictionaries;
            if (merged.Any(d => d.Source != null && string.Equals(d.Source.OriginalString, uri.OriginalString, StringComparison.OrdinalIgnoreCase)))
                return;
            merged.Add(new ResourceDictionary { Source = uri });
        }

        /// <summary>Hides every open window of the application except the given one (the main window).</summary>
        public static void HideAllOpenedWindows(Window except)
        {
            var app = Application.Current;
            if (app == null)
                return;
            foreach (Window window in app.Windows.Cast<Window>().ToList())
            {
                if (!ReferenceEquals(window, except) && window.IsVisible)
                {
                    try
                    {
                        window.Hide();
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance().WriteLog(LogLevels.logWARN, "GUIUtils: cannot hide window " + window.Title + ": " + ex.Message);
                    }
                }
            }
        }
    }
}
