/*
 * Derives measurements from magnitude spectra whose bin i lies at i × binWidth Hz. Band figures
 * are root-sum-of-squares of bins via SumBins. ComputeWindowedPower instead returns the single
 * strongest bin in a band, and the THD, noise-ratio and harmonic-ratio methods divide by it.
 * ComputeNoisePower and ComputeThd push the bands they use or skip to MarkerOverlay. Upper limits
 * are clamped below Nyquist using the AppState sample rate, so those settings must exist first.
 */
using System;
using System.Drawing;
using RalleTra;

/// <summary>
/// Measurements computed from magnitude spectra
/// </summary>
internal class SpectrumMath
{
    public enum BandMode
    {
        Primary = 0,
        Secondary = 1,
        Tertiary = 2,
    }

    /// <summary>
    /// Correction factors for the given FFT window
    /// </summary>
    public static void GetWindowFactors(WindowTypes windowType, out double amplitudeCorrection, out double energyCorrection)
    {
        // Unknown window types throw rather than defaulting, so every WindowTypes value in use
        // needs a case here.
        switch (windowType)
        {
            case WindowTypes.Rectangle:
                amplitudeCorrection = 1;
                energyCorrection = 1;
                return;
            case WindowTypes.Bartlett:
                amplitudeCorrection = 1.998;
                energyCorrection = 0.867;
                return;
            case WindowTypes.Hamming:
                amplitudeCorrection = 1.85;
                energyCorrection = 0.857;
                return;
            case WindowTypes.Hann:
                amplitudeCorrection = 2;
                energyCorrection = 0.817;
                return;
            case WindowTypes.FlatTop:
                amplitudeCorrection = 1;
                energyCorrection = 0.5148;
                return;
            default:
                throw new Exception("Unknown window type");
        }
    }

    /// <summary>
    /// Both terms are amplitudes, so 20·log10 of the ratio gives dB. A zero noise sum yields
    /// infinity.
    /// </summary>
    public static double ComputeNoiseRatio(double[] spectrum, double binWidth, double startHz, double stopHz, double fundLowHz, double fundHighHz)
    {
        double fundamental = ComputeWindowedPower(spectrum, binWidth, fundLowHz, fundHighHz);
        double noise = ComputeNoisePower(spectrum, binWidth, startHz, stopHz, fundLowHz, fundHighHz);
        return fundamental / noise;
    }

    public static double ComputeBandPower(double[] spectrum, double binWidth, double startHz, double stopHz, double excludeLowHz, double excludeHighHz)
    {
        return SumBandPower(spectrum, binWidth, 1, startHz, stopHz, excludeLowHz, excludeHighHz);
    }

    /// <summary>
    /// RMS of all bins in the range that are neither in the fundamental band
    /// nor close to one of its harmonics. Skipped regions are marked on the graph.
    /// </summary>
    public static double ComputeNoisePower(double[] spectrum, double binWidth, double startHz, double stopHz, double fundLowHz, double fundHighHz)
    {
        double sum = 0;
        // The strongest bin in the fundamental band sets the harmonic spacing that every bin's
        // frequency is divided by.
        double peakFreq = FindPeakFrequency(spectrum, binWidth, fundLowHz, fundHighHz);
        MarkerOverlay.AddMarker(fundLowHz, fundHighHz, Color.Red);
        double skipStart = 0;
        double skipEnd = 0;
        bool skipping = false;

        for (int i = 0; i < spectrum.Length; i++)
        {
            double freq = binWidth * i;
            double harmonic = freq / peakFreq;
            // The offset is measured in harmonics. With a 1000 Hz peak, a 2050 Hz bin gives 0.05
            // and is skipped as harmonic, while 2150 Hz gives 0.15 and counts as noise.
            double offset = harmonic - Math.Round(harmonic);

            if (freq > startHz && freq < stopHz)
            {
                // && binds tighter than ||. Bins below fundLowHz are summed without the harmonic
                // test; bins above fundHighHz only count when more than 0.1 harmonic away.
                if (freq < fundLowHz || freq > fundHighHz && Math.Abs(offset) > 0.1)
                {
                    sum += spectrum[i] * spectrum[i];
                    // A counted bin closes any open skipped run, which is then drawn from its
                    // start to this bin's frequency.
                    if (skipping)
                    {
                        skipEnd = freq;
                        MarkerOverlay.AddMarker(skipStart, skipEnd, null);
                        skipping = false;
                    }
                    continue;
                }
            }

            // Out-of-range or rejected bins open a skipped run if none is open.
            if (!skipping)
            {
                skipStart = freq;
                skipping = true;
            }
        }
        return Math.Sqrt(sum);
    }

