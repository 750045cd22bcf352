using System;
using System.Drawing;
using ZedGraph;

internal static class ArrayHelpers
{
    /// <summary>
    /// Sets every element of the array to the given value
    /// </summary>
    public static void Fill<T>(T[] array, T value)
    {
        for (int i = 0; i < array.Length; i++)
        {
            array[i] = value;
        }
    }

    /// <summary>
    /// Converts a level in dB relative to the fundamental into percent
    /// </summary>
    public static double RatioToPercent(double db)
    {
        // -40 dB gives 1 %, -20 dB gives 10 % and 0 dB gives 100 %.
        return 100.0 * Math.Pow(10.0, db / 20.0);
    }

    /// <summary>
    /// Returns the 4 bytes of the value, most significant byte first
    /// </summary>
    public static byte[] ToBigEndianBytes(uint value)
    {
        // Casting to byte keeps the low 8 bits, so 0x01020304 gives {1, 2, 3, 4}.
        return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
    }

    /// <summary>
    /// Returns the point moved by dx to the right
    /// </summary>
    public static Point OffsetX(Point point, int dx)
    {
        return new Point(point.X + dx, point.Y);
    }

    /// <summary>
    /// Returns a copy of length elements, starting at start
    /// </summary>
    public static double[] Slice(double[] data, int start, int length)
    {
        double[] result = new double[length];
        // Throws if start + length runs past the end of data.
        Array.Copy(data, start, result, 0, length);
        return result;
    }

    /// <summary>
    /// Shortens a file path to at most maxLength characters, keeping its end
    /// </summary>
    public static string ShortenName(string name, int maxLength)
    {
        if (name.Length <= maxLength)
        {
            return name;
        }
        // Keeps the last maxLength - 3 characters after "...". A 20-character name with maxLength
        // 10 keeps its last 7 characters. When shortening is needed, maxLength must be at least 3
        // or Substring throws.
        return "..." + name.Substring(name.Length - (maxLength - 3));
    }

    /// <summary>
    /// Converts the points of a curve into a list ZedGraph can plot
    /// </summary>
    public static PointPairList ToPointList(InterpolatedCurve curve)
    {
        PointPairList list = new PointPairList();
        foreach (Point2D p in curve)
        {
            list.Add(p.X, p.Y);
        }
        return list;
    }

    /// <summary>
    /// Converts samples into a time series: X is the time in seconds, Y the sample
    /// </summary>
    public static InterpolatedCurve ToTimeSeries(double[] data, double dt)
    {
        InterpolatedCurve series = new InterpolatedCurve();
        for (int i = 0; i < data.Length; i++)
        {
            // With dt 0.001, sample 5 lands at X = 0.005 s.
            series.Add(new Point2D(i * dt, data[i]));
        }
        return series;
    }

    /// <summary>
    /// Returns a copy of the array with the constant added to every element
    /// </summary>
    public static double[] AddConstant(double[] data, double value)
    {
        double[] result = new double[data.Length];
        for (int i = 0; i < data.Length; i++)
        {
            result[i] = data[i] + value;
        }
        return result;
    }
}
