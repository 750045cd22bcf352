/*
 * Computes statistics across sets of ZedGraph curves: mean ± deviation bands, min/max envelopes,
 * Student t confidence margins, and in-place clamping and smoothing of point lists. Curves are
 * matched by point index rather than by X value, and band and envelope X values come from the
 * first curve, so results line up only for curves sampled at the same X positions.
 * ComputeConfidenceMargin chains ComputeMeanAndStdDev, StandardError and InverseStudentT.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics;
using ZedGraph;

internal static class SeriesStatistics
{
    /// <summary>
    /// Two-tailed inverse of the Student t distribution for the given confidence
    /// </summary>
    public static double InverseStudentT(double confidence, int degreesOfFreedom)
    {
        // The alpha passed is 1 - confidence, so 0.95 becomes 0.05. With 9 degrees of freedom that
        // gives about 2.262.
        return ExcelFunctions.TInv(1d - confidence, degreesOfFreedom);
    }

    public static double StandardError(double stdDev, int count)
    {
        return stdDev / Math.Sqrt(count);
    }

    /// <summary>
    /// Builds upper and lower bands at mean +/- factor * standard deviation over all curves
    /// </summary>
    public static void BuildConfidenceBands(CurveList curves, double factor, out PointPairList upper, out PointPairList lower)
    {
        upper = new PointPairList();
        lower = new PointPairList();
        List<double> values = new List<double>();

        // Runs only up to the shortest curve's point count, and an empty CurveList makes Min
        // throw. With a single curve both bands sit at 0, because the mean and deviation stay 0.
        for (int pointIndex = 0; pointIndex < curves.Min(c => c.Points.Count); pointIndex++)
        {
            double x = curves[0].Points[pointIndex].X;
            // One list is reused for every point, so it is cleared before collecting the Y values
            // at this index.
            values.Clear();

            for (int curveIndex = 0; curveIndex < curves.Count; curveIndex++)
                values.Add(curves[curveIndex].Points[pointIndex].Y);

            ComputeMeanAndStdDev(values, out double mean, out double stdDev);

            upper.Add(new PointPair(x, mean + factor * stdDev));
            lower.Add(new PointPair(x, mean - factor * stdDev));
        }
    }

    /// <summary>
    /// Computes the mean and the sample standard deviation. Both stay 0 for fewer than two values.
    /// </summary>
    public static void ComputeMeanAndStdDev(List<double> values, out double mean, out double stdDev)
    {
        mean = 0d;
        stdDev = 0d;

        int count = values.Count();
        // Returning early also keeps count - 1 from being zero in the divisor below.
        if (count <= 1)
            return;

        double average = values.Average();
        double sumOfSquares = values.Sum(v => (v - average) * (v - average));
        // Dividing by count - 1 gives the sample deviation. For example, values 1, 2, 3 have mean
        // 2, squared deviations summing to 2, and stdDev sqrt(2 / 2) = 1.
        stdDev = Math.Sqrt(sumOfSquares / (count - 1));
        mean = average;
    }

    /// <summary>
    /// Lifts each target Y in place to at least reference Y + offset, so reference 5 with offset 1
    /// turns target 4 into 6 and leaves 7 alone. Points pair by index, so the reference needs at
    /// least as many points as the target. The three helpers below differ only in direction and
    /// sign.
    /// </summary>
    public static void RaiseToUpperOffset(PointPairList target, PointPairList reference, double offset)
    {
        for (int i = 0; i < target.Count; i++)
        {
            if (target[i].Y < reference[i].Y + offset)
                target[i].Y = reference[i].Y + offset;
        }
    }

    public static void CapToLowerOffset(PointPairList target, PointPairList reference, double offset)
    {
        for (int i = 0; i < target.Count; i++)
        {
            if (target[i].Y > reference[i].Y - offset)
                target[i].Y = reference[i].Y - offset;
        }
    }

    public static void CapToUpperOffset(PointPairList target, PointPairList reference, double offset)
    {
        for (int i = 0; i < target.Count; i++)
        {
            if (target[i].Y > reference[i].Y + offset)
                target[i].Y = reference[i].Y + offset;
        }
    }

    public static void RaiseToLowerOffset(PointPairList target, PointPairList reference, double offset)
    {
        for (int i = 0; i < target.Count; i++)
        {
            if (target[i].Y < reference[i].Y - offset)
                target[i].Y = reference[i].Y - offset;
        }
    }

    public static bool HaveEqualPointCounts(CurveList curves)
    {
        // Compares each curve with its neighbour, so zero or one curve counts as equal.
        for (int i = 0; i < curves.Count - 1; i++)
        {
            if (curves[i].Points.Count != curves[i + 1].Points.Count)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Builds the maximum and minimum envelope over all curves
    /// </summary>
    public static void ComputeEnvelope(CurveList curves, out PointPairList upper, out PointPairList lower)
    {
        upper = new PointPairList();
        lower = new PointPairList();

        if (curves.Count == 0)
            throw new Exception("Curve list is empty");

        // A single curve is copied into both outputs as its own envelope.
        if (curves.Count == 1)
        {
            upper = new PointPairList(curves[0].Points);
            lower = new PointPairList(curves[0].Points);
            return;
        }

        for (int pointIndex = 0; pointIndex < curves.Min(c => c.Points.Count); pointIndex++)
        {
            double max = double.MinValue;
            double min = double.MaxValue;

            for (int curveIndex = 0; curveIndex < curves.Count; curveIndex++)
            {
                if (curves[curveIndex].Points[pointIndex].Y > max)
                    max = curves[curveIndex].Points[pointIndex].Y;
                if (curves[curveIndex].Points[pointIndex].Y < min)
                    min = curves[curveIndex].Points[pointIndex].Y;
            }

            upper.Add(new PointPair(curves[0].Points[pointIndex].X, max));
            lower.Add(new PointPair(curves[0].Points[pointIndex].X, min));
        }
    }

    /// <summary>
    /// Returns the half width of the confidence interval of the mean
    /// </summary>
    public static double ComputeConfidenceMargin(List<double> values, double confidence, out double mean, out double stdDev, out double stdError)
    {
        ComputeMeanAndStdDev(values, out mean, out stdDev);
        stdError = StandardError(stdDev, values.Count);
        // Example: values 1, 2, 3 at 0.95 give stdDev 1 and stdError about 0.577. The t value for
        // 2 degrees of freedom is about 4.303, so the margin is about 2.48.
        return InverseStudentT(confidence, values.Count - 1) * stdError;
    }

    /// <summary>
    /// Smooths the Y values in place with a moving average
    /// </summary>
    public static void ApplyMovingAverage(PointPairList points, int windowSize)
    {
        if (windowSize <= 1)
            return;

        // Even widths grow by one so the window centers on a point: 4 becomes 5, which reaches two
        // points on each side.
        if ((windowSize & 1) == 0)
            windowSize = windowSize + 1;

        // Sums read this copy, so smoothed values never feed into later windows. The first and
        // last windowSize / 2 points keep their Y, and a list shorter than the window is left
        // unchanged.
        double[] original = points.Select(p => p.Y).ToArray();
        for (int center = windowSize / 2; center < points.Count - windowSize / 2; center++)
        {
            double sum = 0d;
            for (int offset = -windowSize / 2; offset <= windowSize / 2; offset++)
                sum += original[center + offset];

            points[center].Y = sum / windowSize;
        }
    }
}