    public static double ComputeThd(double[] spectrum, double binWidth, double maxFreq, double fundLowHz, double fundHighHz)
    {
        if (binWidth <= 0)
        {
            throw new Exception("Bin width must be positive");
        }

        try
        {
            double peakFreq = FindPeakFrequency(spectrum, binWidth, fundLowHz, fundHighHz);
            double fundamental = ComputeWindowedPower(spectrum, binWidth, fundLowHz, fundHighHz);
            MarkerOverlay.AddMarker(fundLowHz, fundHighHz, Color.Blue);

            double harmonics = 0;
            // The count uses the band's upper edge. fundHighHz 1100 with maxFreq 20000 gives h = 2
            // to 18, since 19 × 1100 = 20900.
            for (int h = 2; h * fundHighHz < maxFreq; h++)
            {
                // Each harmonic is searched ±2 Hz around h × peak, widened to whole bins. With
                // 23.4375 Hz bins, a 2015.625 Hz center examines bins 85 and 86.
                double halfWidth = 2;
                double center = h * peakFreq;
                double low = center - halfWidth;
                double high = center + halfWidth;
                double power = ComputeWindowedPower(spectrum, binWidth, low, high);
                // The squared peaks are summed and then square-rooted into a root-sum-square
                // before dividing by the fundamental.
                harmonics += power * power;
                MarkerOverlay.AddMarker(low, high, null);
            }
            harmonics = Math.Sqrt(harmonics);
            return harmonics / fundamental;
        }
        catch (Exception)
        {
        }
        // Any exception inside, such as a band FindPeakBin rejects, becomes NaN.
        return double.NaN;
    }

    public static double ComputeHarmonicRatio(double[] spectrum, double binWidth, double startHz, double stopHz, double fundLowHz, double fundHighHz)
    {
        double fundamental = ComputeWindowedPower(spectrum, binWidth, fundLowHz, fundHighHz);
        return ComputeBandPower(spectrum, binWidth, startHz, stopHz, fundLowHz, fundHighHz) / fundamental;
    }

    public static double ComputeTransferRatio(double[] output, double[] input, double binWidth, double startHz, double stopHz)
    {
        // Even with an exclude band of 0 to 0, SumBins skips bin 0, so DC never counts.
        double outputPower = SumBandPower(output, binWidth, 1, startHz, stopHz, 0, 0);
        double inputPower = SumBandPower(input, binWidth, 1, startHz, stopHz, 0, 0);
        return outputPower / inputPower;
    }

    public static double SumBandPower(double[] spectrum, double binWidth, double scale, double startHz, double stopHz, double excludeLowHz = 0, double excludeHighHz = 0)
    {
        try
        {
            // Edges round inward. With 23.4375 Hz bins, 20 to 20000 Hz becomes bins 1 to 853 (0.85
            // rounded up, 853.3 rounded down).
            int startBin = (int)Math.Ceiling(startHz / binWidth);
            int stopBin = (int)Math.Floor(stopHz / binWidth);
            int excludeStartBin = (int)Math.Ceiling(excludeLowHz / binWidth);
            int excludeStopBin = (int)Math.Floor(excludeHighHz / binWidth);

            if (startBin < 0)
            {
                startBin = 0;
            }
            if (stopBin > spectrum.Length - 1)
            {
                stopBin = spectrum.Length - 1;
            }
            return SumBins(spectrum, scale, startBin, stopBin, excludeStartBin, excludeStopBin);
        }
        catch (Exception)
        {
        }
        return double.NaN;
    }

