/*
 * Holds points expected in ascending X order and returns linearly interpolated Y values, finding
 * the bracketing segment by binary search or using an end segment for x outside the range.
 */
using System;
using System.Collections.Generic;

internal class InterpolatedCurve : List<Point2D>
{
    public void AddPoint(double x, double y)
    {
        Add(new Point2D(x, y));
    }

    /// <summary>
    /// Linear interpolation between the two points around x; values outside the curve use the end segments
    /// </summary>
    public double Interpolate(double x)
    {
        // Interpolation needs at least one segment, so fewer than two points throw.
        if (Count < 2)
        {
            throw new Exception(Strings.Get(14669));
        }

        int lower;
        int upper;

        if (x <= this[0].X)
        {
            lower = 0;
            upper = 1;
        }
        else if (x >= this[Count - 1].X)
        {
            lower = Count - 2;
            upper = Count - 1;
        }
        else
        {
            lower = 0;
            upper = Count - 1;

            // Binary search for the segment holding x
            int iterations = 0;
            // Keeps this[lower].X < x <= this[upper].X and halves the gap until the indices are
            // adjacent.
            while (iterations < 1000 && upper > lower + 1)
            {
                int middle = (upper + lower) / 2;
                if (x > this[middle].X)
                {
                    lower = middle;
                }
                else
                {
                    upper = middle;
                }
                iterations++;
            }

            if (iterations >= 1000)
            {
                throw new Exception(Strings.Get(14622));
            }
        }

        // Example: points (0,0) and (10,20) with x=15 use the last segment, giving 15/10*20+0 =
        // 30.
        return (x - this[lower].X) / (this[upper].X - this[lower].X) * (this[upper].Y - this[lower].Y) + this[lower].Y;
    }
}
