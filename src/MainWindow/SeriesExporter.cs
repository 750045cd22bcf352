/*
 * Moves measurement data between memory and disk: writes a spectrum or a time record as delimited
 * text through a save dialog, reads a time record back into an AcquisitionResult, writes a
 * harmonic report, and reads and writes stereo float WAV files. The time-series writer and reader
 * share header prefixes from Strings.Get, so a saved file's sample rate, pre-buffer and buffer
 * size are restored on import. The two save methods remember their last folder in separate fields.
 * Errors are shown in message boxes and, for the readers, returned as false.
 */
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

internal static class SeriesExporter
{
  private const string FrequencySeriesHeader = "# FREQUENCY SERIES";
  private const string TimeSeriesHeader = "# TIME SERIES";
  private const string FftBinsPrefix = "# FFT Bins: ";
  private const string SampleRatePrefix = "# Sample Rate: ";
  private const string PreBufferSizePrefix = "# Pre Buffer Size: ";
  private const string DataPointsPrefix = "# Data Points: ";
  private const string AttenEnabledPrefix = "# Atten Enabled: ";

  // default file directory to start off in
  private static string _directoryForExportData = "";

  // default file directory to start off in
  private static string _directoryForExportGain = "";

  public static void SaveFrequencySeries(AcquisitionResult currentMeasure)
  {
    // Both channels must exist with equal, nonzero length before any text is built.
    if (currentMeasure.SpectrumLeft == null || currentMeasure.SpectrumLeft.Length == 0)
    {
      MessageBox.Show(Strings.Get(15512), Strings.Get(15548));
      return;
    }
    if (currentMeasure.SpectrumRight == null || currentMeasure.SpectrumRight.Length != currentMeasure.SpectrumLeft.Length)
    {
      MessageBox.Show(Strings.Get(15512), Strings.Get(15548));
      return;
    }
    var sb = new System.Text.StringBuilder();
    sb.AppendLine(Strings.Get(15521));
    sb.AppendLine(Strings.Get(15708) + DateTime.Now.ToShortDateString() + Strings.Get(15711) + DateTime.Now.ToShortTimeString());
    sb.AppendLine(Strings.Get(15706));
    // The header records the bin count, BufferSize / 2, and the sample rate.
    sb.AppendLine(Strings.Get(15695) + (currentMeasure.Settings.BufferSize / 2).ToString());
    sb.AppendLine(Strings.Get(15740) + currentMeasure.Settings.SampleRate.ToString());
    sb.AppendLine(Strings.Get(15724));
    // Spacing between bins in Hz: 48000 / 65536 gives about 0.732 Hz, so bin 100 lies near 73.2
    // Hz.
    double samplesPerFrea = (double)currentMeasure.Settings.SampleRate / (double)currentMeasure.Settings.BufferSize;
    // The bare bin count follows the column header line.
    sb.AppendLine((currentMeasure.Settings.BufferSize / 2).ToString());
    for (int i = 0; i < currentMeasure.SpectrumLeft.Length; i++)
    {
      double frea = i * samplesPerFrea;
      // Magnitude to dB; a zero bin gives negative infinity.
      double dbC1 = 20.0 * Math.Log10(currentMeasure.SpectrumLeft[i]);
      double dbC2 = 20.0 * Math.Log10(currentMeasure.SpectrumRight[i]);
      sb.AppendLine(string.Format(Strings.Get(15668), NumberFormatting.FormatNumber(frea, Strings.Get(17418)), NumberFormatting.FormatNumber(dbC1, Strings.Get(17279)), NumberFormatting.FormatNumber(dbC2, Strings.Get(17279))));
    }
    // The text is built before the dialog opens, so cancelling discards it; the folder is
    // remembered only after OK.
    try
    {
      var sfd = new SaveFileDialog();
      sfd.InitialDirectory = Utils.ResolveDirectory(AppDefaults.AppDataFolder, _directoryForExportData);
      sfd.Filter = Strings.Get(15674);
      sfd.OverwritePrompt = true;
      DialogResult dialogResult = sfd.ShowDialog();
      if (dialogResult == DialogResult.OK)
      {
        _directoryForExportData = Path.GetDirectoryName(sfd.FileName);
        System.IO.File.WriteAllText(sfd.FileName, sb.ToString());
      }
    }
    catch (Exception ex)
    {
      MessageBox.Show(Strings.Get(15832) + ex.Message, Strings.Get(15548));
    }
  }

