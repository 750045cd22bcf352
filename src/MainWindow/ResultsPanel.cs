/*
 * Builds and drives the measurement-results area of the main window: a fixed horizontal split
 * whose top half holds a flow panel of UiListItem tiles, one per entry in
 * AppState.AppSettings.MeasurementList. BuildLayout must run first because it attaches the static
 * split container and flow panel to the main window. After that, RefreshMeasurementList rebuilds
 * the tiles from settings. UpdateValuesFromSettings fills in the tiles that depend only on
 * settings, and UpdateMeasurementValues fills in the tiles computed from each acquired spectrum.
 * Both update methods find a tile's measurement by converting its Header text back through
 * MeasurementLabels.FromLabel. Clicking the panel background opens a selection dialog that edits
 * the list and triggers a recompute.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RalleTra;

/// <summary>
/// Static holder for the results UI; every member works on the two static controls below, so there
/// is exactly one results panel per process.
/// </summary>
internal static class ResultsPanel
{
    /// <summary>
    /// Created when the type is initialised but only shown once BuildLayout adds it to the main
    /// splitter's Panel2; Panel1 hosts the tiles and Panel2 is handed out through GetRightPanel.
    /// </summary>
    private static SplitContainer splitContainer = new SplitContainer();
    /// <summary>
    /// Container for the tiles; each child is assumed to be a UiListItem, since ResizeListItems and
    /// both update methods cast every child without checking.
    /// </summary>
    private static FlowLayoutPanel flowLayoutPanel = new FlowLayoutPanel();

    /// <summary>
    /// Inner padding of the flow panel in pixels, applied on all four sides in BuildLayout.
    /// </summary>
    public const int PanelPadding = 10;

    /// <summary>
    /// Gate for computed values: only Available lets a result through, and any other state turns
    /// each value into NaN so the tile shows a placeholder.
    /// </summary>
    private enum ValueState
    {
        Unavailable,
        Available,
        Pending
    }

    /// <summary>
    /// One-time setup that docks the split container into the main window, nests the flow panel in
    /// its top half and sizes the tiles; the other methods assume this has already run.
    /// </summary>
    public static void BuildLayout()
    {
        splitContainer.Orientation = Orientation.Horizontal;
        AppState.MainWindow.MainSplitter.Panel2.Controls.Add(splitContainer);
        // The background colour is chosen by casting the graph's ColorTheme enum to an index into
        // GraphView.BackgroundColors, so both halves match the graph view's theme.
        splitContainer.Panel1.BackColor = GraphView.BackgroundColors[(int)AppState.MainWindow.GraphDisplay.ColorTheme];
        splitContainer.Panel2.BackColor = GraphView.BackgroundColors[(int)AppState.MainWindow.GraphDisplay.ColorTheme];
        splitContainer.Dock = DockStyle.Fill;
        splitContainer.Panel1.Controls.Add(flowLayoutPanel);
        flowLayoutPanel.Dock = DockStyle.Fill;
        flowLayoutPanel.Padding = new Padding(PanelPadding);
        flowLayoutPanel.AllowDrop = true;
        splitContainer.BackColor = Color.Black;
        splitContainer.IsSplitterFixed = true; // Splitter bar can no longer be moved
        // A click on empty panel space, not on a tile, opens the measurement selection dialog;
        // each call of BuildLayout adds another subscription.
        flowLayoutPanel.Click += new System.EventHandler(FlowLayoutPanel_Click);

        // Sets the splitter height and draws the logo background even before any tiles exist.
        ResizeListItems();
    }

    // Fill the measurement panel
    public static void RefreshMeasurementList()
    {
        // Every old tile is dropped before new ones are created, so the panel always mirrors the
        // settings list exactly, in the same order.
        flowLayoutPanel.Controls.Clear();
        flowLayoutPanel.SuspendLayout();

        // Each tile's Header is the display label of its measurement; the update methods rely on
        // FromLabel turning this label back into the same enum value.
        for (int i = 0; i < AppState.AppSettings.MeasurementList.Count; i++)
            flowLayoutPanel.Controls.Add(new UiListItem() { Header = MeasurementLabels.ToLabel(AppState.AppSettings.MeasurementList[i]) });

        // Resizing happens while layout is still suspended, so the new tiles are laid out once, at
        // their final width, when ResumeLayout runs.
        ResizeListItems();
        flowLayoutPanel.ResumeLayout();
    }

    // Opens a selection dialog
    private static void FlowLayoutPanel_Click(object sender, EventArgs e)
    {
        // A new dialog is built on each click, and the current selection is handed to it before it
        // is shown.
        var frm = new DlgAddMeasurements();
        frm.selectedMeasurements = AppState.AppSettings.MeasurementList;
        // Called after selectedMeasurements is assigned so the dialog's controls can reflect the
        // current list when it opens.
        frm.JamStateToControls();
        // Cancelling leaves settings and tiles untouched; only OK applies the edited list.
        if (frm.ShowDialog() == DialogResult.OK)
        {
            AppState.AppSettings.MeasurementList = frm.selectedMeasurements;
            // Order matters: the tiles must be rebuilt before either update pass, because both
            // passes walk the existing child controls and would otherwise fill the old tiles.
            RefreshMeasurementList();
            UpdateValuesFromSettings(AppState.AppSettings);
            // Passing null asks AcquisitionController to reprocess, which is expected to call back
            // into UpdateMeasurementValues so the new tiles receive computed values.
            AcquisitionController.ProcessCapture(null);
        }
    }

    /// <summary>
    /// Exposes the top half of the split, the one that holds the tile flow panel.
    /// </summary>
    public static Panel GetLeftPanel()
    {
        return splitContainer.Panel1;
    }

    /// <summary>
    /// Exposes the bottom half of the split; nothing in this class places controls there.
    /// </summary>
    public static Panel GetRightPanel()
    {
        return splitContainer.Panel2;
    }

    // Controls the size of the measurement items
    public static void ResizeListItems()
    {
        // Subtracted from the panel width before the tile count per row is computed, leaving room
        // for padding and a scroll bar.
        const int margin = 20;
        int w = flowLayoutPanel.Width - margin;

        // Each tile is counted as MinimumWidth plus 2 pixels of spacing; for example, with w = 600
        // and a MinimumWidth of 98, 600 / 100 gives 6 tiles per row.
        double itemsPerRow = System.Math.Floor((double)w / (UiListItem.MinimumWidth + 2));

        // Spreads the free width evenly across the tiles in a row: continuing the example,
        // floor(600 / 6) − 2 = 98 pixels per tile.
        int maxItemWidth = (int)(System.Math.Floor((double)w / (int)itemsPerRow) - 2);
        int newWidth = maxItemWidth;

        // Clamps the width so tiles never shrink below their minimum even when only a fraction of
        // one fits in the panel.
        if (newWidth < UiListItem.MinimumWidth)
            newWidth = UiListItem.MinimumWidth;

        // Every tile gets the same width, so rows line up in a grid.
        for (int i = 0; i < flowLayoutPanel.Controls.Count; i++)
            ((UiListItem)flowLayoutPanel.Controls[i]).SetWidth(newWidth);

        // Rows are rounded up: 8 tiles at 6 per row give ceil(8 / 6) = 2 rows.
        int rowsNeeded = (int)System.Math.Ceiling((double)flowLayoutPanel.Controls.Count / itemsPerRow);
        // A fresh tile is created only to read its default Height, which is used as the row
        // height.
        UiListItem i2 = new UiListItem();
        // This needs to be much smarter
        try
        {
            // The top half is made 10% taller than the rows need: 2 rows of a 50-pixel tile give
            // round(2 × 50 × 1.1) = 110 pixels. WinForms throws when the distance falls outside
            // the container's allowed range.
            splitContainer.SplitterDistance = (int)System.Math.Round(rowsNeeded * (double)i2.Height * 1.1);
        }
        catch (System.Exception)
        {
            // Ignore if window size is too small
        }

        // Crappy way to display the RalleTra logo
        Bitmap bitmap1 = new Bitmap(flowLayoutPanel.Width, flowLayoutPanel.Height);
        // The "RalleTra" text is drawn centred in DimGray on a bitmap the size of the panel, and
        // it shows behind the tiles as a watermark; a new bitmap is made on every resize.
        using (Graphics graphics1 = Graphics.FromImage(bitmap1))
        {
            StringFormat stringFormat = new StringFormat()
            {
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Center
            };
            // Uses the UiDefines background font family at 20 points.
            Font font1 = new Font(UiDefines.BackgroundFont, 20f);

            graphics1.DrawString("RalleTra", font1, Brushes.DimGray, bitmap1.Width / 2, bitmap1.Height / 2, stringFormat);
        }
        // Replaces any earlier background bitmap so the watermark stays centred after the panel
        // size changes.
        flowLayoutPanel.BackgroundImage = bitmap1;
    }

    // Update the results for each of the items
    public static void UpdateValuesFromSettings(Settings settings)
    {
        // All tile writes are marshalled onto the main window's UI thread through
        // InvokeIfRequired, so this method can be called from a non-UI thread.
        SynchronizeInvokeExtensions.InvokeIfRequired(AppState.MainWindow, form =>
        {
            for (int index = 0; index < flowLayoutPanel.Controls.Count; index++)
            {
                // The measurement is recovered from the tile's visible label, so a tile whose
                // header does not round-trip through FromLabel gets no update here.
                Measurements m = MeasurementLabels.FromLabel(((UiListItem)flowLayoutPanel.Controls[index]).Header);

                switch (m)
                {
                    case (Measurements.SysFft):
                        // Shows the FFT length in units of 1024 points, formatted to one decimal
                        // place with a "kpoints" suffix.
                        double d = settings.AcqSettings.BufferSize / 1024;
                        ((UiListItem)flowLayoutPanel.Controls[index]).Data = string.Format("{0:0.0} kpoints", d);
                        break;
                    case (Measurements.SysResolution):
                        ((UiListItem)flowLayoutPanel.Controls[index]).Data = string.Format("{0:0.0} Hz", settings.AcqSettings.RateToBufferRatio);
                        break;
                    case (Measurements.Averages):
                        // Averaging values of 0 and 1 both show the no-averaging text; larger
                        // values show the current SampleHistory.SampleCount against the configured
                        // averaging count.
                        if (settings.Averaging == 0)
                            ((UiListItem)flowLayoutPanel.Controls[index]).Data = ResultsPanelText.NoAveraging;
                        else if (settings.Averaging == 1)
                            ((UiListItem)flowLayoutPanel.Controls[index]).Data = ResultsPanelText.NoAveraging;
                        else
                            ((UiListItem)flowLayoutPanel.Controls[index]).Data = string.Format(ResultsPanelText.Times, SampleHistory.SampleCount, settings.Averaging);
                        break;
                    case (Measurements.SysGen1):
                    {
                        double f1 = settings.AcqSettings.SigGen1FreqHz;
                        // With RoundFreqs set, the displayed generator frequency is snapped
                        // through SpectrumMath.RoundToGrid using the sample rate and buffer size,
                        // so the tile shows the value the generator will actually use rather than
                        // the requested one.
                        if (settings.AcqSettings.RoundFreqs)
                            f1 = SpectrumMath.RoundToGrid(
                                settings.AcqSettings.SigGen1FreqHz,
                                settings.AcqSettings.SampleRate,
                                settings.AcqSettings.BufferSize);
                        ((UiListItem)flowLayoutPanel.Controls[index]).Data = Utils.ToCompactString(f1, 5) + Environment.NewLine +
                            string.Format(ResultsPanelText.Db, UnitConversion.ToDacUnits(settings.AcqSettings.SigGen1AmpDbv)) + UnitConversion.GetUnitLabel(AppState.AppSettings.UiSettings.DacUnits);
                        break;
                    }
                    case (Measurements.SysGen2):
                    {
                        // Same as the first generator, but reads the second generator's frequency
                        // and level settings.
                        double f1 = settings.AcqSettings.SigGen2FreqHz;
                        if (settings.AcqSettings.RoundFreqs)
                            f1 = SpectrumMath.RoundToGrid(
                                settings.AcqSettings.SigGen2FreqHz,
                                settings.AcqSettings.SampleRate,
                                settings.AcqSettings.BufferSize);
                        ((UiListItem)flowLayoutPanel.Controls[index]).Data = Utils.ToCompactString(f1, 5) + Environment.NewLine +
                            string.Format(ResultsPanelText.Db, UnitConversion.ToDacUnits(settings.AcqSettings.SigGen2AmpDbv)) + UnitConversion.GetUnitLabel(AppState.AppSettings.UiSettings.DacUnits);
                        break;
                    }
                    case (Measurements.SysGenExpoChirp):
                        ((UiListItem)flowLayoutPanel.Controls[index]).Data = settings.AcqSettings.FrType.ToString() + Environment.NewLine +
                            string.Format(ResultsPanelText.Db, UnitConversion.ToDacUnits(settings.AcqSettings.SigGenExpoChirpAmpDbv)) + UnitConversion.GetUnitLabel(AppState.AppSettings.UiSettings.DacUnits);
                        break;
                    case (Measurements.SysGenWhiteNoise):
                        ((UiListItem)flowLayoutPanel.Controls[index]).Data = ResultsPanelText.WhiteNoise + Environment.NewLine +
                            string.Format(ResultsPanelText.Db, UnitConversion.ToDacUnits(settings.AcqSettings.SigGenWhiteNoiseAmpDbv)) + UnitConversion.GetUnitLabel(AppState.AppSettings.UiSettings.DacUnits);
                        break;
                    case (Measurements.SysGenMultitone):
                        ((UiListItem)flowLayoutPanel.Controls[index]).Data = ResultsPanelText.Multitone + Environment.NewLine +
                            string.Format(ResultsPanelText.Db, UnitConversion.ToDacUnits(settings.AcqSettings.SigGenMultitoneAmpDbv)) + UnitConversion.GetUnitLabel(AppState.AppSettings.UiSettings.DacUnits);
                        break;
                    // Computed measurements are skipped here; UpdateMeasurementValues fills them
                    // from spectrum data.
                    default:
                        break;
                }
            }
        });
    }

    /// <summary>
    /// Turns NaN, which the update pass uses for unavailable values, into "?"; any other value is
    /// formatted with the given numeric format string.
    /// </summary>
    static string FormatString(double data, string format)
    {
        if (double.IsNaN(data))
            return "?";
        else
            return data.ToString(format);
    }

    /// <summary>
    /// Computes every spectrum-based tile from one acquisition result, again on the UI thread; bufs
    /// supplies the spectra and the bin spacing, while start and stop frequencies, load impedance
    /// and output source come from AppState.AppSettings.
    /// </summary>
    public static void UpdateMeasurementValues(AcquisitionResult bufs)
    {
        SynchronizeInvokeExtensions.InvokeIfRequired(AppState.MainWindow, form =>
        {
            try
            {
                ValueState state = ValueState.Available;
                // With a multitone output, every computed value is forced to NaN, so those tiles
                // show a placeholder and not a result.
                if (AppState.AppSettings.AcqSettings.OutputSource == OutputSources.Multitone)
                    state = ValueState.Pending;

                for (int j = 0; j < flowLayoutPanel.Controls.Count; j++)
                {
                    // With no left spectrum there is nothing to measure: each tile is set to "?"
                    // except those whose header contains "indow", which keep their current text.
                    if (bufs.SpectrumLeft == null)
                    {
                        if (!((UiListItem)(flowLayoutPanel.Controls[j])).Header.Contains("indow"))
                            ((UiListItem)(flowLayoutPanel.Controls[j])).Data = "?";
                        continue;
                    }

                    // OK, this is not super smart, could be optimized
                    // Do measurements in the panel
                    double leftFundHz = SpectrumMath.FindPeakFrequency(bufs.SpectrumLeft, bufs.Settings.RateToBufferRatio, 10, 20e3);
                    // Both channels' fundamentals are searched only between 10 Hz and 20 kHz, and
                    // the search is repeated for every tile in the loop.
                    double rightFundHz = SpectrumMath.FindPeakFrequency(bufs.SpectrumRight, bufs.Settings.RateToBufferRatio, 10, 20e3);
                    double ret = double.NaN;

                    // Search window of 60% to 140% around the detected peak
                    double fundLimLo = 0.6;
                    // Bins from 0.6× to 1.4× the detected fundamental are treated as the
                    // fundamental's band; a 1 kHz peak gives a band of 600 Hz to 1400 Hz.
                    double fundLimHi = 1.4;

                    // Only the equivalent noise bandwidth is kept; it is taken from the window
                    // type of AppState.CurrentResult rather than from bufs.Settings, and only the
                    // RMS cases use it.
                    SpectrumMath.GetWindowFactors(AppState.CurrentResult.Settings.WindowType, out _, out double enbw);
                    // Each case follows the same pattern: compute a value from the matching
                    // channel, replace it with NaN unless the state is Available, then format it
                    // into the tile with a unit and trailing line breaks that keep tile heights
                    // equal.
                    switch (MeasurementLabels.FromLabel(((UiListItem)(flowLayoutPanel.Controls[j])).Header))
                    {
                        case (Measurements.LThdDb):
                            // Distortion ratio measured up to MeasureStopFreq, excluding the
                            // fundamental band above, then converted to dB.
                            ret = SignalExtensions.ToDecibels(SpectrumMath.ComputeThd(bufs.SpectrumLeft, bufs.Settings.RateToBufferRatio, AppState.AppSettings.MeasureStopFreq, leftFundHz * fundLimLo, leftFundHz * fundLimHi));
                            if (state != ValueState.Available)
                                ret = double.NaN;
                            ((UiListItem)(flowLayoutPanel.Controls[j])).Data = FormatString(ret, "0.00") + ResultsPanelText.Db_Unit + "\n" + "\n";
                            break;
                        case (Measurements.RThdDb):
                            ret = SignalExtensions.ToDecibels(SpectrumMath.ComputeThd(bufs.SpectrumRight, bufs.Settings.RateToBufferRatio, AppState.AppSettings.MeasureStopFreq, rightFundHz * fundLimLo, rightFundHz * fundLimHi));
                            if (state != ValueState.Available)
                                ret = double.NaN;
                            ((UiListItem)(flowLayoutPanel.Controls[j])).Data = FormatString(ret, "0.00") + ResultsPanelText.Db_Unit + "\n" + "\n";
                            break;
                        case (Measurements.LThdPct):
                            // Percent variant of the THD tile: the dB value is passed through
                            // RatioToPercent and shown with one decimal place.
                            ret = ArrayHelpers.RatioToPercent(SignalExtensions.ToDecibels(SpectrumMath.ComputeThd(bufs.SpectrumLeft, bufs.Settings.RateToBufferRatio, AppState.AppSettings.MeasureStopFreq, leftFundHz * fundLimLo, leftFundHz * fundLimHi)));
                            if (state != ValueState.Available)
                                ret = double.NaN;
                            ((UiListItem)(flowLayoutPanel.Controls[j])).Data = FormatString(ret, "0.0") + ResultsPanelText.Percent_Unit + "\n" + "\n";
                            break;
                        case (Measurements.RThdPct):
                            ret = ArrayHelpers.RatioToPercent(SignalExtensions.ToDecibels(SpectrumMath.ComputeThd(bufs.SpectrumRight, bufs.Settings.RateToBufferRatio, AppState.AppSettings.MeasureStopFreq, rightFundHz * fundLimLo, rightFundHz * fundLimHi)));
                            if (state != ValueState.Available)
                                ret = double.NaN;
                            ((UiListItem)(flowLayoutPanel.Controls[j])).Data = FormatString(ret, "0.0") + ResultsPanelText.Percent_Unit + "\n" + "\n";
                            break;
                        case (Measurements.LThdnDb):
                            // Unlike THD, this ratio also takes MeasureStartFreq, so it covers the
                            // whole start-to-stop band minus the fundamental band.
                            ret = SignalExtensions.ToDecibels(SpectrumMath.ComputeHarmonicRatio(bufs.SpectrumLeft, bufs.Settings.RateToBufferRatio, AppState.AppSettings.MeasureStartFreq, AppState.AppSettings.MeasureStopFreq, leftFundHz * fundLimLo, leftFundHz * fundLimHi));
                            if (state != ValueState.Available)
                                ret = double.NaN;
                            ((UiListItem)(flowLayoutPanel.Controls[j])).Data = FormatString(ret, "0.00") + ResultsPanelText.Db_Unit + "\n" + "\n";
                            break;
                        case (Measurements.RThdnDb):
                            ret = SignalExtensions.ToDecibels(SpectrumMath.ComputeHarmonicRatio(bufs.SpectrumRight, bufs.Settings.RateToBufferRatio, AppState.AppSettings.MeasureStartFreq, AppState.AppSettings.MeasureStopFreq, rightFundHz * fundLimLo, rightFundHz * fundLimHi));
                            if (state != ValueState.Available)
                                ret = double.NaN;
                            ((UiListItem)(flowLayoutPanel.Controls[j])).Data = FormatString(ret, "0.00") + ResultsPanelText.Db_Unit + "\n" + "\n";
                            break;
                        case (Measurements.LThdnPct):
                            ret = ArrayHelpers.RatioToPercent(SignalExtensions.ToDecibels(SpectrumMath.ComputeHarmonicRatio(bufs.SpectrumLeft, bufs.Settings.RateToBufferRatio, AppState.AppSettings.MeasureStartFreq, AppState.AppSettings.MeasureStopFreq, leftFundHz * fundLimLo, leftFundHz * fundLimHi)));
                            if (state != ValueState.Available)
                                ret = double.NaN;
                            ((UiListItem)(flowLayoutPanel.Controls[j])).Data = FormatString(ret, "0.0") + ResultsPanelText.Percent_Unit + "\n" + "\n";
                            break;
                        case (Measurements.RThdnPct):
                            ret = ArrayHelpers.RatioToPercent(SignalExtensions.ToDecibels(SpectrumMath.ComputeHarmonicRatio(bufs.SpectrumRight, bufs.Settings.RateToBufferRatio, AppState.AppSettings.MeasureStartFreq, AppState.AppSettings.MeasureStopFreq, rightFundHz * fundLimLo, rightFundHz * fundLimHi)));
                            if (state != ValueState.Available)
                                ret = double.NaN;
                            ((UiListItem)(flowLayoutPanel.Controls[j])).Data = FormatString(ret, "0.0") + ResultsPanelText.Percent_Unit + "\n" + "\n";
                            break;
                        case (Measurements.LPwrWatts):
                            // Power is derived as the squared band amplitude divided by the load:
                            // 2 V into 8 Ω gives 4 / 8 = 0.5 W. The impedance is also printed in
                            // the tile text.
                            ret = SpectrumMath.ComputeWindowedPower(bufs.SpectrumLeft, bufs.Settings.RateToBufferRatio, AppState.AppSettings.MeasureStartFreq, AppState.AppSettings.MeasureStopFreq);
                            ret = ret * ret / AppState.AppSettings.LoadImpedance;
                            // NaN here reaches ToPrefixedString directly, not through
                            // FormatString.
                            if (state != ValueState.Available)
                                ret = double.NaN;
                            ((UiListItem)(flowLayoutPanel.Controls[j])).Data = string.Format(ResultsPanelText.Watts, Utils.ToPrefixedString(ret, 3), AppState.AppSettings.LoadImpedance);
                            break;
                        case (Measurements.RPwrWatts):
                            ret = SpectrumMath.ComputeWindowedPower(bufs.SpectrumRight, bufs.Settings.RateToBufferRatio, AppState.AppSettings.MeasureStartFreq, AppState.AppSettings.MeasureStopFreq);
                            ret = ret * ret / AppState.AppSettings.LoadImpedance;
                            if (state != ValueState.Available)
                                ret = double.NaN;
                            ((UiListItem)(flowLayoutPanel.Controls[j])).Data = string.Format(ResultsPanelText.Watts, Utils.ToPrefixedString(ret, 3), AppState.AppSettings.LoadImpedance);
                            break;
                        case (Measurements.LPeakVrms):
                            // The band amplitude is taken to dB and then back through FromDecibels
                            // before it is shown in engineering notation as a peak-volt value.
                            ret = SignalExtensions.ToDecibels(SpectrumMath.ComputeWindowedPower(bufs.SpectrumLeft, bufs.Settings.RateToBufferRatio, AppState.AppSettings.MeasureStartFreq, AppState.AppSettings.MeasureStopFreq));
                            if (state != ValueState.Available)
                                ret = double.NaN;
                            ((UiListItem)(flowLayoutPanel.Controls[j])).Data = Utils.ToEngineeringString(SignalExtensions.FromDecibels(ret), 3) + ResultsPanelText.Vp_Unit + "\n" + "\n";
                            break;
                        case (Measurements.RPeakVrms):
                            ret = SignalExtensions.ToDecibels(SpectrumMath.ComputeWindowedPower(bufs.SpectrumRight, bufs.Settings.RateToBufferRatio, AppState.AppSettings.MeasureStartFreq, AppState.AppSettings.MeasureStopFreq));
                            if (state != ValueState.Available)
                                ret = double.NaN;
                            ((UiListItem)(flowLayoutPanel.Controls[j])).Data = Utils.ToEngineeringString(SignalExtensions.FromDecibels(ret), 3) + ResultsPanelText.Vp_Unit + "\n" + "\n";
                            break;
                        case (Measurements.LPeakDbv):
                            // Same band amplitude as the peak-volt tile, shown directly in dBV.
                            ret = SignalExtensions.ToDecibels(SpectrumMath.ComputeWindowedPower(bufs.SpectrumLeft, bufs.Settings.RateToBufferRatio, AppState.AppSettings.MeasureStartFreq, AppState.AppSettings.MeasureStopFreq));
                            if (state != ValueState.Available)
                                ret = double.NaN;
                            ((UiListItem)(flowLayoutPanel.Controls[j])).Data = FormatString(ret, "0.00") + ResultsPanelText.Dbv_Unit + "\n" + "\n";
                            break;
                        case (Measurements.RPeakDbv):
                            ret = SignalExtensions.ToDecibels(SpectrumMath.ComputeWindowedPower(bufs.SpectrumRight, bufs.Settings.RateToBufferRatio, AppState.AppSettings.MeasureStartFreq, AppState.AppSettings.MeasureStopFreq));
                            if (state != ValueState.Available)
                                ret = double.NaN;
                            ((UiListItem)(flowLayoutPanel.Controls[j])).Data = FormatString(ret, "0.00") + ResultsPanelText.Dbv_Unit + "\n" + "\n";
                            break;
                        case (Measurements.LRmsDbv):
                            // RMS level sums the bin powers between the start and stop frequencies
                            // with the window's ENBW and the two trailing zero arguments, then
                            // converts the sum to dBV.
                            ret = SignalExtensions.ToDecibels(
                                SpectrumMath.SumBandPower(bufs.SpectrumLeft, bufs.Settings.RateToBufferRatio, enbw, AppState.AppSettings.MeasureStartFreq, AppState.AppSettings.MeasureStopFreq, 0, 0));
                            if (state != ValueState.Available)
                                ret = double.NaN;
                            ((UiListItem)(flowLayoutPanel.Controls[j])).Data = FormatString(ret, "0.00") + ResultsPanelText.Dbv_Unit + "\n" + "\n";
                            break;
                        case (Measurements.RRmsDbv):
                            ret = SignalExtensions.ToDecibels(
                                SpectrumMath.SumBandPower(bufs.SpectrumRight, bufs.Settings.RateToBufferRatio, enbw, AppState.AppSettings.MeasureStartFreq, AppState.AppSettings.MeasureStopFreq, 0, 0));
                            if (state != ValueState.Available)
                                ret = double.NaN;
                            ((UiListItem)(flowLayoutPanel.Controls[j])).Data = FormatString(ret, "0.00") + ResultsPanelText.Dbv_Unit + "\n" + "\n";
                            break;
                        case (Measurements.LRmsDbu):
                            // The dBV RMS value is passed through UnitConversion.DbToLinear with
                            // the Dbu unit before it is formatted and labelled.
                            ret = UnitConversion.DbToLinear(SignalExtensions.ToDecibels(
                                SpectrumMath.SumBandPower(bufs.SpectrumLeft, bufs.Settings.RateToBufferRatio, enbw, AppState.AppSettings.MeasureStartFreq, AppState.AppSettings.MeasureStopFreq, 0, 0)),
                                AmplitudeUnits.Dbu);
                            if (state != ValueState.Available)
                                ret = double.NaN;
                            ((UiListItem)(flowLayoutPanel.Controls[j])).Data = FormatString(ret, "0.00") + ResultsPanelText.Dbu_Unit + UnitConversion.GetUnitLabel(AmplitudeUnits.Dbu);
                            break;
                        case (Measurements.RRmsDbu):
                            ret = UnitConversion.DbToLinear(SignalExtensions.ToDecibels(
                                SpectrumMath.SumBandPower(bufs.SpectrumRight, bufs.Settings.RateToBufferRatio, enbw, AppState.AppSettings.MeasureStartFreq, AppState.AppSettings.MeasureStopFreq, 0, 0)),
                                AmplitudeUnits.Dbu);
                            if (state != ValueState.Available)
                                ret = double.NaN;
                            ((UiListItem)(flowLayoutPanel.Controls[j])).Data = FormatString(ret, "0.00") + ResultsPanelText.Dbu_Unit + UnitConversion.GetUnitLabel(AmplitudeUnits.Dbu);
                            break;
                        case (Measurements.LRmsDbr):
                            // Same conversion path as dBu, using the Dbr unit.
                            ret = UnitConversion.DbToLinear(SignalExtensions.ToDecibels(
                                SpectrumMath.SumBandPower(bufs.SpectrumLeft, bufs.Settings.RateToBufferRatio, enbw, AppState.AppSettings.MeasureStartFreq, AppState.AppSettings.MeasureStopFreq, 0, 0)),
                                AmplitudeUnits.Dbr);
                            if (state != ValueState.Available)
                                ret = double.NaN;
                            ((UiListItem)(flowLayoutPanel.Controls[j])).Data = FormatString(ret, "0.00") + ResultsPanelText.Dbr_Unit + UnitConversion.GetUnitLabel(AmplitudeUnits.Dbr);
                            break;
                        case (Measurements.RRmsDbr):
                            ret = UnitConversion.DbToLinear(SignalExtensions.ToDecibels(
                                SpectrumMath.SumBandPower(bufs.SpectrumRight, bufs.Settings.RateToBufferRatio, enbw, AppState.AppSettings.MeasureStartFreq, AppState.AppSettings.MeasureStopFreq, 0, 0)),
                                AmplitudeUnits.Dbr);
                            if (state != ValueState.Available)
                                ret = double.NaN;
                            ((UiListItem)(flowLayoutPanel.Controls[j])).Data = FormatString(ret, "0.00") + ResultsPanelText.Dbr_Unit + UnitConversion.GetUnitLabel(AmplitudeUnits.Dbr);
                            break;
                        case (Measurements.LSnrDb):
                            // Noise ratio over the measurement band, with the 0.6× to 1.4×
                            // fundamental band excluded, shown in dB.
                            ret = SignalExtensions.ToDecibels(SpectrumMath.ComputeNoiseRatio(bufs.SpectrumLeft, bufs.Settings.RateToBufferRatio, AppState.AppSettings.MeasureStartFreq, AppState.AppSettings.MeasureStopFreq, leftFundHz * fundLimLo, leftFundHz * fundLimHi));
                            if (state != ValueState.Available)
                                ret = double.NaN;
                            ((UiListItem)(flowLayoutPanel.Controls[j])).Data = FormatString(ret, "0.00") + ResultsPanelText.Db_Unit + "\n" + "\n";
                            break;
                        case (Measurements.RSnrDb):
                            ret = SignalExtensions.ToDecibels(SpectrumMath.ComputeNoiseRatio(bufs.SpectrumRight, bufs.Settings.RateToBufferRatio, AppState.AppSettings.MeasureStartFreq, AppState.AppSettings.MeasureStopFreq, rightFundHz * fundLimLo, rightFundHz * fundLimHi));
                            if (state != ValueState.Available)
                                ret = double.NaN;
                            ((UiListItem)(flowLayoutPanel.Controls[j])).Data = FormatString(ret, "0.00") + ResultsPanelText.Db_Unit + "\n" + "\n";
                            break;
                        case (Measurements.LNoiseMDist):
                            // Absolute noise-plus-distortion power over the band, with the
                            // fundamental band excluded, shown in dBV rather than as a ratio.
                            ret = SignalExtensions.ToDecibels(SpectrumMath.ComputeNoisePower(bufs.SpectrumLeft, bufs.Settings.RateToBufferRatio, AppState.AppSettings.MeasureStartFreq, AppState.AppSettings.MeasureStopFreq, leftFundHz * fundLimLo, leftFundHz * fundLimHi));
                            if (state != ValueState.Available)
                                ret = double.NaN;
                            ((UiListItem)(flowLayoutPanel.Controls[j])).Data = FormatString(ret, "0.00") + ResultsPanelText.Dbv_Unit + "\n" + "\n";
                            break;
                        case (Measurements.RNoiseMDist):
                            ret = SignalExtensions.ToDecibels(SpectrumMath.ComputeNoisePower(bufs.SpectrumRight, bufs.Settings.RateToBufferRatio, AppState.AppSettings.MeasureStartFreq, AppState.AppSettings.MeasureStopFreq, rightFundHz * fundLimLo, rightFundHz * fundLimHi));
                            if (state != ValueState.Available)
                                ret = double.NaN;
                            ((UiListItem)(flowLayoutPanel.Controls[j])).Data = FormatString(ret, "0.00") + ResultsPanelText.Dbv_Unit + "\n" + "\n";
                            break;
                        case (Measurements.LGainDb):
                            // Gain compares the output spectrum with the input spectrum in a
                            // narrower ±10% band around the fundamental: 1 kHz gives 900 Hz to
                            // 1100 Hz.
                            ret = SignalExtensions.ToDecibels(SpectrumMath.ComputeTransferRatio(bufs.SpectrumLeft, bufs.InputSpectrumLeft, bufs.Settings.RateToBufferRatio, leftFundHz * 0.9, leftFundHz * 1.1));
                            if (state != ValueState.Available)
                                ret = double.NaN;
                            ((UiListItem)(flowLayoutPanel.Controls[j])).Data = FormatString(ret, "0.00") + ResultsPanelText.Db_Unit + "\n" + "\n";
                            break;
                        case (Measurements.RGainDb):
                            ret = SignalExtensions.ToDecibels(SpectrumMath.ComputeTransferRatio(bufs.SpectrumRight, bufs.InputSpectrumRight, bufs.Settings.RateToBufferRatio, rightFundHz * 0.9, rightFundHz * 1.1));
                            if (state != ValueState.Available)
                                ret = double.NaN;
                            ((UiListItem)(flowLayoutPanel.Controls[j])).Data = FormatString(ret, "0.00") + ResultsPanelText.Db_Unit + "\n" + "\n";
                            break;
                        // Tiles computed from settings alone are left as UpdateValuesFromSettings
                        // set them.
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the whole pass, so tiles after the failing one keep their
                // previous values; the message is only logged.
                Log2.LogLine(ResultsPanelText.Exception + ex.Message);
            }
        });
    }

    // Saves the plot area to an image file
    static public void SaveResultsImage()
    {
        // Captures a fixed 800 × 400 pixel area of the main splitter's Panel2, the area this class
        // fills, and writes it as PNG data to the path held in ResultsPanelText.TestJpg.
        Bitmap bitmap1 = new Bitmap(800, 400);
        AppState.MainWindow.MainSplitter.Panel2.DrawToBitmap(bitmap1, new Rectangle(0, 0, 800, 400));
        bitmap1.Save(ResultsPanelText.TestJpg, System.Drawing.Imaging.ImageFormat.Png);
    }
}
