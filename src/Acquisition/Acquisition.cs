/*
 * Drives the measurement hardware through UsbConnection in five ways: a one-shot capture that
 * sends a generated or caller-supplied stereo signal and reads back the same number of bytes, a
 * capture that waits for the left input to pass a level before recording, two double-buffered
 * output streams fed by the signal generator or by a recorded buffer, and a generator-only stream
 * on separate stream queues. Each capture converts the received bytes to samples, applies the
 * calibration gain for MaxInput, optional clipping and the input-gain correction, then hands the
 * result to AcquisitionController.ProcessSpectra. The static measurementRunning flag lets only one
 * of the capture and buffered-output runs proceed at a time, while streamRunning guards the
 * generator stream on its own. Each run writes a run-specific value to register 8 (register 10 for
 * the generator stream) and writes 0 back when it finishes or is cancelled.
 */
using System;
using System.Linq;
using System.Threading;

internal static class Acquisition
{
    /// <summary>
    /// Pairs one block of samples (Data.InputLeft/InputRight) with the bytes packed from it, so one
    /// slot can be refilled and requeued while the other slot's bytes are still queued for writing.
    /// </summary>
    private class StreamSlot
    {
        public AcquisitionResult Data;

        public byte[] Packed;
    }

    /// <summary>
    /// Invoked by AcquireSweep once, on the block where the left input first exceeds the threshold.
    /// </summary>
    internal delegate void TriggerCallback();

    internal delegate void CompletionCallback();

    /// <summary>
    /// Shared by NewCookie for every run's cookie.
    /// </summary>
    private static Random random = new Random();

    /// <summary>
    /// Set for the duration of Acquire, AcquireSweep, StreamDual and StreamFromBuffer; each of them
    /// throws InvalidOperationException on entry if it is already set, and clears it in a finally
    /// block.
    /// </summary>
    private static bool measurementRunning;

    /// <summary>
    /// Guards only RunContinuousStream, independently of measurementRunning.
    /// </summary>
    private static bool streamRunning;

    public static void Initialize()
    {
    }

    public static void SetBufferLength(int frameCount)
    {
    }

    public static void PrepareDevice()
    {
    }

    private static void ReleaseDevice()
    {
    }

    public static void SetLoopEnabled(bool enabled)
    {
    }

    /// <summary>
    /// Generate a acquisition ID number for this run.
    /// </summary>
    private static uint NewCookie()
    {
        // Four random bytes become the uint, so any 32-bit value, zero included, can be returned.
        byte[] bytes = new byte[4];
        random.NextBytes(bytes);
        return BitConverter.ToUInt32(bytes, 0);
    }

    public static bool IsAcquiring()
    {
        return measurementRunning;
    }

    /// <summary>
    /// What is the max amplitude in dBV transmitted by this measurement?
    /// </summary>
    private static double MaxSignalAmpDbv(RalleTra.AcqSettings aq)
    {
        // Gives the loudest level the selected source will produce, which Acquire and StreamDual
        // pass to SelectOutputRange; -100 stands for silence when the source is off or no sine
        // generator is enabled.
        RalleTra.OutputSources output = aq.OutputSource;

        switch (output)
        {
            case RalleTra.OutputSources.Off:
                return -100;

            case RalleTra.OutputSources.User:
                return Enumerable.Max(AppState.Engine.UserLevels);

            case RalleTra.OutputSources.Sine:
                // With both generators on the louder wins, e.g. -10 and -3 dBV give -3; the four
                // checks cover every combination of the two flags.
                if (aq.SigGen1Enabled && aq.SigGen2Enabled) return Math.Max(aq.SigGen1AmpDbv, aq.SigGen2AmpDbv);
                if (aq.SigGen1Enabled && !aq.SigGen2Enabled) return aq.SigGen1AmpDbv;
                if (!aq.SigGen1Enabled && aq.SigGen2Enabled) return aq.SigGen2AmpDbv;
                if (!aq.SigGen1Enabled && !aq.SigGen2Enabled) return -100;
                break;

            case RalleTra.OutputSources.Multitone:
                return aq.SigGenMultitoneAmpDbv;

            case RalleTra.OutputSources.WhiteNoise:
                return aq.SigGenWhiteNoiseAmpDbv;

            case RalleTra.OutputSources.ExpoChirp:
                return aq.SigGenExpoChirpAmpDbv;

            default:
                throw new CalibrationException(Strings.Get(30648));
        }

        throw new CalibrationException(Strings.Get(30703));
    }