  public static void SaveTimeSeries(AcquisitionResult currentMeasure)
  {
    // Same channel checks as the frequency export, applied to the result arrays.
    if (currentMeasure.ResultLeft == null || currentMeasure.ResultLeft.Length == 0)
    {
      MessageBox.Show(Strings.Get(15846), Strings.Get(15548));
      return;
    }
    if (currentMeasure.ResultRight == null || currentMeasure.ResultRight.Length != currentMeasure.ResultLeft.Length)
    {
      MessageBox.Show(Strings.Get(15846), Strings.Get(15548));
      return;
    }
    var sb = new System.Text.StringBuilder();
    sb.AppendLine(Strings.Get(15770));
    sb.AppendLine(Strings.Get(15708) + DateTime.Now.ToShortDateString() + Strings.Get(15711) + DateTime.Now.ToShortTimeString());
    sb.AppendLine(Strings.Get(15752));
    sb.AppendLine(Strings.Get(15740) + currentMeasure.Settings.SampleRate.ToString());
    sb.AppendLine(Strings.Get(15807) + currentMeasure.Settings.PreBuf.ToString());
    sb.AppendLine(Strings.Get(15787) + currentMeasure.Settings.BufferSize.ToString());
    sb.AppendLine(Strings.Get(14939));
    double time = 0;
    for (int i = 0; i < currentMeasure.ResultLeft.Length; i++)
    {
      // Pre-buffer samples are skipped, so the first row's time is PreBuf / SampleRate, e.g. 4800
      // / 48000 = 0.1 s; time keeps the absolute sample position.
      if (i < currentMeasure.Settings.PreBuf)
      {
        continue;
      }
      time = (double)i / currentMeasure.Settings.SampleRate;
      // Each row holds time, both input channels, then both result channels, joined by separators
      // from Strings.Get.
      sb.AppendLine(NumberFormatting.FormatNumber(time, Strings.Get(14858)) + Strings.Get(14901) + NumberFormatting.FormatNumber(currentMeasure.InputLeft[i], Strings.Get(14858)) + Strings.Get(14901) + NumberFormatting.FormatNumber(currentMeasure.InputRight[i], Strings.Get(14858)) + Strings.Get(14896) + NumberFormatting.FormatNumber(currentMeasure.ResultLeft[i], Strings.Get(14858)) + Strings.Get(14901) + NumberFormatting.FormatNumber(currentMeasure.ResultRight[i], Strings.Get(14858)));
    }
    try
    {
      var sfd = new SaveFileDialog();
      // Uses its own remembered folder, separate from the frequency export.
      sfd.InitialDirectory = Utils.ResolveDirectory(AppDefaults.AppDataFolder, _directoryForExportGain); ;
      sfd.Filter = Strings.Get(15674);
      sfd.OverwritePrompt = true;
      DialogResult dialogResult = sfd.ShowDialog();
      if (dialogResult == DialogResult.OK)
      {
        _directoryForExportGain = Path.GetDirectoryName(sfd.FileName);
        System.IO.File.WriteAllText(sfd.FileName, sb.ToString());
      }
    }
    catch (Exception ex)
    {
      MessageBox.Show(Strings.Get(15832) + ex.Message, Strings.Get(15548));
    }
  }

