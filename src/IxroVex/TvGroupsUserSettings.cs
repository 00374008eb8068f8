/*
 * Holds the user's highest allowed level per country and per channel group, loaded from
 * TVProgramsConfig.AllGroupsLevels when the singleton is built. Every setMaxAllowedLevel call
 * rewrites the whole string. Only levels differing from DEFAULT_LEVEL are kept, so a missing entry
 * means subscription. In the stored format, countries are separated by "<<C>>", and each country
 * is "CC=" followed by comma-separated groups. Each group is one level digit followed by the group
 * uid, with any comma in the uid written as "<<,>>".
 */
using ManagedConfig;
using BelsaTra.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxroVex
{
    public class TvGroupsUserSettings
    {
        public static TvGroupsUserSettings Instance = new TvGroupsUserSettings();

        public const TvGroupLevels DEFAULT_LEVEL = TvGroupLevels.subscription;

        private const string separatorCountries = "<<C>>";
        private const string separatorGroups = ",";
        private const string replacement4GroupSeparator = "<<,>>";

        private Dictionary<string /* countryCode */, Dictionary<string /* groupUid */, TvGroupLevels>> allSettings = new Dictionary<string, Dictionary<string, TvGroupLevels>>();

        private TvGroupsUserSettings()
        {
            readFromRegistry();
        }

        public Dictionary<string, TvGroupLevels> getMaxAllowedLevels(string country)
        {
            // Returns the live inner dictionary. Changes made through it skip writeToRegistry
            // until the next set.
            if (!allSettings.ContainsKey(country))
                return null; // Default = no dictionary

            return allSettings[country];
        }

        public TvGroupLevels getMaxAllowedLevel(string country, string groupUid)
        {
            if (!allSettings.ContainsKey(country) || !allSettings[country].ContainsKey(groupUid))
                return DEFAULT_LEVEL;

            return allSettings[country][groupUid];
        }

        public void setMaxAllowedLevel(string country, string groupUid, TvGroupLevels level)
        {
            Dictionary<string, TvGroupLevels> countryList = getMaxAllowedLevels(country);

            // A default level is stored by removing the entry, and a country with no groups left
            // is dropped.
            if (level == DEFAULT_LEVEL)
            {
                if (countryList != null)
                {
                    countryList.Remove(groupUid);
                    if (countryList.Count == 0)
                        allSettings.Remove(country);
                }
            }
            else
            {
                if (countryList == null)
                {
                    countryList = new Dictionary<string, TvGroupLevels>();
                    allSettings[country] = countryList;
                }
                countryList[groupUid] = level;
            }

            writeToRegistry();
        }

        public void readFromRegistry()
        {
            allSettings.Clear();

            // StringSplitOptions.None keeps empty pieces. An empty config gives one empty string,
            // which fails the length check and is logged.
            string[] countryStrings = TVProgramsConfig.Instance.AllGroupsLevels.Split(new string[] { separatorCountries }, StringSplitOptions.None);
            foreach (string countryString in countryStrings)
            {
                // A country entry needs a two-letter code, a separator char at index 2 (the '='
                // written below) and at least one group char, as in "DE=1abc".
                if (countryString.Length <= 3)
                {
                    Logger.Instance().WriteLog(LogLevels.logERROR, "Error parsing TVProgramsConfig's AllGroupsLevels: invalid country setting '" + countryString + "'");
                    continue;
                }
                string country = countryString.Substring(0, 2);

                Dictionary<string, TvGroupLevels> groupsDictionary = new Dictionary<string, TvGroupLevels>();
                // The lookarounds split only on commas not inside "<<,>>". Example: "1a<<,>>b,3c"
                // becomes uid "a,b" at level 1 and uid "c" at level 3.
                string[] groupStrings = System.Text.RegularExpressions.Regex.Split(countryString.Substring(3), "(?<!<<)" + separatorGroups + "(?!>>)");
                foreach (string groupString in groupStrings)
                {
                    if (groupString.Length <= 1 || !char.IsDigit(groupString[0]))
                    {
                        Logger.Instance().WriteLog(LogLevels.logERROR, "Error parsing TVProgramsConfig's AllGroupsLevels: invalid group setting '" + groupString + "'");
                        continue;
                    }
                    // Only one digit is read, so only levels 0–9 can be stored.
                    int level = groupString[0] - '0';
                    string groupUid = groupString.Substring(1).Replace(replacement4GroupSeparator, separatorGroups);
                    // Digits that are not defined levels are dropped without logging.
                    if (!Enum.IsDefined(typeof(TvGroupLevels), level))
                        continue;

                    groupsDictionary[groupUid] = (TvGroupLevels)level;
                }

                // A country with no valid groups is not kept.
                if (groupsDictionary.Count > 0)
                {
                    allSettings[country] = groupsDictionary;
                }
            }
        }

        private string getSettingString(string country)
        {
            // The inverse of the parse: each group is its level digit plus the uid with commas
            // escaped.
            return string.Join(separatorGroups, allSettings[country].Keys.Select((group) => string.Format("{0}{1}", (int)allSettings[country][group], group.Replace(separatorGroups, replacement4GroupSeparator))));
        }

        private void writeToRegistry()
        {
            // With no non-default settings, this stores an empty string.
            TVProgramsConfig.Instance.AllGroupsLevels = string.Join(separatorCountries, allSettings.Keys.Select(country => country + "=" + getSettingString(country)).Where(s => !string.IsNullOrEmpty(s)));
        }
    }
}
