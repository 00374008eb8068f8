/*
 * Reads optional key=value settings from a text file into a dictionary that GetString and GetInt
 * query with caller-supplied defaults. The file is read once, in the static constructor, on first
 * use of the class. A missing or unreadable file leaves the dictionary empty or partly filled.
 */
using log4net;
using BelsaTra.Utils;
using System;
using System.Collections.Generic;
using System.IO;

namespace IxroVex.Utils
{
    /// <summary>
    /// Class to fetch values from a debug settings file.
    /// The Debug Settings file is optional and should be treated as such in case it's not there.
    /// </summary>
    public class DebugSettings
    {
        private static Dictionary<string, string> keyValueMap;

        public static string GetString(string key, string defaultValue)
        {
            // Keys match exactly and case-sensitively, including any spaces around them in the
            // file.
            if (keyValueMap.ContainsKey(key))
            {
                return keyValueMap[key];
            }
            return defaultValue;
        }

        public static int GetInt(string key, int defaultValue)
        {
            int value;
            // Int32.TryParse accepts surrounding whitespace, so a line "port= 80" yields 80. A
            // non-numeric value falls back to the default.
            if(keyValueMap.ContainsKey(key) && Int32.TryParse(keyValueMap[key], out value))
            {
                return value;
            }

            return defaultValue;
        }

        static DebugSettings()
        {
            keyValueMap = new Dictionary<string, string>();

            log4net.ILog log = LogManager.GetLogger("DebugSettings");
            try
            {
                var filename = GenUtils.GetSpecialFolder(Environment.SpecialFolder.Personal, false, "debug_settings.txt");

                if (File.Exists(filename))
                {
                    log.Info("Loading debug settings from: " + filename);

                    foreach (var item in File.ReadAllLines(filename))
                    {
                        // Blank lines and lines whose first character is '#' are skipped; a '#'
                        // after leading spaces does not mark a comment.
                        if (!string.IsNullOrEmpty(item.Trim()) && !item.StartsWith("#"))
                        {
                            var terms = item.Split('=');
                            // Lines with no '=' or with more than one, such as "a=b=c", are
                            // rejected. Keys and values are stored untrimmed, and a repeated key
                            // keeps its last value.
                            if (terms.Length == 2)
                            {
                                var key = terms[0];
                                var value = terms[1];
                                keyValueMap[key] = value;
                            }
                            else
                            {
                                log.Warn("Failed to parse line: " + item);
                            }
                        }
                    }
                }
                else
                {
                    log.Info("No debug settings file found at: " + filename);
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged; settings read before the failure stay in the map.
                log.Warn("Unexpected exception: " + ex.ToString());
            }
        }
    }
}