  /// <summary>
  /// Parses a file written by SaveTimeSeries; returns true only when every line parsed.
  /// </summary>
  public static bool ReadSeriesFile(string path, ref AcquisitionResult currentImport)
  {
    try
    {
      String[] lines = System.IO.File.ReadAllLines(path);
      // Only files whose first line equals the header SaveTimeSeries writes first are accepted.
      if (lines[0] != Strings.Get(15770))
      {
        MessageBox.Show(Strings.Get(14898));
        return false;
      }
      var resultLeftData = new List<double>();
      var inputLeftData = new List<double>();
      var inputRightData = new List<double>();
      var resultRightData = new List<double>();
      // currentImport is replaced here, so a later exception leaves the caller holding a partly
      // filled result.
      currentImport = new AcquisitionResult();
      currentImport.Settings = AppState.AppSettings.AcqSettings.CloneIt();
      var header = new CounterSet();
      // Leading zeros restore the pre-buffer rows SaveTimeSeries omits; their count comes from the
      // cloned current settings, since the file's header has not been read yet.
      for (int k = 0; k < currentImport.Settings.PreBuf; k++)
      {
        resultLeftData.Add(0.0);
        inputLeftData.Add(0.0);
        inputRightData.Add(0.0);
        resultRightData.Add(0.0);
      }
      for (int i = 0; i < lines.Length; i++)
      {
        // Lines starting with '#' are header lines; every other line, blank ones included, needs
        // at least five comma-separated fields or indexing throws and the import fails.
        if (lines[i] != "" && lines[i][0] == '#')
        {
          processHeaderLine(header, lines[i]);
        }
        else
        {
          string[] parts = lines[i].Split(',');
          // Column 0, the time, is not read; sample position comes from list order.
          inputLeftData.Add(Convert.ToDouble(parts[1], CultureInfo.InvariantCulture));
          inputRightData.Add(Convert.ToDouble(parts[2], CultureInfo.InvariantCulture));
          resultLeftData.Add(Convert.ToDouble(parts[3], CultureInfo.InvariantCulture));
          resultRightData.Add(Convert.ToDouble(parts[4], CultureInfo.InvariantCulture));
        }
      }
      // processHeaderLine stores the buffer size in DroppedFrames, the sample rate in TotalFrames
      // and the pre-buffer in RetryCount, matching the prefixes SaveTimeSeries writes.
      currentImport.Settings.BufferSize = header.DroppedFrames;
      currentImport.Settings.SampleRate = header.TotalFrames;
      currentImport.Settings.PreBuf = header.RetryCount;
      currentImport.Settings.Averaging = 0;
      currentImport.ResultLeft = resultLeftData.ToArray();
      currentImport.ResultRight = resultRightData.ToArray();
      currentImport.InputLeft = inputLeftData.ToArray();
      currentImport.InputRight = inputRightData.ToArray();
      return true;
    }
    catch (Exception ex)
    {
      MessageBox.Show(System.Reflection.MethodBase.GetCurrentMethod().ToString() + Strings.Get(15077) + ex.Message);
    }
    return false;
  }

  public static bool OpenSeriesFile(ref AcquisitionResult currentImport)
  {
    var ofd = new OpenFileDialog();
    // Starts in the application data folder each time; cancelling returns false and leaves
    // currentImport unchanged.
    ofd.InitialDirectory = AppDefaults.AppDataFolder;
    ofd.Filter = Strings.Get(15674);

    if (ofd.ShowDialog() == DialogResult.OK)
    {
      return ReadSeriesFile(ofd.FileName, ref currentImport);
    }
    return false;
  }

  private static void processHeaderLine(CounterSet header, string line)
  {
    // Lines without a colon carry no value and are skipped.
    if (!line.Contains(':'))
    {
      return;
    }
    // The value is the text after the first colon; Convert.ToInt32 accepts surrounding spaces. The
    // first matching prefix wins and unrecognised lines change nothing.
    string[] parts = line.Split(':');
    if (line.Contains(Strings.Get(15740)))
    {
      header.TotalFrames = Convert.ToInt32(parts[1]);
      return;
    }
    if (line.Contains(Strings.Get(15807)))
    {
      header.RetryCount = Convert.ToInt32(parts[1]);
      return;
    }
    if (line.Contains(Strings.Get(15787)))
    {
      header.DroppedFrames = Convert.ToInt32(parts[1]);
      return;
    }
  }