    /// <summary>
    /// Make a measurement and return the feed/outData frequency information.
    /// </summary>
    /// <returns>The resulting measurement</returns>
    public static AcquisitionResult Acquire(IProgress<string> progress, RalleTra.AcqSettings aq, CancellationToken cancelToken, double[] txLeft = null, double[] txRight = null)
    {
        AcquisitionResult result = new AcquisitionResult();

        // Checked before the try, so a rejected call does not clear the flag of the run already in
        // progress.
        if (measurementRunning) throw new InvalidOperationException(Strings.Get(29774));

        try
        {
            progress.Report(Strings.Get(29712));
            measurementRunning = true;
            DateTime startTime = DateTime.Now;
            Log2.LogLine(Strings.Get(29722));
            Log2.WriteLineAt(LogLevel.Info, string.Format(string.Format(Strings.Get(29751), aq.SampleRate, aq.BufferSize, aq.WindowType, aq.RoundFreqs, aq.MaxInput), Array.Empty<object>()), ConsoleColor.White);

            result.Settings = aq.CloneIt();
            result.Cookie = NewCookie();

            // Capture length in samples per channel: analysed buffer plus pre- and post-buffer
            // padding, e.g. 32768 + 1024 + 1024 = 34816. rxRaw later gets the same byte count as
            // the packed transmit data, so the unpacked capture has this length too.
            int numBufSamp = aq.BufferSize + aq.PreBuf + aq.PostBuf;
            result.Settings = aq;
            result.InputLeft = new double[numBufSamp];
            result.InputRight = new double[numBufSamp];

            // The loudest intended output chooses the output range; that range's correction times
            // its scale gives one multiplier per channel, applied to the samples just before
            // packing.
            double txTargetAmplitude = MaxSignalAmpDbv(aq);

            int txRange;
            AppState.Engine.SelectOutputRange(txTargetAmplitude, out txRange);
            AppState.Engine.GetOutputCorrection(txRange, out var txTargetAmplitude_Left, out var txTargetAmplitude_Right);
            txTargetAmplitude_Left *= AppState.Engine.GetScale(txRange);
            txTargetAmplitude_Right *= AppState.Engine.GetScale(txRange);

            bool generateExpoChirp = false;

            // Caller arrays are used only when both are present, equal in length and exactly
            // BufferSize long; they fill the start of the input arrays and the PreBuf+PostBuf tail
            // stays zero. Any other combination falls back to generating from OutputSource.
            if (txLeft != null && txRight != null && txLeft.Length == txRight.Length && txLeft.Length == result.Settings.BufferSize)
            {
                Log2.WriteLineAt(LogLevel.Info, Strings.Get(29935), ConsoleColor.Green);
                Array.Copy(txLeft, 0, result.InputLeft, 0, txLeft.Length);
                Array.Copy(txRight, 0, result.InputRight, 0, txRight.Length);
            }
            else
            {
                if (result.Settings.OutputSource == RalleTra.OutputSources.ExpoChirp)
                {
                    if (result.Settings.FrType != RalleTra.FreqResponseType.SELF_DEFINED_LENGTH)
                    {
                        // GenerateSweep writes the sweep into result's input arrays and reports
                        // whether an exponential chirp was produced, which drives the indicator
                        // below; levelDbv is not used here.
                        SignalGenerator.GenerateSweep(result, out double levelDbv, out generateExpoChirp);
                    }
                    else
                    {
                        // A self-defined length is rejected for the chirp source.
                        throw new NotImplementedException(Strings.Get(29850));
                    }
                }
                else if (result.Settings.OutputSource == RalleTra.OutputSources.WhiteNoise)
                {
                    NoiseGenerator.FillWhiteNoise(result);
                }
                else if (result.Settings.OutputSource == RalleTra.OutputSources.Sine)
                {
                    // With neither sine generator enabled the input arrays stay all zero, so
                    // silence is sent.
                    if (result.Settings.SigGen1Enabled || result.Settings.SigGen2Enabled)
                        SignalGenerator.GenerateSignal(result, true, 0u);
                }
                else if (result.Settings.OutputSource == RalleTra.OutputSources.Multitone)
                {
                    // This branch sizes the tone buffer and takes its rate and tone settings from
                    // the application-wide AppSettings.AcqSettings rather than from aq; the copies
                    // take InputLeft.Length samples, so that buffer must be at least numBufSamp
                    // long.
                    double[] multitone = new double[AppState.AppSettings.AcqSettings.BufferSize + AppState.AppSettings.AcqSettings.PreBuf + AppState.AppSettings.AcqSettings.PostBuf];
                    ToneGenerator.FillTone(multitone, AppState.AppSettings.AcqSettings.SampleRate, AppState.AppSettings.AcqSettings.SigGenMultitoneTonesPerOctave, AppState.AppSettings.AcqSettings.SigGenMultitoneAmpDbv, true, AppState.AppSettings.AcqSettings.BufferSize);
                    Array.Copy(multitone, result.InputLeft, result.InputLeft.Length);
                    Array.Copy(multitone, result.InputRight, result.InputRight.Length);
                }
            }

            // The chirp indicator is set only when GenerateSweep reported a chirp; every other
            // case, caller-supplied arrays included, clears it.
            if (generateExpoChirp)
            {
                ReportLog.Add(IndicatorKind.ExpoChirp);
            }
            else
            {
                ReportLog.Remove(IndicatorKind.ExpoChirp);
            }

            byte[] txRawData = null;

            // When the engine reports swapped outputs, the right signal goes into the first slot
            // of each frame and the left into the second.
            if (AppState.Engine.IsOutputSwapped(result.Settings))
            {
                txRawData = AcquisitionResult.PackInterleaved64(SignalExtensions.Scale(result.InputRight, txTargetAmplitude_Right), SignalExtensions.Scale(result.InputLeft, txTargetAmplitude_Left));
            }
            else
            {
                txRawData = AcquisitionResult.PackInterleaved64(SignalExtensions.Scale(result.InputLeft, txTargetAmplitude_Left), SignalExtensions.Scale(result.InputRight, txTargetAmplitude_Right));
            }

            // Each 65536-byte block holds 8192 stereo frames of 8 bytes; e.g. 34816 frames give
            // 278528 bytes, which is 4 full blocks and 16384 bytes left over.
            byte[] rxRaw = new byte[txRawData.Length];
            int numFullAddOnBuffers = txRawData.Length / 65536;
            int lastAddOnRemaining = txRawData.Length - numFullAddOnBuffers * 65536;
            AppState.Engine.Start();
            PrepareDevice();
            UsbConnection.ClearCommandQueues();

            // Below 131072 bytes the whole transfer is queued as a single read and a single write,
            // with register 8 set after queuing and returned to 0 once the read completes.
            if (numFullAddOnBuffers <= 1)
            {
                UsbConnection.QueueRead(rxRaw.Length);
                UsbConnection.QueueWrite(txRawData);
                UsbConnection.WriteRegister(8, 5u);
                rxRaw = UsbConnection.ReadQueuedData();
                UsbConnection.WriteRegister(8, 0u);
            }
            else
            {
                // Larger transfers keep two blocks queued in each direction: two reads and two
                // writes go out before the register write, and each loop pass collects the oldest
                // read (block b-2) and queues block b in its place.
                UsbConnection.QueueRead(65536);
                UsbConnection.QueueRead(65536);
                UsbConnection.QueueWrite(txRawData, 0, 65536);
                UsbConnection.QueueWrite(txRawData, 65536, 65536);
                UsbConnection.WriteRegister(8, 5u);

                DateTime lastReport = DateTime.Now;

                // Example with 4 full blocks: passes b=2 and b=3 collect blocks 0 and 1 and queue
                // blocks 2 and 3; blocks 2 and 3 are collected after the loop.
                for (int b = 2; b < numFullAddOnBuffers; b++)
                {
                    // Progress goes out at most every 200 ms as b*100/numFullAddOnBuffers with
                    // integer division, e.g. b=3 of 4 gives 75.
                    if (DateTime.Now.Subtract(lastReport).TotalMilliseconds > 200.0)
                    {
                        progress.Report(string.Format(Strings.Get(29886), b * 100 / numFullAddOnBuffers));
                        lastReport = DateTime.Now;
                    }

                    Array.Copy(UsbConnection.ReadQueuedData(), 0, rxRaw, (b - 2) * 65536, 65536);

                    // On cancellation the loop stops after collecting a block and before queuing
                    // the next one.
                    if (cancelToken.IsCancellationRequested) break;

                    UsbConnection.QueueRead(65536);
                    UsbConnection.QueueWrite(txRawData, b * 65536, 65536);
                }

                // Register 8 is returned to 0 before the cancellation exception leaves the method;
                // measurementRunning is still cleared by the finally.
                if (cancelToken.IsCancellationRequested)
                {
                    UsbConnection.WriteRegister(8, 0u);
                    cancelToken.ThrowIfCancellationRequested();
                }

                Array.Copy(UsbConnection.ReadQueuedData(), 0, rxRaw, (numFullAddOnBuffers - 2) * 65536, 65536);

                // The partial tail is queued only after block n-2 is collected, so at most two
                // reads are outstanding; its read is collected last.
                if (lastAddOnRemaining > 0)
                {
                    UsbConnection.QueueWrite(txRawData, txRawData.Length - lastAddOnRemaining, lastAddOnRemaining);
                    UsbConnection.QueueRead(lastAddOnRemaining);
                }

                Array.Copy(UsbConnection.ReadQueuedData(), 0, rxRaw, (numFullAddOnBuffers - 1) * 65536, 65536);

                if (lastAddOnRemaining > 0)
                    Array.Copy(UsbConnection.ReadQueuedData(), 0, rxRaw, rxRaw.Length - lastAddOnRemaining, lastAddOnRemaining);

                UsbConnection.WriteRegister(8, 0u);
            }

            progress.Report(Strings.Get(29871));

            // Swapped inputs route the first sample of each frame into ResultRight.
            // UnpackInterleaved maps a full-scale 32-bit value to about ±0.5.
            if (AppState.Engine.IsInputSwapped(aq))
            {
                AcquisitionResult.UnpackInterleaved(rxRaw, out result.ResultRight, out result.ResultLeft);
            }
            else
            {
                AcquisitionResult.UnpackInterleaved(rxRaw, out result.ResultLeft, out result.ResultRight);
            }

            // Shifts each channel 150 samples earlier; the arrays keep their length, so the last
            // 150 entries are not overwritten by this shift.
            int chop = 150;
            Array.Copy(result.ResultLeft, chop, result.ResultLeft, 0, result.ResultLeft.Length - chop);
            Array.Copy(result.ResultRight, chop, result.ResultRight, 0, result.ResultRight.Length - chop);

            // Calibration gain per channel is 10^((MaxInput + delta)/20), with delta taken from
            // the first-phase X table for left and Y table for right at this MaxInput, defaulting
            // to 0; e.g. MaxInput 6 dBV with no delta gives about 1.995.
            double scale = Math.Pow(10.0, (aq.MaxInput + CalibrationRunner.GetValueOrDefault(CalibrationRunner.FirstPhaseXDeltas, aq.MaxInput, 0.0)) / 20.0);
            result.ResultLeft = SignalExtensions.Scale(result.ResultLeft, scale);

            scale = Math.Pow(10.0, (aq.MaxInput + CalibrationRunner.GetValueOrDefault(CalibrationRunner.FirstPhaseYDeltas, aq.MaxInput, 0.0)) / 20.0);
            result.ResultRight = SignalExtensions.Scale(result.ResultRight, scale);

            // Clipping to the engine's clip level is skipped when AppState.IsCancelMode is set.
            if (!AppState.IsCancelMode)
            {
                result.ResultLeft = SignalExtensions.ClampMagnitude(result.ResultLeft, AppState.Engine.GetClipLevel());
                result.ResultRight = SignalExtensions.ClampMagnitude(result.ResultRight, AppState.Engine.GetClipLevel());
            }

            // The input gain is removed by scaling with FromDecibels of its negative, after
            // calibration and clipping.
            double fincdb = SignalExtensions.FromDecibels(-aq.InputGainDB);
            result.ResultLeft = SignalExtensions.Scale(result.ResultLeft, fincdb);
            result.ResultRight = SignalExtensions.Scale(result.ResultRight, fincdb);

            // Spectra are computed from the scaled time data, then the elapsed seconds are logged.
            AcquisitionController.ProcessSpectra(progress, aq, result);
            Log2.WriteLineAt(LogLevel.Info, string.Format(Strings.Get(30044), DateTime.Now.Subtract(startTime).TotalSeconds), ConsoleColor.White);
        }
        finally
        {
            // Clears the flag on success, cancellation or any exception so later runs are not
            // locked out.
            measurementRunning = false;
        }

        return result;
    }

