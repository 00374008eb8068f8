// Replaces BelsaTra.Utils.LanguageSupport of the maker's BelsaTra.Utils library: the program's user interface
// language as a two-letter code ("en", "de", ...).
using System;
using System.Globalization;
using BelsaTra.BaseServicesNet;

namespace BelsaTra.Utils
{
    public static class LanguageSupport
    {
        /// <summary>The settings key holding the language chosen at install time (e.g. "de").</summary>
        public const string LanguageConfigKey = "USER.Common.Language";

        private static string currentLanguage;

        /// <summary>
        /// The language set here, else the one in the settings (LanguageConfigKey), else the system's UI language.
        /// </summary>
        public static string CurrentLanguage
        {
            get
            {
                if (!string.IsNullOrEmpty(currentLanguage))
                    return currentLanguage;
                string configured = null;
                try
                {
                    configured = Config.Instance.GetString(LanguageConfigKey);
                }
                catch (Exception) { }
                if (!string.IsNullOrEmpty(configured))
                    return Normalize(configured);
                string system = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                // the invariant culture ("iv") stands for no language: English
                return string.IsNullOrEmpty(system) || system == "iv" ? "en" : system;
            }
            set { currentLanguage = string.IsNullOrEmpty(value) ? null : Normalize(value); }
        }

        public static bool IsCurrentLanguageGerman
        {
            get { return string.Equals(CurrentLanguage, "de", StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>"de-DE" / "DE" -> "de".</summary>
        private static string Normalize(string language)
        {
            string lang = language.Trim();
            int dash = lang.IndexOfAny(new[] { '-', '_' });
            if (dash > 0)
                lang = lang.Substring(0, dash);
            return lang.ToLowerInvariant();
        }
    }
}
