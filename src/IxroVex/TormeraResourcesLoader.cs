/*
 * Loads the application's WPF resource dictionaries and the configured skin, and reports the
 * skin's colors to the session API on a background task. It does this again whenever the session
 * changes. A debug registry value turns on diagnostics: duplicate-key reporting and forced
 * evaluation of every merged resource, which surfaces load-time exceptions. overrideStringResource
 * replaces a string in the first merged dictionary that contains it.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using IxroVex.TormeraServerAPI;
using BelsaTra.BaseServices.DebugUtils;
using BelsaTra.RSControls;
using BelsaTra.Utils;

namespace IxroVex
{
	public class TormeraResourcesLoader
	{
		public static void Load()
		{
			using (new ScopedTraceNET("TormeraResourcesLoader.Load"))
			{
				GUIUtils.LoadResourceDictionary("TormeraResources", "AllResources.xaml");

				GUIUtils.LoadResourceDictionary("IxroVex", @"TormeraSessions/LoginStringResources.xaml");

				GUIUtils.LoadResourceDictionary("IxroVex", @"DialogAPI/Dialogs/BuyNowResources.xaml");
				GUIUtils.LoadResourceDictionary("IxroVex", @"DialogAPI/Dialogs/PreBuyNowResources.xaml");
				GUIUtils.LoadResourceDictionary("IxroVex", @"DialogAPI/Dialogs/BuyNowStyles.xaml");
				GUIUtils.LoadResourceDictionary("IxroVex", @"DialogAPI/Dialogs/BuyNowProductDataTempl.xaml");

				GUIUtils.LoadResourceDictionary("TaskDialog", @"ResourceDictionaries/Common.xaml");

				// The skin loads after the fixed dictionaries, so it can use what they define.
				LoadCurrentSkinResources();
                

                // The `is "1"` test matches only a string value "1". A DWORD 1, the default 0 or a
                // null from a missing key leave diagnostics off.
                if (Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\BelsaTra\DebugSettings", "TryCheckResources", 0) is "1")
                {
					ReportDuplicateKeys();
					TryCheckResources();
				}
			}
		}

		public static void LoadCurrentSkinResources()
		{
			SkinHelper.LoadSkin(ManagedConfig.CommonConfig.Instance.CurrentSkinName);
			UserDataEvents.LogSkinChange(ManagedConfig.CommonConfig.Instance.CurrentSkinName);

			// set the value for the skin light / dark status
			MainWndStatus.Instance.IsCurrentSkinLight = TormeraView.Instance.isSkinLight(ManagedConfig.CommonConfig.Instance.CurrentSkinName);
			uploadSkinCapabilities();
			// The static flag makes sure the session-changed handler is attached only once, even
			// if skins are reloaded repeatedly. A second handler would upload the skin again on
			// each session change.
			if (!skinUploadOnSessionChangeRegistered)
			{
				skinUploadOnSessionChangeRegistered = true;
				TormeraSessions.TormeraSession.Instance.TormeraSessionChanged += (accountChanged) => { uploadSkinCapabilities(); };
			}
		}

		private static bool skinUploadOnSessionChangeRegistered;

		/// <summary>
		/// Every field is read by key from the resources loaded now, so call it after the skin has
		/// loaded.
		/// </summary>
		public static SessionAPI.SkinData getCurrentSkinData()
        {
            return new SessionAPI.SkinData()
            {
                iconset = GUIUtils.GetStringResource("icon_set"),
                background_bottom_color = GUIUtils.GetStringResource("background_bottom_color"),
                background_top_color = GUIUtils.GetStringResource("background_top_color"),
                foreground_color = GUIUtils.GetStringResource("foreground_color"),
                scrollbar_arrow_color = GUIUtils.GetStringResource("scrollbar_arrow_color"),
                scrollbar_base_color = GUIUtils.GetStringResource("scrollbar_base_color"),
                captcha_background_color = GUIUtils.GetStringResource("captcha_background_color"),
                captcha_foreground_color = GUIUtils.GetStringResource("captcha_foreground_color"),
                embedded_web_theme = GUIUtils.GetStringResource("embedded_web_theme"),
            };
        }

        private static void uploadSkinCapabilities()
        {
            // getCurrentSkinData runs inside the task, so the data is read when the task runs, not
            // when it is queued.
            Task.Run(() => SessionAPI.uploadSkinCapabilities(getCurrentSkinData()));
        }

        /// <summary>
        /// The set starts with the top-level application keys, and merged dictionaries are scanned
        /// in order. Example: a key present in dictionaries 0 and 2 is warned about once, when
        /// dictionary 2 is reached. Non-string keys in merged dictionaries are skipped by OfType.
        /// </summary>
        private static void ReportDuplicateKeys()
        {
            Collection<ResourceDictionary> ap = System.Windows.Application.Current.Resources.MergedDictionaries;
            var keys = new HashSet<string>(System.Windows.Application.Current.Resources.Keys.Cast<string>());
            for (int i = 0; i < ap.Count; i++)
            {
                foreach (var key in ap[i].Keys.OfType<string>())
                {
                    if (keys.Contains(key))
                    {
                        tryCheckResourcesLogger.WarnFormat("duplicate resource key defined: {0}", key);
                    }
                    else
                    {
                        keys.Add(key);
                    }
                }
            }
        }

        // for debugging crash caused by resource dictionary styles at WPF load-time:
        static log4net.ILog tryCheckResourcesLogger = log4net.LogManager.GetLogger("TryCheckResources");
        /// <summary>
        /// For every key in every merged dictionary, the four checks force the resource to be built
        /// or used. An exception counts that key as failed, logs it and breaks into an attached
        /// debugger. succ counts keys, not checks.
        /// </summary>
        private static void TryCheckResources()
        {
            using (new ScopedTraceNET("TormeraResourcesLoader.TryCheckResources"))
            {
                int succ = 0;
                int currFail = 0;
                foreach (ResourceDictionary ap in Application.Current.Resources.MergedDictionaries)
                {
                    foreach (var key in ap.Keys)
                    {
                        try
                        {
                            CheckStyle(ap, key);
                            CheckImage(ap, key);
                            CheckBrush(ap, key);
                            CheckSolidColorBrush(ap, key);
                            succ++;
                        }
                        catch (Exception ex)
                        {
                            currFail++;
                            tryCheckResourcesLogger.ErrorFormat("exception for '{0}': {1}", key, ex.Message);
                            if (System.Diagnostics.Debugger.IsAttached)
                                System.Diagnostics.Debugger.Break();
                        }
                    }
                }
                tryCheckResourcesLogger.InfoFormat("TryCheckResources ok={0} failed={1}", succ, currFail);
            }

            // WPF makes the first Window created the application's MainWindow, so a Window built
            // by TryCreate for a Window-targeted style would take that role. Clearing it undoes
            // this.
            Application.Current.MainWindow = null;
        }

        static void CheckBrush(ResourceDictionary rd, object key)
        {
            var b = rd[key] as Brush;
            if (b != null)
            {
                // Cloning forces the brush to be evaluated; the copy is discarded.
                var b2 = b.CloneCurrentValue();
            }
        }

        static void CheckSolidColorBrush(ResourceDictionary rd, object key)
        {
            var b = rd[key] as SolidColorBrush;
            if (b != null)
            {
                // Reading Color touches the brush's value; the result is unused.
                var c = b.Color;
            }
        }

        static void CheckImage(ResourceDictionary rd, object key)
        {
            var img = rd[key] as ImageSource;
            if (img != null)
            {
                // Reading Width makes the image source report its size, which can raise loading
                // errors.
                var w = img.Width;
            }
        }

        static void CheckStyle(ResourceDictionary rd, object key)
        {
            Style st = rd[key] as Style;
            if (st != null)
            {
                CheckStyle(st);
            }
        }

        static void CheckStyle(string key)
        {
            CheckStyle(GUIUtils.GetResource(key) as Style);
        }

        /// <summary>
        /// Builds an instance of the target type and applies the style to it, so faults in setters
        /// or templates are raised. Panel is abstract, so StackPanel stands in for it.
        /// </summary>
        static void CheckStyle(Style st)
        {
            var t = st.TargetType;
            if (st.TargetType == typeof(Panel))
            {
                t = typeof(StackPanel);
            }
            FrameworkElement fe = TryCreate(t) as FrameworkElement;
            if (fe != null)
            {
                fe.Style = st;
            }
        }

        /// <summary>
        /// Records target types that already failed, so each failure is logged only once.
        /// </summary>
        static HashSet<Type> foundTypes = new HashSet<Type>();
        /// <summary>
        /// Uses a public parameterless constructor. Abstract types or types without such a
        /// constructor return null, and their styles are then skipped.
        /// </summary>
        private static object TryCreate(Type targetType)
        {
            try
            {
                return Activator.CreateInstance(targetType);
            }
            catch (Exception ex)
            {
                if (!foundTypes.Contains(targetType))
                {
                    tryCheckResourcesLogger.WarnFormat("failed for targetType '{0}': {1}", targetType, ex.Message);
                    foundTypes.Add(targetType);
                }
                return null;
            }
        }

        /// <summary>
        /// Acts only when Debug_UseOldMFCTranslations is on. It replaces the value in the first
        /// merged dictionary that contains the key and stops there; the top-level application
        /// resources are not searched.
        /// </summary>
        public static void overrideStringResource(string res, string newValue)
        {
			if (ManagedConfig.CommonConfig.Instance.Debug_UseOldMFCTranslations)
			{
				foreach (ResourceDictionary ap in Application.Current.Resources.MergedDictionaries)
				{
					if (ap.Contains(res))
					{
						ap[res] = newValue;
						return;
					}
				}
				// Reached only when no merged dictionary contains the key; the warning is logged
				// and nothing else changes.
				Logger.Instance().WriteLog(LogLevels.WARN, "overrideStringResource didn't find original resource " + res + " to be replaced with " + newValue);
			}
        }
    }
}