    /// <summary>
    /// Returns √(Σ bin²) × scale over firstBin..lastBin inclusive, skipping the exclude range.
    /// Empty or out-of-range input yields NaN, and firstBin &gt; lastBin yields 0.
    /// </summary>
    private static double SumBins(double[] spectrum, double scale, int firstBin, int lastBin, int excludeFirstBin = 0, int excludeLastBin = 0)
    {
        if (spectrum == null || spectrum.Length == 0)
        {
            return double.NaN;
        }
        if (firstBin < 0 || firstBin > spectrum.Length - 1)
        {
            return double.NaN;
        }
        if (lastBin < 0 || lastBin > spectrum.Length - 1)
        {
            return double.NaN;
        }

        double sum = 0;
        for (int i = firstBin; i <= lastBin; i++)
        {
            if (i >= excludeFirstBin && i <= excludeLastBin)
            {
                continue;
            }
            sum += spectrum[i] * spectrum[i];
        }
        return Math.Sqrt(sum) * scale;
    }

    public static double FindPeakFrequency(double[] spectrum, double binWidth, double startHz = 10, double stopHz = 20000)
    {
        if (spectrum == null || spectrum.Length == 0 || startHz >= stopHz)
        {
            throw new Exception("Invalid search range");
        }

        double maxValue = double.MinValue;
        int maxIndex = 0;

        // SampleRate / 2 is integer division before the 0.999 factor, so at 48000 Hz the limit is
        // 23976 Hz.
        if (stopHz > AppState.AppSettings.AcqSettings.SampleRate / 2)
        {
            stopHz = AppState.AppSettings.AcqSettings.SampleRate / 2 * 0.999;
        }

        // The stop bin is excluded. The result is a bin's nominal frequency, so accuracy is one
        // bin width.
        for (int i = (int)(startHz / binWidth); i < (int)(stopHz / binWidth); i++)
        {
            if (spectrum[i] > maxValue)
            {
                maxValue = spectrum[i];
                maxIndex = i;
            }
        }
        return maxIndex * binWidth;
    }

    public static double ComputeWindowedPower(double[] spectrum, double binWidth, double startHz, double stopHz)
    {
        if (stopHz > AppState.AppSettings.AcqSettings.SampleRate / 2)
        {
            stopHz = AppState.AppSettings.AcqSettings.SampleRate / 2 * 0.999;
        }

        int startBin = (int)Math.Floor(startHz / binWidth);
        int stopBin = (int)Math.Ceiling(stopHz / binWidth);
        // Bumping off bin 0 keeps DC out of the peak search; bin 0 would also be skipped by
        // SumBins' default exclude range.
        if (startBin == 0)
        {
            startBin++;
        }

        // FindPeakBin throws if the rounded band is empty or reaches the last index.
        int peakBin = FindPeakBin(spectrum, startBin, stopBin);
        GetWindowFactors(AppState.CurrentResult.Settings.WindowType, out double amplitudeCorrection, out double energyCorrection);
        // A one-bin sum is just the absolute magnitude of the strongest bin, not integrated power.
        return SumBins(spectrum, 1, peakBin, peakBin, 0, 0);
    }

    public static double RoundToGrid(double value, double range, int steps)
    {
        // Snaps to the nearest multiple of range/steps: 7.3 with range 10 and 4 steps gives step
        // 2.5, 2.92 rounds to 3, result 7.5.
        double step = range / steps;
        return (int)Math.Round(value / step) * step;
    }

    private static int FindPeakBin(double[] spectrum, int startBin, int stopBin)
    {
        if (spectrum == null || spectrum.Length == 0 || startBin >= stopBin || stopBin > spectrum.Length - 1)
        {
            throw new CalibrationException("Invalid search range");
        }

        double maxValue = double.MinValue;
        int maxIndex = 0;
        // stopBin itself is not examined. If nothing beats double.MinValue, as with all-NaN bins,
        // index 0 is returned.
        for (int i = startBin; i < stopBin; i++)
        {
            if (spectrum[i] > maxValue)
            {
                maxValue = spectrum[i];
                maxIndex = i;
            }
        }
        return maxIndex;
    }