  /// <summary>
  /// Writes a harmonic summary and windowed spectrum data to pathToSave and returns the summary;
  /// only SpectrumLeft is read.
  /// </summary>
  public static string ExportPeakReport(AcquisitionResult currentMeasure, double heightHz, string pathToSave)
  {
    var sbT = new System.Text.StringBuilder();
    var sbS = new System.Text.StringBuilder();
    var data = new InterpolatedCurve();

    // Bin spacing in Hz; with SampleRate and BufferSize both 48000 it is 1 Hz, so heightHz 1000
    // maps to index 1000.
    double samplesPerFrea = (double)currentMeasure.Settings.SampleRate / (double)currentMeasure.Settings.BufferSize;
    int height2Idx = (int)Math.Round(heightHz / samplesPerFrea);
    // The reference level comes from bin height2Idx / 50 in integer division, bin 20 in that
    // example, and every curve point is stored relative to it.
    double max_dbFS = 20.0 * Math.Log10(currentMeasure.SpectrumLeft[height2Idx / 50]);
    // Points are added from bin 0 without gaps, so data[j] is bin j; stopping at 15000 Hz gives
    // 15000 points at 1 Hz spacing.
    for (int i = 0; i < currentMeasure.SpectrumLeft.Length; i++)
    {
      double f = samplesPerFrea * i;
      double dbFS = 20.0 * Math.Log10(currentMeasure.SpectrumLeft[i]);
      if (f >= 15000)
      {
        break;
      }
      data.AddPoint(f, dbFS - max_dbFS);
    }
    sbT.AppendLine(Strings.Get(15082) + NumberFormatting.FormatNumber(heightHz, Strings.Get(17279)));
    // peak1 is the first point at the lowest relative level; First finds it because minLevel came
    // from the same data.
    double minLevel = data.Min(c => c.Y);
    var peak1 = data.First(c => c.Y == minLevel);
    sbT.AppendLine(Strings.Get(14978) + NumberFormatting.FormatNumber(heightHz / 50.0, Strings.Get(17418)) + Strings.Get(15034) + NumberFormatting.FormatNumber(data[height2Idx / 50].Y, Strings.Get(17418)) + Strings.Get(15008));
    sbT.AppendLine(Strings.Get(15020) + NumberFormatting.FormatNumber(peak1.X, Strings.Get(17279)) + Strings.Get(15193));
    sbT.AppendLine(Strings.Get(15173) + NumberFormatting.FormatNumber(peak1.Y, Strings.Get(17279)) + Strings.Get(15008));
    sbT.AppendLine(Strings.Get(15221));
    sbS.AppendLine(Strings.Get(15125));
    // Window half-width is about 25 Hz in bins, shrinking as 1/h with a floor of 2: 25 bins gives
    // 12 at h = 2 and 2 at h = 9.
    int sd = (int)Math.Round(25.0 / samplesPerFrea);
    for (int h = 1; h < 10; h++)
    {
      double hFr = h * heightHz;
      int h2Idx = (int)Math.Round(hFr / samplesPerFrea);
      int sd_h = sd / h;
      if (sd_h < 2)
      {
        sd_h = 2;
      }
      // The loop ends at the first harmonic whose window would run past the last point, so no
      // later harmonic is written.
      if (h2Idx + sd_h >= data.Count)
      {
        break;
      }

      sbT.AppendLine(string.Format(Strings.Get(15122), h, NumberFormatting.FormatNumber(hFr, Strings.Get(17279)), NumberFormatting.FormatNumber(data[(int)Math.Round(hFr / samplesPerFrea)].Y, Strings.Get(17279))));
      sbS.AppendLine(NumberFormatting.FormatNumber(data[h2Idx - sd_h].X - 0.1, Strings.Get(17418)) + Strings.Get(15140));

      for (int k = -sd_h; k < sd_h; k++)
      {
        // Triangular weight peaking at 1 on the harmonic bin: for sd_h = 4 the factors are 0,
        // 0.25, 0.5, 0.75, 1, 0.75, 0.5, 0.25, since k stops one short of sd_h.
        double factor = 1 - Math.Abs((double)k / sd_h);
        sbS.AppendLine(NumberFormatting.FormatNumber(data[h2Idx + k].X, Strings.Get(17279)) + Strings.Get(14901) + NumberFormatting.FormatNumber(data[h2Idx + k].Y * factor, Strings.Get(17279)));
      }
      sbS.AppendLine(NumberFormatting.FormatNumber(data[h2Idx + sd_h].X + 0.1, Strings.Get(17279)) + Strings.Get(15140));
    }
    sbS.AppendLine(Strings.Get(15136));
    string content = sbT.ToString() + sbS.ToString();
    // The file gets the summary then the window data; the line appended afterwards appears only in
    // the returned text.
    File.WriteAllText(pathToSave, content);
    sbT.AppendLine(Strings.Get(15146));
    return sbT.ToString();
  }

