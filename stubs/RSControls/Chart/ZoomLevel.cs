// Replaces BelsaTra.RSControls.Chart.ZoomLevel of the maker's RSControls library: the visible range of a chart
// (x from XMin to XMax, y from YMin to YMax).
using System;

namespace BelsaTra.RSControls.Chart
{
    public struct ZoomLevel : IEquatable<ZoomLevel>
    {
        public ZoomLevel(double xMin, double xMax, double yMin, double yMax)
        {
            XMin = Math.Min(xMin, xMax);
            XMax = Math.Max(xMin, xMax);
            YMin = Math.Min(yMin, yMax);
            YMax = Math.Max(yMin, yMax);
        }

        public double XMin { get; private set; }
        public double XMax { get; private set; }
        public double YMin { get; private set; }
        public double YMax { get; private set; }

        /// <summary>Extent of the x range.</summary>
        public double Width { get { return XMax - XMin; } }

        /// <summary>Extent of the y range.</summary>
        public double Height { get { return YMax - YMin; } }

        public bool Equals(ZoomLevel other)
        {
            return XMin == other.XMin && XMax == other.XMax && YMin == other.YMin && YMax == other.YMax;
        }

        public override bool Equals(object obj)
        {
            return obj is ZoomLevel && Equals((ZoomLevel)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((XMin.GetHashCode() * 397 ^ XMax.GetHashCode()) * 397 ^ YMin.GetHashCode()) * 397 ^ YMax.GetHashCode();
            }
        }

        public static bool operator ==(ZoomLevel a, ZoomLevel b) { return a.Equals(b); }
        public static bool operator !=(ZoomLevel a, ZoomLevel b) { return !a.Equals(b); }

        public override string ToString()
        {
            return string.Format("[{0}..{1}] x [{2}..{3}]", XMin, XMax, YMin, YMax);
        }
    }
}
