using System;
using System.Collections.Generic;
using System.Linq;

namespace RalleTra.Visualizers
{
    /// <summary>
    /// Frequency measurements on a time series (X = time in seconds, Y = value) for the wow and flutter visualizer.
    /// Times are found from the rising zero crossings (around the mean), interpolated between samples.
    /// </summary>
    internal static class WowFlutterMath
    {
        /// <summary>
        /// Frequency of the tone over the whole series, in Hz. 0 if there are fewer than two crossings.
        /// </summary>
        public static double EstimateFrequency(IList<Point2D> ts)
        {
            List<double> crossings = FindRisingCrossings(ts, 0, ts.Count, Mean(ts));

            if (crossings.Count < 2)
                return 0;

            // Whole periods between the first and last crossing over their span: 11 crossings from
            // 0.01 s to 0.11 s give 10 / 0.1 = 100 Hz.
            return (crossings.Count - 1) / (crossings[crossings.Count - 1] - crossings[0]);
        }

        /// <summary>
        /// Frequency of the tone in each segment of nfft samples, in Hz. A segment with fewer than two crossings
        /// gets the frequency of the period around its middle.
        /// </summary>
        public static double[] ComputeSegmentValues(IList<Point2D> ts, int nfft)
        {
            double mean = Mean(ts);
            List<double> all = FindRisingCrossings(ts, 0, ts.Count, mean);
            // Integer division drops the samples after the last whole segment; a series shorter
            // than nfft gives an empty array.
            double[] values = new double[ts.Count / nfft];

            if (all.Count < 2)
                return values;

            for (int seg = 0; seg < values.Length; seg++)
            {
                // End is exclusive, so a crossing between the last sample of one segment and the
                // first of the next is counted in neither.
                List<double> crossings = FindRisingCrossings(ts, seg * nfft, (seg + 1) * nfft, mean);

                if (crossings.Count >= 2)
                {
                    values[seg] = (crossings.Count - 1) / (crossings[crossings.Count - 1] - crossings[0]);
                }
                else
                {
                    // The period that holds the middle of the segment (the first or last period at the ends)
                    double middle = (ts[seg * nfft].X + ts[(seg + 1) * nfft - 1].X) / 2;
                    int k = all.FindLastIndex(t => t <= middle);
                    // Clamped so that k + 1 exists: a middle before the first crossing (k = -1)
                    // uses the first period, one after the last uses the last period.
                    k = Math.Max(0, Math.Min(k, all.Count - 2));
                    values[seg] = 1 / (all[k + 1] - all[k]);
                }
            }

            return values;
        }

        /// <summary>
        /// Time of the first rising zero crossing at or after startX, in seconds. NaN if there is none.
        /// </summary>
        public static double FindZeroCrossingX(IList<Point2D> ts, double startX)
        {
            int start = 0;
            while (start < ts.Count && ts[start].X < startX)
                start++;

            // One sample back, so the crossing between the last sample before startX and the first
            // at or after it is found.
            List<double> crossings = FindRisingCrossings(ts, Math.Max(0, start - 1), ts.Count, Mean(ts));
            foreach (double t in crossings)
            {
                if (t >= startX)
                    return t;
            }

            return double.NaN;
        }

        private static double Mean(IList<Point2D> ts)
        {
            return ts.Count == 0 ? 0 : ts.Average(p => p.Y);
        }

        /// <summary>
        /// Interpolated times where the series rises through the level, between samples start and end (exclusive)
        /// </summary>
        private static List<double> FindRisingCrossings(IList<Point2D> ts, int start, int end, double level)
        {
            List<double> crossings = new List<double>();

            for (int i = start + 1; i < end; i++)
            {
                double y0 = ts[i - 1].Y - level;
                double y1 = ts[i].Y - level;

                // Here y1 > y0, so the interpolation never divides by zero.
                if (y0 < 0 && y1 >= 0)
                {
                    crossings.Add(ts[i - 1].X + (ts[i].X - ts[i - 1].X) * (-y0 / (y1 - y0)));
                }
            }

            return crossings;
        }
    }
}
