/*
 * Wraps a ZedGraph control that plots magnitude, phase and limit-mask traces with text and box
 * overlays. InitializeChart must run first, because it creates the control that every other method
 * uses. Axis titles, scale types and ranges come from the application's UI settings through
 * ApplyAxisSettings, and RefreshAxes then locks those ranges and redraws. AddTrace and
 * AddMaskTrace keep the latest list per trace type, so PlotTraces can check the left and right
 * traces against limits loaded by LimitLoader and stamp a PASS or FAIL verdict. Colours come from
 * two-entry palettes indexed by ColorTheme.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZedGraph;

class GraphView
{
    private ZedGraphControl m_PlotGraph;
    /// <summary>
    /// Hold the most recent list added for each trace type. PlotTraces reads m_left and m_right, so
    /// those must have been set by AddTrace before a channel is checked.
    /// </summary>
    PointPairList m_left, m_right;
    PointPairList leftPhase, rightPhase;
    PointPairList m_high, m_low;

    /// <summary>
    /// Each palette has exactly two entries indexed by (int)ColorTheme: index 0 pairs a black
    /// background with white text, and index 1 is the inverse. A theme value outside 0 or 1 throws
    /// IndexOutOfRangeException.
    /// </summary>
    public static Color[] BackgroundColors = new Color[] { Color.Black, Color.White };

    public static Color[] AltBackgroundColors = new Color[] { Color.White, Color.Black };

    public static Color[] GridColors = new Color[] { Color.FromArgb(128, Color.White), Color.LightGray };

    public static Color[] MinorGridColors = new Color[] { Color.FromArgb(64, Color.White), Color.FromArgb(255, Color.DarkGray) };

    public static Color[] SpectrumColors = new Color[] { Color.FromArgb(192, Color.Yellow), Color.FromArgb(192, Color.Blue) };
    public static Color[] AlertColors = new Color[] { Color.FromArgb(192, Color.Red), Color.FromArgb(192, Color.Red) };


    public static Color[] PassColors = new Color[] { Color.LimeGreen, Color.LimeGreen };

    public static Color[] InvertedTextColors = new Color[] { Color.White, Color.Black };
    public static Color[] FontColors = new Color[] { Color.White, Color.Black };

    public static Color[] TextFillColors = new Color[] { Color.Violet, Color.DarkMagenta };

    public static Color[] HighlightColors = new Color[] { Color.FromArgb(128, Color.White), Color.FromArgb(128, Color.Black) };


    public static float BaseFontSize = 12;


    public void InitializeChart(System.Windows.Forms.Panel panel)
    {
        // The order matters. The control is created, docked and hooked up to events,
        // ConfigureGraph applies colours and axis settings, and RefreshAxes then freezes the
        // ranges and redraws. Set ColorTheme before calling this, because the pane colours are
        // read only here.
        m_PlotGraph = new ZedGraphControl();

        // Dock it to parent
        m_PlotGraph.Dock = DockStyle.Fill;

        // Add the new ZedGraphControl to the Form
        panel.Controls.Add(m_PlotGraph);

        // Assign a MouseClick event handler
        m_PlotGraph.MouseClick += m_PlotGraph_MouseClick;
        m_PlotGraph.ContextMenuBuilder += m_PlotGraph_ContextMenuBuilder;

        ConfigureGraph();

        RefreshAxes();
    }

    private void m_PlotGraph_MouseClick(object sender, MouseEventArgs e)
    {
        // ReverseTransform turns the pixel position of the click into axis values, so the export
        // receives a frequency and a level in graph units rather than screen coordinates.
        double x = m_PlotGraph.GraphPane.XAxis.Scale.ReverseTransform(e.X);
        double y = m_PlotGraph.GraphPane.YAxis.Scale.ReverseTransform(e.Y);

        AcquisitionController.ExportFrequencyPlot(x, y);
    }

    void ConfigureGraph()
    {
        var title = m_PlotGraph.GraphPane.Title;
        title.Text = "";

        var pane = m_PlotGraph.GraphPane;

        // Keeps fonts at their set point sizes instead of scaling them with the pane size.
        pane.IsFontsScaled = false;

        pane.Fill.Color = BackgroundColors[(int)ColorTheme];
        pane.Title.IsVisible = false;
        pane.Legend.IsVisible = false;
        pane.Chart.Fill.IsVisible = false;

        pane.Title.FontSpec.FontColor = FontColors[(int)ColorTheme];

        pane.Chart.Border.Color = GridColors[(int)ColorTheme];
        pane.XAxis.Color = GridColors[(int)ColorTheme];
        pane.YAxis.Color = GridColors[(int)ColorTheme];

        pane.XAxis.Title.FontSpec.FontColor = FontColors[(int)ColorTheme];
        pane.YAxis.Title.FontSpec.FontColor = FontColors[(int)ColorTheme];
        pane.XAxis.Scale.FontSpec.FontColor = FontColors[(int)ColorTheme];
        pane.YAxis.Scale.FontSpec.FontColor = FontColors[(int)ColorTheme];

        pane.XAxis.MajorGrid.IsVisible = true;
        pane.XAxis.MinorGrid.IsVisible = true;
        pane.XAxis.MajorGrid.Color = GridColors[(int)ColorTheme];
        pane.XAxis.MinorGrid.Color = MinorGridColors[(int)ColorTheme];
        pane.XAxis.Title.FontSpec.FontColor = FontColors[(int)ColorTheme];

        pane.YAxis.MajorGrid.IsVisible = true;
        pane.YAxis.MinorGrid.IsVisible = true;
        pane.YAxis.MajorGrid.Color = GridColors[(int)ColorTheme];
        pane.YAxis.MinorGrid.Color = MinorGridColors[(int)ColorTheme];
        pane.YAxis.Title.FontSpec.FontColor = FontColors[(int)ColorTheme];


        // These initial bounds are overwritten by ApplyAxisSettings at the end of this method,
        // which sets the Y range from settings in every branch.
        pane.YAxis.Scale.Max = 10;
        pane.YAxis.Scale.Min = -150;

        pane.XAxis.MajorGrid.PenWidth = 1;
        pane.YAxis.MajorGrid.PenWidth = 1;
        pane.XAxis.MinorGrid.PenWidth = 0.5F;
        pane.YAxis.MinorGrid.PenWidth = 0.5F;

        pane.XAxis.MajorGrid.DashOff = 0;
        pane.YAxis.MajorGrid.DashOff = 0;
        pane.XAxis.MinorGrid.DashOff = 0;
        pane.YAxis.MinorGrid.DashOff = 0;

        // Without wheel zoom, the user cannot change the axis ranges taken from settings.
        this.m_PlotGraph.IsEnableWheelZoom = false;

        ApplyAxisSettings();
    }

    private RalleTra.GraphColorType graphColor;
    public RalleTra.GraphColorType ColorTheme
    {
        get => graphColor;
        set => graphColor = value;
    }

    public void ClearCurves()
    {
        m_PlotGraph.GraphPane.CurveList.Clear();
    }

    public void ClearCurve(int curveIndex)
    {
        // Empties the points of that one curve but leaves it in the list. The index must be below
        // CurveList.Count, or the list indexer throws.
        m_PlotGraph.GraphPane.CurveList[curveIndex].Clear();
    }

    /// <summary>
    /// Places sample i at x = i * Delta, starting at zero with even spacing. For example, data
    /// {a,b,c} with Delta 0.5 gives the points (0,a), (0.5,b) and (1.0,c). Empty data gives an
    /// empty list.
    /// </summary>
    internal static PointPairList MakePPL(double[] data, double Delta)
    {
        PointPairList output = new PointPairList();
        int i;

        for (i = 0; i < data.Length; i++)
        {
            output.Add(i * Delta, data[i]);
        }

        return output;
    }

    public void AddMaskTrace(RalleTra.TraceType type, InterpolatedCurve data)
    {
        // Change to Graph Coordinate System
        PointPairList ppl = ToPointPairList(data);

        // Only the two mask types are accepted. Any other type throws before anything is stored or
        // drawn.
        switch (type)
        {
            case RalleTra.TraceType.MaskHigh:
                m_high = ppl;
                break;

            case RalleTra.TraceType.MaskLow:
                m_low = ppl;
                break;

            default:
                throw new NotImplementedException("AddMaskTrace: TraceType");
        }

        LineItem line = new LineItem("", ppl, Color.Goldenrod, SymbolType.None);
        line.Line.Width = 1F;
        m_PlotGraph.GraphPane.CurveList.Add(line);
    }

    /// <summary>
    /// Every call adds a new curve, so curves accumulate until ClearCurves is called. The matching
    /// field is overwritten with the newest list. Types missing from the switch are still drawn,
    /// but no field keeps them.
    /// </summary>
    public void AddTrace(RalleTra.TraceType type, Color color, double delta, double[] data, int width = 2)
    {
        // Change to Graph Coordinate System
        PointPairList ppl = MakePPL(data, delta);

        switch (type)
        {
            case RalleTra.TraceType.LeftMag:
                m_left = ppl;
                break;

            case RalleTra.TraceType.RightMag:
                m_right = ppl;
                break;

            case RalleTra.TraceType.LeftPhase:
                leftPhase = ppl;
                break;

            case RalleTra.TraceType.RightPhase:
                rightPhase = ppl;
                break;

            case RalleTra.TraceType.MaskHigh:
                m_high = ppl;
                break;

            case RalleTra.TraceType.MaskLow:
                m_low = ppl;
                break;
        }

        LineItem line = new LineItem("", ppl, color, SymbolType.None);
        line.Line.Width = width;

        m_PlotGraph.GraphPane.CurveList.Add(line);
    }

    public void SetTitle(string text)
    {
        // An empty string hides the title and leaves the previous title text in place.
        if (text == "")
        {
            m_PlotGraph.GraphPane.Title.IsVisible = false;
            return;
        }
        else
            m_PlotGraph.GraphPane.Title.IsVisible = true;

        m_PlotGraph.GraphPane.Title.Text = text;
    }

    public void AddHighlightBox(double x1, double x2, Color color)
    {
        // X is in axis units and Y is a chart fraction measured from the top. The box starts at
        // 0.005 and is 0.99 tall, so it covers nearly the full chart height. For example, x1 = 100
        // and x2 = 200 shade the band between 100 and 200 on the X axis.
        BoxObj box = new BoxObj(x1, 0.005, x2 - x1, 0.99, color, color);
        box.Location.CoordinateFrame = CoordType.XScaleYChartFraction;
        box.IsClippedToChartRect = true;

        m_PlotGraph.GraphPane.GraphObjList.Add(box);
    }

    public void AddReferenceLabel(double generatorVal)
    {
        // Centred on generatorVal horizontally, with its bottom edge at 98% of the chart height,
        // just above the lower border.
        TextObj label = new TextObj("Generator", generatorVal, 0.98, CoordType.XScaleYChartFraction, AlignH.Center, AlignV.Bottom);
        label.FontSpec.Fill.Color = Color.Green;
        label.FontSpec.Size = 14;

        m_PlotGraph.GraphPane.GraphObjList.Add(label);
    }

    /// <summary>
    /// ScaleX and ScaleY map integer grid steps to pane fractions: 0.1 per X step and 0.02 per Y
    /// step. For example, (3, 5) becomes (0.3, 0.1), so x from 0 to 10 and y from 0 to 50 stay
    /// within the pane.
    /// </summary>
    double ScaleX(int x)
    {
        double PlotWidth = 0.1;

        return x * PlotWidth; 
    }

    double ScaleY(int y)
    {
        double PlotHeight = 0.02;

        return y * PlotHeight; 
    }

    TextObj MakeText(string msg, double x, double y, Color color)
    {
        return new TextObj(msg, x, y, CoordType.ChartFraction, AlignH.Left, AlignV.Bottom)
        {
            FontSpec = {
                    Border = { IsVisible = false },
                    FontColor = color,
                    Size = 14,
                    Fill = { IsVisible = false }
                },
            IsClippedToChartRect = true
        };
    }

    public void ClearTextObjects()
    {
        GraphPane graph = this.m_PlotGraph.GraphPane;

        // Clears every graph object, not only text: highlight boxes, generator labels, marker
        // labels and the PASS/FAIL stamp all go.
        graph.GraphObjList.Clear();
    }

    public void AddInfoText(string model)
    {
        TextObj text = new TextObj(model, 0.03, 0.03, CoordType.ChartFraction, AlignH.Left, AlignV.Top);
        
        text.FontSpec.Border.IsVisible = false;
        text.FontSpec.FontColor = FontColors[(int)ColorTheme];
        text.FontSpec.Size = 11;
        text.FontSpec.Fill.IsVisible = false;
        
        m_PlotGraph.GraphPane.GraphObjList.Add(text);
    }

    public void AddPeakMarkers(string mstr)
    {
        TextObj textObject = new TextObj(mstr, 0.6, 0.1, CoordType.ChartFraction, AlignH.Left, AlignV.Top);
        textObject.FontSpec.Family = "Arial";
        textObject.FontSpec.Border.IsVisible = false;
        textObject.FontSpec.StringAlignment = StringAlignment.Near;
        textObject.FontSpec.FontColor = TextFillColors[(int)ColorTheme];
        // The font size follows the control width: a 700-pixel-wide control gives 10 points.
        textObject.FontSpec.Size = (float)(m_PlotGraph.Width / 70);
        textObject.FontSpec.Fill.IsVisible = false;
        textObject.IsClippedToChartRect = true;

        m_PlotGraph.GraphPane.GraphObjList.Add(textObject);

        // Each marker gets a label showing its index, centred on its frequency. The label's bottom
        // edge is raised one thirtieth of the Y span above the marker level. For example, a span
        // of -150 to 10 is 160, so the label sits about 5.33 units higher.
        for (int i = 0; i < MarkerTable.markers.Count; i++)
        {
            var y = MarkerTable.markers[i].Level + ((m_PlotGraph.GraphPane.YAxis.Scale.Max - m_PlotGraph.GraphPane.YAxis.Scale.Min) / 30);
            textObject = new TextObj(i.ToString(), MarkerTable.markers[i].Frequency, y, CoordType.AxisXYScale, AlignH.Center, AlignV.Bottom);
            textObject.FontSpec.Fill.Color = TextFillColors[(int)ColorTheme];
            textObject.FontSpec.Border.Color = TextFillColors[(int)ColorTheme];
            textObject.FontSpec.Border.IsVisible = true;
            textObject.FontSpec.FontColor = BackgroundColors[(int)ColorTheme];
            textObject.FontSpec.Size = 15;
            textObject.FontSpec.Fill.IsVisible = true;

            m_PlotGraph.GraphPane.GraphObjList.Add(textObject);
        }
    }

    public void AddPaneText(System.Drawing.Color color, int x, int y, string msg)
    {
        TextObj textObject = new TextObj(msg, ScaleX(x), ScaleY(y),
            CoordType.PaneFraction, AlignH.Left, AlignV.Top);

        textObject.FontSpec.Border.IsVisible = false;
        textObject.FontSpec.FontColor = color;
        textObject.FontSpec.Size = 13;
        textObject.FontSpec.Fill.IsVisible = false;

        m_PlotGraph.GraphPane.GraphObjList.Add(textObject);
    }

    public void ApplyAxisSettings()
    {
        // Picks the axis setup from the active graph type. Every branch, including the default,
        // applies the X and Y ranges from the UI settings. The spectrum branches also choose a log
        // or linear X axis from the active preset.
        var axyText = m_PlotGraph.GraphPane.XAxis.Title;

        axyText.IsVisible = true;

        switch (AppState.AppSettings.UiSettings.PresetIndex)
        {
            case RalleTra.GraphType.SpectrumAbsolute:
                AxisLabel axy = m_PlotGraph.GraphPane.YAxis.Title;
                string gText = UnitConversion.GetUnitLabel(AppState.AppSettings.UiSettings.GetActivePreset().YAxisUnits);
                axy.Text = gText;
                m_PlotGraph.GraphPane.XAxis.Title.Text = "Frequency (Hz)";

                if (AppState.AppSettings.UiSettings.GetActivePreset().XScaleType == RalleTra.ScaleType.Log)
                {
                    m_PlotGraph.GraphPane.XAxis.Type = AxisType.Log;
                    m_PlotGraph.GraphPane.XAxis.Scale.Format = "f1";
                    m_PlotGraph.GraphPane.XAxis.Scale.IsUseTenPower = false;
                    m_PlotGraph.GraphPane.XAxis.Scale.Mag = 1;
                }
                else
                {
                    m_PlotGraph.GraphPane.XAxis.Type = AxisType.Linear;
                    m_PlotGraph.GraphPane.XAxis.Scale.Format = "f1";
                    m_PlotGraph.GraphPane.XAxis.Scale.IsUseTenPower = false;
                    m_PlotGraph.GraphPane.XAxis.Scale.Mag = 0;
                }

                m_PlotGraph.GraphPane.YAxis.Scale.Max = AppState.AppSettings.UiSettings.YMax;
             m_PlotGraph.GraphPane.YAxis.Scale.Min = AppState.AppSettings.UiSettings.YMin;

                m_PlotGraph.GraphPane.XAxis.Scale.Min = AppState.AppSettings.UiSettings.XMin;
                m_PlotGraph.GraphPane.XAxis.Scale.Max = AppState.AppSettings.UiSettings.XMax;
                break;
            case RalleTra.GraphType.SpectrumRelative:
                m_PlotGraph.GraphPane.YAxis.Title.Text = UnitConversion.GetUnitLabel( AppState.AppSettings.UiSettings.GetActivePreset().YAxisUnits);
                m_PlotGraph.GraphPane.XAxis.Title.Text = "Frequency (Hz)";
                m_PlotGraph.GraphPane.YAxis.Scale.Max = AppState.AppSettings.UiSettings.YMax;
                m_PlotGraph.GraphPane.YAxis.Scale.Min = AppState.AppSettings.UiSettings.YMin;

                m_PlotGraph.GraphPane.XAxis.Scale.Min = AppState.AppSettings.UiSettings.XMin;
                m_PlotGraph.GraphPane.XAxis.Scale.Max = AppState.AppSettings.UiSettings.XMax;

                if (AppState.AppSettings.UiSettings.GetActivePreset().XScaleType  == RalleTra.ScaleType.Log)
                {
                    m_PlotGraph.GraphPane.XAxis.Type = AxisType.Log;
                    m_PlotGraph.GraphPane.XAxis.Scale.Format = "f1";
                    m_PlotGraph.GraphPane.XAxis.Scale.IsUseTenPower = false;
                    m_PlotGraph.GraphPane.XAxis.Scale.Mag = 1;
                }
                else
                {
                    m_PlotGraph.GraphPane.XAxis.Type = AxisType.Linear;
                    m_PlotGraph.GraphPane.XAxis.Scale.Format = "f1";
                    m_PlotGraph.GraphPane.XAxis.Scale.IsUseTenPower = false;
                    m_PlotGraph.GraphPane.XAxis.Scale.Mag = 0;
                }
                break;
            case RalleTra.GraphType.Time:
                m_PlotGraph.GraphPane.YAxis.Title.Text = UnitConversion.GetUnitLabel(AppState.AppSettings.UiSettings.GetActivePreset().YAxisUnits);
                m_PlotGraph.GraphPane.XAxis.Title.Text = "Time (S)";

                m_PlotGraph.GraphPane.XAxis.Type = AxisType.Linear;
                // E2 shows time tick labels in exponent notation with two decimals.
                m_PlotGraph.GraphPane.XAxis.Scale.Format = "E2";
                m_PlotGraph.GraphPane.XAxis.Scale.IsUseTenPower = false;
                m_PlotGraph.GraphPane.XAxis.Scale.Mag = 0;

                // When the preset asks for a log scale in Time mode, this throws after the axis
                // has already been set to linear and before the ranges below are applied.
                if (AppState.AppSettings.UiSettings.GetActivePreset().XScaleType == RalleTra.ScaleType.Log)
                {
                    throw new NotImplementedException("Log for Time axis");
                }

                m_PlotGraph.GraphPane.YAxis.Scale.Max = AppState.AppSettings.UiSettings.YMax;
                m_PlotGraph.GraphPane.YAxis.Scale.Min = AppState.AppSettings.UiSettings.YMin;

                m_PlotGraph.GraphPane.XAxis.Scale.Min = AppState.AppSettings.UiSettings.XMin;
                m_PlotGraph.GraphPane.XAxis.Scale.Max = AppState.AppSettings.UiSettings.XMax;
                break;
            default:
                m_PlotGraph.GraphPane.YAxis.Scale.Max = AppState.AppSettings.UiSettings.YMax;
                m_PlotGraph.GraphPane.YAxis.Scale.Min = AppState.AppSettings.UiSettings.YMin;

                m_PlotGraph.GraphPane.XAxis.Scale.Min = AppState.AppSettings.UiSettings.XMin;
                m_PlotGraph.GraphPane.XAxis.Scale.Max = AppState.AppSettings.UiSettings.XMax;
                break;
        }

        AppState.AppSettings.UiSettings.IsLogX();
    }

    private void m_PlotGraph_ContextMenuBuilder(ZedGraphControl sender, ContextMenuStrip menuStrip, Point mousePt, ZedGraphControl.ContextMenuObjectState objState)
    {
        // In time display the default ZedGraph menu is left as it is. Otherwise it is replaced by
        // a single Clear Markers item.
        if (AppState.AppSettings.UiSettings.IsTimeDisplay())
            return;

        menuStrip.Items.Clear();

        ToolStripMenuItem newMenu = new ToolStripMenuItem(
            "Clear Markers",
            null,
            new System.EventHandler(Clear_Markers),
            Keys.None
        );

        menuStrip.Items.Add(newMenu);
    }

    private void Clear_Markers(object sender, EventArgs e)
    {
        MarkerTable.Clear();
    }

    public void PlotTraces(string limits, bool checkLeft, bool checkRight)
    {
        // Nothing is drawn if no limit file is named or if loading fails. Otherwise both masks are
        // drawn before any channel is checked.
        if (limits == "")
            return;
        if (!LimitLoader.LoadLimits(limits))
            return;

        int checkCount = 0;
        int passCount = 0;

        AddMaskTrace(RalleTra.TraceType.MaskHigh, LimitLoader.UpperLimit);
        AddMaskTrace(RalleTra.TraceType.MaskLow, LimitLoader.LowerLimit);

        if (checkLeft)
        {
            checkCount++;

            if (LimitLoader.CheckAgainstLimits(ToCurve(m_left)))
                passCount++;
        }

        if (checkRight)
        {
            checkCount++;

            if (LimitLoader.CheckAgainstLimits(ToCurve(m_right)))
                passCount++;
        }

        // A verdict is drawn only when at least one channel was checked, and PASS needs every
        // checked channel to pass. For example, with both checked, left passing and right failing,
        // the result is 2 checks and 1 pass, which shows FAIL.
        if (checkCount > 0)
        {
            if (passCount == checkCount)
            {
                DrawPassFail(true);
                return;
            }

            DrawPassFail(false);
        }
    }

    /// <summary>
    /// ToCurve and ToPointPairList copy points one at a time between the two types, keeping their
    /// order.
    /// </summary>
    private InterpolatedCurve ToCurve(PointPairList points)
    {
        InterpolatedCurve curve = new InterpolatedCurve();

        for (int i = 0; i < points.Count; i++)
        {
            curve.Add(new Point2D(points[i].X, points[i].Y));
        }

        return curve;
    }

    private PointPairList ToPointPairList(InterpolatedCurve curve)
    {
        PointPairList points = new PointPairList();

        for (int i = 0; i < curve.Count; i++)
        {
            points.Add(new PointPair(curve[i].X, curve[i].Y));
        }

        return points;
    }

    private void DrawPassFail(bool pass)
    {
        TextObj textObject = null;

        if (pass)
        {
            textObject = new TextObj("PASS", 0.5, 0.5, 
                CoordType.ChartFraction, AlignH.Center, AlignV.Center);
        }
        else
        {
            textObject = new TextObj("FAIL", 0.5, 0.5,
                CoordType.ChartFraction, AlignH.Center, AlignV.Center);
        }

        // Large 96-point text centred on the chart. The alpha of 160 (128+32) leaves the traces
        // underneath visible.
        textObject.FontSpec.Size = 96;
        textObject.FontSpec.Fill = new Fill(Color.Transparent);
        textObject.FontSpec.Border.Color = Color.Transparent;
        textObject.FontSpec.FontColor = pass ? Color.FromArgb(128+32, Color.Green) : Color.FromArgb(128+32, Color.Red);

        m_PlotGraph.GraphPane.GraphObjList.Add(textObject);
    }

    public void RefreshAxes()
    {
        GraphPane graph = this.m_PlotGraph.GraphPane;

        // With automatic min and max turned off, AxisChange recalculates the layout but keeps the
        // ranges from ApplyAxisSettings. Invalidate then requests a repaint.
        graph.XAxis.Scale.MaxAuto = false;
        graph.XAxis.Scale.MinAuto = false;

        m_PlotGraph.AxisChange();
        m_PlotGraph.Invalidate();
    }
}
