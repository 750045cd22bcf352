using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;

internal static class NumberFormatting
{
    private static readonly string[] siPrefixes = { "p", "n", "µ", "m", "", "k", "M", "G", "T" };

    /// <summary>
    /// Formats a number culture independent, so that files written with it can be read back anywhere
    /// </summary>
    public static string FormatNumber(double value, string format)
    {
        return value.ToString(format, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Formats a number scaled to an SI prefix (e.g. 1500 -> "1.5k") followed by the unit.
    /// An empty format gives up to three decimals.
    /// </summary>
    public static string FormatWithSiPrefix(double value, string unit, string format)
    {
        int exponent = 0;
        if (value != 0 && !double.IsNaN(value) && !double.IsInfinity(value))
        {
            exponent = (int)Math.Floor(Math.Log10(Math.Abs(value)) / 3);
            exponent = Math.Max(-4, Math.Min(4, exponent));
        }
        double scaled = value / Math.Pow(10, 3 * exponent);
        return scaled.ToString(format == "" ? "0.###" : format, CultureInfo.InvariantCulture) + siPrefixes[exponent + 4] + unit;
    }

    /// <summary>
    /// Returns a copy of the image drawn at the given size; with preserveAspectRatio the image
    /// is fitted inside that size without distortion
    /// </summary>
    public static Image ResizeImage(Image image, Size size, bool preserveAspectRatio)
    {
        int width = size.Width;
        int height = size.Height;
        if (preserveAspectRatio)
        {
            double ratio = Math.Min((double)size.Width / image.Width, (double)size.Height / image.Height);
            width = (int)(image.Width * ratio);
            height = (int)(image.Height * ratio);
        }
        Bitmap bitmap = new Bitmap(width, height);
        using (Graphics g = Graphics.FromImage(bitmap))
        {
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.DrawImage(image, 0, 0, width, height);
        }
        return bitmap;
    }
}
