/*
 * Hosts a ZedGraph chart in a WinForms window where traces can be added on a left Y axis, a right
 * Y2 axis or a second Y2 axis, then restyled, renamed, deleted, exported and imported as CSV, and
 * copied or saved as images. Windows handed out by PromptOpenExisting are kept in a static list
 * keyed by window title, so a caller can pick an existing graph or get a new one. The constructor
 * sets up the pane and the right-aligned note, then DlgGraph_Load builds a column of title, limit
 * and note entry boxes, each wired to a handler that writes into the pane and redraws. The trace
 * picker's index equals the CurveList index, and every per-trace handler relies on that. The Extra
 * menu derives new traces from the plotted ones: a point-wise average, or upper and lower limit
 * bands computed by SeriesStatistics under settings from a non-modal SettingsForm that calls back
 * into this form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Text;
using ZedGraph;
using RalleTra.TestPlugins.DataProcessing;


namespace RalleTra.TestPlugins.PlotLib
{
    public class DlgGraph : Form
    {

        public PlotTypes PlotType = PlotTypes.LinearVersusLinear;

        #region Forms Controls and math side adds

        /// <summary>
        /// Set to true by ActivateY2PercentTrackingAxis, and nothing in this class sets it back, so
        /// once on, every later Y1 limit change also rescales Y2.
        /// </summary>
        bool Y2TracksY1 = false;
        TextBox MainTitleEntry;
        TextBox Y1TitleEntry;
        TextBox Y2TitleEntry;

        TextBox Y1MaxEntry;
        TextBox Y1MinEntry;

        TextBox Y2MaxEntry;
        TextBox Y2MinEntry;

        TextBox XTitleEntry;
        TextBox XMaxEntry;
        TextBox XMinEntry;
        TextBox line1Entry;
        TextBox line2Entry;
        /// <summary>
        /// Right-aligned note in the top-right corner, created in the constructor and exposed
        /// through Note0; line1 and line2 are the left-aligned notes and only exist after
        /// DlgGraph_Load.
        /// </summary>
        TextObj line0;
        TextObj line1;
        TextObj line2;
        /// <summary>
        /// Non-null while the band settings window is driving the bands; extract_to_graph reads its
        /// settings, so it must only run while this is set.
        /// </summary>
        SettingsForm settingsForm;
        /// <summary>
        /// References to the point lists of the "Upper Limit" and "Lower Limit" curves; reset finds
        /// those curves by reference equality with these lists, and the print menu item is enabled
        /// only when both are non-null.
        /// </summary>
        PointPairList UpperBandPPL = null;
        PointPairList LowerBandPPL = null;
        /// <summary>
        /// Logo object rebuilt on every paint; kept so the previous instance can be found and
        /// removed before a new one is added.
        /// </summary>
        ImageObj ImageBox;

        private IContainer components;
        private Panel panel1;
        private Panel panel2;
        private ZedGraphControl graph;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem graphToolStripMenuItem;
        private ToolStripMenuItem importToolStripMenuItem;
        private ToolStripMenuItem csvToolStripMenuItem;
        private System.Windows.Forms.Label label1;
        private ComboBox chosenCurveComboBox;
        private ToolStripMenuItem deleteAllTracesToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator;
        private ComboBox listBoxColors;
        private ComboBox listBoxStyle;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem renameTraceToolStripMenuItem;
        private TableLayoutPanel tableLayoutPanel1;
        private ToolStripMenuItem deleteSelectedTraceToolStripMenuItem;
        private ToolStripMenuItem editToolStripMenuItem;
        private ToolStripMenuItem copyToClipboardsToolStripMenuItem;
        private ToolStripMenuItem to640ByToolStripMenuItem;
        private ToolStripMenuItem toolStripMenuItem;
        private ToolStripMenuItem to8XToolStripMenuItem;
        private ToolStripMenuItem saveToolStripMenuItem;
        private ToolStripMenuItem saveImageToolStripMenuItem;
        private ToolStripMenuItem extraToolStripMenuItem;
        private ToolStripMenuItem addAveragesToolStripMenuItem;
        private ToolStripMenuItem autoLevelControlToolStripMenuItem;
        private ToolStripMenuItem printCoordinatesOfCursorToFileToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem RevertToDefaultColors;
        #endregion

        #region Both Graph Types
        public string MainTitle { get => graph.GraphPane.Title.Text; set => graph.GraphPane.Title.Text = value; }
        public string XTitle { get => graph.GraphPane.XAxis.Title.Text; set => graph.GraphPane.XAxis.Title.Text = value; }
        public string Y1Title { get => graph.GraphPane.YAxis.Title.Text; set => graph.GraphPane.YAxis.Title.Text = value; }
        /// <summary>
        /// Setting an X limit also turns off auto-scaling for that end, so a later AxisChange keeps
        /// the value instead of recomputing it.
        /// </summary>
        public double XMax { get => graph.GraphPane.XAxis.Scale.Max; set { graph.GraphPane.XAxis.Scale.MaxAuto = false; graph.GraphPane.XAxis.Scale.Max = value; } }
        public double XMin { get => graph.GraphPane.XAxis.Scale.Min; set { graph.GraphPane.XAxis.Scale.MinAuto = false; graph.GraphPane.XAxis.Scale.Min = value; } }

        /// <summary>
        /// The Y1 setters re-derive the Y2 range through Update_y2_if_tracking, which does nothing
        /// unless percent tracking has been turned on.
        /// </summary>
        public double Y1Max { get => graph.GraphPane.YAxis.Scale.Max; set { graph.GraphPane.YAxis.Scale.Max = value; Update_y2_if_tracking(); } }
        public double Y1Min { get => graph.GraphPane.YAxis.Scale.Min; set { graph.GraphPane.YAxis.Scale.Min = value; Update_y2_if_tracking(); } }


        public string Y2Title { get => graph.GraphPane.Y2Axis.Title.Text; set => graph.GraphPane.Y2Axis.Title.Text = value; }
        /// <summary>
        /// The Y2Secondary properties index Y2AxisList[1], which only exists after
        /// AddY2SecondaryTrace has created the second Y2 axis.
        /// </summary>
        public string Y2SecondaryTitle { get => graph.GraphPane.Y2AxisList[1].Title.Text; set => graph.GraphPane.Y2AxisList[1].Title.Text = value; }
        public double Y2Max { get => graph.GraphPane.Y2Axis.Scale.Max; set => graph.GraphPane.Y2Axis.Scale.Max = value; }
        public double Y2Min { get => graph.GraphPane.Y2Axis.Scale.Min; set => graph.GraphPane.Y2Axis.Scale.Min = value; }
        public double Y2SecondaryMax { get => graph.GraphPane.Y2AxisList[1].Scale.Max; set => graph.GraphPane.Y2AxisList[1].Scale.Max = value; }
        public double Y2SecondaryMin { get => graph.GraphPane.Y2AxisList[1].Scale.Min; set => graph.GraphPane.Y2AxisList[1].Scale.Min = value; }



        public string Note0 { get => line0.Text; set => line0.Text = value; }
        public bool LegendIsVisible { get => graph.GraphPane.Legend.IsVisible; set => graph.GraphPane.Legend.IsVisible = value; }




        /// <summary>
        /// Maps curve index to curve label; rebuilt by RefreshTraceUi and bound to
        /// chosenCurveComboBox, whose ValueMember is the key.
        /// </summary>
        Dictionary<int, string> CurveLabels = new Dictionary<int, string>();
        /// <summary>
        /// 22 named colors offered in the color picker and used in order by RevertToDefaultColors;
        /// because the picker stores Color.Name, only these names can be chosen there.
        /// </summary>
        List<Color> AvailableColorsForPlots = new List<Color>() {Color.DodgerBlue, Color.Red, Color.Green, Color.Purple, Color.Orange, Color.Black,
                                                                            Color.Gold, Color.SkyBlue, Color.LightPink, Color.PaleGreen, Color.MediumPurple ,
                                                                            Color.DarkOrange, Color.Gray, Color.Maroon, Color.Orchid, Color.DeepPink,
                                                                            Color.Blue, Color.SteelBlue, Color.DarkTurquoise, Color.DarkGreen, Color.LightGoldenrodYellow,
                                                                            Color.Brown  };

        string LastUsedFolder = "";//for storage of save file path used

        /// <summary>
        /// Shared by every DlgGraph; filled only by PromptOpenExisting and trimmed in
        /// DlgGraph_FormClosing, both matching forms by their Text.
        /// </summary>
        static List<DlgGraph> AllOpenGraphs = new List<DlgGraph>();

        /// <summary>
        /// Passed to each SettingsForm created by the Auto Level Control menu item.
        /// </summary>
        PlotSettings plotSettings = new PlotSettings();

        #endregion

        #region Constructors
        public DlgGraph()

        {
            Random rnd = new Random();//used to randomize the title so there is no confusion involved with graphs with the same titlename

            InitializeComponent();


            Text += "  " + rnd.Next(1000).ToString();//second part of title

            //if the folder is not present then it is made.
            if (!Directory.Exists(AppPaths.DataFolder)) { Directory.CreateDirectory(AppPaths.DataFolder); }

            StartPosition = FormStartPosition.CenterParent;

            // Pane-fraction coordinates run from 0 to 1 across the whole pane, so (.99, .98) with
            // right alignment pins the note to the bottom-right corner whatever the window size.
            line0 = new TextObj("", .99, .98, CoordType.PaneFraction);
            line0.FontSpec.Size = 8f;
            line0.FontSpec.Border.IsVisible = false;
            line0.Location.AlignH = AlignH.Right;
            graph.GraphPane.GraphObjList.Add(line0);
        }
        /// <summary>
        /// True for Transparent, or for a color that is not Black with R and B both below 255 and G
        /// below 128; for example DarkGreen (0,100,0) is skipped while Red (255,0,0) is kept
        /// because R is 255.
        /// </summary>
        public bool IsColorToSkip(Color c) { return c == Color.Transparent || c != Color.Black && c.R != 255 && c.G < 128 && c.B != 255; }

        /// <summary>
        /// Runs the parameterless constructor first, so the title suffix, data folder and note
        /// already exist when the axis setup below runs.
        /// </summary>
        public DlgGraph(PlotTypes plotType) : this()
        {
            switch (plotType)
            {

                case PlotTypes.LinearVersusLinear:
                    // Only LinearVersusLinear and LinearVersusLog are handled; any other value
                    // leaves the pane with ZedGraph defaults from the base constructor.
                    graph.GraphPane.XAxis.MajorGrid.IsVisible = graph.GraphPane.XAxis.MinorGrid.IsVisible = graph.GraphPane.YAxis.MajorGrid.IsVisible = true;
                    graph.GraphPane.YAxis.MinorTic.IsOpposite = false;
                    graph.GraphPane.YAxis.MajorTic.IsOpposite = false;
                    graph.GraphPane.Y2Axis.MinorTic.IsOpposite = false;
                    graph.GraphPane.Y2Axis.MajorTic.IsOpposite = false;

                    break;
                case PlotTypes.LinearVersusLog:
                    graph.GraphPane.XAxis.Type = AxisType.Log;
                    // On the log X axis, tick labels are produced by MyCustomFormatter instead of
                    // ZedGraph's default formatting, and ten-power notation is turned off.
                    graph.GraphPane.XAxis.ScaleFormatEvent += new Axis.ScaleFormatHandler(MyCustomFormatter);
                    graph.GraphPane.XAxis.Scale.IsUseTenPower = false;
                    graph.GraphPane.XAxis.MajorGrid.IsVisible = graph.GraphPane.XAxis.MinorGrid.IsVisible = graph.GraphPane.YAxis.MajorGrid.IsVisible = true;
                    graph.GraphPane.YAxis.MinorTic.IsOpposite = false;
                    graph.GraphPane.YAxis.MajorTic.IsOpposite = false;
                    graph.GraphPane.Y2Axis.MinorTic.IsOpposite = false;
                    graph.GraphPane.Y2Axis.MajorTic.IsOpposite = false;
                    break;

            }
        }
        #endregion
        #region Many Helper routine

        /// <summary>
        /// Scale-format callback for the X axis: when the axis is logarithmic, val is first taken
        /// as an exponent, so val = 3 becomes 1000, and the number is then handed to
        /// NumberFormatting.FormatWithSiPrefix with two empty strings.
        /// </summary>
        public string MyCustomFormatter(GraphPane pane, Axis axis, double val, int index)
        {


            if (graph.GraphPane.XAxis.Type == AxisType.Log) val = Math.Pow(10, val);
            return NumberFormatting.FormatWithSiPrefix(val, "", "");
        }
        /// <summary>
        /// Returns the graph to plot on: with no registered graph it creates and registers one
        /// without asking; otherwise it shows the window picker and returns either a new registered
        /// graph or the first registered form whose Text equals the picked title, and null if the
        /// picker is not confirmed. The returned form is not shown here.
        /// </summary>
        public static DlgGraph PromptOpenExisting(PlotTypes plotType)
        {
            if (AllOpenGraphs.Count == 0)
            {
                DlgGraph cg = new DlgGraph(plotType);
                AllOpenGraphs.Add(cg);
                return cg;
            }

            //select graph to be manipulated
            DlgWindowPicker gp = new DlgWindowPicker(AllOpenGraphs.Select(c => c.Text).ToList());
            DialogResult dr = gp.ShowDialog();

            if (dr == DialogResult.OK)
            {
                if (gp.CreateNew)
                {
                    DlgGraph cg = new DlgGraph(plotType);
                    AllOpenGraphs.Add(cg);
                    return cg;
                }
                else
                {
                    // Matching is by title only; the random suffix from the constructor is what
                    // usually tells two same-named graphs apart.
                    int answeredIndex = AllOpenGraphs.FindIndex(c => c.Text == gp.Result);
                    return AllOpenGraphs[answeredIndex];
                }
            }

            return null;

        }//show a list of all graphs and prompt to plot on it or creat a new one


        /// <summary>
        /// Removes the first registered form with this title, so a closed window is no longer
        /// offered by PromptOpenExisting; forms never registered are left alone since FindIndex
        /// gives -1.
        /// </summary>
        private void DlgGraph_FormClosing(object sender, FormClosingEventArgs e)
        {
            int index = AllOpenGraphs.FindIndex(c => c.Text == this.Text);
            if (index != -1)
            {
                AllOpenGraphs.RemoveAt(index);
            }
        }//remove from the list of open graphs

        /// <summary>
        /// Returns the list instance itself, so a caller that changes it also changes the picker
        /// contents on a later Load and the colors used by RevertToDefaultColors.
        /// </summary>
        public List<System.Drawing.Color> GetColorList()
        {
            return AvailableColorsForPlots;
        }
        #endregion
        #region Built up menu
        private void DlgGraph_Load(object sender, EventArgs e)
        {
            // The horizontal bar is changed while AutoScroll is off, and AutoScroll is turned back
            // on last, so the settings column can scroll vertically with the horizontal bar
            // disabled and hidden.
            this.panel1.AutoScroll = false;
            this.panel1.HorizontalScroll.Enabled = false;
            this.panel1.HorizontalScroll.Visible = false;
            this.panel1.HorizontalScroll.Maximum = 0;
            this.panel1.AutoScroll = true;

            foreach (var color in AvailableColorsForPlots)
            {
                listBoxColors.Items.Add(color.Name);
            }

            // Line widths 1 to 4 are added as int values; chosenCurveComboBox_SelectedIndexChanged
            // looks them up by int, so a curve width outside this range leaves the width picker
            // unselected.
            for (int i = 1; i < 5; i++) listBoxStyle.Items.Add(i);

            tableLayoutPanel1.ColumnCount = 1;
            // The designer gave this table two percentage rows; they are removed and RowCount
            // reset to 0 so that new_field's first label lands in row 0 and the row styles line up
            // with the rows new_field adds.
            tableLayoutPanel1.RowCount = 0;
            tableLayoutPanel1.RowStyles.Clear();//clear automatic style given or else you an extra rowstyle
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;





            // Creation order fixes the top-to-bottom order of the fields, three table rows each,
            // so these twelve calls produce rows 0 to 35.
            MainTitleEntry = new_field("Main Title:", MainTitleEntry_TextChanged);
            Y1TitleEntry = new_field("Y Title:", Y1TitleEntry_TextChanged);//shared title for main Y axis
            Y2TitleEntry = new_field("Y2 Title:", Y1TitleEntry_TextChanged);//shared title for tracking second Y axis
            XTitleEntry = new_field("X Title:", XTitleEntry_TextChanged);
            Y1MaxEntry = new_field("Y Max Constraint:", Y1MaxEntry_TextChanged);
            Y1MinEntry = new_field("Y Min Constraint:", Y1MinEntry_TextChanged);
            Y2MaxEntry = new_field("Y2 Max Constraint:", Y2MaxEntry_TextChanged);
            Y2MinEntry = new_field("Y2 Min Constraint:", Y2MinEntry_TextChanged);
            XMaxEntry = new_field("X Max Constraint:", XMaxEntry_TextChanged);
            XMinEntry = new_field("X Min Constraint:", XMinEntry_TextChanged);
            line1Entry = new_field("Note Line 1:", Line1Entry_TextChanged);
            line2Entry = new_field("Note Line 2:", Line2Entry_TextChanged);

            // line1 sits just above line2 at the left edge ((.01, .95) over (.01, .98)); both
            // start empty and are filled by the Note Line entries.
            line1 = new TextObj("", .01, .95, CoordType.PaneFraction);
            line1.FontSpec.Size = 8f;
            line1.FontSpec.Border.IsVisible = false;
            line1.Location.AlignH = AlignH.Left;
            graph.GraphPane.GraphObjList.Add(line1);

            line2 = new TextObj("", .01, .98, CoordType.PaneFraction);
            line2.FontSpec.Size = 8f;
            line2.FontSpec.Border.IsVisible = false;
            line2.Location.AlignH = AlignH.Left;
            graph.GraphPane.GraphObjList.Add(line2);



            // Binds the trace picker and sets menu states for any curves added before the form was
            // loaded.
            RefreshTraceUi();
            updateColorVisibilityOfMenus();


        }

        /// <summary>
        /// Enables menu items by curve count: one curve for delete, rename, export and color
        /// revert, two for averaging, three for auto level control, and both band lists for
        /// printing. The band and average traces count as curves too.
        /// </summary>
        private void updateColorVisibilityOfMenus()
        {
            if (graph.GraphPane.CurveList.Count >= 1)
            {
                deleteSelectedTraceToolStripMenuItem.Enabled = true;
                deleteAllTracesToolStripMenuItem.Enabled = true;
                csvToolStripMenuItem.Enabled = true;
                renameTraceToolStripMenuItem.Enabled = true;
                RevertToDefaultColors.Enabled = true;

            }
            else
            {
                deleteSelectedTraceToolStripMenuItem.Enabled = false;
                deleteAllTracesToolStripMenuItem.Enabled = false;
                csvToolStripMenuItem.Enabled = false;
                renameTraceToolStripMenuItem.Enabled = false;
                RevertToDefaultColors.Enabled = false;

            }
            if (graph.GraphPane.CurveList.Count >= 2)
            {
                addAveragesToolStripMenuItem.Enabled = true;
            }
            else
            {
                addAveragesToolStripMenuItem.Enabled = false;

            }


            if (graph.GraphPane.CurveList.Count >= 3)
            {
                autoLevelControlToolStripMenuItem.Enabled = true;
            }
            else
            {

                autoLevelControlToolStripMenuItem.Enabled = false;
            }

            if (UpperBandPPL != null && LowerBandPPL != null)
            {
                printCoordinatesOfCursorToFileToolStripMenuItem.Enabled = true;
            }
            else
            {
                printCoordinatesOfCursorToFileToolStripMenuItem.Enabled = false;
            }


        }



        /// <summary>
        /// Appends one labelled entry to the single-column table and returns its TextBox: rows n,
        /// n+1 and n+2 hold the label (25 px), the text box (30 px) and an empty spacer label (5
        /// px). With RowCount 6, for example, the new label goes to row 6 and the box to row 7.
        /// </summary>
        private TextBox new_field(string label, EventHandler handler)
        {

            int n = tableLayoutPanel1.RowCount;//create more rows as more controls are added

            tableLayoutPanel1.RowCount += 3;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 25F));//labels will have an absolute height
            tableLayoutPanel1.Controls.Add(new System.Windows.Forms.Label()
            {
                Text = label,
                Parent = tableLayoutPanel1,
                Anchor = (AnchorStyles.Left | AnchorStyles.Top),
                TextAlign = ContentAlignment.BottomLeft
            }, 0, n);

            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));// with text set back

            var textBox = new TextBox()
            {

                Text = "",
                Parent = tableLayoutPanel1,
                Anchor = AnchorStyles.Left
            };//text entry

            // Every entry box shares textBox_KeyPress, which swallows Enter, and gets its own
            // TextChanged handler, so edits apply on each keystroke.
            textBox.KeyPress += new KeyPressEventHandler(textBox_KeyPress);
            textBox.TextChanged += handler;

            tableLayoutPanel1.Controls.Add(textBox, 0, n + 1);

            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 5F));//again set back

            tableLayoutPanel1.Controls.Add(new System.Windows.Forms.Label()
            {
                Text = "",
                Parent = tableLayoutPanel1,
                Anchor = AnchorStyles.Left
            }, 0, n + 2);

            return textBox;
        }


        #endregion



        /// <summary>
        /// Adds a curve on the left Y axis; a label already in use gets a random number below 100
        /// appended (for example "Trace" becoming "Trace42"). The width is set on CurveList.Last()
        /// because AddCurve appends the new curve at the end.
        /// </summary>
        public void AddY1Trace(string name, PointPairList ppl, Color color, int width = 2, bool marker = false)
        {

            if (graph.GraphPane.CurveList.FindIndex(c => c.Label.Text == name) != -1) name = name + new Random().Next(100).ToString();


            graph.GraphPane.AddCurve(name, ppl, color, marker ? SymbolType.Circle : SymbolType.None);


            ((LineItem)graph.GraphPane.CurveList.Last()).Line.Width = width;

            RefreshTraceUi();
        }

        /// <summary>
        /// Same naming and width rules as AddY1Trace, but the curve is bound to the primary Y2
        /// axis, which is made visible since ZedGraph hides it by default.
        /// </summary>
        public void AddY2Trace(string name, PointPairList ppl, Color color, int width = 2, bool marker = false)
        {
            if (graph.GraphPane.CurveList.FindIndex(c => c.Label.Text == name) != -1) name = name + new Random().Next(100).ToString();
            LineItem myCurve = graph.GraphPane.AddCurve(name, ppl, color, marker ? SymbolType.Circle : SymbolType.None);//true is for marker

            graph.GraphPane.CurveList.Last().IsY2Axis = true;
            ((LineItem)graph.GraphPane.CurveList.Last()).Line.Width = width;

            //Activate the secondary Y2 axis.  
            graph.GraphPane.Y2Axis.IsVisible = true;
            RefreshTraceUi();
        }
        /// <summary>
        /// Puts the curve on a second right-hand axis: with only the primary Y2 axis present, a new
        /// one titled with the trace name is added at index 1 and YAxisIndex = 1 binds the curve to
        /// it. Throws when there is no Y2 axis at all.
        /// </summary>
        public void AddY2SecondaryTrace(string name, PointPairList ppl, Color color, int width = 2, bool marker = false)
        {
            if (graph.GraphPane.CurveList.FindIndex(c => c.Label.Text == name) != -1) name = name + new Random().Next(100).ToString();

            if (graph.GraphPane.Y2AxisList.Count == 0)
                throw new InvalidOperationException("The graph has no Y2 axis.");

            // Add a new Y2 Axis to the GraphPane, positioned outside the existing Y2 Axis.
            // If the second Y2 Axis is not yet present, create it at index 1
            if (graph.GraphPane.Y2AxisList.Count == 1)
            {
                graph.GraphPane.AddY2Axis(name);
                graph.GraphPane.Y2AxisList[1].IsVisible = true;
            }

            // Now add the new curve to the GraphPane
            graph.GraphPane.AddCurve(name, ppl, color, marker ? SymbolType.Circle : SymbolType.None);

            graph.GraphPane.CurveList.Last().IsY2Axis = true;
            graph.GraphPane.CurveList.Last().YAxisIndex = 1;

            // Fill in the rest of the Curve's properties, then assign it to the Y2 Axis
            ((LineItem)graph.GraphPane.CurveList.Last()).Line.Width = width;

            RefreshTraceUi();
        }
        /// <summary>
        /// AxisChange recomputes the auto-scaled ranges and tick layout from the current curves,
        /// and Invalidate then queues a repaint; every edit handler ends with this pair.
        /// </summary>
        public void Redraw()
        {
            graph.GraphPane.AxisChange();
            graph.Invalidate();
        }
        /// <summary>
        /// Rebuilds the index-to-label map and rebinds the trace picker, so its SelectedIndex
        /// always equals a CurveList index; call it after any change to CurveList.
        /// </summary>
        public void RefreshTraceUi()
        {
            CurveLabels = new Dictionary<int, string>();

            for (int i = 0; i < graph.GraphPane.CurveList.Count; i++)
            {
                CurveLabels.Add(i, graph.GraphPane.CurveList[i].Label.Text);
            }


            if (CurveLabels.Count == 0)
            {
                // DataSource is cleared before Items.Clear because WinForms does not allow
                // clearing Items while the combo box is data-bound.
                chosenCurveComboBox.DataSource = null;
                chosenCurveComboBox.Items.Clear();
                updateColorVisibilityOfMenus();
                return;
            }
            else
            {
                chosenCurveComboBox.DataSource = new BindingSource(CurveLabels, null);
                chosenCurveComboBox.DisplayMember = "Value";//item that the user sees
            }
            chosenCurveComboBox.ValueMember = "Key";//item that is put into the .Item internal value

            // Called directly so the color and width pickers show the curve that is selected after
            // rebinding.
            chosenCurveComboBox_SelectedIndexChanged(null, null);//update for first entry
            updateColorVisibilityOfMenus();
        }
        /// <summary>
        /// Switches Y2 to a log percent scale derived from the Y1 limits, recomputed from then on
        /// whenever Y1Max or Y1Min is set.
        /// </summary>
        public void ActivateY2PercentTrackingAxis(string y2Title)//called to have the y2 axis track the logarthmic percentages of y1 by setting the y2 value appropate
        {
            Y2TracksY1 = true;
            graph.GraphPane.Y2Axis.Title.Text = y2Title;
            Update_y2_if_tracking();
        }
        /// <summary>
        /// Each Y1 bound b maps to 100 * 10^(b/20), reading Y1 as decibels and Y2 as a percentage:
        /// Y1 0 gives 100, -20 gives 10 and -40 gives 1, so a -40 to 0 Y1 span shows as 1 % to 100
        /// % on a log Y2 axis.
        /// </summary>
        private void Update_y2_if_tracking()
        {
            //this routine will only have effect once tracking has been activated
            if (Y2TracksY1)
            {
                graph.GraphPane.Y2Axis.IsVisible = true;
                double y2Max = Math.Pow(10, ((graph.GraphPane.YAxis.Scale.Max) / 20)) * 100;
                double y2Min = Math.Pow(10, graph.GraphPane.YAxis.Scale.Min / 20) * 100;
                graph.GraphPane.Y2Axis.Scale.Max = y2Max;
                graph.GraphPane.Y2Axis.Scale.Min = y2Min;
                graph.GraphPane.Y2Axis.Type = AxisType.Log;
                graph.GraphPane.Y2Axis.Scale.IsUseTenPower = false;
                graph.GraphPane.Y2Axis.Scale.Format = "F03";
                graph.GraphPane.Y2Axis.MinorTic.IsOpposite = false;
                graph.GraphPane.Y2Axis.MajorTic.IsOpposite = false;
                graph.GraphPane.AxisChange();
            }
        }
        #region Graph Processing

        /// <summary>
        /// Owner-draws each color entry: the color name in black at the left, then a swatch of that
        /// color from 110 px in, found again with Color.FromName from the stored name.
        /// </summary>
        private void listBoxColors_DrawItem(object sender, DrawItemEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle r = e.Bounds;

            if (e.Index >= 0)
            {
                string n = ((ComboBox)sender).Items[e.Index].ToString();
                Font f = new Font("Arial", 9, FontStyle.Regular);
                Brush b = new SolidBrush(Color.FromName(n));
                g.DrawString(n, f, System.Drawing.Brushes.Black, new System.Drawing.PointF(r.X, r.Top));
                g.FillRectangle(b, new System.Drawing.Rectangle(r.X + 110, r.Y + 5, r.Width - 10, r.Height - 10));
            }
        }

        /// <summary>
        /// Syncs the color and width pickers to the chosen curve by looking up its color name and
        /// integer width; a color or width not in the lists gives IndexOf -1 and clears that
        /// picker.
        /// </summary>
        private void chosenCurveComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (chosenCurveComboBox.Items.Count == 0)
                return;
            if (chosenCurveComboBox.SelectedIndex == -1)
                return;
            // Setting SelectedIndex here raises listBoxColors_SelectIndexChanged, which writes the
            // color back to the same curve and redraws.
            listBoxColors.SelectedIndex = listBoxColors.Items.IndexOf(((LineItem)graph.GraphPane.CurveList[chosenCurveComboBox.SelectedIndex]).Line.Color.Name);
            var b = (int)((LineItem)graph.GraphPane.CurveList[chosenCurveComboBox.SelectedIndex]).Line.Width;
            listBoxStyle.SelectedIndex = listBoxStyle.Items.IndexOf(b);
        }

        /// <summary>
        /// Writes the picked color name, turned back into a Color, onto the chosen curve.
        /// </summary>
        private void listBoxColors_SelectIndexChanged(object sender, EventArgs e)
        {
            if (chosenCurveComboBox.Items.Count == 0)
                return;
            if (chosenCurveComboBox.SelectedIndex == -1)
                return;
            graph.GraphPane.CurveList[chosenCurveComboBox.SelectedIndex].Color = Color.FromName(listBoxColors.Text);

            Redraw();
        }

        private void listBoxStyle_SelectIndexChanged(object sender, EventArgs e)
        {
            if (chosenCurveComboBox.Items.Count == 0)
                return;
            if (chosenCurveComboBox.SelectedIndex == -1)
                return;
            ((LineItem)graph.GraphPane.CurveList[chosenCurveComboBox.SelectedIndex]).Line.Width = Convert.ToUInt32(listBoxStyle.Text);


            Redraw();
        }
        /// <summary>
        /// Enter is marked handled so the key goes no further in these single-line boxes; text is
        /// applied through TextChanged instead.
        /// </summary>
        private void textBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Enter)
            {
                e.Handled = true;
            }
        }

        private void MainTitleEntry_TextChanged(object sender, EventArgs e)
        {
            graph.GraphPane.Title.Text = MainTitleEntry.Text;


            Redraw();
        }

        private void Y1TitleEntry_TextChanged(object sender, EventArgs e)
        {


            // Both title boxes share this handler, so sender decides whether the Y1 or Y2 axis
            // title is written.
            if (sender == Y1TitleEntry)
            {
                graph.GraphPane.YAxis.Title.Text = Y1TitleEntry.Text;
            }
            else if (sender == Y2TitleEntry)
            {
                graph.GraphPane.Y2Axis.Title.Text = Y2TitleEntry.Text;
            }

            Redraw();
        }

        private void XTitleEntry_TextChanged(object sender, EventArgs e)
        {
            graph.GraphPane.XAxis.Title.Text = XTitleEntry.Text;

            Redraw();
        }
        /// <summary>
        /// The limit and note handlers below do nothing while no trace is selected, so typed limits
        /// on an empty graph are not applied. TryParse uses the current culture and skips partial
        /// input such as "-" until it parses; each parseable keystroke is applied at once, so
        /// typing 100 sets 1, then 10, then 100.
        /// </summary>
        private void Y1MaxEntry_TextChanged(object sender, EventArgs e)
        {
            if (chosenCurveComboBox.Items.Count == 0)
                return;
            if (chosenCurveComboBox.SelectedIndex == -1)
                return;
            if (double.TryParse(Y1MaxEntry.Text, out double val))
            {
                // Goes through the Y1Max property so a tracking Y2 axis is rescaled too.
                Y1Max = val;
                Redraw();
            }
        }

        private void Y1MinEntry_TextChanged(object sender, EventArgs e)
        {
            if (chosenCurveComboBox.Items.Count == 0)
                return;
            if (chosenCurveComboBox.SelectedIndex == -1)
                return;
            if (double.TryParse(Y1MinEntry.Text, out double val))
            {
                Y1Min = val;
                Redraw();
            }
        }



        private void Y2MaxEntry_TextChanged(object sender, EventArgs e)
        {
            if (chosenCurveComboBox.Items.Count == 0)
                return;
            if (chosenCurveComboBox.SelectedIndex == -1)
                return;
            if (double.TryParse(Y2MaxEntry.Text, out double val))
            {
                // Y2 limits go straight to the primary Y2 scale, and a tracking Y2 axis is
                // recomputed from Y1 the next time a Y1 limit changes.
                Y2Max = val;
                Redraw();
            }
        }

        private void Y2MinEntry_TextChanged(object sender, EventArgs e)
        {
            if (chosenCurveComboBox.Items.Count == 0)
                return;
            if (chosenCurveComboBox.SelectedIndex == -1)
                return;
            if (double.TryParse(Y2MinEntry.Text, out double val))
            {
                Y2Min = val;
                Redraw();
            }
        }

        private void XMaxEntry_TextChanged(object sender, EventArgs e)
        {
            if (chosenCurveComboBox.Items.Count == 0)
                return;
            if (chosenCurveComboBox.SelectedIndex == -1)
                return;
            if (double.TryParse(XMaxEntry.Text, out double val))
            {
                // Same effect as the XMax property: auto-scaling off, then the value, so Redraw's
                // AxisChange keeps it.
                graph.GraphPane.XAxis.Scale.MaxAuto = false; graph.GraphPane.XAxis.Scale.Max = val;
                Redraw();
            }
        }

        private void XMinEntry_TextChanged(object sender, EventArgs e)
        {
            if (chosenCurveComboBox.Items.Count == 0)
                return;
            if (chosenCurveComboBox.SelectedIndex == -1)
                return;
            if (double.TryParse(XMinEntry.Text, out double val))
            {
                graph.GraphPane.XAxis.Scale.MinAuto = false; graph.GraphPane.XAxis.Scale.Min = val;
                Redraw();
            }
        }

        /// <summary>
        /// Note text is applied only while a trace is selected, like the limit boxes.
        /// </summary>
        private void Line1Entry_TextChanged(object sender, EventArgs e)
        {
            if (chosenCurveComboBox.Items.Count == 0)
                return;
            if (chosenCurveComboBox.SelectedIndex == -1)
                return;
            line1.Text = line1Entry.Text;


            Redraw();
        }

        private void Line2Entry_TextChanged(object sender, EventArgs e)
        {
            if (chosenCurveComboBox.Items.Count == 0)
                return;
            if (chosenCurveComboBox.SelectedIndex == -1)
                return;
            line2.Text = line2Entry.Text;
            Redraw();
        }

        #endregion

        #region Menus

        /// <summary>
        /// Because picker indices equal CurveList indices, the selected entry's index removes
        /// exactly that curve; the picker is then rebuilt so the indices stay aligned.
        /// </summary>
        private void deleteSelectedTraceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (chosenCurveComboBox.SelectedIndex == -1)
                return;
            // If this curve is a band curve, UpperBandPPL or LowerBandPPL still points at its
            // list, and the print item stays enabled.
            graph.GraphPane.CurveList.RemoveAt(chosenCurveComboBox.SelectedIndex);
            RefreshTraceUi();
            Redraw();
        }

        /// <summary>
        /// Clears every curve, band and average traces included, then rebuilds the picker, which
        /// disables the trace menu items.
        /// </summary>
        private void deleteAllTracesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            graph.GraphPane.CurveList.Clear();
            RefreshTraceUi();
            Redraw();
        }

        private void renameTraceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (chosenCurveComboBox.Items.Count == 0)
                return;
            if (chosenCurveComboBox.SelectedIndex == -1)
                return;
            // The dialog starts with the current label; only an OK result renames the curve, and
            // duplicate labels are not checked here.
            TraceNameDialog nameDialog = new TraceNameDialog(((LineItem)graph.GraphPane.CurveList[chosenCurveComboBox.SelectedIndex]).Label.Text);
            DialogResult dialogResult = nameDialog.ShowDialog();


            if (dialogResult == DialogResult.OK)
            {
                ((LineItem)graph.GraphPane.CurveList[chosenCurveComboBox.SelectedIndex]).Label.Text = nameDialog.EnteredText;
            }
            RefreshTraceUi();
            Redraw();
        }

        /// <summary>
        /// Curve i gets AvailableColorsForPlots[i]; with 22 colors in the list, the 23rd curve
        /// onward becomes gray.
        /// </summary>
        private void RevertToDefaultColors_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < graph.GraphPane.CurveList.Count; i++)
            {
                if (i < AvailableColorsForPlots.Count)
                    graph.GraphPane.CurveList[i].Color = AvailableColorsForPlots[i];//set to the default value
                else
                    graph.GraphPane.CurveList[i].Color = Color.Gray;//else give the default color of grey
            }
            // Rebuilding the picker also re-syncs the color picker to the new colors.
            RefreshTraceUi();
            Redraw();
        }

        /// <summary>
        /// Writes the selected curve as one "x,y" line per point, both formatted by
        /// NumberFormatting.FormatNumber with "F06", with no header line.
        /// </summary>
        private void csvToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (chosenCurveComboBox.SelectedIndex == -1)
                return;
            LineItem item = (LineItem)graph.GraphPane.CurveList[chosenCurveComboBox.SelectedIndex];
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.InitialDirectory = AppPaths.DataFolder;
            saveFileDialog1.Filter = "CSV File|*.csv";
            saveFileDialog1.Title = "Save as CSV File";
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < item.Points.Count; i++)
                {
                    sb.AppendLine($"{NumberFormatting.FormatNumber(item.Points[i].X, "F06")},{NumberFormatting.FormatNumber(item.Points[i].Y, "F06")}");
                }
                File.WriteAllText(saveFileDialog1.FileName, sb.ToString());
            }
        }

        /// <summary>
        /// Reads one or more CSV files of x,y pairs into new traces; lines that are empty or start
        /// with '#' are skipped and only the first two comma fields are read, with the invariant
        /// culture, so a decimal point is expected whatever the locale.
        /// </summary>
        private void importToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.InitialDirectory = AppPaths.DataFolder;
            openFileDialog1.Filter = "CSV File|*.csv";
            openFileDialog1.Title = "Find CSV File";
            openFileDialog1.Multiselect = true;
            openFileDialog1.CheckFileExists = true;
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                for (int i = 0; i < openFileDialog1.FileNames.Length; i++)
                {
                    PointPairList pp = new PointPairList();//scope needs to be here so values all dont come together into one array as this is one file at a time
                    var strLines = File.ReadAllLines(openFileDialog1.FileNames[i]);//load, if data exist overwrite gui
                    for (int j = 0; j < strLines.Length; j++)
                    {
                        if (strLines[j].Length > 0 && strLines[j][0] != '#')
                        {
                            var splits = strLines[j].Split(',');
                            try
                            {
                                var x = double.Parse(splits[0], System.Globalization.CultureInfo.InvariantCulture);
                                var y = double.Parse(splits[1], System.Globalization.CultureInfo.InvariantCulture);
                                pp.Add(x, y);
                            }
                            catch
                            {
                                MessageBox.Show("Invalid data at line " + j.ToString());
                                return;
                            }
                        }
                    }

                    string name = Path.GetFileNameWithoutExtension(openFileDialog1.FileNames[i]);
                    // A single file gets a name prompt and an axis choice, where Yes means the
                    // left axis; with several files each becomes a left-axis trace named after its
                    // file, without prompts.
                    if (openFileDialog1.FileNames.Length == 1)
                    {
                        var prompt = new TraceNameDialog(name);

                        // Cancelling the name prompt drops this file's data without adding a
                        // trace.
                        if (prompt.ShowDialog() == DialogResult.OK)
                        {
                            name = prompt.EnteredText;

                            DialogResult result = MessageBox.Show("Should this trace have a left axis?", "Select a Graph Axis", MessageBoxButtons.YesNo);
                            if (result == DialogResult.Yes)
                            {
                                AddY1Trace(name, pp, Color.Red, 1, false);
                            }
                            else if (result == DialogResult.No)
                            {
                                AddY2Trace(name, pp, Color.Red, 1, false);
                            }
                            else return;

                            RefreshTraceUi();//need to call again as if imported data has more traces not added you dont want them duped
                            Redraw();
                        }
                    }
                    else
                    {
                        AddY1Trace(name, pp, Color.Red, 1, false);
                        RefreshTraceUi();
                        Redraw();
                    }

                }
            }
        }

        /// <summary>
        /// Copies the pane at its current on-screen size; the two items below resize the image
        /// first through NumberFormatting.ResizeImage.
        /// </summary>
        private void copyToClipboardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Clipboard.SetImage(graph.GraphPane.GetImage(true));
        }

        private void to640ByToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Clipboard.SetImage(NumberFormatting.ResizeImage(graph.GraphPane.GetImage(true), new Size(640, 384), true));
        }

        private void to8XToolStripMenuItem_Click(object sender, EventArgs e)
        {

            Clipboard.SetImage(NumberFormatting.ResizeImage(graph.GraphPane.GetImage(true), new Size(800, 480), true));
        }

        /// <summary>
        /// Saves the chart image, choosing the encoder from the chosen file's extension; any
        /// extension other than .jpg, .png or .bmp is replaced with .png and saved as PNG.
        /// </summary>
        private void FrmZedGraphSaveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Bitmap bmp = (Bitmap)this.graph.GetImage();
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.CheckPathExists = true;
            saveFileDialog1.Filter = "Graph|*.png|Graph|*.jpg|Bitmap|*.bmp";
            saveFileDialog1.OverwritePrompt = true;
            saveFileDialog1.AddExtension = true;


            // The first save in this window starts in the user's Pictures folder; later saves
            // start where the previous one went.
            if (LastUsedFolder == "")
            {
                saveFileDialog1.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) + @"\\";
            }
            else
            {
                saveFileDialog1.InitialDirectory = LastUsedFolder;
            }

            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // Remembered per window only, since LastUsedFolder is an instance field.
                LastUsedFolder = Path.GetDirectoryName(saveFileDialog1.FileName); //save whatever folder user originally picked from

                if (Path.GetExtension(saveFileDialog1.FileName) == (".jpg"))
                {
                    bmp.Save(saveFileDialog1.FileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                }
                else if (Path.GetExtension(saveFileDialog1.FileName) == ".png")
                {
                    bmp.Save(saveFileDialog1.FileName, System.Drawing.Imaging.ImageFormat.Png);
                }
                else if (Path.GetExtension(saveFileDialog1.FileName) == ".bmp")
                {
                    bmp.Save(saveFileDialog1.FileName, System.Drawing.Imaging.ImageFormat.Bmp);
                }
                else
                {
                    saveFileDialog1.FileName = Path.ChangeExtension(saveFileDialog1.FileName, ".png");
                    bmp.Save(saveFileDialog1.FileName, System.Drawing.Imaging.ImageFormat.Png);
                }

            }

        }

        /// <summary>
        /// Adds an "Average" trace whose Y at index i is the mean over every current curve of the
        /// i-th point, with X taken from the first curve; for Y values 1, 2 and 6 at one index the
        /// average is 3.
        /// </summary>
        private void addAveragesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            bool equalLengths = SeriesStatistics.HaveEqualPointCounts(graph.GraphPane.CurveList);
            if (!equalLengths)
            {
                // The message box has only an OK button, so averaging goes ahead even with unequal
                // point counts.
                MessageBox.Show("Adding averages to a graph with max changing per frame makes no sense, continue?");
            }

            PointPairList originalTrace = (PointPairList)graph.GraphPane.CurveList[0].Points;//get the original dataset acting as reference
            PointPairList averagedTrace = new PointPairList();//intitalize the avegrage trace container

            // The loop stops at the shortest curve's point count, so each index read below exists
            // in every curve; each curve's Points must be a PointPairList for the casts to
            // succeed.
            for (int i = 0; i < graph.GraphPane.CurveList.Min(c => c.Points.Count); i++)//subsequent lines will average together their equivelent points
            {
                double y_avg_tracking = 0;
                // All curves in the list are averaged, so an earlier Average or limit trace is
                // included too.
                for (int j = 0; j < graph.GraphPane.CurveList.Count; j++)
                {
                    y_avg_tracking += ((PointPairList)graph.GraphPane.CurveList[j].Points)[i].Y;
                }
                averagedTrace.Add(new PointPair(originalTrace[i].X, y_avg_tracking / graph.GraphPane.CurveList.Count));//add each one as per average

            }


            AddY1Trace("Average", averagedTrace, Color.Black, 1, false);
            updateColorVisibilityOfMenus();
            Redraw();
        }



        /// <summary>
        /// Drops any earlier bands, opens a non-modal settings window with three callbacks into
        /// this form, and draws the bands once with the initial settings; the window can then call
        /// extract_to_graph again, stop, or close_and_reset.
        /// </summary>
        private void autoLevelControlToolStripMenuItem_Click(object sender, EventArgs e)
        {
            reset();

            if (!SeriesStatistics.HaveEqualPointCounts(graph.GraphPane.CurveList))
                MessageBox.Show("Open Auto Level Control Window");

            settingsForm = new SettingsForm(plotSettings, new SettingsForm.ActionCallback(extract_to_graph), new SettingsForm.ActionCallback(stop), new SettingsForm.ActionCallback(close_and_reset));
            settingsForm.Show();

            extract_to_graph();
        }//open the band settings and draw the bands

        /// <summary>
        /// Removes the band curves by reference equality of their point lists and clears both
        /// references, so the print item becomes disabled; a curve already deleted by the user is
        /// simply not found.
        /// </summary>
        void reset()
        {
            if (UpperBandPPL != null)
            {
                CurveItem x = graph.GraphPane.CurveList.FirstOrDefault(c => c.Points == UpperBandPPL);
                if (x != null)
                {
                    graph.GraphPane.CurveList.Remove(x);
                }
                UpperBandPPL = null;
            }//remove previous upper band

            if (LowerBandPPL != null)
            {
                CurveItem y = graph.GraphPane.CurveList.FirstOrDefault(c => c.Points == LowerBandPPL);
                if (y != null)
                {
                    graph.GraphPane.CurveList.Remove(y);
                }
                LowerBandPPL = null;
            }//remove previous lower band

            updateColorVisibilityOfMenus();
        }

        /// <summary>
        /// Runs reset first so the previous bands are not fed back into the statistics below, then
        /// builds new bands from the remaining curves and adds them as Y1 traces.
        /// </summary>
        void extract_to_graph()
        {
            reset();

            // The envelopes come from the same curve list and serve as references for the four
            // clamp calls that follow.
            SeriesStatistics.ComputeEnvelope(graph.GraphPane.CurveList, out PointPairList upperEnvelope, out PointPairList lowerEnvelope);
            SeriesStatistics.BuildConfidenceBands(graph.GraphPane.CurveList, settingsForm.settings.StdDevFactor, out PointPairList upperBand, out PointPairList lowerBand);

            // Smoothing happens before clamping and trimming, so the clamps act on the smoothed
            // values.
            SeriesStatistics.ApplyMovingAverage(upperBand, settingsForm.settings.PointCount);
            SeriesStatistics.ApplyMovingAverage(lowerBand, settingsForm.settings.PointCount);

            // MaxValue is paired with the upper clamp of the upper band and the lower raise of the
            // lower band, and MinValue with the other two, each measured against that band's own
            // envelope.
            SeriesStatistics.CapToUpperOffset(upperBand, upperEnvelope, settingsForm.settings.MaxValue);
            SeriesStatistics.RaiseToUpperOffset(upperBand, upperEnvelope, settingsForm.settings.MinValue);
            SeriesStatistics.RaiseToLowerOffset(lowerBand, lowerEnvelope, settingsForm.settings.MaxValue);
            SeriesStatistics.CapToLowerOffset(lowerBand, lowerEnvelope, settingsForm.settings.MinValue);

            //trim to the frequency span
            while (upperBand.Count > 0 && upperBand[0].X < settingsForm.settings.StartFrequency)
                upperBand.RemoveAt(0);
            while (lowerBand.Count > 0 && lowerBand[0].X < settingsForm.settings.StartFrequency)
                lowerBand.RemoveAt(0);
            while (upperBand.Count > 0 && upperBand.Last().X > settingsForm.settings.StopFrequency)
                upperBand.RemoveAt(upperBand.Count() - 1);
            while (lowerBand.Count > 0 && lowerBand.Last().X > settingsForm.settings.StopFrequency)
                lowerBand.RemoveAt(lowerBand.Count() - 1);

            // reset already removed the old band curves, so these names are normally free and keep
            // their labels.
            AddY1Trace("Upper Limit", upperBand, Color.Black, 1, false);
            AddY1Trace("Lower Limit", lowerBand, Color.Black, 1, false);

            // These references are what reset and the print item use to find the band curves
            // later.
            UpperBandPPL = upperBand;
            LowerBandPPL = lowerBand;

            updateColorVisibilityOfMenus();
            Redraw();
        }//compute the bands and add them to the graph

        /// <summary>
        /// Callback that removes the bands and detaches the settings window.
        /// </summary>
        void close_and_reset()
        {
            reset();
            settingsForm = null;
            Redraw();
        }

        /// <summary>
        /// Callback that detaches the settings window but keeps the current bands on the graph.
        /// </summary>
        void stop()
        {
            settingsForm = null;
            Redraw();
        }

        /// <summary>
        /// Writes the two band curves to CSV, keeping only rows where either band's Y has moved by
        /// more than 1 % from the last row written, plus the first and last rows. LowerBandPPL is
        /// read at the upper band's indices, so both lists are expected to have the same length.
        /// </summary>
        private void printCoordinatesOfCursorToFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string initialFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\QA40x";

            if (UpperBandPPL != null && LowerBandPPL != null)
            {
                SaveFileDialog saveFileDialog1 = new SaveFileDialog();

                saveFileDialog1.InitialDirectory = initialFolder;
                saveFileDialog1.Filter = "CSV File|*.csv";
                saveFileDialog1.Title = "Save as CSV File";

                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.AppendLine("Values are all AUX linear except frequency");
                        sb.AppendLine("Frequency, This Points Percent Change, Last Points Percent Change");

                        double previousSecondY = 0;
                        double previousFirstY = 0;
                        for (int i = 0; i < UpperBandPPL.Count(); i++)
                        {
                            // Ratios are taken against the last written values, not the previous
                            // point: with a last written upper value of 2.00, a point at 2.03
                            // (change 0.015) is written and one at 2.01 (0.005) is not, unless the
                            // lower band moved enough.
                            var second_rel = (LowerBandPPL[i].Y / previousSecondY) - 1;
                            var first_rel = (UpperBandPPL[i].Y / previousFirstY) - 1;


                            // At i == 0 the previous values are still 0, so the ratios mean
                            // nothing; the index test writes that row whatever they are.
                            if (i == 0 || i == UpperBandPPL.Count() - 1 || Math.Abs(second_rel) > 0.01 || Math.Abs(first_rel) > 0.01) //always add first and last variables to file
                            {
                                previousSecondY = LowerBandPPL[i].Y;
                                previousFirstY = UpperBandPPL[i].Y;
                                // Each row holds the lower band's X, then the lower and upper Y
                                // values, each followed by a percent sign.
                                sb.AppendLine($"{LowerBandPPL[i].X.ToString("F06")},{(previousSecondY).ToString("F06")}%,{(previousFirstY).ToString("F6")}%");
                            }


                        }

                        File.WriteAllText(saveFileDialog1.FileName, sb.ToString());
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Printing has failed because " + ex.Message);
                    }


                }
            }
            else
            {
                MessageBox.Show("Use the Auto Level Control tools to extract Trace data for printing");
            }

        }
        #endregion

        #region Redrawing and Reformating
        /// <summary>
        /// Hooked to the graph control's Paint event, so the logo object is rebuilt on each repaint
        /// and follows the panel size.
        /// </summary>
        private void graph_Paint(object sender, PaintEventArgs e)
        {
            base.OnPaint(e);
            setChartImages();
        }
        /// <summary>
        /// Replaces the logo with one scaled to a tenth... more precisely one eleventh of panel2's
        /// width, keeping the aspect ratio: an 844 px panel gives 76 px, and a 200 by 100 image
        /// then becomes 76 by 38.
        /// </summary>
        private void setChartImages()
        {
            int index = graph.GraphPane.GraphObjList.IndexOf(ImageBox);
            if (index != -1)
            {
                graph.GraphPane.GraphObjList.RemoveAt(index);
            }

            Bitmap Logoimage = Resource1.PrimaryImage;

            double aspectRatio = (double)Logoimage.Height / Logoimage.Width;

            int width = panel2.Width / 11;

            int height = (int)(width * aspectRatio);
            Logoimage = ResizeImage(Logoimage, width, height);
            // The rectangle is in chart fractions, so the top-left corner sits near the chart's
            // top-right; with IsScaled off, the bitmap's own pixel size is what sets its drawn
            // size.
            ImageBox = new ImageObj(Logoimage, new RectangleF(.88f, .016f, .15f, .15f), CoordType.ChartFraction, AlignH.Left, AlignV.Top);
            ImageBox.IsScaled = false;
            graph.GraphPane.GraphObjList.Add(ImageBox);
        }
        /// <summary>
        /// Draws the source into a new bitmap of the requested size with bicubic interpolation; any
        /// failure, such as a zero width from a panel narrower than 11 px, returns a 1 by 1 bitmap
        /// instead of throwing.
        /// </summary>
        public static Bitmap ResizeImage(Bitmap imgToResize, int newWidth, int newHeight)
        {
            try
            {
                Bitmap b = new Bitmap(newWidth, newHeight);
                using (Graphics g = Graphics.FromImage(b))
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.DrawImage(imgToResize, 0, 0, newWidth, newHeight);
                }
                return b;
            }
            catch { }
            return new Bitmap(1, 1);
        }//resize image

        #endregion


        #region not my tab order hot mess
        /// <summary>
        /// Disposes the designer's component container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the settings column docked left, the chart filling the rest, and the
        /// menu bar on top, with the handlers above wired to their controls and events; the title
        /// set here is the one the constructor extends with a random number.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            panel1 = new Panel();
            tableLayoutPanel1 = new TableLayoutPanel();
            label6 = new System.Windows.Forms.Label();
            label5 = new System.Windows.Forms.Label();
            listBoxStyle = new ComboBox();
            listBoxColors = new ComboBox();
            label1 = new System.Windows.Forms.Label();
            chosenCurveComboBox = new ComboBox();
            panel2 = new Panel();
            graph = new ZedGraph.ZedGraphControl();
            menuStrip1 = new MenuStrip();
            fileToolStripMenuItem = new ToolStripMenuItem();
            saveToolStripMenuItem = new ToolStripMenuItem();
            saveImageToolStripMenuItem = new ToolStripMenuItem();
            editToolStripMenuItem = new ToolStripMenuItem();
            copyToClipboardsToolStripMenuItem = new ToolStripMenuItem();
            toolStripMenuItem = new ToolStripMenuItem();
            to640ByToolStripMenuItem = new ToolStripMenuItem();
            to8XToolStripMenuItem = new ToolStripMenuItem();
            graphToolStripMenuItem = new ToolStripMenuItem();
            deleteSelectedTraceToolStripMenuItem = new ToolStripMenuItem();
            deleteAllTracesToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator = new ToolStripSeparator();
            importToolStripMenuItem = new ToolStripMenuItem();
            csvToolStripMenuItem = new ToolStripMenuItem();
            printCoordinatesOfCursorToFileToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator1 = new ToolStripSeparator();
            renameTraceToolStripMenuItem = new ToolStripMenuItem();
            extraToolStripMenuItem = new ToolStripMenuItem();
            addAveragesToolStripMenuItem = new ToolStripMenuItem();
            autoLevelControlToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator2 = new ToolStripSeparator();
            RevertToDefaultColors = new ToolStripMenuItem();
            panel1.SuspendLayout();
            panel2.SuspendLayout();
            menuStrip1.SuspendLayout();
            SuspendLayout();
            // 
            // panel1
            // 
            panel1.Controls.Add(tableLayoutPanel1);
            panel1.Controls.Add(label6);
            panel1.Controls.Add(label5);
            panel1.Controls.Add(listBoxStyle);
            panel1.Controls.Add(listBoxColors);
            panel1.Controls.Add(label1);
            panel1.Controls.Add(chosenCurveComboBox);
            panel1.Dock = DockStyle.Left;
            panel1.Location = new Point(0, 24);
            panel1.Name = "panel1";
            panel1.Size = new Size(163, 482);
            panel1.TabIndex = 0;
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.ColumnCount = 1;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tableLayoutPanel1.Location = new Point(12, 158);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 2;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            tableLayoutPanel1.Size = new Size(137, 117);
            tableLayoutPanel1.TabIndex = 10;
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new Point(12, 103);
            label6.Name = "label6";
            label6.Size = new Size(87, 13);
            label6.TabIndex = 5;
            label6.Text = "Transparency %:";
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new Point(12, 53);
            label5.Name = "label5";
            label5.Size = new Size(62, 13);
            label5.TabIndex = 4;
            label5.Text = "Line Width:";
            // 
            // listBoxStyle
            // 
            listBoxStyle.DropDownStyle = ComboBoxStyle.DropDownList;
            listBoxStyle.FormattingEnabled = true;
            listBoxStyle.Location = new Point(12, 119);
            listBoxStyle.Name = "listBoxStyle";
            listBoxStyle.Size = new Size(137, 21);
            listBoxStyle.TabIndex = 3;
            listBoxStyle.SelectedIndexChanged += listBoxStyle_SelectIndexChanged;
            // 
            // listBoxColors
            // 
            listBoxColors.DrawMode = DrawMode.OwnerDrawFixed;
            listBoxColors.DropDownStyle = ComboBoxStyle.DropDownList;
            listBoxColors.FormattingEnabled = true;
            listBoxColors.Location = new Point(12, 69);
            listBoxColors.Name = "listBoxColors";
            listBoxColors.Size = new Size(137, 21);
            listBoxColors.TabIndex = 2;
            listBoxColors.DrawItem += listBoxColors_DrawItem;
            listBoxColors.SelectedIndexChanged += listBoxColors_SelectIndexChanged;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(12, 8);
            label1.Name = "label1";
            label1.Size = new Size(72, 13);
            label1.TabIndex = 1;
            label1.Text = "Adjust Graphs:";
            // 
            // chosenCurveComboBox
            // 
            chosenCurveComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            chosenCurveComboBox.FormattingEnabled = true;
            chosenCurveComboBox.Location = new Point(12, 24);
            chosenCurveComboBox.Name = "chosenCurveComboBox";
            chosenCurveComboBox.Size = new Size(137, 21);
            chosenCurveComboBox.TabIndex = 0;
            chosenCurveComboBox.SelectedIndexChanged += chosenCurveComboBox_SelectedIndexChanged;
            // 
            // panel2
            // 
            panel2.Controls.Add(graph);
            panel2.Dock = DockStyle.Fill;
            panel2.Location = new Point(163, 24);
            panel2.Name = "panel2";
            panel2.Padding = new Padding(5);
            panel2.Size = new Size(844, 482);
            panel2.TabIndex = 1;
            // 
            // graph
            // 
            graph.Dock = DockStyle.Fill;
            graph.Location = new Point(5, 5);
            graph.Name = "graph";
            graph.ScrollGrace = 0D;
            graph.ScrollMaxX = 0D;
            graph.ScrollMaxY = 0D;
            graph.ScrollMaxY2 = 0D;
            graph.ScrollMinX = 0D;
            graph.ScrollMinY = 0D;
            graph.ScrollMinY2 = 0D;
            graph.Size = new Size(834, 472);
            graph.TabIndex = 0;
            graph.UseExtendedPrintDialog = true;
            graph.Paint += graph_Paint;
            // 
            // menuStrip1
            // 
            menuStrip1.Items.AddRange(new ToolStripItem[] { fileToolStripMenuItem, editToolStripMenuItem, graphToolStripMenuItem, extraToolStripMenuItem });
            menuStrip1.Location = new Point(0, 0);
            menuStrip1.Name = "menuStrip1";
            menuStrip1.Size = new Size(1007, 24);
            menuStrip1.TabIndex = 2;
            menuStrip1.Text = "Graph";
            // 
            // fileToolStripMenuItem
            // 
            fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { saveToolStripMenuItem });
            fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            fileToolStripMenuItem.Size = new Size(37, 20);
            fileToolStripMenuItem.Text = "File";
            // 
            // saveToolStripMenuItem
            // 
            saveToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { saveImageToolStripMenuItem });
            saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            saveToolStripMenuItem.Size = new Size(139, 22);
            saveToolStripMenuItem.Text = "Save As";
            // 
            // saveImageToolStripMenuItem
            // 
            saveImageToolStripMenuItem.Name = "saveImageToolStripMenuItem";
            saveImageToolStripMenuItem.Size = new Size(131, 22);
            saveImageToolStripMenuItem.Text = "640 by 384";
            saveImageToolStripMenuItem.Click += FrmZedGraphSaveToolStripMenuItem_Click;
            // 
            // editToolStripMenuItem
            // 
            editToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { copyToClipboardsToolStripMenuItem });
            editToolStripMenuItem.Name = "editToolStripMenuItem";
            editToolStripMenuItem.Size = new Size(39, 20);
            editToolStripMenuItem.Text = "Edit";
            // 
            // copyToClipboardsToolStripMenuItem
            // 
            copyToClipboardsToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { toolStripMenuItem, to640ByToolStripMenuItem, to8XToolStripMenuItem });
            copyToClipboardsToolStripMenuItem.Name = "copyToClipboardsToolStripMenuItem";
            copyToClipboardsToolStripMenuItem.Size = new Size(143, 22);
            copyToClipboardsToolStripMenuItem.Text = "Copy to Clipboard";
            // 
            // toolStripMenuItem
            // 
            toolStripMenuItem.Name = "toolStripMenuItem";
            toolStripMenuItem.Size = new Size(131, 22);
            toolStripMenuItem.Text = "640 by 384";
            toolStripMenuItem.Click += copyToClipboardToolStripMenuItem_Click;
            // 
            // to640ByToolStripMenuItem
            // 
            to640ByToolStripMenuItem.Name = "to640ByToolStripMenuItem";
            to640ByToolStripMenuItem.Size = new Size(131, 22);
            to640ByToolStripMenuItem.Text = "640 by 384";
            to640ByToolStripMenuItem.Click += to640ByToolStripMenuItem_Click;
            // 
            // to8XToolStripMenuItem
            // 
            to8XToolStripMenuItem.Name = "to8XToolStripMenuItem";
            to8XToolStripMenuItem.Size = new Size(131, 22);
            to8XToolStripMenuItem.Text = "800 by 480";
            to8XToolStripMenuItem.Click += to8XToolStripMenuItem_Click;
            // 
            // graphToolStripMenuItem
            // 
            graphToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { deleteSelectedTraceToolStripMenuItem, deleteAllTracesToolStripMenuItem, toolStripSeparator, importToolStripMenuItem, csvToolStripMenuItem, printCoordinatesOfCursorToFileToolStripMenuItem, toolStripSeparator1, renameTraceToolStripMenuItem, toolStripSeparator2, RevertToDefaultColors });
            graphToolStripMenuItem.Name = "graphToolStripMenuItem";
            graphToolStripMenuItem.Size = new Size(51, 20);
            graphToolStripMenuItem.Text = "Graph";
            // 
            // deleteSelectedTraceToolStripMenuItem
            // 
            deleteSelectedTraceToolStripMenuItem.Name = "deleteSelectedTraceToolStripMenuItem";
            deleteSelectedTraceToolStripMenuItem.Size = new Size(213, 22);
            deleteSelectedTraceToolStripMenuItem.Text = "Delete Last Selected Graph";
            deleteSelectedTraceToolStripMenuItem.Click += deleteSelectedTraceToolStripMenuItem_Click;
            // 
            // deleteAllTracesToolStripMenuItem
            // 
            deleteAllTracesToolStripMenuItem.Name = "deleteAllTracesToolStripMenuItem";
            deleteAllTracesToolStripMenuItem.Size = new Size(213, 22);
            deleteAllTracesToolStripMenuItem.Text = "Delete All Graphs";
            deleteAllTracesToolStripMenuItem.Click += deleteAllTracesToolStripMenuItem_Click;
            // 
            // toolStripSeparator
            // 
            toolStripSeparator.Name = "toolStripSeparator";
            toolStripSeparator.Size = new Size(210, 6);
            // 
            // importToolStripMenuItem
            // 
            importToolStripMenuItem.Name = "importToolStripMenuItem";
            importToolStripMenuItem.Size = new Size(213, 22);
            importToolStripMenuItem.Text = "Import CSV";
            importToolStripMenuItem.Click += importToolStripMenuItem_Click;
            // 
            // csvToolStripMenuItem
            // 
            csvToolStripMenuItem.Name = "csvToolStripMenuItem";
            csvToolStripMenuItem.Size = new Size(213, 22);
            csvToolStripMenuItem.Text = "Export CSV";
            csvToolStripMenuItem.Click += csvToolStripMenuItem_Click;
            // 
            // printCoordinatesOfCursorToFileToolStripMenuItem
            // 
            printCoordinatesOfCursorToFileToolStripMenuItem.Name = "printCoordinatesOfCursorToFileToolStripMenuItem";
            printCoordinatesOfCursorToFileToolStripMenuItem.Size = new Size(213, 22);
            printCoordinatesOfCursorToFileToolStripMenuItem.Text = "Print Cursor Coordinates";
            printCoordinatesOfCursorToFileToolStripMenuItem.Click += printCoordinatesOfCursorToFileToolStripMenuItem_Click;
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new Size(210, 6);
            // 
            // renameTraceToolStripMenuItem
            // 
            renameTraceToolStripMenuItem.Name = "renameTraceToolStripMenuItem";
            renameTraceToolStripMenuItem.Size = new Size(213, 22);
            renameTraceToolStripMenuItem.Text = "Give Name";
            renameTraceToolStripMenuItem.Click += renameTraceToolStripMenuItem_Click;
            // 
            // extraToolStripMenuItem
            // 
            extraToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { addAveragesToolStripMenuItem, autoLevelControlToolStripMenuItem });
            extraToolStripMenuItem.Name = "extraToolStripMenuItem";
            extraToolStripMenuItem.Size = new Size(47, 20);
            extraToolStripMenuItem.Text = "Extra";
            // 
            // addAveragesToolStripMenuItem
            // 
            addAveragesToolStripMenuItem.Name = "addAveragesToolStripMenuItem";
            addAveragesToolStripMenuItem.Size = new Size(172, 22);
            addAveragesToolStripMenuItem.Text = "Average Trace";
            addAveragesToolStripMenuItem.Click += addAveragesToolStripMenuItem_Click;
            // 
            // autoLevelControlToolStripMenuItem
            // 
            autoLevelControlToolStripMenuItem.Name = "autoLevelControlToolStripMenuItem";
            autoLevelControlToolStripMenuItem.Size = new Size(172, 22);
            autoLevelControlToolStripMenuItem.Text = "Auto Level Control";
            autoLevelControlToolStripMenuItem.Click += autoLevelControlToolStripMenuItem_Click;
            // 
            // toolStripSeparator2
            // 
            toolStripSeparator2.Name = "toolStripSeparator2";
            toolStripSeparator2.Size = new Size(210, 6);
            // 
            // RevertToDefaultColors
            // 
            RevertToDefaultColors.Name = "RevertToDefaultColors";
            RevertToDefaultColors.Size = new Size(213, 22);
            RevertToDefaultColors.Text = "Revert to Default Colors";
            RevertToDefaultColors.Click += RevertToDefaultColors_Click;
            // 
            // DlgGraph
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1007, 506);
            Controls.Add(panel2);
            Controls.Add(panel1);
            Controls.Add(menuStrip1);
            MainMenuStrip = menuStrip1;
            Name = "DlgGraph";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Scope Input";
            FormClosing += DlgGraph_FormClosing;
            Load += DlgGraph_Load;
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            panel2.ResumeLayout(false);
            menuStrip1.ResumeLayout(false);
            menuStrip1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion


    }
}