  /// <summary>
  /// Loads a WAV file into a new AcquisitionResult laid out like a capture buffer.
  /// </summary>
  public static bool LoadWaveFile(string path, ref AcquisitionResult currentAudio)
  {
    try
    {
      // currentAudio is replaced before loading, so a failure leaves the caller with a partly
      // filled result.
      currentAudio = new AcquisitionResult();
      AcquisitionResult current = currentAudio;
      RalleTra.AcqSettings qASet = AppState.AppSettings.AcqSettings.CloneIt();
      current.Settings = qASet;
      double[] left;
      double[] right;
      WavFileReader.LoadWavFile(path, out left, out right, null);
      // Each array spans pre-buffer, buffer and post-buffer sized from the live settings; only the
      // buffer part is filled, so both margins stay zero.
      double[] a2V = new double[AppState.AppSettings.AcqSettings.PreBuf + AppState.AppSettings.AcqSettings.BufferSize + AppState.AppSettings.AcqSettings.PostBuf];
      double[] bV = new double[AppState.AppSettings.AcqSettings.PreBuf + AppState.AppSettings.AcqSettings.BufferSize + AppState.AppSettings.AcqSettings.PostBuf];
      double[] aiV = new double[AppState.AppSettings.AcqSettings.PreBuf + AppState.AppSettings.AcqSettings.BufferSize + AppState.AppSettings.AcqSettings.PostBuf];
      double[] b1V = new double[AppState.AppSettings.AcqSettings.PreBuf + AppState.AppSettings.AcqSettings.BufferSize + AppState.AppSettings.AcqSettings.PostBuf];
      // A shorter right channel makes Array.Copy throw, which the catch also reports.
      if (left.Length < AppState.AppSettings.AcqSettings.BufferSize)
      {
        throw new Exception(Strings.Get(15320));
      }
      // The first BufferSize samples go in at offset PreBuf, into the result and input arrays
      // alike.
      Array.Copy(left, 0, a2V, AppState.AppSettings.AcqSettings.PreBuf, AppState.AppSettings.AcqSettings.BufferSize);
      Array.Copy(right, 0, bV, AppState.AppSettings.AcqSettings.PreBuf, AppState.AppSettings.AcqSettings.BufferSize);
      Array.Copy(left, 0, aiV, AppState.AppSettings.AcqSettings.PreBuf, AppState.AppSettings.AcqSettings.BufferSize);
      Array.Copy(right, 0, b1V, AppState.AppSettings.AcqSettings.PreBuf, AppState.AppSettings.AcqSettings.BufferSize);
      // All four arrays get the same constant factor, so input and result stay identical.
      double factor = Math.Pow(10.0, 0.15099999999999997);
      current.ResultLeft = a2V.Select(f => (f * factor)).ToArray();
      current.ResultRight = bV.Select(f => (f * factor)).ToArray();
      current.InputLeft = aiV.Select(f => (f * factor)).ToArray();
      current.InputRight = b1V.Select(f => (f * factor)).ToArray();
      return true;
    }
    catch (Exception ex)
    {
      MessageBox.Show(string.Format(Strings.Get(14414), System.Reflection.MethodBase.GetCurrentMethod()) + ex.Message);
    }
    return false;
  }

