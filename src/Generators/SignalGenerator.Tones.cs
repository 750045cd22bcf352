/*
 * Fills the stereo input buffers of an AcquisitionResult with a test signal, or copies scaled
 * capture data into them. GenerateSignal puts the sum of up to two sine generators on both
 * channels. It can then shape the edges with linear ramps, and it applies the muting setting last.
 * It returns the next sample index so that a later call continues the same phase. CopyToOutput
 * writes BufferSize raw samples just after the PreBuf lead-in.
 */
using System;
using RalleTra;

static partial class SignalGenerator {
    public static uint GenerateSignal(AcquisitionResult settings, bool AddRamps = true, uint StartSample = 0) {
        bool DoRounding = settings.Settings.RoundFreqs;

        double RoundedGen1Freq = 0, RoundedGen2Freq = 0;

        // With rounding on, each generator frequency is passed through SpectrumMath.RoundToGrid
        // with the sample rate and buffer size; otherwise the configured values are used
        // unchanged.
        if (DoRounding == true) {
            RoundedGen1Freq = SpectrumMath.RoundToGrid(settings.Settings.SigGen1FreqHz, settings.Settings.SampleRate, settings.Settings.BufferSize);
            RoundedGen2Freq = SpectrumMath.RoundToGrid(settings.Settings.SigGen2FreqHz, settings.Settings.SampleRate, settings.Settings.BufferSize);
        }
        else {
            RoundedGen1Freq = settings.Settings.SigGen1FreqHz;
            RoundedGen2Freq = settings.Settings.SigGen2FreqHz;
        }

        // Converts dBV to peak amplitude, 10^(dBV/20) RMS times sqrt(2); e.g. 0 dBV gives about
        // 1.414 peak.
        double Gen1Amp = Math.Sqrt(2) * Math.Pow(10, settings.Settings.SigGen1AmpDbv / 20);
        double Gen2Amp = Math.Sqrt(2) * Math.Pow(10, settings.Settings.SigGen2AmpDbv / 20);

        // Clearing is needed because generator 2 adds with += and a disabled generator writes
        // nothing, so old samples would otherwise remain.
        Array.Clear(settings.InputLeft, 0, settings.InputLeft.Length);
        Array.Clear(settings.InputRight, 0, settings.InputRight.Length);
        // Phase comes from the absolute sample index, so feeding the return value back as
        // StartSample continues the waveform without a jump.
        uint SampleIndex = StartSample;
        for (int i = 0; i < settings.InputLeft.Length; i++) {
            if (settings.Settings.SigGen1Enabled) {
                settings.InputLeft[i] = Gen1Amp * Math.Sin(2 * Math.PI * SampleIndex/settings.Settings.SampleRate * RoundedGen1Freq);
                settings.InputRight[i] = Gen1Amp * Math.Sin(2 * Math.PI * SampleIndex/settings.Settings.SampleRate * RoundedGen1Freq);
            }
            if (settings.Settings.SigGen2Enabled) {
                settings.InputLeft[i] += Gen2Amp * Math.Sin(2 * Math.PI * SampleIndex/settings.Settings.SampleRate * RoundedGen2Freq);
                settings.InputRight[i] += Gen2Amp * Math.Sin(2 * Math.PI * SampleIndex/settings.Settings.SampleRate * RoundedGen2Freq);
            }
            SampleIndex++;
        }

        // We add a ramp-up/ramp-down to each of the two transmitted sine waves.
        // Ramp over a quarter of the pre-buffer and a quarter of the post-buffer
        if (AddRamps == true) {
            // The ramp-up is a quarter of PreBuf; e.g. PreBuf 400 gives 100 samples, and sample 50
            // is scaled by 0.5.
            int NRampUpDownSamples = (int)(settings.Settings.PreBuf / 4);
            for (int i = 0; i < NRampUpDownSamples; i++) {
                // Calc ramp-up 0...1
                double CurrRampUp = (double)i / NRampUpDownSamples;
                settings.InputLeft[i] = CurrRampUp * settings.InputLeft[i];
                settings.InputRight[i] = CurrRampUp * settings.InputRight[i];
            }

            NRampUpDownSamples = (int)(settings.Settings.PostBuf / 4);
            for (int i = 0; i < settings.Settings.PostBuf; i++) {
                // The ramp-down starts at PreBuf + BufferSize + PostBuf/2 and lasts PostBuf/4
                // samples, and the rest of the loop zeroes samples; the break stops at the array
                // end.
                if ((settings.Settings.PreBuf + settings.Settings.BufferSize + i + settings.Settings.PostBuf / 2) >= settings.InputLeft.Length) break;

                if (i < NRampUpDownSamples) {
                    // Calc ramp-down 1...0
                    double CurrRampUp = 1 - (double)i / NRampUpDownSamples;
                    settings.InputLeft[settings.Settings.PreBuf + settings.Settings.BufferSize + i + settings.Settings.PostBuf / 2] = CurrRampUp * settings.InputLeft[settings.Settings.PreBuf + settings.Settings.BufferSize + i + settings.Settings.PostBuf / 2];
                    settings.InputRight[settings.Settings.PreBuf + settings.Settings.BufferSize + i + settings.Settings.PostBuf / 2] = CurrRampUp * settings.InputRight[settings.Settings.PreBuf + settings.Settings.BufferSize + i + settings.Settings.PostBuf / 2];
                }
                else {
                    settings.InputLeft[settings.Settings.PreBuf + settings.Settings.BufferSize + i + settings.Settings.PostBuf / 2] = 0;
                    settings.InputRight[settings.Settings.PreBuf + settings.Settings.BufferSize + i + settings.Settings.PostBuf / 2] = 0;
                }
            }
        }

        // Muting runs last, so it zeroes the whole chosen channel; an unlisted MutingType throws.
        switch (settings.Settings.Muting) {
            default:
                throw new NotImplementedException();

            case MutingType.MuteNone:
                break;

            case MutingType.MuteLeft:
                ArrayHelpers.Fill(settings.InputLeft, 0);
                break;

            case MutingType.MuteRight:
                ArrayHelpers.Fill(settings.InputRight, 0);
                break;
        }
        return SampleIndex;
    }

    public static void CopyToOutput(AcquisitionResult settings, double[] RawDataLeft, double[] RawDataRight) {
        // Expects the raw arrays to hold at least BufferSize samples and the input arrays to hold
        // at least PreBuf + BufferSize.
        const double ScalingFactor = 0.38899745532;
        for (int i = 0; i < settings.Settings.BufferSize; i++) {
            settings.InputLeft[i + settings.Settings.PreBuf] = ScalingFactor * RawDataLeft[i];
            settings.InputRight[i + settings.Settings.PreBuf] = ScalingFactor * RawDataRight[i];
        }
    }
}