    /// <summary>
    /// Wait until the input crosses the threshold, then capture a buffer.
    /// </summary>
    public static AcquisitionResult AcquireSweep(IProgress<double> progress, RalleTra.AcqSettings aq, double threshholdDbv, TriggerCallback reached, CompletionCallback stopped, CancellationToken cancelToken)
    {
        AcquisitionResult result = new AcquisitionResult();

        // Same single-run guard as Acquire, with its own message.
        if (measurementRunning) throw new InvalidOperationException(Strings.Get(30061));
        try
        {
            measurementRunning = true;
            Log2.LogLine(Strings.Get(29722));
            Log2.WriteLineAt(LogLevel.Info, string.Format(string.Format(Strings.Get(29751), aq.SampleRate, aq.BufferSize, aq.WindowType, aq.RoundFreqs, aq.MaxInput), Array.Empty<object>()), ConsoleColor.White);
            result.Settings = aq.CloneIt();
            result.Cookie = NewCookie();
            int numBufSamp = aq.BufferSize + aq.PreBuf + aq.PostBuf;
            // Blocks of 8192 frames needed to cover numBufSamp, plus one: 34816 samples give
            // 278528/65536 = 4, so 5 blocks. The capture arrays hold numBlocks + 2 blocks, here 7
            // × 8192 = 57344 samples per channel.
            int numBlocks = numBufSamp * 8 / 65536 + 1;
            int blocksCaptured = 0;
            double[] captureLeft = new double[65536 * (numBlocks + 2) / 8];
            double[] captureRight = new double[65536 * (numBlocks + 2) / 8];
            result.Settings = aq;
            DateTime lastReport = DateTime.Now;
            bool triggered = false;
            int triggerIndex = 0;
            result.InputLeft = new double[numBufSamp];
            result.InputRight = new double[numBufSamp];
            result.ResultLeft = new double[numBufSamp];
            result.ResultRight = new double[numBufSamp];
            // The sweep fills result's input arrays, but this method never packs or sends them;
            // the loop below only reads from the device.
            SignalGenerator.GenerateSweep(result, out var levelDbv, out var generateExpoChirp);
            PrepareDevice();
            UsbConnection.ClearCommandQueues();
            // Register 8 is set before the first two 65536-byte reads are queued; the loop keeps
            // two reads outstanding by queuing one after each block it takes, unless it is
            // stopping.
            UsbConnection.WriteRegister(8, 2u);
            UsbConnection.QueueRead(65536);
            UsbConnection.QueueRead(65536);
            while (true)
            {
                byte[] rawResponse = UsbConnection.ReadQueuedData();
                double[] left, right;

                if (AppState.Engine.IsInputSwapped(aq))
                {
                    AcquisitionResult.UnpackInterleaved(rawResponse, out right, out left);
                }
                else
                {
                    AcquisitionResult.UnpackInterleaved(rawResponse, out left, out right);
                }

                // Each block gets the same calibration, clipping and input-gain steps as in
                // Acquire, so the trigger test compares calibrated levels.
                double scale = Math.Pow(10.0, (aq.MaxInput + CalibrationRunner.GetValueOrDefault(CalibrationRunner.FirstPhaseXDeltas, aq.MaxInput, 0.0)) / 20.0);
                left = SignalExtensions.Scale(left, scale);
                scale = Math.Pow(10.0, (aq.MaxInput + CalibrationRunner.GetValueOrDefault(CalibrationRunner.FirstPhaseYDeltas, aq.MaxInput, 0.0)) / 20.0);
                right = SignalExtensions.Scale(right, scale);

                if (!AppState.IsCancelMode)
                {
                    left = SignalExtensions.ClampMagnitude(left, AppState.Engine.GetClipLevel());
                    right = SignalExtensions.ClampMagnitude(right, AppState.Engine.GetClipLevel());
                }

                left = SignalExtensions.Scale(left, SignalExtensions.FromDecibels(-aq.InputGainDB));
                right = SignalExtensions.Scale(right, SignalExtensions.FromDecibels(-aq.InputGainDB));

                // After the trigger, whole blocks are appended in arrival order at blocksCaptured
                // times the block length.
                if (triggered)
                {
                    Array.Copy(left, 0, captureLeft, left.Length * blocksCaptured, left.Length);
                    Array.Copy(right, 0, captureRight, right.Length * blocksCaptured, right.Length);
                    blocksCaptured++;
                }
                else
                {
                    // Before the trigger only the left channel is tested against 10^(dBV/20), e.g.
                    // -20 dBV gives 0.1. The first sample above it records its index, fires
                    // reached, and stores this whole block as block 0, so triggerIndex counts from
                    // the start of captureLeft.
                    double threshold = Math.Pow(10.0, threshholdDbv / 20.0);
                    double peak = 0.0;

                    for (int i = 0; i < left.Length; i++)
                    {
                        if (Math.Abs(left[i]) > peak)
                        {
                            peak = Math.Abs(left[i]);
                        }
                        if (Math.Abs(left[i]) > threshold)
                        {
                            triggered = true;
                            triggerIndex = i;
                            reached?.Invoke();
                            Array.Copy(left, 0, captureLeft, 0, left.Length);
                            Array.Copy(right, 0, captureRight, 0, right.Length);
                            blocksCaptured = 1;
                            break;
                        }
                    }

                    // While waiting, the peak divided by √2 (the RMS of a sine with that peak) is
                    // reported at most every 100 ms; on the triggering block the peak covers only
                    // the samples scanned before the trigger.
                    DateTime now = DateTime.Now;
                    TimeSpan timeSpan = now.Subtract(lastReport);
                    if (timeSpan.TotalMilliseconds > 100.0)
                    {
                        if (progress != null)
                        {
                            progress.Report(peak / Math.Sqrt(2.0));
                        }
                        lastReport = DateTime.Now;
                    }
                }

                // Ends once numBlocks blocks, the trigger block included, are stored, or on
                // cancellation; the next read is queued only when continuing.
                if (blocksCaptured >= numBlocks || cancelToken.IsCancellationRequested)
                {
                    break;
                }

                UsbConnection.QueueRead(65536);
            }
            // Start of the kept data is triggerIndex plus the trigger tone length in samples plus
            // 300, e.g. 100 ms at 48000 Hz gives 4800 + 300 = 5100. It is written from index 656
            // of the result arrays, so their first 656 samples stay zero.
            int offset = (int)Math.Round(AppDefaults.TriggerToneMs / 1000.0 * AppState.AppSettings.AcqSettings.SampleRate);
            offset += 300;
            int skip = 656;
            Array.Copy(captureLeft, triggerIndex + offset, result.ResultLeft, skip, result.ResultLeft.Length - skip);
            Array.Copy(captureRight, triggerIndex + offset, result.ResultRight, skip, result.ResultRight.Length - skip);
            // A cancelled loop leaves one queued read unclaimed, which is drained before throwing;
            // the copy above still runs first on whatever was captured.
            if (cancelToken.IsCancellationRequested)
            {
                UsbConnection.ReadQueuedData();
                cancelToken.ThrowIfCancellationRequested();
            }
        }
        finally
        {
            // Register 8 goes back to 0 and the flag clears on every exit, cancellation and
            // exceptions included.
            UsbConnection.WriteRegister(8, 0u);
            measurementRunning = false;
        }
        // Spectra are computed only after a successful capture, outside the guarded section and
        // with no progress reporting.
        AcquisitionController.ProcessSpectra(null, aq, result);
        return result;
    }

