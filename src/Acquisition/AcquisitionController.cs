/*
 * Runs a measurement device from a desktop window. Acquisition loops, tone playback and an
 * auxiliary stream each run on a worker task with its own cancellation token source, which is
 * disposed and replaced before every new run. One shared State value decides which run may start:
 * acquisition first stops any playback, and when it ends it returns to Idle and restarts playback
 * if idle tone generation is on. Each capture goes through ProcessCapture, which moves to the UI
 * thread, averages and weights the spectra, plots them and refreshes the indicators and result
 * tiles. The other methods handle measurement lists, settings files, device start-up with a
 * firmware check, input range and sample rate, and they rely on Initialize having supplied the
 * graph.
 */
using RalleTra;
using RalleTra.Visualizers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

internal static class AcquisitionController
{
    private static MainForm mainForm;

    /// <summary>
    /// Every drawing method uses this view. It stays null until Initialize runs, so any plot call
    /// made before then throws NullReferenceException.
    /// </summary>
    private static GraphView graph;

    /// <summary>
    /// Created in the static constructor so the first Dispose in a start method has an object to
    /// dispose. It is replaced at each run because a cancelled source stays cancelled.
    /// </summary>
    private static CancellationTokenSource acquisitionCts;

    /// <summary>
    /// Same lifecycle as acquisitionCts, but for tone playback. StopPlaybackAsync and
    /// ChangeSampleRate cancel it.
    /// </summary>
    private static CancellationTokenSource playbackCts;

    /// <summary>
    /// Token source for the auxiliary stream. It is not tied to State, so it can run alongside
    /// acquisition or playback.
    /// </summary>
    private static CancellationTokenSource monitorCts;

    /// <summary>
    /// Null until the first RunAcquisitionAsync, which is why Stop and StopAll check it before use.
    /// </summary>
    private static Task acquisitionTask;

    private static Task playbackTask;

    private static Task monitorTask;

    /// <summary>
    /// Counts captures shown since the last ResetAcqCount. Only ProcessCapture increments it, and
    /// it does so on the UI thread.
    /// </summary>
    private static int acqCount;

