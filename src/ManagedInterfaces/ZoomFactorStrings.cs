using System.Globalization;

namespace ManagedInterfaces
{
    /// <summary>
    /// One entry of the main window's zoom list: the zoom factor (1.0 = 100 %) and the text shown
    /// for it.
    /// </summary>
    public class ZoomFactorStrings
    {
        public ZoomFactorStrings(double zoomFactor, string displayedValue)
        {
            ZoomFactor = zoomFactor;
            DisplayedValue = displayedValue;
        }

        /// <summary>
        /// The shown text defaults to the factor in percent, e.g. "125 %".
        /// </summary>
        public ZoomFactorStrings(double zoomFactor)
            : this(zoomFactor, string.Format(CultureInfo.InvariantCulture, "{0:0} %", zoomFactor * 100))
        {
        }

        public double ZoomFactor { get; private set; }

        public string DisplayedValue { get; private set; }

        public override string ToString()
        {
            return DisplayedValue;
        }
    }
}
