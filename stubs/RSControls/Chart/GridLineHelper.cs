// Replaces BelsaTra.RSControls.Chart.GridLineHelper of the maker's RSControls library: places chart grid lines
// on round values.
using System;
using System.Collections.Generic;

namespace BelsaTra.RSControls.Chart
{
    public static class GridLineHelper
    {
        /// <summary>
        /// Grid line positions between min and max (both included when they fall on a line), about
        /// approxCount of them, on multiples of a round step (1, 2, 2.5 or 5 times a power of ten).
        /// </summary>
        public static List<double> GetGridLines(double min, double max, int approxCount)
        {
            var lines = new List<double>();
            if (double.IsNaN(min) || double.IsNaN(max) || double.IsInfinity(min) || double.IsInfinity(max))
                return lines;
            if (max < min)
            {
                double t = min; min = max; max = t;
            }
            double range = max - min;
            if (range <= 0 || approxCount <= 0)
                return lines;

            double step = NiceStep(range / approxCount);
            double first = Math.Ceiling(min / step) * step;
            // rounding errors: keep at most a few more lines than asked for
            for (int i = 0; i < approxCount * 4 + 2; i++)
            {
                double v = first + i * step;
                if (v > max + step * 1e-9)
                    break;
                // clean up values like 0.30000000000000004
                lines.Add(Math.Round(v / step) * step);
            }
            return lines;
        }

        private static double NiceStep(double rawStep)
        {
            double exponent = Math.Floor(Math.Log10(rawStep));
            double power = Math.Pow(10, exponent);
            double fraction = rawStep / power;
            double nice;
            if (fraction <= 1.0) nice = 1.0;
            else if (fraction <= 2.0) nice = 2.0;
            else if (fraction <= 2.5) nice = 2.5;
            else if (fraction <= 5.0) nice = 5.0;
            else nice = 10.0;
            return nice * power;
        }
    }
}
