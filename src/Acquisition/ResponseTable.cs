/*
 * Loads a frequency-response table from a text file into a shared interpolated curve, then scales
 * spectrum bins by it. Until a file loads without error, the curve is empty and ApplyResponse
 * hands back its input array unchanged.
 */
using System;
using System.Linq;
using System.Numerics;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

internal static class ResponseTable
{
    /// <summary>
    /// Set before reading, so it still names the file after a failed load.
    /// </summary>
    public static string SourcePath = "";
    private static InterpolatedCurve curve = new InterpolatedCurve();

    public static void LoadPoints(string path)
    {
        try
        {
            curve = new InterpolatedCurve();
            SourcePath = path;
            string[] lines = File.ReadAllLines(path);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim(new char[]
                {
                    ' ',
                    '\t'
                });
                if (!(line == "") && line[0] != '#' && line[0] != '*')
                {
                    string[] fields = line.Split(new char[]
                    {
                        ',',
                        '\t'
                    });
                    if (fields.Count() == 2)
                    {
                        // The second field is in decibels and becomes linear amplitude,
                        // 10^(dB/20), which the next line inverts: 6 dB gives about 1.995 and is
                        // stored as about 0.501.
                        Point2D point = new Point2D(Convert.ToDouble(fields[0], CultureInfo.InvariantCulture), Math.Pow(10, Convert.ToDouble(fields[1], CultureInfo.InvariantCulture) / 20));
                        point.Y = 1 / point.Y;
                        curve.Add(point);
                    }
                    else
                    {
                        throw new InvalidDataException("Filter file has incorrect record :" + line);
                    }
                }
            }
            // Frequencies must rise strictly; a tie or a drop shows a dialog and throws into the
            // catch below.
            for (int j = 0; j < curve.Count - 1; j++)
            {
                if (curve[j].X >= curve[j + 1].X)
                {
                    MessageBox.Show(string.Format("Frequency response error (at least one)\n{0}\n<--- should be smaller than --->\n{1}", curve[j], curve[j + 1]));
                    throw new Exception();
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure, including a bad number or a wrong field count, leaves an empty curve
            // rather than part of a table.
            curve = new InterpolatedCurve();
            Log2.WriteLineAt(LogLevel.Error, "Unable to load EQ file: " + path + " Reason: " + ex.Message, ConsoleColor.White);
        }
    }

    public static double[] ApplyResponse(double[] data, double binWidth)
    {
        if (curve.Count == 0)
        {
            return data;
        }
        double[] result = SignalExtensions.Copy(data);
        for (int i = 0; i < data.Length; i++)
        {
            // Bin 10 with a width of 2.5 reads the curve at 25.
            double frequency = i * binWidth;
            result[i] = data[i] * curve.Interpolate(frequency);
        }
        return result;
    }
}