  /// <summary>
  /// Writes a stereo float WAV with a noise lead-in, a 1000 Hz tone and the sweep from
  /// GenerateExpSweep.
  /// </summary>
  public static void GenerateTestWave(string fileName, double amplitude, int bufferSize, int samplingRate)
  {
    var rnd = new Random();

    // Integer division sets the lead-in: f1 is 20 at 48 kHz, 40 at 96 kHz and 18 at 44.1 kHz,
    // where samplingRate / 48000 is 0.
    int f1 = 20 * samplingRate / 48000;
    // The sweep starts after (samplingRate / 48000 + f1) * PreBuf samples, 21 * PreBuf at 48 kHz,
    // with bufferSize samples following.
    double[] noisy_l = new double[bufferSize + (samplingRate / 48000 + f1) * AppState.AppSettings.AcqSettings.PreBuf];
    double[] noisy_r = new double[noisy_l.Length];

    // Tone peak from a dB value times the square root of 2: -20 gives about 0.141.
    double ampLin = Math.Pow(10.0, (amplitude / 20.0)) * Math.Sqrt(2);
    double sweepDuration;
    bool sweepDone;
    SignalGenerator.GenerateExpSweep(ref noisy_l, ref noisy_r, (samplingRate / 48000 + f1) * AppState.AppSettings.AcqSettings.PreBuf, bufferSize, samplingRate, amplitude, out sweepDuration, out sweepDone);

    double noiseLinear = 0.01;
    // The first PreBuf * f1 samples get non-negative random noise below 0.01.
    for (int j = 0; j < AppState.AppSettings.AcqSettings.PreBuf * f1; j++)
    {
      noisy_l[j] = rnd.NextDouble() * noiseLinear;
      noisy_r[j] = rnd.NextDouble() * noiseLinear;
    }

    // Tone length in samples from TriggerToneMs; written after the noise, it replaces noise from
    // its start offset onward.
    int f2 = (int)Math.Round(AppDefaults.TriggerToneMs / 1000.0 * samplingRate);
    for (int j = 0; j < (f2); j++)
    {
      // The tone starts at PreBuf * (f1 - samplingRate / 48000), 19 * PreBuf at 48 kHz, identical
      // on both channels.
      noisy_l[j + AppState.AppSettings.AcqSettings.PreBuf * (f1 - samplingRate / 48000)] = ampLin * Math.Sin(2 * Math.PI * 1000 * j / samplingRate);
      noisy_r[j + AppState.AppSettings.AcqSettings.PreBuf * (f1 - samplingRate / 48000)] = ampLin * Math.Sin(2 * Math.PI * 1000 * j / samplingRate);
    }

    // Channels are interleaved left, right per frame for stereo WAV data, then narrowed to float.
    double[] sum = new double[noisy_l.Length * 2];
    for (int j = 0; j < noisy_l.Length; j++)
    {
      sum[j * 2] = noisy_l[j];
      sum[j * 2 + 1] = noisy_r[j];
    }
    float[] fl_sum = sum.Select(d => (float)d).ToArray();
    var waveFormat2 = WaveFormat.CreateIeeeFloatWaveFormat(samplingRate, 2);
    using (var wfw2 = new WaveFileWriter(fileName, waveFormat2))
    {
      // Each float takes 4 bytes, so BlockCopy moves the whole array into the buffer written as
      // 32-bit IEEE float stereo.
      var buf = new byte[fl_sum.Length * 4];
      Buffer.BlockCopy(fl_sum, 0, buf, 0, buf.Length);
      wfw2.Write(buf, 0, buf.Length);
    }
  }

  public static void SaveWaveFile(string fileName, double[] sine)
  {
    // The mono input is duplicated to both channels; the sample rate comes from the current
    // acquisition settings.
    double[] sum = new double[sine.Length * 2];
    for (int j = 0; j < sine.Length; j++)
    {
      sum[j * 2] = sine[j];
      sum[j * 2 + 1] = sine[j];
    }
    float[] fl_sum = sum.Select(d => (float)d).ToArray();
    var waveFormat2 = WaveFormat.CreateIeeeFloatWaveFormat(AppState.AppSettings.AcqSettings.SampleRate, 2);
    using (var wfw2 = new WaveFileWriter(fileName, waveFormat2))
    {
      var buf = new byte[fl_sum.Length * 4];
      Buffer.BlockCopy(fl_sum, 0, buf, 0, buf.Length);
      wfw2.Write(buf, 0, buf.Length);
    }
  }
}