    public static void StreamDual(RalleTra.AcqSettings aq, CancellationToken cancelToken)
    {
        if (measurementRunning) throw new InvalidOperationException(Strings.Get(29774));

        try
        {
            measurementRunning = true;
            Log2.LogLine(Strings.Get(29722));
            Log2.WriteLineAt(LogLevel.Info, string.Format(string.Format(Strings.Get(30000), aq.SampleRate, aq.BufferSize, aq.WindowType, aq.RoundFreqs, aq.MaxInput), Array.Empty<object>()), ConsoleColor.White);

            // The cookie returned by each GenerateSignal call is passed into the next one, across
            // both slots and every loop pass.
            uint generatorCookie = 0;
            double txAmp = MaxSignalAmpDbv(aq);
            double txLeft, txRight;
            int txRangeOutput;
            AppState.Engine.SelectOutputRange(txAmp, out txRangeOutput);
            AppState.Engine.GetOutputCorrection(txRangeOutput, out txLeft, out txRight);
            txLeft *= AppState.Engine.GetScale(txRangeOutput);
            txRight *= AppState.Engine.GetScale(txRangeOutput);
            // Two slots of 4096 frames: both are generated, scaled by the output-range multipliers
            // and packed before anything is sent.
            int numBuffersUsed = 2;
            StreamSlot[] buffers = new StreamSlot[numBuffersUsed];

            for (int i = 0; i < numBuffersUsed; ++i)
            {
                buffers[i] = new StreamSlot();
                buffers[i].Data = new AcquisitionResult();
                // Slots take their settings from the application-wide AcqSettings, while the range
                // and swap decisions use aq.
                buffers[i].Data.Settings = AppState.AppSettings.AcqSettings;
                buffers[i].Data.InputLeft = new double[4096];
                buffers[i].Data.InputRight = new double[buffers[i].Data.InputLeft.Length];
                generatorCookie = SignalGenerator.GenerateSignal(buffers[i].Data, AddRamps: false, generatorCookie);

                if (AppState.Engine.IsOutputSwapped(aq))
                {
                    buffers[i].Packed = AcquisitionResult.PackInterleaved64(SignalExtensions.Scale(buffers[i].Data.InputRight, txRight), SignalExtensions.Scale(buffers[i].Data.InputLeft, txLeft));
                }
                else
                {
                    buffers[i].Packed = AcquisitionResult.PackInterleaved64(SignalExtensions.Scale(buffers[i].Data.InputLeft, txLeft), SignalExtensions.Scale(buffers[i].Data.InputRight, txRight));
                }
            }

            AppState.Engine.Start();
            PrepareDevice();
            UsbConnection.ClearCommandQueues();

            // Both slots are queued before register 8 is written, so two writes are pending when
            // it is set to 1.
            for (int i = 0; i < numBuffersUsed; i++)
            {
                UsbConnection.QueueWrite(buffers[i].Packed);
            }

            UsbConnection.WriteRegister(8, 1u);
            int buf = 0;

            // Each pass re-derives the output range from aq's current levels, so a level change
            // applies from the next block; CompleteWrite precedes refilling slot buf and one new
            // write is queued, keeping the outstanding count at two.
            while (!cancelToken.IsCancellationRequested)
            {
                txAmp = MaxSignalAmpDbv(aq);
                AppState.Engine.SelectOutputRange(txAmp, out txRangeOutput);
                AppState.Engine.GetOutputCorrection(txRangeOutput, out txLeft, out txRight);
                txLeft *= AppState.Engine.GetScale(txRangeOutput);
                txRight *= AppState.Engine.GetScale(txRangeOutput);

                UsbConnection.CompleteWrite();

                generatorCookie = SignalGenerator.GenerateSignal(buffers[buf].Data, AddRamps: false, generatorCookie);

                if (AppState.Engine.IsOutputSwapped(aq))
                {
                    buffers[buf].Packed = AcquisitionResult.PackInterleaved64(SignalExtensions.Scale(buffers[buf].Data.InputRight, txRight), SignalExtensions.Scale(buffers[buf].Data.InputLeft, txLeft));
                }
                else
                {
                    buffers[buf].Packed = AcquisitionResult.PackInterleaved64(SignalExtensions.Scale(buffers[buf].Data.InputLeft, txLeft), SignalExtensions.Scale(buffers[buf].Data.InputRight, txRight));
                }

                UsbConnection.QueueWrite(buffers[buf].Packed);

                // Alternates 0, 1, 0, ... between the two slots.
                buf = (buf + 1) % numBuffersUsed;
            }

            // Two CompleteWrite calls match the two writes still outstanding when cancellation
            // ends the loop.
            UsbConnection.CompleteWrite();
            UsbConnection.CompleteWrite();
            UsbConnection.WriteRegister(8, 0u);
            measurementRunning = false;
            Log2.WriteLineAt(LogLevel.Info, Strings.Get(30109), ConsoleColor.White);
            // Cancellation is the only way the loop ends without an exception, so this always
            // throws OperationCanceledException after the stop.
            cancelToken.ThrowIfCancellationRequested();
        }
        finally
        {
            measurementRunning = false;
        }
    }