    /// <summary>
    /// Loop condition the acquisition worker reads after each capture. Clearing it ends the loop
    /// after the current pass even without cancellation.
    /// </summary>
    private static bool repeating;
    /// <summary>
    /// Takes Idle, Acquiring or Generating in this code. Both UI callers and worker tasks write it
    /// (playback's finally block, for one), with no lock.
    /// </summary>
    private static ConnectionState state;
    /// <summary>
    /// Selects the accumulating FFT branch in ProcessSpectra. StartAveragingAsync sets it and
    /// StopAveraging clears it.
    /// </summary>
    private static bool averaging;
    /// <summary>
    /// A plain read/write wrapper with no transition checks. Each start method tests the value
    /// itself before claiming it.
    /// </summary>
    internal static ConnectionState State
    {
        get
        {
            return state;
        }
        set
        {
            state = value;
        }
    }
    /// <summary>
    /// Must run before any method that draws, because graph is read without a null check.
    /// </summary>
    public static void Initialize(MainForm form, GraphView graphView)
    {
        mainForm = form;
        graph = graphView;
    }
    /// <summary>
    /// Accepts only Idle, so unlike RunAcquisitionAsync it throws rather than stopping playback. It
    /// starts a single, non-repeating run without awaiting it, so the caller returns while the
    /// capture is still going.
    /// </summary>
    public static void Start(double[] left = null, double[] right = null)
    {
        if (State != ConnectionState.Idle)
        {
            throw new CalibrationException(Strings.Get(5659));
        }
        RunAcquisitionAsync(false, left, right);
    }
    /// <summary>
    /// Single capture that can be awaited. Any playback is stopped synchronously first, then State
    /// is claimed. The capture task is created inside the UI-thread callback and stored in
    /// captureTask, which is awaited below.
    /// </summary>
    public static async Task StartAsync(double[] left = null, double[] right = null)
    {
        Task captureTask = null;
        if (State == ConnectionState.Generating)
        {
            StopPlaybackAsync().Wait();
        }
        if (State != ConnectionState.Idle)
        {
            throw new CalibrationException(Strings.Get(5675));
        }
        // State is set before the work begins, so a second caller sees Acquiring and throws
        // instead of starting a parallel capture.
        State = ConnectionState.Acquiring;
        RalleTra.SynchronizeInvokeExtensions.InvokeIfRequired<MainForm, Task>(AppState.MainWindow, async form =>
        {
            acquisitionCts.Dispose();
            acquisitionCts = new CancellationTokenSource();
            Progress<string> progress = new Progress<string>(message => StatusBarUi.SetAcqEngineStatus(message));
            captureTask = Task.Run(() =>
            {
                AppState.CurrentResult = AppState.Engine.RunAcquisition(progress, AppState.AppSettings.AcqSettings, acquisitionCts.Token, left, right);
                ProcessCapture(progress);
            });
        });
        // The finally block returns State to Idle even if the capture throws. In that case the
        // exception passes on after the finally and idle tone playback is not restarted.
        try
        {
            await captureTask;
        }
        finally
        {
            State = ConnectionState.Idle;
        }
        if (AppState.AppSettings.IdleToneGeneration)
        {
            StartPlayback(null);
        }
    }
    /// <summary>
    /// Acts as a restart. It does nothing unless Acquiring; otherwise it cancels the current run,
    /// waits for its task, then starts a new run with the same repeating flag. The new run is not
    /// awaited, so this method completes once the new run has started.
    /// </summary>
    public static async Task StopAsync()
    {
        if (State != ConnectionState.Acquiring)
        {
            return;
        }
        acquisitionCts.Cancel();
        await acquisitionTask;
        RunAcquisitionAsync(repeating, null, null);
    }
    /// <summary>
    /// Main acquisition path. It resets the averaging accumulator, stops any playback, checks for
    /// Idle and claims Acquiring. It then locks the menus and runs captures on a worker until
    /// repeating is cleared or an exception ends the loop. Afterwards it sets the status text,
    /// unlocks the UI, returns to Idle and may restart idle tone playback.
    /// </summary>
    public static async Task RunAcquisitionAsync(bool repeat = true, double[] left = null, double[] right = null)
    {
        bool cancelled = false;
        bool failed = false;
        Averaging.ResetAverage();
        if (State == ConnectionState.Generating)
        {
            await StopPlaybackAsync();
            // Thread.Sleep blocks the calling thread for 250 ms between the end of playback and
            // the first capture.
            Thread.Sleep(250);
        }
        if (State != ConnectionState.Idle)
        {
            throw new CalibrationException(Strings.Get(6091));
        }
        State = ConnectionState.Acquiring;
        ShowBusyStatus();
        // Clearing the display history here means the averages shown start from this run's first
        // capture.
        SampleHistory.ResetBuffers();
        repeating = repeat;
        // A fresh token source lets this run start uncancelled after a previous Stop or StopAsync
        // has cancelled the old one.
        acquisitionCts.Dispose();
        acquisitionCts = new CancellationTokenSource();
        Progress<string> progress = new Progress<string>(message => StatusBarUi.SetAcqEngineStatus(message));
        acquisitionTask = Task.Run(() =>
        {
            try
            {
                do
                {
                    // Checked at the top of each pass, so a cancel that arrives between captures
                    // ends the loop through the OperationCanceledException branch.
                    acquisitionCts.Token.ThrowIfCancellationRequested();
                    AppState.CurrentResult = AppState.Engine.RunAcquisition(progress, AppState.AppSettings.AcqSettings, acquisitionCts.Token, left, right);
                    ProcessCapture(progress);
                }
                while (repeating);
            }
            catch (OperationCanceledException)
            {
                // Cancellation, whether it comes from the check above or from the engine, is
                // recorded so that the status text below reflects it.
                cancelled = true;
            }
            catch (Exception)
            {
                // Any other exception is swallowed here and ends the loop. Only the status text
                // below shows that it happened.
                failed = true;
            }
        });
        await acquisitionTask;
        // A cancelled run and a normal single run show the same text. The loop can only exit with
        // repeating still true through an exception, so the middle branch in effect marks
        // failures.
        if (cancelled)
        {
            StatusBarUi.SetAcqEngineStatus(Strings.Get(6036));
        }
        else if (repeating || failed)
        {
            StatusBarUi.SetAcqEngineStatus(Strings.Get(18706));
        }
        else
        {
            StatusBarUi.SetAcqEngineStatus(Strings.Get(6036));
        }
        ClearBusyStatus();
        State = ConnectionState.Idle;
        if (AppState.AppSettings.IdleToneGeneration)
        {
            StartPlayback(null);
        }
    }
    /// <summary>
    /// Clears repeating first, so a loop that is never cancelled still exits after its current
    /// capture. If the task has already finished, it only corrects a leftover Acquiring state.
    /// Otherwise it cancels, and the awaiting RunAcquisitionAsync sets Idle itself.
    /// </summary>
    public static void Stop()
    {
        repeating = false;
        ControlPanelBuilder.SetButtonOn(ButtonId.SetAcquisitionMode, false);
        if (acquisitionTask == null)
        {
            return;
        }
        if (acquisitionTask.IsCompleted)
        {
            // a finished acquisition leaves a running playback its state
            if (State == ConnectionState.Acquiring)
            {
                State = ConnectionState.Idle;
            }
            return;
        }
        acquisitionCts.Cancel();
    }
    /// <summary>
    /// Zeroes the counter and turns on averaging so that ProcessSpectra accumulates spectra. It
    /// then runs the repeating loop until Stop or StopAveraging.
    /// </summary>
    public static async Task StartAveragingAsync()
    {
        ResetAcqCount();
        averaging = true;
        await RunAcquisitionAsync(true, null, null);
    }
    /// <summary>
    /// The flag is cleared before Stop so the averaging mode is already off when the loop winds
    /// down.
    /// </summary>
    public static void StopAveraging()
    {
        averaging = false;
        Stop();
    }
    /// <summary>
    /// Only allowed from Idle. Play runs on a worker, and its finally block sets Idle however it
    /// ends: finished, cancelled or failed. Errors are swallowed, so a failed playback looks the
    /// same as a finished one.
    /// </summary>
    public static void StartPlayback(PlaybackData playback = null)
    {
        if (State != ConnectionState.Idle)
        {
            throw new CalibrationException(Strings.Get(5675));
        }
        State = ConnectionState.Generating;
        playbackCts.Dispose();
        playbackCts = new CancellationTokenSource();
        playbackTask = Task.Run(() =>
        {
            try
            {
                AppState.Engine.Play(AppState.AppSettings.AcqSettings, playbackCts.Token, playback);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
            }
            finally
            {
                State = ConnectionState.Idle;
            }
        });
    }
    /// <summary>
    /// Can be called at any time because playbackCts always exists. After playback ends, it
    /// re-applies the sample rate from the settings and forces Idle.
    /// </summary>
    public static async Task StopPlaybackAsync()
    {
        playbackCts.Cancel();
        // The fallback to a completed task covers the case where playback was never started and
        // playbackTask is still null.
        await (playbackTask ?? Task.CompletedTask);
        AppState.Engine.SetSampleRate(AppState.AppSettings.AcqSettings.SampleRate);
        State = ConnectionState.Idle;
    }
    /// <summary>
    /// Runs a triggered capture synchronously on the caller's thread, using the caller's token
    /// source. Playback is stopped first. State is left unchanged, and idle tone playback restarts
    /// afterwards when enabled.
    /// </summary>
    public static void RunSweep(Progress<double> progress, double level, Acquisition.TriggerCallback trigger, Acquisition.CompletionCallback completion, CancellationTokenSource cts)
    {
        if (State == ConnectionState.Generating)
        {
            StopPlaybackAsync().Wait();
        }
        AppState.CurrentResult = AppState.Engine.AcquireTriggered(progress, AppState.AppSettings.AcqSettings, level, trigger, completion, cts.Token);
        if (AppState.AppSettings.IdleToneGeneration)
        {
            StartPlayback(null);
        }
    }
    public static void Idle()
    {
    }
    /// <summary>
    /// Starts the auxiliary stream without checking State. Exceptions, including cancellation, are
    /// swallowed inside the task, so awaiting monitorTask never throws.
    /// </summary>
    public static void StartAuxStream()
    {
        monitorCts.Dispose();
        monitorCts = new CancellationTokenSource();
        monitorTask = Task.Run(() =>
        {
            try
            {
                AppState.Engine.StreamAux(AppState.AppSettings.AcqSettings, monitorCts.Token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
            }
        });
    }
    /// <summary>
    /// Cancels the stream and waits for it. The fallback to a completed task covers a stream that
    /// was never started.
    /// </summary>
    public static async Task StopAuxStreamAsync()
    {
        monitorCts.Cancel();
        await (monitorTask ?? Task.CompletedTask);
    }
    /// <summary>
    /// Cancels all three runs first, then waits at most 250 ms for each, so it can block for up to
    /// 750 ms. A run still going after its wait is left running, and State is not changed here.
    /// </summary>
    public static void StopAll()
    {
        acquisitionCts?.Cancel();
        playbackCts?.Cancel();
        monitorCts?.Cancel();
        acquisitionTask?.Wait(250);
        playbackTask?.Wait(250);
        monitorTask?.Wait(250);
    }
    /// <summary>
    /// Zeroes the counter and shows the zero in the status bar right away, before any capture
    /// arrives.
    /// </summary>
    public static void ResetAcqCount()
    {
        acqCount = 0;
        StatusBarUi.SetStatus(RalleTra.StatusStripEnum.AcqStats, Strings.Get(5886) + acqCount.ToString());
    }
    /// <summary>
    /// Redraws the graph from the current settings and result without counting a capture. Curves
    /// are plotted only when a result with left time data exists.
    /// </summary>
    public static void FinishAcquisition()
    {
        ResultsPanel.UpdateValuesFromSettings(AppState.AppSettings);
        graph.ApplyAxisSettings();
        graph.ClearTextObjects();
        UpdateIndicators();
        if (AppState.CurrentResult != null && AppState.CurrentResult.ResultLeft != null)
        {
            PlotResults();
        }
        graph.RefreshAxes();
    }
    public static void ClearDisplay()
    {
        graph.ClearCurves();
        graph.RefreshAxes();
    }
    /// <summary>
    /// Draws the current result. The frequency view plots the left and right spectra in decibels,
    /// spaced by RateToBufferRatio. The time view plots the raw arrays, spaced by 1 / SampleRate.
    /// Each channel is drawn only if its Display flag is set.
    /// </summary>
    private static void PlotResults()
    {
        graph.ClearCurves();
        double[] left = SignalExtensions.Copy(AppState.CurrentResult.SpectrumLeft);
        double[] right = SignalExtensions.Copy(AppState.CurrentResult.SpectrumRight);
        if (AppState.AppSettings.UiSettings.IsFreqDisplay())
        {
            // With the dB axis button on, the offset is minus OffsetDbr. Otherwise it is
            // ToDacUnits(0). The offset is applied as a linear factor through FromDecibels before
            // the spectrum is converted to decibels.
            double offset = 0;
            if (ControlPanelBuilder.IsButtonOn(ButtonId.Axis_dB))
            {
                offset = -AppState.AppSettings.OffsetDbr;
            }
            else
            {
                offset += UnitConversion.ToDacUnits(0);
            }
            if (AppState.AppSettings.UiSettings.DisplayLeft)
            {
                graph.AddTrace(RalleTra.TraceType.LeftMag, System.Drawing.Color.Yellow, AppState.CurrentResult.Settings.RateToBufferRatio, SignalExtensions.ToDecibelSpectrum(SignalExtensions.Scale(left, SignalExtensions.FromDecibels(offset))), 2);
            }
            if (AppState.AppSettings.UiSettings.DisplayRight)
            {
                graph.AddTrace(RalleTra.TraceType.RightMag, System.Drawing.Color.Red, AppState.CurrentResult.Settings.RateToBufferRatio, SignalExtensions.ToDecibelSpectrum(SignalExtensions.Scale(right, SignalExtensions.FromDecibels(offset))), 2);
            }
            return;
        }
        // Time view: at a 48000 Hz sample rate the points are 1/48000 s apart. A displayOptions
        // value of Input selects the Result arrays; any other value selects the Input arrays.
        if (AppState.AppSettings.UiSettings.DisplayLeft)
        {
            graph.AddTrace(RalleTra.TraceType.LeftMag, System.Drawing.Color.Yellow, 1.0 / AppState.CurrentResult.Settings.SampleRate, AppState.AppSettings.UiSettings.displayOptions == RalleTra.DisplayOptionsInputOutput.Input ? AppState.CurrentResult.ResultLeft : AppState.CurrentResult.InputLeft, 2);
        }
        if (AppState.AppSettings.UiSettings.DisplayRight)
        {
            graph.AddTrace(RalleTra.TraceType.RightMag, System.Drawing.Color.Red, 1.0 / AppState.CurrentResult.Settings.SampleRate, AppState.AppSettings.UiSettings.displayOptions == RalleTra.DisplayOptionsInputOutput.Input ? AppState.CurrentResult.ResultRight : AppState.CurrentResult.InputRight, 2);
        }
    }
    /// <summary>
    /// Handles one finished capture: counts it, reports progress, refreshes the indicators and,
    /// when both spectra exist, updates the fundamental. It then feeds the visualizers, adds peak
    /// markers, averages through SampleHistory, applies weighting and plots. The result tiles and
    /// markers are refreshed last.
    /// </summary>
    public static void ProcessCapture(IProgress<string> progress)
    {
        // The graph and the tiles are the window's: a capture made on a worker is shown from the UI thread
        if (AppState.MainWindow.InvokeRequired)
        {
            // The call re-enters this method on the UI thread, then this worker-side call returns
            // without doing anything itself.
            RalleTra.SynchronizeInvokeExtensions.InvokeIfRequired<MainForm>(AppState.MainWindow, form => ProcessCapture(progress));
            return;
        }
        // A missing result is neither counted nor drawn.
        if (AppState.CurrentResult == null)
        {
            return;
        }
        acqCount++;
        if (progress != null)
        {
            progress.Report(Strings.Get(5860));
        }
        StatusBarUi.SetStatus(RalleTra.StatusStripEnum.AcqStats, Strings.Get(5886) + acqCount.ToString());
        graph.ClearTextObjects();
        graph.SetTitle(AppState.AppSettings.UiSettings.GraphTitle);
        UpdateIndicators();
        // Spectrum work needs both channels. If either spectrum is null, only the indicators,
        // tiles and markers are refreshed.
        if (AppState.CurrentResult.SpectrumLeft != null && AppState.CurrentResult.SpectrumRight != null)
        {
            if (AppState.AppSettings.AcqSettings.OutputSource == RalleTra.OutputSources.Sine)
            {
                // Runs before PushSamples, so peak tracking searches this capture's own left
                // spectrum rather than the averaged one.
                UpdateFundamental();
            }
            // Each visualizer receives BufferSize samples starting at PreBuf from each of the four
            // arrays. It reads AppState.CurrentResult when the callback runs.
            foreach (IVisualizer visualizer in AppState.Visualizers)
            {
                RalleTra.SynchronizeInvokeExtensions.InvokeIfRequired<MainForm, Task>(AppState.MainWindow, async form =>
                {
                    AcquisitionResult current = AppState.CurrentResult;
                    visualizer.ShowData(current.Settings, ArrayHelpers.Slice(current.InputLeft, current.Settings.PreBuf, current.Settings.BufferSize), ArrayHelpers.Slice(current.InputRight, current.Settings.PreBuf, current.Settings.BufferSize), ArrayHelpers.Slice(current.ResultLeft, current.Settings.PreBuf, current.Settings.BufferSize), ArrayHelpers.Slice(current.ResultRight, current.Settings.PreBuf, current.Settings.BufferSize));
                });
            }
            // Peak markers are taken only from the left spectrum.
            if (MarkerTable.MarkerCount > 0)
            {
                graph.AddPeakMarkers(MarkerTable.BuildReport(AppState.CurrentResult.SpectrumLeft, AppState.CurrentResult.Settings.RateToBufferRatio));
            }
            // The raw spectra go into the history, and the stored result is overwritten with the
            // averages. From here on, weighting, plotting and the result tiles all see averaged
            // data.
            SampleHistory.PushSamples(AppState.CurrentResult.SpectrumLeft, AppState.CurrentResult.SpectrumRight);
            AppState.CurrentResult.SpectrumLeft = SampleHistory.GetFirstAverage();
            AppState.CurrentResult.SpectrumRight = SampleHistory.GetSecondAverage();
            // Weighting is applied after averaging. None, and any value without a case, leaves the
            // spectra as they are.
            switch (AppState.AppSettings.Weighting)
            {
                case RalleTra.WeightingType.AWeight:
                    AppState.CurrentResult.SpectrumLeft = AWeightingCurve.ApplyWeighting(AppState.CurrentResult.SpectrumLeft, AppState.AppSettings.AcqSettings.RateToBufferRatio);
                    AppState.CurrentResult.SpectrumRight = AWeightingCurve.ApplyWeighting(AppState.CurrentResult.SpectrumRight, AppState.AppSettings.AcqSettings.RateToBufferRatio);
                    break;
                case RalleTra.WeightingType.User:
                    AppState.CurrentResult.SpectrumLeft = ResponseTable.ApplyResponse(AppState.CurrentResult.SpectrumLeft, AppState.AppSettings.AcqSettings.RateToBufferRatio);
                    AppState.CurrentResult.SpectrumRight = ResponseTable.ApplyResponse(AppState.CurrentResult.SpectrumRight, AppState.AppSettings.AcqSettings.RateToBufferRatio);
                    break;
                case RalleTra.WeightingType.None:
                    break;
            }
            PlotResults();
            // The mask overlay is drawn only for chirp output with pass/fail display on. The two
            // axis buttons are passed to it.
            if (AppState.AppSettings.AcqSettings.OutputSource == RalleTra.OutputSources.ExpoChirp && AppState.AppSettings.FrDisplayMaskPassFail)
            {
                graph.PlotTraces(AppState.AppSettings.FrMaskFile, ControlPanelBuilder.IsButtonOn(ButtonId.WindowYAxisDbr), ControlPanelBuilder.IsButtonOn(ButtonId.WindowYAxisV_pm_1));
            }
        }
        // Markers are cleared and redrawn after the tiles are updated, so they match the new
        // result.
        MarkerOverlay.ClearMarkers();
        ResultsPanel.UpdateValuesFromSettings(AppState.AppSettings);
        ResultsPanel.UpdateMeasurementValues(AppState.CurrentResult);
        MarkerOverlay.DrawMarkers(graph);
        graph.RefreshAxes();
        if (progress != null)
        {
            progress.Report(Strings.Get(19388));
        }
    }
    /// <summary>
    /// Sets FundFreq from the first signal generator's frequency, from the strongest peak of the
    /// left spectrum between MeasureStartFreq and MeasureStopFreq, or from the user's value. Any
    /// other selection throws, and that exception leaves ProcessCapture.
    /// </summary>
    private static void UpdateFundamental()
    {
        switch (AppState.AppSettings.FundSelection)
        {
            case RalleTra.EFundSelection.UseSG1:
                AppState.AppSettings.FundFreq = AppState.AppSettings.AcqSettings.SigGen1FreqHz;
                break;
            case RalleTra.EFundSelection.TrackPeak:
                AppState.AppSettings.FundFreq = SpectrumMath.FindPeakFrequency(AppState.CurrentResult.SpectrumLeft, AppState.AppSettings.AcqSettings.RateToBufferRatio, AppState.AppSettings.MeasureStartFreq, AppState.AppSettings.MeasureStopFreq);
                break;
            case RalleTra.EFundSelection.UserDefined:
                AppState.AppSettings.FundFreq = AppState.AppSettings.UserFundFreq;
                break;
            default:
                throw new NotImplementedException(Strings.Get(5866));
        }
        if (AppState.AppSettings.DisplayFundMarker)
        {
            graph.AddReferenceLabel(AppState.AppSettings.FundFreq);
        }
    }
    /// <summary>
    /// Each condition adds or removes exactly one indicator, so ReportLog follows the current
    /// device status and settings on every call. The built report is then placed on the graph as
    /// info text.
    /// </summary>
    private static void UpdateIndicators()
    {
        if (AppState.Engine.GetStatusCode() == DeviceState.Fault)
        {
            ReportLog.Add(IndicatorKind.DeviceFault);
        }
        else
        {
            ReportLog.Remove(IndicatorKind.DeviceFault);
        }
        // Only the exact values MuteLeft and MuteRight set a mute indicator; any other muting
        // value clears both.
        if (AppState.AppSettings.AcqSettings.Muting == RalleTra.MutingType.MuteLeft)
        {
            ReportLog.Add(IndicatorKind.LeftMuted);
        }
        else
        {
            ReportLog.Remove(IndicatorKind.LeftMuted);
        }
        if (AppState.AppSettings.AcqSettings.Muting == RalleTra.MutingType.MuteRight)
        {
            ReportLog.Add(IndicatorKind.RightMuted);
        }
        else
        {
            ReportLog.Remove(IndicatorKind.RightMuted);
        }
        if (AppState.IsCancelMode)
        {
            ReportLog.Add(IndicatorKind.Cancelled);
        }
        else
        {
            ReportLog.Remove(IndicatorKind.Cancelled);
        }
        // The NoUnits indicator appears only when both axis unit buttons are off.
        if (!ControlPanelBuilder.IsButtonOn(ButtonId.WindowYAxisDbr) && !ControlPanelBuilder.IsButtonOn(ButtonId.WindowYAxisV_pm_1))
        {
            ReportLog.Add(IndicatorKind.NoUnits);
        }
        else
        {
            ReportLog.Remove(IndicatorKind.NoUnits);
        }
        // An averaging count of 1 or less counts as no averaging.
        if (AppState.AppSettings.Averaging > 1)
        {
            ReportLog.Add(IndicatorKind.Averaging);
        }
        else
        {
            ReportLog.Remove(IndicatorKind.Averaging);
        }
        if (AppState.AppSettings.AcqSettings.InputGainDB != 0)
        {
            ReportLog.Add(IndicatorKind.RALLETRA_INPUT_GAIN_DB_EQUAL);
        }
        else
        {
            ReportLog.Remove(IndicatorKind.RALLETRA_INPUT_GAIN_DB_EQUAL);
        }
        if (AppState.AppSettings.AcqSettings.OutputGainDB != 0)
        {
            ReportLog.Add(IndicatorKind.RALLETRA_OUTPUT_GAIN_DB_EQUAL);
        }
        else
        {
            ReportLog.Remove(IndicatorKind.RALLETRA_OUTPUT_GAIN_DB_EQUAL);
        }
        if (AppState.AppSettings.Weighting == RalleTra.WeightingType.AWeight)
        {
            ReportLog.Add(IndicatorKind.AWeighting);
        }
        else
        {
            ReportLog.Remove(IndicatorKind.AWeighting);
        }
        if (AppState.AppSettings.Weighting == RalleTra.WeightingType.User)
        {
            ReportLog.Add(IndicatorKind.WAV_FILE_LOADED);
        }
        else
        {
            ReportLog.Remove(IndicatorKind.WAV_FILE_LOADED);
        }
        if (AppState.AppSettings.AcqSettings.OutputSource == RalleTra.OutputSources.ExpoChirp && AppState.AppSettings.FrUseRightChannelAsReference)
        {
            ReportLog.Add(IndicatorKind.RightReference);
        }
        else
        {
            ReportLog.Remove(IndicatorKind.RightReference);
        }
        graph.AddInfoText(ReportLog.BuildReport());
    }
    /// <summary>
    /// Duplicates are ignored. Button states are recomputed from the whole list, and skipRefresh
    /// lets a caller add several measurements before refreshing the list once.
    /// </summary>
    public static void AddMeasurement(RalleTra.Measurements measurement, bool skipRefresh = false)
    {
        if (AppState.AppSettings.MeasurementList.Contains(measurement))
        {
            return;
        }
        AppState.AppSettings.MeasurementList.Add(measurement);
        UpdateMeasurementButtons();
        if (!skipRefresh)
        {
            ResultsPanel.RefreshMeasurementList();
        }
    }
    /// <summary>
    /// Removing a measurement that is not listed does nothing.
    /// </summary>
    public static void RemoveMeasurement(RalleTra.Measurements measurement, bool skipRefresh = false)
    {
        if (!AppState.AppSettings.MeasurementList.Contains(measurement))
        {
            return;
        }
        AppState.AppSettings.MeasurementList.Remove(measurement);
        UpdateMeasurementButtons();
        if (!skipRefresh)
        {
            ResultsPanel.RefreshMeasurementList();
        }
    }
    /// <summary>
    /// All four buttons are switched off first, then any button is switched on if at least one
    /// listed measurement matches its test. One measurement can light several buttons.
    /// </summary>
    private static void UpdateMeasurementButtons()
    {
        ControlPanelBuilder.SetButtonOn(ButtonId.RmsDbv, false);
        ControlPanelBuilder.SetButtonOn(ButtonId.ThdDb, false);
        ControlPanelBuilder.SetButtonOn(ButtonId.ThdnDb, false);
        ControlPanelBuilder.SetButtonOn(ButtonId.SnrDb, false);
        foreach (RalleTra.Measurements measurement in AppState.AppSettings.MeasurementList)
        {
            if (MeasurementLabels.NameContainsFirstTerm(measurement))
            {
                ControlPanelBuilder.SetButtonOn(ButtonId.RmsDbv, true);
            }
            if (MeasurementLabels.IsSecondTermOnly(measurement))
            {
                ControlPanelBuilder.SetButtonOn(ButtonId.ThdDb, true);
            }
            if (MeasurementLabels.NameContainsExcludedTerm(measurement))
            {
                ControlPanelBuilder.SetButtonOn(ButtonId.ThdnDb, true);
            }
            if (MeasurementLabels.NameContainsThirdTerm(measurement))
            {
                ControlPanelBuilder.SetButtonOn(ButtonId.SnrDb, true);
            }
        }
    }
    public static void ClearMeasurements()
    {
        // Replaces the list with a new empty one instead of clearing it in place.
        AppState.AppSettings.MeasurementList = new List<RalleTra.Measurements>();
        ResultsPanel.RefreshMeasurementList();
    }
    /// <summary>
    /// When disconnected, it stops all runs, disables the run controls and clears the recording and
    /// calibration flags. When connected, it reads the version and serial number, checks the
    /// firmware, reads the recording register and loads calibration. It then enables the controls
    /// and re-applies input range and sample rate before redrawing.
    /// </summary>
    public static async Task InitializeDeviceAsync(bool connected)
    {
        ControlPanelBuilder.SetButtonOn(ButtonId.OctaveResolutionProgress, false);
        if (!connected)
        {
            StopAll();
            ControlPanelBuilder.SetRunControlsEnabled(false, false);
            AppState.IsRecording = false;
            AppState.IsCalibrated = false;
            return;
        }
        try
        {
            AppState.FirmwareVersion = AppState.Engine.GetVersion();
            AppState.SerialNumber = AppState.Engine.GetSerialNumber();
            StatusBarUi.SetStatus(RalleTra.StatusStripEnum.FwVersion, Strings.Get(6034) + AppState.FirmwareVersion.ToString());
            if (!AppState.IsUiDesignMode)
            {
                await CheckFirmwareAsync(AppState.FirmwareVersion, true);
            }
            // Any non-zero value in this register marks the device as recording.
            if (UsbConnection.ReadRegister(27) != 0)
            {
                AppState.IsRecording = true;
            }
            // Single test mode skips loading calibration and shows its own status instead.
            if (AppState.IsSingleTestMode)
            {
                StatusBarUi.SetStatus(RalleTra.StatusStripEnum.Calibration, Strings.Get(6021));
            }
            else if (!CalibrationRunner.TryLoadCalibration())
            {
                MessageBox.Show(Strings.Get(6065), Strings.Get(5228), MessageBoxButtons.OK);
                StatusBarUi.SetStatusItem(RalleTra.StatusStripEnum.Calibration, Strings.Get(5150), AppDefaults.WarningColor, Strings.Get(5129));
            }
            else
            {
                AppState.IsCalibrated = true;
                try
                {
                    // Bytes 510 and 511 of flash page 0 go into the file name. The page needs at
                    // least 512 bytes, otherwise the index throws and the catch below logs it. An
                    // existing file with that name is not rewritten.
                    byte[] page = AppState.Engine.ReadFlashPage(0u);
                    string fileName = Path.Combine(AppDefaults.ExportFolder, Strings.Get(5319) + AppState.SerialNumber.ToString(Strings.Get(5315)) + Strings.Get(5326) + page[510].ToString(Strings.Get(5320)) + page[511].ToString(Strings.Get(5320)) + Strings.Get(5323));
                    if (!File.Exists(fileName))
                    {
                        File.WriteAllBytes(Path.Combine(AppDefaults.ExportFolder, fileName), AppState.Engine.ReadFlashPage(0u));
                    }
                }
                catch (Exception ex)
                {
                    Log2.LogLine(Strings.Get(5360) + ex.Message);
                }
                StatusBarUi.SetStatus(RalleTra.StatusStripEnum.Calibration, Strings.Get(5297));
            }
        }
        catch (Exception)
        {
            // A failure anywhere in the connected path only changes the calibration status. The
            // controls are still enabled below.
            StatusBarUi.SetStatus(RalleTra.StatusStripEnum.Calibration, Strings.Get(5150));
        }
        ControlPanelBuilder.SetRunControlsEnabled(true, AppState.IsCancelMode);
        // Max throws on an empty AllBins sequence. This line is outside the try, so that exception
        // leaves the method.
        SetMaxInput(AppState.Engine.AllBins.Max(), true, true);
        ChangeSampleRate(AppState.AppSettings.AcqSettings.SampleRate);
        FinishAcquisition();
    }
    /// <summary>
    /// Returns at once for version 0 or the expected version. Otherwise it logs the mismatch and
    /// asks the user: No exits the application, Yes uploads the embedded image on a worker. When
    /// useLocal is set, the upload happens only if the engine reports ready.
    /// </summary>
    internal static async Task CheckFirmwareAsync(uint version, bool useLocal = true)
    {
        if (version == 0 || version == AppDefaults.ExpectedFirmwareVersion)
        {
            return;
        }
        Log2.LogLine(string.Format(Strings.Get(5446), version, AppDefaults.ExpectedFirmwareVersion));
        if (MessageBox.Show(Strings.Get(5382), Strings.Get(4689), MessageBoxButtons.YesNo) == DialogResult.No)
        {
            Application.Exit();
            return;
        }
        try
        {
            // The finally block clears this flag on every path, including a failed upload or a
            // missing resource stream.
            AppState.IsUpdatingFirmware = true;
            try
            {
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(Strings.Get(4673)))
                {
                    // A missing embedded resource means no upload and no message.
                    if (stream != null)
                    {
                        byte[] firmware = new byte[stream.Length];
                        stream.Read(firmware, 0, firmware.Length);
                        Progress<string> progress = new Progress<string>(message => StatusBarUi.SetStatusItem(RalleTra.StatusStripEnum.FwVersion, message, AppDefaults.PassColor, ""));
                        bool uploaded = await Task.Run(() =>
                        {
                            bool result = true;
                            if (useLocal)
                            {
                                result = AppState.Engine.IsReady();
                            }
                            if (result)
                            {
                                result = AppState.Engine.Upload(firmware, progress);
                            }
                            Log2.LogLine(string.Format(Strings.Get(5294), result));
                            return result;
                        });
                        Log2.LogLine(Strings.Get(4720));
                        if (uploaded)
                        {
                            MessageBox.Show(Strings.Get(4712), Strings.Get(4646), MessageBoxButtons.OK);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log2.LogLine(Strings.Get(4821) + ex.Message);
            }
        }
        finally
        {
            AppState.IsUpdatingFirmware = false;
        }
    }
    /// <summary>
    /// Marshals the reset to the UI thread because it redraws the graph and panels.
    /// </summary>
    public static void ResetSettingsOnUiThread()
    {
        RalleTra.SynchronizeInvokeExtensions.InvokeIfRequired<MainForm>(AppState.MainWindow, form => ApplyDefaultSettings());
    }
    /// <summary>
    /// Replaces the whole settings object with defaults, clears the indicators and the measurement
    /// list, and pushes input range and sample rate to the device only when connected.
    /// </summary>
    private static void ApplyDefaultSettings()
    {
        AppState.AppSettings = new RalleTra.Settings();
        ReportLog.Clear();
        ClearMeasurements();
        if (UsbConnection.IsConnected)
        {
            SetMaxInput(AppState.AppSettings.AcqSettings.MaxInput, true, true);
            ChangeSampleRate(AppState.AppSettings.AcqSettings.SampleRate);
        }
        ResultsPanel.UpdateValuesFromSettings(AppState.AppSettings);
        graph.ClearCurves();
        graph.RefreshAxes();
    }
    /// <summary>
    /// LoadXml runs before the assignment, so a failed load leaves the current settings in place
    /// and returns false after logging.
    /// </summary>
    public static bool LoadSettings(string fileName)
    {
        try
        {
            AppState.AppSettings = Utils.LoadXml<RalleTra.Settings>(fileName);
            ResultsPanel.RefreshMeasurementList();
            ResultsPanel.UpdateValuesFromSettings(AppState.AppSettings);
            return true;
        }
        catch (Exception ex)
        {
            Log2.LogLine(Strings.Get(5813) + fileName + Strings.Get(5806) + ex.Message);
        }
        return false;
    }
    /// <summary>
    /// Returns false and logs on any failure; the settings in memory are unchanged.
    /// </summary>
    public static bool SaveSettings(string fileName)
    {
        try
        {
            Utils.SaveXml<RalleTra.Settings>(AppState.AppSettings, fileName);
            return true;
        }
        catch (Exception ex)
        {
            Log2.LogLine(Strings.Get(5813) + fileName + Strings.Get(5957) + ex.Message);
        }
        return false;
    }
    /// <summary>
    /// The value is always stored in the settings. The attenuation indicator depends on whether the
    /// value is one of the right-side bins. The two flags let a caller skip the device call or the
    /// button update.
    /// </summary>
    public static void SetMaxInput(int maxInput, bool applyToDevice = true, bool updateButtons = true)
    {
        AppState.AppSettings.AcqSettings.MaxInput = maxInput;
        if (AppState.Engine.RightBins.Contains(maxInput))
        {
            ReportLog.Add(IndicatorKind.ATTENUATED);
        }
        else
        {
            ReportLog.Remove(IndicatorKind.ATTENUATED);
        }
        if (applyToDevice)
        {
            AppState.Engine.SetInputRange(maxInput);
        }
        if (updateButtons)
        {
            ControlPanelBuilder.SelectInputRangeButton(maxInput);
        }
    }
    /// <summary>
    /// Stops playback first: it cancels, then waits up to 500 ms. Playback's own finally block sets
    /// Idle. Idle tone generation is switched off in the settings. An unsupported rate throws only
    /// after these steps have run.
    /// </summary>
    public static void ChangeSampleRate(int sampleRate)
    {
        playbackCts?.Cancel();
        ControlPanelBuilder.SetButtonOn(ButtonId.OctaveResolutionProgress, false);
        AppState.AppSettings.IdleToneGeneration = false;
        playbackTask?.Wait(500);
        if (!AppState.Engine.SampleRates.Contains(sampleRate))
        {
            throw new CalibrationException(string.Format(Strings.Get(6003), sampleRate));
        }
        AppState.Engine.SetSampleRate(sampleRate);
        ControlPanelBuilder.UpdateSampleRateButtons(sampleRate);
    }
    /// <summary>
    /// Returns silently without a result, outside the frequency view, or for chirp output. A marker
    /// is added over the range only when the dBr axis is on and the V axis is off; any other axis
    /// combination shows a message instead.
    /// </summary>
    public static void ExportFrequencyPlot(double startFreq, double stopFreq)
    {
        if (AppState.CurrentResult == null || AppState.CurrentResult.Settings == null)
        {
            return;
        }
        if (!AppState.AppSettings.UiSettings.IsFreqDisplay())
        {
            return;
        }
        if (AppState.AppSettings.AcqSettings.OutputSource == RalleTra.OutputSources.ExpoChirp)
        {
            return;
        }
        if (ControlPanelBuilder.IsButtonOn(ButtonId.WindowYAxisDbr) && !ControlPanelBuilder.IsButtonOn(ButtonId.WindowYAxisV_pm_1))
        {
            MarkerTable.AddMarker(AppState.CurrentResult.SpectrumLeft, AppState.CurrentResult.Settings.RateToBufferRatio, startFreq, stopFreq, Strings.Get(5893));
            return;
        }
        MessageBox.Show(Strings.Get(5895));
    }
    /// <summary>
    /// Runs the disconnect path, flushes the engine, waits one second, then runs the full connect
    /// path again.
    /// </summary>
    public static async Task RestartDeviceAsync()
    {
        await InitializeDeviceAsync(false);
        AppState.Engine.Flush();
        await Task.Delay(1000);
        await InitializeDeviceAsync(true);
    }
    /// <summary>
    /// Paired with ClearBusyStatus in RunAcquisitionAsync, which locks the menus and run controls
    /// for the length of a run.
    /// </summary>
    public static void ShowBusyStatus()
    {
        MainMenuBuilder.DisableMenus();
        ControlPanelBuilder.StartRunState();
    }
    public static void ClearBusyStatus()
    {
        MainMenuBuilder.EnableMenus();
        ControlPanelBuilder.StopRunState();
    }
    public static void DisableControls()
    {
        ControlPanelBuilder.SetPanelEnabled(false);
    }
    public static void EnableControls()
    {
        ControlPanelBuilder.SetPanelEnabled(true);
    }
    /// <summary>
    /// Makes sure SysFft is listed, clears the history and the curves, then calls StopAsync without
    /// awaiting it. A run in progress therefore restarts with the new settings, and nothing happens
    /// when idle.
    /// </summary>
    public static void SelectMeasurement(int index)
    {
        AddMeasurement(RalleTra.Measurements.SysFft, false);
        ResultsPanel.UpdateValuesFromSettings(AppState.AppSettings);
        SampleHistory.ResetBuffers();
        graph.ClearCurves();
        graph.RefreshAxes();
        StopAsync();
    }
    /// <summary>
    /// Enabling sets the flag and starts playback only from Idle; otherwise the next return to Idle
    /// starts it. Disabling clears the flag and stops playback only if it is currently generating.
    /// </summary>
    public static async void ToggleIdleTone(bool enabled)
    {
        if (enabled)
        {
            AppState.AppSettings.IdleToneGeneration = true;
            if (State == ConnectionState.Idle)
            {
                StartPlayback(null);
            }
            return;
        }
        AppState.AppSettings.IdleToneGeneration = false;
        if (State == ConnectionState.Generating)
        {
            await StopPlaybackAsync();
        }
    }
    /// <summary>
    /// The source is stored and the control panel updated on the UI thread.
    /// </summary>
    public static void SetOutputSource(RalleTra.OutputSources source)
    {
        RalleTra.SynchronizeInvokeExtensions.InvokeIfRequired<MainForm, Task>(AppState.MainWindow, async form =>
        {
            AppState.AppSettings.AcqSettings.OutputSource = source;
            ControlPanelBuilder.SetOutputSourceState(source);
        });
    }
    /// <summary>
    /// Takes BufferSize samples from each array, starting at settings.PreBuf. For example, PreBuf
    /// 1024 and BufferSize 8192 take samples 1024 to 9215. For chirp frequency response it builds
    /// smoothed correction spectra; otherwise it computes windowed FFT magnitudes, accumulating
    /// them when averaging is on. The input spectra are always computed without averaging.
    /// </summary>
    internal static void ProcessSpectra(IProgress<string> progress, RalleTra.AcqSettings settings, AcquisitionResult result)
    {
        double amplitudeCorrection, powerCorrection;
        SpectrumMath.GetWindowFactors(result.Settings.WindowType, out amplitudeCorrection, out powerCorrection);
        double[] left = new double[result.Settings.BufferSize];
        double[] right = new double[result.Settings.BufferSize];
        double[] inputLeft = new double[result.Settings.BufferSize];
        double[] inputRight = new double[result.Settings.BufferSize];
        Array.Copy(result.ResultLeft, settings.PreBuf, left, 0, result.Settings.BufferSize);
        Array.Copy(result.ResultRight, settings.PreBuf, right, 0, result.Settings.BufferSize);
        Array.Copy(result.InputLeft, settings.PreBuf, inputLeft, 0, result.Settings.BufferSize);
        Array.Copy(result.InputRight, settings.PreBuf, inputRight, 0, result.Settings.BufferSize);
        if (result.Settings.OutputSource == RalleTra.OutputSources.ExpoChirp && result.Settings.FrType == RalleTra.FreqResponseType.ExpoChirp)
        {
            // The reference is the right output channel when that option is set, otherwise the
            // left input. With right as the reference, the right channel is compared with itself.
            double[] reference = AppState.AppSettings.FrUseRightChannelAsReference ? right : inputLeft;
            if (progress != null)
            {
                progress.Report(Strings.Get(6087));
            }
            double[] phase;
            SpectrumMath.ComputeCorrectionFilter(result.Settings.SigGenExpoChirpAmpDbv, result.Settings.SampleRate, result.Settings.FrWindowSec, reference, left, out result.SpectrumLeft, out phase);
            // Smoothing width is 1 / FrSmoothingOctavesDenominator octaves; a denominator of 3
            // gives one-third-octave smoothing.
            result.SpectrumLeft = SignalMath.SmoothSpectrum(result.SpectrumLeft, 1.0 / AppState.AppSettings.FrSmoothingOctavesDenominator, result.Settings.SampleRate, result.Settings.RateToBufferRatio);
            SpectrumMath.ComputeCorrectionFilter(result.Settings.SigGenExpoChirpAmpDbv, result.Settings.SampleRate, result.Settings.FrWindowSec, reference, right, out result.SpectrumRight, out phase);
            result.SpectrumRight = SignalMath.SmoothSpectrum(result.SpectrumRight, 1.0 / AppState.AppSettings.FrSmoothingOctavesDenominator, result.Settings.SampleRate, result.Settings.RateToBufferRatio);
            if (progress != null)
            {
                progress.Report(Strings.Get(29871));
            }
        }
        else if (averaging)
        {
            result.SpectrumLeft = SignalExtensions.ApplyUnitaryScale(SignalExtensions.HalfSpectrumScaled(FftHelpers.Fft(SignalExtensions.ToComplexInterleaved(SignalExtensions.ApplyWindow(left, result.Settings.WindowType)))));
            result.SpectrumRight = SignalExtensions.ApplyUnitaryScale(SignalExtensions.HalfSpectrumScaled(FftHelpers.Fft(SignalExtensions.ToComplexInterleaved(SignalExtensions.ApplyWindow(right, result.Settings.WindowType)))));
            // Accumulation happens on the scaled complex spectra before they are turned into
            // magnitudes and scaled by the window's amplitude correction.
            Averaging.AccumulateAverage(ref result.SpectrumLeft, ref result.SpectrumRight);
            result.SpectrumLeft = SignalExtensions.SquareRoot(SignalExtensions.ToMagnitudes(result.SpectrumLeft));
            result.SpectrumRight = SignalExtensions.ToMagnitudes(result.SpectrumRight);
            result.SpectrumLeft = SignalExtensions.Scale(result.SpectrumLeft, amplitudeCorrection);
            result.SpectrumRight = SignalExtensions.Scale(result.SpectrumRight, amplitudeCorrection);
        }
        else
        {
            result.SpectrumLeft = SignalExtensions.ToNormalizedMagnitudes(SignalExtensions.HalfSpectrumScaled(FftHelpers.Fft(SignalExtensions.ToComplexInterleaved(SignalExtensions.ApplyWindow(left, result.Settings.WindowType)))));
            result.SpectrumLeft = SignalExtensions.Scale(result.SpectrumLeft, amplitudeCorrection);
            result.SpectrumRight = SignalExtensions.ToNormalizedMagnitudes(SignalExtensions.HalfSpectrumScaled(FftHelpers.Fft(SignalExtensions.ToComplexInterleaved(SignalExtensions.ApplyWindow(right, result.Settings.WindowType)))));
            result.SpectrumRight = SignalExtensions.Scale(result.SpectrumRight, amplitudeCorrection);
        }
        // Input spectra use the same window and amplitude correction as the plain branch, whatever
        // the mode.
        result.InputSpectrumLeft = SignalExtensions.ToNormalizedMagnitudes(SignalExtensions.HalfSpectrumScaled(FftHelpers.Fft(SignalExtensions.ToComplexInterleaved(SignalExtensions.ApplyWindow(inputLeft, result.Settings.WindowType)))));
        result.InputSpectrumLeft = SignalExtensions.Scale(result.InputSpectrumLeft, amplitudeCorrection);
        result.InputSpectrumRight = SignalExtensions.ToNormalizedMagnitudes(SignalExtensions.HalfSpectrumScaled(FftHelpers.Fft(SignalExtensions.ToComplexInterleaved(SignalExtensions.ApplyWindow(inputRight, result.Settings.WindowType)))));
        result.InputSpectrumRight = SignalExtensions.Scale(result.InputSpectrumRight, amplitudeCorrection);
    }

    /// <summary>
    /// Token sources exist from the start, so every Dispose, Cancel or Token access works before
    /// any run. State starts as Idle, and repeating and averaging start off.
    /// </summary>
    static AcquisitionController()
    {
        acquisitionCts = new CancellationTokenSource();
        playbackCts = new CancellationTokenSource();
        monitorCts = new CancellationTokenSource();
        repeating = false;
        state = ConnectionState.Idle;
        averaging = false;
    }
}