    /// <summary>
    /// Computes the magnitude and phase of measured / reference. With a non-zero window
    /// the impulse response is centered and windowed before going back to the frequency domain.
    /// </summary>
    public static void ComputeCorrectionFilter(double levelDbv, double sampleRate, double windowSec, double[] reference, double[] measured, out double[] magnitude, out double[] phase)
    {
        // The measured-to-reference spectrum ratio is the transfer function, returned directly
        // when windowSec is 0.
        double[] ratio = SignalExtensions.DivideComplex(
            FftHelpers.Fft(SignalExtensions.ToComplexInterleaved(measured)),
            FftHelpers.Fft(SignalExtensions.ToComplexInterleaved(reference)));

        if (windowSec != 0)
        {
            double[] impulse = FftHelpers.InverseFft(SignalExtensions.Copy(ratio));
            int peakIndex = SignalExtensions.IndexOfMax(impulse);
            // The impulse peak is rotated to the middle so the window keeps some samples before
            // it. A negative shift becomes 0, leaving a peak already past the middle where it is.
            int shift = impulse.Length / 2 - peakIndex;
            double[] centered = SignalExtensions.CircularShift(SignalExtensions.Copy(impulse), shift < 0 ? 0 : shift);
            // The spans are 1 ms before and windowSec after, both doubled. At 48000 Hz with
            // windowSec 0.01 they are 96 and 960 positions.
            int preSamples = (int)(0.001 * sampleRate) * 2;
            int postSamples = (int)(windowSec * sampleRate) * 2;
            double[] windowed = SignalExtensions.ApplyHalfWindow(centered, centered.Length / 2 - preSamples, centered.Length / 2 + postSamples);

            double[] spectrum = FftHelpers.Fft(SignalExtensions.Copy(windowed));
            magnitude = SignalExtensions.HalfSpectrumScaled(SignalExtensions.ToMagnitudes(spectrum));
            // The scale factor is 10^(levelDbv/20)/√2, so -20 dBV gives 0.1/1.414 ≈ 0.0707.
            magnitude = SignalExtensions.Scale(magnitude, 1 / Math.Sqrt(2) * Math.Pow(10, levelDbv / 20));
            phase = SignalExtensions.HalfSpectrumScaled(SignalExtensions.ToPhases(spectrum, false));
        }
        else
        {
            magnitude = SignalExtensions.HalfSpectrumScaled(SignalExtensions.ToMagnitudes(ratio));
            magnitude = SignalExtensions.Scale(magnitude, 1 / Math.Sqrt(2) * Math.Pow(10, levelDbv / 20));
            phase = SignalExtensions.HalfSpectrumScaled(SignalExtensions.ToPhases(ratio, false));
        }
    }

    /// <summary>
    /// True if any sample is close to full scale
    /// </summary>
    public static bool HasClippedSample(double[] samples)
    {
        for (int i = 0; i < samples.Length; i++)
        {
            // Stops at the first sample above 0.995 in magnitude; an empty array returns false.
            if (Math.Abs(samples[i]) > 0.995)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Builds a test tone with two harmonics and noise and runs it through a Hann window and FFT
    /// </summary>
    public static void RunWindowTest()
    {
        int sampleRate = 48000;
        int length = 2048;
        double freq = 1000;

        double[] signal = new double[length];
        double binWidth = (double)sampleRate / length;
        // The bin width is 48000/2048 = 23.4375 Hz, so 1000 Hz snaps to bin 43 (42.67 rounded),
        // that is 1007.8125 Hz, sitting exactly on a bin.
        freq = Math.Round(freq / binWidth) * binWidth;

        // The peak amplitudes √2·10^k give RMS 1, 0.01 and 0.001 (0, -40, -60 dB) for the
        // fundamental, the second harmonic and a 3.5× tone; noise is at -150 dB.
        signal = SignalExtensions.AddCosineComponent(signal, sampleRate, Math.Sqrt(2) * Math.Pow(10, 0), freq, 0);
        signal = SignalExtensions.AddCosineComponent(signal, sampleRate, Math.Sqrt(2) * Math.Pow(10, -2), 2 * freq, 0);
        signal = SignalExtensions.AddCosineComponent(signal, sampleRate, Math.Sqrt(2) * Math.Pow(10, -3), 3.5 * freq, 0);
        signal = SignalExtensions.AddRandomNoise(signal, Math.Sqrt(2) * Math.Pow(10, -7.5));
        signal = SignalExtensions.ApplyWindow(signal, WindowTypes.Hann);

        double[] spectrum = FftHelpers.Fft(SignalExtensions.ToComplexInterleaved(signal));
        SignalExtensions.ToNormalizedMagnitudes(SignalExtensions.HalfSpectrumScaled(spectrum));
    }
}