    public static void StreamFromBuffer(RalleTra.AcqSettings aq, CancellationToken cancelToken, PlaybackData data)
    {
        if (measurementRunning) throw new InvalidOperationException(Strings.Get(29774));

        try
        {
            // Next unread sample position in data.Left; data.Right is read at the same positions,
            // so Array.Copy needs it to be at least as long as data.Left.
            int bufferIndex = 0;
            measurementRunning = true;
            Log2.LogLine(Strings.Get(29722));
            Log2.WriteLineAt(LogLevel.Info, string.Format(string.Format(Strings.Get(30000), aq.SampleRate, aq.BufferSize, aq.WindowType, aq.RoundFreqs, aq.MaxInput), Array.Empty<object>()), ConsoleColor.White);

            // Samples are scaled only by data.Volume; this path applies no output-range multiplier
            // and does not call Engine.Start.
            int numBuffersUsed = 2;
            StreamSlot[] buffers = new StreamSlot[numBuffersUsed];

            for (int i = 0; i < numBuffersUsed; ++i)
            {
                buffers[i] = new StreamSlot();
                buffers[i].Data = new AcquisitionResult();
                buffers[i].Data.Settings = AppState.AppSettings.AcqSettings;
                buffers[i].Data.InputLeft = new double[4096];
                buffers[i].Data.InputRight = new double[4096];

                // a recording shorter than two blocks leaves the rest silent
                int count = Math.Min(4096, data.Left.Length - bufferIndex);
                Array.Copy(data.Left, bufferIndex, buffers[i].Data.InputLeft, 0, count);
                buffers[i].Data.InputLeft = SignalExtensions.Scale(buffers[i].Data.InputLeft, data.Volume);

                Array.Copy(data.Right, bufferIndex, buffers[i].Data.InputRight, 0, count);
                buffers[i].Data.InputRight = SignalExtensions.Scale(buffers[i].Data.InputRight, data.Volume);

                // played once, a recording shorter than one block leaves the second block silent
                bufferIndex = Math.Min(bufferIndex + 4096, data.Left.Length);

                // With Repeat, reaching the end during the prefill wraps to the start, so a
                // one-block recording fills both slots with the same audio.
                if (data.Repeat && bufferIndex >= data.Left.Length)
                { // loop
                    bufferIndex = 0;
                }

                if (AppState.Engine.IsOutputSwapped(aq))
                {
                    buffers[i].Packed = AcquisitionResult.PackInterleaved64(buffers[i].Data.InputRight, buffers[i].Data.InputLeft);
                }
                else
                {
                    buffers[i].Packed = AcquisitionResult.PackInterleaved64(buffers[i].Data.InputLeft, buffers[i].Data.InputRight);
                }
            }

            PrepareDevice();
            UsbConnection.ClearCommandQueues();

            for (int i = 0; i < numBuffersUsed; i++)
            {
                UsbConnection.QueueWrite(buffers[i].Packed);
            }

            UsbConnection.WriteRegister(8, 1u);

            int buf = 0;

            // Without Repeat the loop ends when bufferIndex reaches the end; with Repeat only
            // cancellation ends it. E.g. 10000 samples played once: the prefill covers 0–8191, one
            // pass sends 1808 samples plus silence, and bufferIndex 12288 ends the loop.
            while (!cancelToken.IsCancellationRequested && bufferIndex < data.Left.Length)
            {
                UsbConnection.CompleteWrite();

                // the last block of a recording that is no whole number of blocks ends in silence
                int count = Math.Min(4096, data.Left.Length - bufferIndex);
                // Clearing the tail first keeps a partial block from carrying samples left over
                // from the slot's previous use.
                Array.Clear(buffers[buf].Data.InputLeft, count, 4096 - count);
                Array.Clear(buffers[buf].Data.InputRight, count, 4096 - count);
                Array.Copy(data.Left, bufferIndex, buffers[buf].Data.InputLeft, 0, count);
                Array.Copy(data.Right, bufferIndex, buffers[buf].Data.InputRight, 0, count);

                // Volume is read for every block, so a change to data.Volume during playback
                // applies from the next block.
                for (int j = 0; j < buffers[buf].Data.InputLeft.Length; ++j)
                {
                    buffers[buf].Data.InputLeft[j] = buffers[buf].Data.InputLeft[j] * data.Volume;
                    buffers[buf].Data.InputRight[j] = buffers[buf].Data.InputRight[j] * data.Volume;
                }

                if (AppState.Engine.IsOutputSwapped(aq))
                {
                    buffers[buf].Packed = AcquisitionResult.PackInterleaved64(buffers[buf].Data.InputRight, buffers[buf].Data.InputLeft);
                }
                else
                {
                    buffers[buf].Packed = AcquisitionResult.PackInterleaved64(buffers[buf].Data.InputLeft, buffers[buf].Data.InputRight);
                }

                UsbConnection.QueueWrite(buffers[buf].Packed);
                bufferIndex += 4096;

                if (data.Repeat)
                { // loop
                    if (bufferIndex >= data.Left.Length)
                        bufferIndex = 0;
                }

                buf = (buf + 1) % numBuffersUsed;
            }

            UsbConnection.CompleteWrite();
            UsbConnection.CompleteWrite();
            UsbConnection.WriteRegister(8, 0u);
            measurementRunning = false;
            Log2.WriteLineAt(LogLevel.Info, Strings.Get(30109), ConsoleColor.White);
            // Throws only if the loop stopped on cancellation; a non-repeating run that plays to
            // the end returns normally.
            cancelToken.ThrowIfCancellationRequested();
        }
        finally
        {
            measurementRunning = false;
        }
    }

