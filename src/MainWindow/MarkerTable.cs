/*
 * Keeps a shared list of markers found near guessed peaks in a spectrum and turns them into a text
 * table. AddMarker searches a quarter octave each side of the guess and keeps the marker only if
 * its level is near the expected one. BuildReport re-measures each marker in a narrower window,
 * sorts loudest first and lists levels relative to the loudest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

internal static class MarkerTable
{
  public static void AddMarker(double[] signalFFT, double binWidth, double guessPeak, double guessValue, string addText)
  {
    // A 1000 Hz guess searches 840.9 to 1189.2 Hz.
    double start = guessPeak / Math.Pow(2, 1.0 / 4);
    double end = guessPeak * Math.Pow(2, 1.0 / 4);
    double peak1_hz = SpectrumMath.FindPeakFrequency(signalFFT, binWidth, start, end);
    double peak1_dB = SignalExtensions.ToDecibels(SpectrumMath.ComputeWindowedPower(signalFFT, binWidth, start, end));
    // The marker is dropped unless the measured level is within 10 dB of guessValue.
    if (Math.Abs(guessValue - peak1_dB) < 10.0)
    {
      markers.Add(new Marker() { Frequency = peak1_hz, PeakFrequency = peak1_hz, Level = peak1_dB, Text = addText });
    }
  }

  public static int MarkerCount
  {
    get
    {
      return markers.Count;
    }
  }

  private static void SortByLevel()
  {
    // Replaces the list with a new sorted one, loudest first.
    markers = markers.OrderByDescending((Marker c) => c.Level).ToList();
  }

  public static void Clear()
  {
    markers = new List<Marker>();
  }

  private static void RefinePeaks(double[] signalFFT, double binWidth)
  {
    for (int i = 0; i < markers.Count; i++)
    {
      // Searches ±0.1 octave around the stored Frequency, not the last PeakFrequency, so repeated
      // reports stay centered; 1000 Hz gives 933.0 to 1071.8 Hz.
      double guess = markers[i].Frequency;
      double start = guess / Math.Pow(2, 0.1);
      double end = guess * Math.Pow(2, 0.1);
      double k = SpectrumMath.FindPeakFrequency(signalFFT, binWidth, start, end);
      markers[i].PeakFrequency = k;
      k = SignalExtensions.ToDecibels(SpectrumMath.ComputeWindowedPower(signalFFT, binWidth, start, end));
      markers[i].Level = k;
    }
  }

  public static String BuildReport(double[] signalFFT, double binWidth)
  {
    // Widths of the three padded columns; the dashed rule is their sum, 35 characters.
    int t1 = 11;
    int t2 = 11;
    int t3 = 13;

    // Refinement must come before sorting because it rewrites Level, the sort key.
    RefinePeaks(signalFFT, binWidth);
    SortByLevel();
    var ret = new StringBuilder();
    var unit = UnitConversion.GetUnitLabel(AppState.AppSettings.UiSettings.GetActivePreset().YAxisUnits);
    ret.AppendLine(Strings.Get(14462) +
                   Strings.Get(14459).PadRight(t1) +
                   (Strings.Get(14432) + unit + Strings.Get(14446)).PadRight(t2) +
                   Strings.Get(14440).PadRight(t3)
                    );
    ret.AppendLine(new String('-', t1 + t2 + t3));
    for (int i = 0; i < markers.Count; i++)
    {
      double res0_dB = 0;
      // After sorting, later rows show their level relative to the loudest, so res0_dB is zero or
      // negative; the first row shows a fixed string instead.
      if (i != 0)
      {
        res0_dB = markers[i].Level - markers[0].Level;
        var val1 = UnitConversion.DbToLinear(markers[i].Level, AppState.AppSettings.UiSettings.GetActivePreset().YAxisUnits);
        ret.AppendLine(string.Format(Strings.Get(14354), i, Utils.EngineeringFormat.FormatCompact(markers[i].PeakFrequency, 4).PadRight(t1), val1.ToString(Strings.Get(17279)).PadRight(t2), res0_dB.ToString(Strings.Get(17279)).PadRight(t3)));
      }
      else
      {
        var val1 = UnitConversion.DbToLinear(markers[i].Level, AppState.AppSettings.UiSettings.GetActivePreset().YAxisUnits);
        ret.AppendLine(string.Format(Strings.Get(14338), i, Utils.EngineeringFormat.FormatCompact(markers[i].PeakFrequency, 4).PadRight(t1)) + val1.ToString(Strings.Get(17279)).PadRight(t2) + Strings.Get(14388).PadRight(t3));
      }
    }
    return ret.ToString();
  }

  internal static List<Marker> markers = new List<Marker>();
}
