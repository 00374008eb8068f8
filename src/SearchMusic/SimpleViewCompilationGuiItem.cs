/*
 * GUI data for one compilation. The constructor copies the name, cover url, uid and year from the
 * Compilation and starts loading the cover. getCompilationItem builds a CompilationGuiItemData on
 * demand and reuses it, and ExtractYearMonthFromTitle reads a year and month out of the name.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using IxroVex;
using IxroVex.Utils;
using jData.media;

namespace SearchMusic
{
    public class SimpleViewCompilationGuiItem : SearchArtistGUIData
    {
        private Compilation compilationData;

        public SimpleViewCompilationGuiItem(Compilation compilation)
        {
            compilationData = compilation;
            CompilationName = compilation.compilation;
            setCoverUrl(compilation.coverUrl);
            CompilationUID = compilation.compilationUID;
            CompilationYear = compilation.year;
        }

        private CompilationGuiItemData compilationGuiItemData;

        /// <summary>
        /// Built on the first call from the compilation given to the constructor, then cached for
        /// later calls.
        /// </summary>
        public CompilationGuiItemData getCompilationItem()
        {
            if (compilationGuiItemData == null)
            {
                compilationGuiItemData = new CompilationGuiItemData(compilationData);
            }
            return compilationGuiItemData;
        }




        #region Compilation

        public string CompilationName { get; set; }
        public string CompilationYear { get; set; }
        public string CompilationUID { get; set; }
        
        public string CoverUrl { get; set; }

        private CachedImage topChartCover;
        public CachedImage TopChartCover
        {
            get { return topChartCover; }
            set { SetAndNotify(ref topChartCover, value, "TopChartCover"); }
        }

        /// <summary>
        /// A null or empty url leaves TopChartCover null. Otherwise the cover's property changes
        /// are watched until its image arrives.
        /// </summary>
        private void setCoverUrl(string url)
        {
            CoverUrl = url;

            if (!string.IsNullOrEmpty(url))
            {
                TopChartCover = new CachedImage(url);
                TopChartCover.PropertyChanged += onTopChartCoverChanged;
            }
        }

        /// <summary>
        /// Once Image is non-null, the handler detaches itself and raises TopChartCover again, so
        /// bindings redraw with the loaded image.
        /// </summary>
        private void onTopChartCoverChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if ("Image".Equals(e.PropertyName) && (TopChartCover.Image != null))
            {
                TopChartCover.PropertyChanged -= onTopChartCoverChanged;
                Notify("TopChartCover");
            }
        }


        /// <summary>
        /// Matches four digits, one space, dash or underscore, then two digits; only the first
        /// match in the name is used.
        /// </summary>
        private static Regex extractYearMonth = new Regex(@"\d{4}[- _]\d{2}");
        /// <summary>
        /// Returns the 15th of the found month, or null when the name is empty, has no match, or
        /// yields a year below 1 or a month outside 1 to 12. Example: a name holding 1234-05 parses
        /// to year 1234 and month 5, while 1234-13 fails the month check and gives null.
        /// </summary>
        public DateTime? ExtractYearMonthFromTitle()
        {
            DateTime? releaseDateFromTitle = null;
            string yearStr = null;
            string monthStr = null;
            if (!string.IsNullOrEmpty(CompilationName))
            {
                var yearMonth = extractYearMonth.Match(CompilationName).Value;
                if (!string.IsNullOrEmpty(yearMonth))
                {
                    yearStr = yearMonth.Substring(0, 4);
                    if (!string.IsNullOrEmpty(yearStr))
                    {
                        // Removing the four year digits leaves the separator and two digits, and
                        // stripping the separator leaves only the month digits.
                        yearMonth = yearMonth.Remove(0, 4);
                        monthStr = yearMonth.Replace(" ", "").Replace("-", "").Replace("_", "");
                    }
                }
                if (!string.IsNullOrEmpty(yearStr) && !string.IsNullOrEmpty(monthStr))
                {
                    int year = 0;
                    int month = 0;
                    if (int.TryParse(yearStr, out year) && int.TryParse(monthStr, out month)
                        && year >= 1 && month >= 1 && month <= 12)
                    {
                        releaseDateFromTitle = new DateTime(year, month, 15);
                    }
                }
            }
            return releaseDateFromTitle;
        }
        #endregion //Compilation
    }
}
