/*
 * Holds one zoom level together with a list of importance values keyed by an integer index, and
 * converts it to and from a text line of the form "zoom: v0, v1, …". LoadFromText takes the zoom
 * from the text before the first colon and splits the rest on MUSectionDataModel.ITEM_SEPARATOR,
 * accepting exactly 9 or 2 values. Both parsing and ToString use the current culture, and ToString
 * writes each value with nine decimals, so a line it produces can be parsed again under the same
 * culture. Compare sorts instances so that higher zoom levels come first. GetLowest and
 * Get2ndLowest read from the end of the list, so they depend on insertion order, not on the size
 * of the values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace IxroVex
{
    // supporting importance for each item size (attribute in xml) at a specific zooming level
    public class MUAlgorithmSuportingPoints
    {
        /// <summary>
        /// Keys are the positions 0..n-1 of the input array. For example, { 0.5, 0.2 } becomes (0,
        /// 0.5) and (1, 0.2).
        /// </summary>
        public MUAlgorithmSuportingPoints(double zoom, double[] values)
        {
            ImportanceList = new List<KeyValuePair<int, double>>();

            ZoomLevel = zoom;
            int i = 0;
            foreach (double value in values)
            {
                ImportanceList.Add(new KeyValuePair<int, double>(i, value));
                i++;
            }
        }

        /// <summary>
        /// Returns -1 when a has the higher zoom and 1 otherwise, so List.Sort with this comparison
        /// orders the list by descending ZoomLevel. Equal zooms also give 1, never 0.
        /// </summary>
        public static int Compare (MUAlgorithmSuportingPoints a, MUAlgorithmSuportingPoints b)
        {
            int retVAl = 1;

            if (a.ZoomLevel > b.ZoomLevel)
            {
                retVAl = -1;
            }
            return retVAl;
        }

        /// <summary>
        /// Returns the value of the last entry, or 0.0 for an empty list.
        /// </summary>
        public double GetLowest()
        {
            if (ImportanceList.Count > 0)
            {
                return ImportanceList[ImportanceList.Count - 1].Value;
            }
            return 0.0;
        }

        /// <summary>
        /// Returns the value of the next-to-last entry, or 0.0 when there are fewer than two
        /// entries.
        /// </summary>
        public double Get2ndLowest()
        {
            if (ImportanceList.Count > 1)
            {
                return ImportanceList[ImportanceList.Count - 2].Value;
            }
            return 0.0;
        }

        public override string ToString()
        {
            IFormatProvider ciCurr = CultureInfo.CurrentCulture;

            StringBuilder sb = new StringBuilder();

            sb.Append(ZoomLevel);
            sb.Append(": ");
            int itemCount = ImportanceList.Count();
            int i = 0;
            foreach (KeyValuePair<int, double> item in ImportanceList)
            {
                // F9 uses the current culture's decimal separator, which matches the culture
                // LoadFromText parses with.
                sb.Append(string.Format("{0:F9}", item.Value));
                i++;
                if (i != itemCount)
                {
                    sb.Append(MUSectionDataModel.ITEM_SEPARATOR);
                    sb.Append(' ');
                }
            }

            return sb.ToString();
        }

        public double ZoomLevel { get; set; }

        public List<KeyValuePair<int, double>> ImportanceList { get; private set; }

        public MUAlgorithmSuportingPoints()
        {
            ImportanceList = new List<KeyValuePair<int, double>>();
        }

        public void AddImportance(int itemSize, double minImportance)
        {
            ImportanceList.Add(new KeyValuePair<int, double>(itemSize, minImportance));
        }

        public double GetImportance(int itemSize)
        {
            return GetPoint(itemSize).Value;
        }

        /// <summary>
        /// FirstOrDefault returns a default pair (key 0, value 0.0) when no entry matches, so
        /// GetImportance returns 0.0 for an unknown size. If keys repeat, the first one added wins.
        /// </summary>
        public KeyValuePair<int, double> GetPoint(int itemSize)
        {
            return ImportanceList.FirstOrDefault(i => { return i.Key == itemSize; });
        }


        /// <summary>
        /// On success, returns the instance and leaves outError as "OK". On any parse or count
        /// failure, returns null with a message. A text without a colon also yields null.
        /// </summary>
        public static MUAlgorithmSuportingPoints LoadFromText(string text, out string outError)
        {
            outError = "OK";
            // Only a decimal point and thousands separators are allowed, so a leading sign,
            // surrounding whitespace or an exponent makes TryParse fail. This is why each piece is
            // trimmed of spaces first.
            NumberStyles styles = NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands;
            CultureInfo ciCurr = CultureInfo.CurrentCulture;


            MUAlgorithmSuportingPoints retVal = null;
            int startIndex = text.IndexOf(":");
            if (startIndex >= 0)
            {
                retVal = new MUAlgorithmSuportingPoints();

                string zoomString = text.Substring(0, startIndex).Trim(' ');
                double zoomVal = 0;
                if (Double.TryParse(zoomString, styles, ciCurr, out zoomVal))
                {
                    retVal.ZoomLevel = zoomVal;
                }
                else
                {
                    outError = "parsing zoom number failed";
                    return null ;
                }

                // Everything after the first colon is split. For "12.5: 0.1, 0.2" the zoom is 12.5
                // and there are two elements, " 0.1" and " 0.2".
                string [] elements = text.Substring(startIndex+1).Split(MUSectionDataModel.ITEM_SEPARATOR);
                if (elements != null)
                {
                    // Only lists of exactly 9 or 2 values are accepted. Any other count is
                    // rejected without parsing.
                    if (elements.Count() == 9 || elements.Count() == 2)
                    {
                        for (int i = 0; i < elements.Count(); i++)
                        {
                            double importance = 0;
                            if (Double.TryParse(elements[i].Trim(' '), styles, ciCurr, out importance))
                            {
                                // Each value is keyed by its position in the line, matching the
                                // keys the array constructor produces.
                                retVal.AddImportance(i, importance);
                            }
                            else
                            {
                                outError = "parsing importance number failed";
                                return null;
                            }
                        }
                    }
                    else
                    {
                        outError = "impotrtance list != 5";
                        return null;
                    }
                }
                else
                {
                    outError = "impotrtance list != 5";
                    return null;
                }
            }
            else
            {
                outError = "can not find index of :";
            }

            return retVal;
        }
    }

}
