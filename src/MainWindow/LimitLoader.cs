/*
 * Loads a comma-separated limit file into two shared curves, an upper and a lower bound per
 * frequency, and tests measured curves against them. loadedPath is both the cache key and the flag
 * that limits exist. A failed load leaves the curves null and the path empty, which
 * CheckAgainstLimits reads as having no limits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

internal static class LimitLoader
{
  public static bool LoadLimits(string path)
  {
    // Reloading the same path is skipped and the curves in memory are kept; an empty path clears
    // them and also counts as success.
    if (path == loadedPath)
    {
      return true;
    }
    UpperLimit = new InterpolatedCurve();
    LowerLimit = new InterpolatedCurve();
    if (path == "")
    {
      loadedPath = "";
      return true;
    }
    int lineIndex = 0;
    double lastFrequency = 0.0;
    try
    {
      string[] lines = System.IO.File.ReadAllLines(path);
      // The first line, trimmed, must equal a fixed header string or nothing is parsed.
      if (lines[0].Trim() != Strings.Get(14384))
      {
        System.Windows.Forms.MessageBox.Show(Strings.Get(14376));
        loadedPath = "";
        return false;
      }
      for (lineIndex = 0; lineIndex < lines.Count<string>(); ++lineIndex)
      {
        if (!(lines[lineIndex] == "") && lines[lineIndex][0] != '#')
        {
          string[] parts = lines[lineIndex].Split(new char[1]
          {
            ','
          });
          double frequency = Convert.ToDouble(parts[0], CultureInfo.InvariantCulture);
          double lower = Convert.ToDouble(parts[1], CultureInfo.InvariantCulture);
          double upper = Convert.ToDouble(parts[2], CultureInfo.InvariantCulture);
          // Frequencies must rise strictly, and since lastFrequency starts at 0 the first must be
          // positive; rows 20 then 20 are rejected.
          if (frequency <= lastFrequency)
          {
            throw new System.IO.InvalidDataException(Strings.Get(14541));
          }
          lastFrequency = frequency;
          UpperLimit.AddPoint(frequency, upper);
          LowerLimit.AddPoint(frequency, lower);
        }
      }
      loadedPath = path;
      return true;
    }
    catch (Exception ex)
    {
      // lineIndex is zero-based here.
      System.Windows.Forms.MessageBox.Show(string.Format(Strings.Get(14562), lineIndex, path) + ex.Message);
    }
    UpperLimit = null;
    LowerLimit = null;
    loadedPath = "";
    return false;
  }

  public static bool CheckAgainstLimits(InterpolatedCurve curve)
  {
    // loadedPath is tested first because after a failed load the curves are null and Count would
    // throw.
    if (loadedPath == "" || LowerLimit.Count == 0)
      return false;
    for (int index = 0; index < curve.Count; ++index)
    {
      double x = curve[index].X;
      // Points outside the lower limit's frequency span are not checked.
      if (x >= LowerLimit[0].X && x <= LowerLimit.Last().X)
      {
        double a = LowerLimit.Interpolate(curve[index].X);
        double b = UpperLimit.Interpolate(curve[index].X);
        // A NaN bound is skipped and only the other is tested; with both NaN the point passes.
        // With lower -3 and upper 3, Y = 4 fails.
        if (double.IsNaN(a) && !double.IsNaN(b) && curve[index].Y > b || double.IsNaN(b) && !double.IsNaN(a) && curve[index].Y < a || !double.IsNaN(a) && !double.IsNaN(b) && (curve[index].Y < a || curve[index].Y > b))
          return false;
      }
    }
    return true;
  }

  private static string loadedPath = "";
  public static InterpolatedCurve UpperLimit = new InterpolatedCurve();
  public static InterpolatedCurve LowerLimit = new InterpolatedCurve();
}
