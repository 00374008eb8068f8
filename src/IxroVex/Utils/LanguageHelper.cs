using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Win32;
using ManagedConfig;

namespace IxroVex.Utils
{
    /// <summary>
    /// Cultures for choosing and ordering languages (subtitles): the user's preferred Windows
    /// languages, the system's and the program's language.
    /// </summary>
    public static class LanguageHelper
    {
        private const string userLanguagesKey = @"Control Panel\International\User Profile";

        /// <summary>
        /// The neutral culture of a name ("en", "de-DE" gives "de", "eng" gives "en"); null when
        /// the name is empty or unknown.
        /// </summary>
        public static CultureInfo GetCulture(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return null;
            name = name.Trim();
            try
            {
                var culture = CultureInfo.GetCultureInfo(name);
                return culture.IsNeutralCulture || culture.Parent == null || culture.Parent.Equals(CultureInfo.InvariantCulture) ? culture : culture.Parent;
            }
            catch (CultureNotFoundException)
            {
                // Three-letter codes ("eng", "deu", "ger") as subtitle sites use them.
                return CultureInfo.GetCultures(CultureTypes.NeutralCultures).FirstOrDefault(c =>
                    string.Equals(c.ThreeLetterISOLanguageName, name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(c.ThreeLetterWindowsLanguageName, name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(c.EnglishName, name, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// The neutral culture of the Windows installation's language.
        /// </summary>
        public static CultureInfo SystemNeutralCulture
        {
            get { return GetCulture(CultureInfo.InstalledUICulture.Name) ?? CultureInfo.InstalledUICulture; }
        }

        /// <summary>
        /// The neutral culture of the language the program is shown in.
        /// </summary>
        public static CultureInfo TormeraNeutralCulture
        {
            get { return GetCulture(CommonConfig.Instance.Language) ?? GetCulture(CultureInfo.CurrentUICulture.Name) ?? CultureInfo.CurrentUICulture; }
        }

        /// <summary>
        /// The languages the user put in Windows' language list, in their order; empty when none
        /// are set.
        /// </summary>
        public static IEnumerable<CultureInfo> PreferredLanguages
        {
            get
            {
                var result = new List<CultureInfo>();
                try
                {
                    using (var key = Registry.CurrentUser.OpenSubKey(userLanguagesKey))
                    {
                        var names = key?.GetValue("Languages") as string[];
                        if (names != null)
                        {
                            foreach (var culture in names.Select(GetCulture).Where(c => c != null))
                            {
                                if (!result.Contains(culture))
                                    result.Add(culture);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // No readable language list: no preferred languages.
                }
                return result;
            }
        }
    }
}