    public static void RunContinuousStream(RalleTra.AcqSettings aq, CancellationToken cancelToken)
    {
        // Guarded by streamRunning rather than measurementRunning.
        if (streamRunning) throw new InvalidOperationException(Strings.Get(30141));

        try
        {
            streamRunning = true;
            Log2.LogLine(Strings.Get(29722));
            Log2.WriteLineAt(LogLevel.Info, string.Format(string.Format(Strings.Get(29263), aq.SampleRate, aq.BufferSize, aq.WindowType, aq.RoundFreqs, aq.MaxInput), Array.Empty<object>()), ConsoleColor.White);

            uint generatorCookie = 0;
            int numBuffersUsed = 2;
            StreamSlot[] buffers = new StreamSlot[numBuffersUsed];

            // A generator 1 level above 0 dBV raises the level warning indicator; otherwise the
            // indicator is cleared.
            if (aq.SigGen1AmpDbv > 0.0)
            {
                ReportLog.Add(IndicatorKind.LEVEL_SETTING_TOO_HIGH);
            }
            else
            {
                ReportLog.Remove(IndicatorKind.LEVEL_SETTING_TOO_HIGH);
            }

            for (int i = 0; i < numBuffersUsed; ++i)
            {
                buffers[i] = new StreamSlot();
                buffers[i].Data = new AcquisitionResult();
                buffers[i].Data.Settings = AppState.AppSettings.AcqSettings;
                buffers[i].Data.InputLeft = new double[4096];
                buffers[i].Data.InputRight = new double[4096];

                generatorCookie = SignalGenerator.GenerateSignal(buffers[i].Data, false, generatorCookie);

                // A width of 16 packs 4 bytes per frame with PackInterleaved32; any other width
                // packs 8 bytes per frame. This stream applies no output-range scaling and no
                // channel swap.
                if (AppState.AppSettings.FpIs2Width == 16)
                {
                    buffers[i].Packed = AcquisitionResult.PackInterleaved32(buffers[i].Data.InputLeft, buffers[i].Data.InputRight);
                }
                else
                {
                    buffers[i].Packed = AcquisitionResult.PackInterleaved64(buffers[i].Data.InputLeft, buffers[i].Data.InputRight);
                }
            }

            PrepareDevice();
            // Uses the separate stream queues and register 10 instead of the command queues and
            // register 8.
            UsbConnection.ClearStreamQueues();

            for (int i = 0; i < numBuffersUsed; i++)
            {
                UsbConnection.QueueStreamWrite(buffers[i].Packed);
            }

            UsbConnection.WriteRegister(10, 1u);

            int buf = 0;

            // Same two-slot rotation as StreamDual: complete one stream write, regenerate and
            // repack that slot, then requeue it.
            while (!cancelToken.IsCancellationRequested)
            {
                UsbConnection.CompleteStreamWrite();

                generatorCookie = SignalGenerator.GenerateSignal(buffers[buf].Data, false, generatorCookie);

                if (AppState.AppSettings.FpIs2Width == 16)
                {
                    buffers[buf].Packed = AcquisitionResult.PackInterleaved32(buffers[buf].Data.InputLeft, buffers[buf].Data.InputRight);
                }
                else
                {
                    buffers[buf].Packed = AcquisitionResult.PackInterleaved64(buffers[buf].Data.InputLeft, buffers[buf].Data.InputRight);
                }

                UsbConnection.QueueStreamWrite(buffers[buf].Packed);
                buf = (buf + 1) % numBuffersUsed;
            }

            UsbConnection.CompleteStreamWrite();
            UsbConnection.CompleteStreamWrite();
            UsbConnection.WriteRegister(10, 0u);
            Log2.WriteLineAt(LogLevel.Info, Strings.Get(29225), ConsoleColor.White);
            cancelToken.ThrowIfCancellationRequested();
            return;
        }
        catch (Exception ex)
        {
            // Any failure, including the cancellation exception thrown above, is logged as an
            // error and rethrown.
            Log2.WriteLineAt(LogLevel.Error, Strings.Get(29437) + ex.Message, ConsoleColor.White);
            throw;
        }
        finally
        {
            // Register 10 is cleared again here so failures also leave it at 0, and streamRunning
            // is released on every exit.
            UsbConnection.WriteRegister(10, 0u);
            streamRunning = false;
        }
    }
}
