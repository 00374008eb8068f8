/*
 * Provides one shared bitrate list. The list is built on the first call to getBitrateList, and
 * every later call returns that same List instance, so a caller that modifies it changes it for
 * all other callers.
 */
using System.Collections.Generic;
using BelsaTra.Utils;

namespace IxroVex.Utils
{
    public class BitrateValueList
    {
        private static List<int> _minBitrateValues;

        private BitrateValueList()
        {
            // Do nothing
        }

        public static List<int> getBitrateList()
        {
            if (_minBitrateValues == null)
            {
                _minBitrateValues = new List<int>();
                // -1 comes first, followed by 17 ascending values from 8 to 320.
                _minBitrateValues.Add(-1);
                _minBitrateValues.Add(8);
                _minBitrateValues.Add(16);
                _minBitrateValues.Add(24);
                _minBitrateValues.Add(32);
                _minBitrateValues.Add(48);
                _minBitrateValues.Add(56);
                _minBitrateValues.Add(64);
                _minBitrateValues.Add(80);
                _minBitrateValues.Add(96);
                _minBitrateValues.Add(112);
                _minBitrateValues.Add(128);
                _minBitrateValues.Add(160);
                _minBitrateValues.Add(192);
                _minBitrateValues.Add(224);
                _minBitrateValues.Add(256);
                _minBitrateValues.Add(300);
                _minBitrateValues.Add(320);
            }

            return _minBitrateValues;
        }
    }
}
