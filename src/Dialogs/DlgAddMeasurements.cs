/*
 * Lets the user tick measurements in a searchable list of check boxes and edit a multi-line graph
 * title. On OK it writes the ticked items into selectedMeasurements and the trimmed title into
 * AppState.AppSettings.UiSettings.GraphTitle. Each keystroke in the search box restarts a 250 ms
 * timer. Its tick rebuilds every box through PopulateSelections, which places each label by its
 * first letter and restores its tick from boxStates. While the title is empty, the box shows a
 * grey placeholder that the click and focus handlers swap in and out. Cancel closes without
 * touching either output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace RalleTra
{
    /// <summary>
    /// This dialog allows the user to choose what measurements to add to the "Measurements" list.
    /// </summary>
    public class DlgAddMeasurements : Form
    {
        /// <summary>
        /// This is our output.
        /// </summary>
        internal List<Measurements> selectedMeasurements = new List<Measurements>();

        /// <summary>
        /// Container for embedded controls.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private TableLayoutPanel tableLayoutPanel1;
        private FlowLayoutPanel flowLayoutPanel1;
        private Button btOK;
        private Button btSelectDistortionAll;
        private Button btSelectResponseAll;
        private Button btAll;
        private Button btClear;
        private Label label1;
        private TextBox tbSearch;
        private Button btClearSearch;
        private Label label2;
        private TextBox tbGraphTitle;
        private Button btClearTitle;
        /// <summary>
        /// Debounce timer for the search box; as a Windows Forms timer its Tick runs on the UI
        /// thread, so the handler may rebuild controls directly.
        /// </summary>
        private Timer showChangesTimer = new Timer();
        /// <summary>
        /// Last known tick of each box, keyed by label text, so ticks survive each rebuild even
        /// while a box is filtered out; boxes with the same label would share one entry.
        /// </summary>
        private Dictionary<string, bool> boxStates = new Dictionary<string, bool>();
        /// <summary>
        /// Placeholder shown in silver while the title is empty; SetGraphTitleNormal and
        /// ButtonOK_Click recognise it by exact match, so it is never saved as a title.
        /// </summary>
        string DefaultMessage = "Add a maximum of 4 lines." + Environment.NewLine + "Lines will not wrap." + Environment.NewLine + "Lines will be truncated" + Environment.NewLine + "to 80 characters.";

        public DlgAddMeasurements()
        {
            InitializeComponent();

            // Install event handlers.
            tbSearch.TextChanged += TbSearch_TextChanged;
            showChangesTimer.Tick += ShowChangesTimer_Tick;
            btClearSearch.Click += ClearSearchButton;

            // Populate selection controls.
            PopulateSelections("");
            // Focus starts in the search box so the user can type a filter at once.
            this.ActiveControl = tbSearch;

            // Populate title control.
            if (AppState.AppSettings.UiSettings.GraphTitle != "")
            {
                // A saved title replaces the designer's sample text; otherwise SetGraphTitleGrey
                // replaces it with the placeholder.
                tbGraphTitle.Text = AppState.AppSettings.UiSettings.GraphTitle;
                SetGraphTitleNormal();
            }
            else
                SetGraphTitleGrey();

            // Attached only after the initial text is set, so that assignment does not run these
            // handlers.
            tbGraphTitle.Click += TbTitle_Click;
            tbGraphTitle.TextChanged += TbTitle_TextChanged;
            tbGraphTitle.GotFocus += GraphTitle_GotFocus;
            tbGraphTitle.LostFocus += GraphTitle_LostFocus;
        }

        private void ClearSearchButton(object sender, EventArgs e)
        {
            tbSearch.Text = "";
        }

        /// <summary>
        /// Rebuilds all check boxes for labels that contain filter. Every rebuild throws away the
        /// old boxes, so their ticks are first saved into boxStates and the new boxes read them
        /// back. For example, filter "abc" keeps a label "L ABCD" but drops "R XYZ".
        /// </summary>
        void PopulateSelections(string filter)
        {
            // Keep the state of the boxes shown so far; the new boxes take it back.
            foreach (CheckBox box in tableLayoutPanel1.Controls.Cast<CheckBox>().Concat(flowLayoutPanel1.Controls.Cast<CheckBox>()))
                boxStates[box.Text] = box.Checked;

            // Clear the lists of controls.
            flowLayoutPanel1.Controls.Clear();
            tableLayoutPanel1.Controls.Clear();
            // The designer's styles are replaced: a 40% left column, an empty 20% gap, and a 40%
            // right column.
            tableLayoutPanel1.ColumnStyles.Clear();

            tableLayoutPanel1.RowStyles.Clear();
            // Sized for every label, including those the filter hides; rows not used stay empty.
            tableLayoutPanel1.RowCount = MeasurementLabels.Count();
            tableLayoutPanel1.AutoScroll = true;
            tableLayoutPanel1.HorizontalScroll.Visible = false;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40));

            // Separate row counters for the two columns, so the n-th 'L' label and the n-th 'R'
            // label sit on the same row.
            int RowCount = 0;
            int RightColCount = 0;

            // AutoSize works for the first line.
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            // Populate the table with new ones.
            for (int i = 0; i < MeasurementLabels.Count(); i++)
            {
                string candidate = MeasurementLabels.GetLabelAt(i);
                // Case-insensitive substring match; an empty filter passes every label, since any
                // string contains the empty string.
                if (!candidate.ToUpper().Contains(filter.ToUpper()))
                    continue;
                // A label not yet in boxStates leaves ticked false, so new boxes start unticked.
                boxStates.TryGetValue(candidate, out bool ticked);

                // AutoSize works for every entry.
                tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.AutoSize));

                // The first character picks the place: 'L' goes to column 0, 'R' to column 2, and
                // anything else to the flow panel below the table.
                switch (candidate[0])
                {
                    case 'L':
                        {
                            tableLayoutPanel1.Controls.Add(new CheckBox() { Text = candidate, Checked = ticked }, 0, RowCount++);
                            break;
                        }
                    case 'R':
                        {
                            tableLayoutPanel1.Controls.Add(new CheckBox() { Text = candidate, Checked = ticked }, 2, RightColCount++);
                            break;
                        }
                    default:
                        flowLayoutPanel1.Controls.Add(new CheckBox() { Text = candidate, Checked = ticked });
                        break;
                }
            }
        }

        /// <summary>
        /// Each keystroke restarts the 250 ms countdown, so the list is rebuilt once typing pauses,
        /// not on every character.
        /// </summary>
        private void TbSearch_TextChanged(object sender, EventArgs e)
        {
            showChangesTimer.Stop();
            showChangesTimer.Interval = 250;
            showChangesTimer.Start();
        }

        /// <summary>
        /// Handler for the timer tick event.
        /// </summary>
        private void ShowChangesTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so the rebuild runs once per pause instead of every 250 ms.
            showChangesTimer.Stop();
            PopulateSelections(tbSearch.Text.Trim());
        }

        /// <summary>
        /// Ticks each shown box whose measurement is already in selectedMeasurements. It never
        /// unticks, so other boxes keep their state, and only boxes present under the current
        /// filter are touched.
        /// </summary>
        public void JamStateToControls()
        {
            for (int i = 0; i < tableLayoutPanel1.Controls.Count; i++)
            {
                CheckBox box = tableLayoutPanel1.Controls[i] as CheckBox;
                if (selectedMeasurements.Contains(MeasurementLabels.FromLabel(box.Text)))
                {
                    box.Checked = true;
                }
            }
            for (int i = 0; i < flowLayoutPanel1.Controls.Count; i++)
            {
                CheckBox box = flowLayoutPanel1.Controls[i] as CheckBox;
                if (selectedMeasurements.Contains(MeasurementLabels.FromLabel(box.Text)))
                {
                    box.Checked = true;
                }
            }
        }


        /// <summary>
        /// Syncs selectedMeasurements with the shown boxes: a ticked box adds its measurement once,
        /// and an unticked box removes it. Boxes hidden by the search are not visited, so their
        /// measurements keep their earlier membership.
        /// </summary>
        private void ButtonOK_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < tableLayoutPanel1.Controls.Count; i++)
            {
                CheckBox box = tableLayoutPanel1.Controls[i] as CheckBox;
                if (box.Checked && !selectedMeasurements.Contains(MeasurementLabels.FromLabel(box.Text)))
                {
                    selectedMeasurements.Add(MeasurementLabels.FromLabel(box.Text));
                }
                if (!box.Checked)
                {
                    selectedMeasurements.Remove(MeasurementLabels.FromLabel(box.Text));
                }
            }
            for (int i = 0; i < flowLayoutPanel1.Controls.Count; i++)
            {
                CheckBox box = flowLayoutPanel1.Controls[i] as CheckBox;
                if (box.Checked && !selectedMeasurements.Contains(MeasurementLabels.FromLabel(box.Text)))
                {
                    selectedMeasurements.Add(MeasurementLabels.FromLabel(box.Text));
                }
                if (!box.Checked)
                {
                    selectedMeasurements.Remove(MeasurementLabels.FromLabel(box.Text));
                }
            }

            // Trim and save graph title.
            if (tbGraphTitle.Text == DefaultMessage)
                tbGraphTitle.Text = "";
            // Splitting on all three line-break forms counts lines correctly whatever endings
            // pasted text carries.
            List<string> Lines = tbGraphTitle.Text.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None).ToList();
            while (Lines.Count > 4)
            {
                // Maximum 4 lines.
                Lines.RemoveAt(Lines.Count - 1);
            }
            // For example, six lines of 100 characters become the first four lines, each cut to 80
            // and joined with Environment.NewLine. An empty box gives one empty line and saves an
            // empty string.
            for (int i = 0; i < Lines.Count; i++)
            {
                Lines[i] = Lines[i].Substring(0, Math.Min(80, Lines[i].Length));
            }
            AppState.AppSettings.UiSettings.GraphTitle = string.Join(Environment.NewLine, Lines);

            // Setting DialogResult before Close makes the caller's ShowDialog return OK.
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Unticks every shown box; ticks saved in boxStates for filtered-out labels are left
        /// unchanged.
        /// </summary>
        private void ButtonClearAll(object sender, EventArgs e)
        {
            for (int i = 0; i < tableLayoutPanel1.Controls.Count; i++)
            {
                CheckBox box = tableLayoutPanel1.Controls[i] as CheckBox;
                box.Checked = false;
            }
            for (int i = 0; i < flowLayoutPanel1.Controls.Count; i++)
            {
                CheckBox box = flowLayoutPanel1.Controls[i] as CheckBox;
                box.Checked = false;
            }
        }

        /// <summary>
        /// Check all left-channel measurement checkboxes.
        /// </summary>
        private void ButtonSelectDistortionAll(object sender, EventArgs e)
        {
            // Only the table holds 'L' and 'R' labels, so the flow panel is not visited.
            for (int i = 0; i < tableLayoutPanel1.Controls.Count; i++)
            {
                CheckBox box = tableLayoutPanel1.Controls[i] as CheckBox;
                if (box.Text[0] == 'L')
                    box.Checked = true;
            }
        }

        /// <summary>
        /// Check all right-channel measurement checkboxes.
        /// </summary>
        private void ButtonSelectResponseAll(object sender, EventArgs e)
        {
            for (int i = 0; i < tableLayoutPanel1.Controls.Count; i++)
            {
                CheckBox box = tableLayoutPanel1.Controls[i] as CheckBox;
                if (box.Text[0] == 'R')
                    box.Checked = true;
            }
        }

        /// <summary>
        /// Puts the placeholder back at once instead of waiting for LostFocus.
        /// </summary>
        private void ClearTitle(object sender, EventArgs e)
        {
            tbGraphTitle.Clear();
            SetGraphTitleGrey();
        }

        private void TbTitle_Click(object sender, EventArgs e)
        {
            SetGraphTitleNormal();
        }

        private void TbTitle_TextChanged(object sender, EventArgs e)
        {
            // Resets the style to Regular on every edit by building a new Font from the current
            // one.
            tbGraphTitle.Font = new System.Drawing.Font(tbGraphTitle.Font, System.Drawing.FontStyle.Regular);
        }

        private void GraphTitle_LostFocus(object sender, EventArgs e)
        {
            // Restores the placeholder only when the user left the box empty.
            if (tbGraphTitle.Text == "")
                SetGraphTitleGrey();
        }

        private void GraphTitle_GotFocus(object sender, EventArgs e)
        {
            SetGraphTitleNormal();
        }

        /// <summary>
        /// Removes the placeholder if present and switches to black regular text for editing; the
        /// user's own text is kept.
        /// </summary>
        private void SetGraphTitleNormal()
        {
            if (DefaultMessage == tbGraphTitle.Text)
                tbGraphTitle.Text = "";
            tbGraphTitle.Font = new System.Drawing.Font(tbGraphTitle.Font, System.Drawing.FontStyle.Regular);
            tbGraphTitle.ForeColor = System.Drawing.Color.Black;
        }

        private void SetGraphTitleGrey()
        {
            tbGraphTitle.Text = DefaultMessage;
            tbGraphTitle.Font = new System.Drawing.Font(tbGraphTitle.Font, System.Drawing.FontStyle.Regular);
            tbGraphTitle.ForeColor = System.Drawing.Color.Silver;
        }


        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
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
        /// Creates and places the controls. PopulateSelections later replaces the table's styles,
        /// and the constructor overwrites the title's sample text. btClear is the CancelButton, so
        /// pressing it or Escape closes with Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            flowLayoutPanel1 = new FlowLayoutPanel();
            btOK = new Button();
            btSelectDistortionAll = new Button();
            btSelectResponseAll = new Button();
            btAll = new Button();
            btClear = new Button();
            label1 = new Label();
            tbSearch = new TextBox();
            btClearSearch = new Button();
            label2 = new Label();
            tbGraphTitle = new TextBox();
            btClearTitle = new Button();
            SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.AutoScroll = true;
            tableLayoutPanel1.ColumnCount = 3;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 136F));
            tableLayoutPanel1.Location = new System.Drawing.Point(47, 58);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 2;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            tableLayoutPanel1.Size = new System.Drawing.Size(374, 306);
            tableLayoutPanel1.TabIndex = 0;
            // 
            // flowLayoutPanel1
            // 
            flowLayoutPanel1.Location = new System.Drawing.Point(47, 370);
            flowLayoutPanel1.Name = "flowLayoutPanel1";
            flowLayoutPanel1.Size = new System.Drawing.Size(374, 108);
            flowLayoutPanel1.TabIndex = 1;
            // 
            // btOK
            // 
            btOK.Location = new System.Drawing.Point(47, 498);
            btOK.Name = "btOK";
            btOK.Size = new System.Drawing.Size(93, 23);
            btOK.TabIndex = 2;
            btOK.Text = "OK";
            btOK.UseVisualStyleBackColor = true;
            btOK.Click += ButtonOK_Click;
            // 
            // btSelectDistortionAll
            // 
            btSelectDistortionAll.Location = new System.Drawing.Point(158, 498);
            btSelectDistortionAll.Name = "btSelectDistortionAll";
            btSelectDistortionAll.Size = new System.Drawing.Size(121, 23);
            btSelectDistortionAll.TabIndex = 3;
            btSelectDistortionAll.Text = "Select Distortion All";
            btSelectDistortionAll.UseVisualStyleBackColor = true;
            btSelectDistortionAll.Click += ButtonSelectDistortionAll;
            // 
            // btSelectResponseAll
            // 
            btSelectResponseAll.Location = new System.Drawing.Point(300, 498);
            btSelectResponseAll.Name = "btSelectResponseAll";
            btSelectResponseAll.Size = new System.Drawing.Size(121, 23);
            btSelectResponseAll.TabIndex = 4;
            btSelectResponseAll.Text = "Select Response All";
            btSelectResponseAll.UseVisualStyleBackColor = true;
            btSelectResponseAll.Click += ButtonSelectResponseAll;
            // 
            // btAll
            // 
            btAll.Location = new System.Drawing.Point(120, 607);
            btAll.Name = "btAll";
            btAll.Size = new System.Drawing.Size(75, 23);
            btAll.TabIndex = 5;
            btAll.Text = "All";
            btAll.UseVisualStyleBackColor = true;
            btAll.Click += ButtonSelectResponseAll;
            // 
            // btClear
            // 
            btClear.DialogResult = DialogResult.Cancel;
            btClear.Location = new System.Drawing.Point(265, 607);
            btClear.Name = "btClear";
            btClear.Size = new System.Drawing.Size(75, 23);
            btClear.TabIndex = 6;
            btClear.Text = "Clear";
            btClear.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(44, 34);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(104, 13);
            label1.TabIndex = 7;
            label1.Text = "Search measurements";
            // 
            // tbSearch
            // 
            tbSearch.Location = new System.Drawing.Point(146, 29);
            tbSearch.Name = "tbSearch";
            tbSearch.Size = new System.Drawing.Size(133, 20);
            tbSearch.TabIndex = 8;
            // 
            // btClearSearch
            // 
            btClearSearch.Location = new System.Drawing.Point(285, 29);
            btClearSearch.Name = "btClearSearch";
            btClearSearch.Size = new System.Drawing.Size(136, 20);
            btClearSearch.TabIndex = 9;
            btClearSearch.Text = "Clear Search";
            btClearSearch.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(17, 581);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(114, 13);
            label2.TabIndex = 10;
            label2.Text = "Additional graph title";
            // 
            // tbGraphTitle
            // 
            tbGraphTitle.AcceptsReturn = true;
            tbGraphTitle.Location = new System.Drawing.Point(137, 537);
            tbGraphTitle.Multiline = true;
            tbGraphTitle.Name = "tbGraphTitle";
            tbGraphTitle.Size = new System.Drawing.Size(243, 56);
            tbGraphTitle.TabIndex = 11;
            tbGraphTitle.Text = "0.2 Ohm";
            // 
            // btClearTitle
            // 
            btClearTitle.Location = new System.Drawing.Point(386, 570);
            btClearTitle.Name = "btClearTitle";
            btClearTitle.Size = new System.Drawing.Size(46, 23);
            btClearTitle.TabIndex = 12;
            btClearTitle.Text = "Clear";
            btClearTitle.UseVisualStyleBackColor = true;
            btClearTitle.Click += ClearTitle;
            // 
            // DlgAddMeasurements
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btClear;
            ClientSize = new System.Drawing.Size(468, 643);
            ControlBox = false;
            Controls.Add(btClearTitle);
            Controls.Add(tbGraphTitle);
            Controls.Add(label2);
            Controls.Add(btClearSearch);
            Controls.Add(tbSearch);
            Controls.Add(label1);
            Controls.Add(btClear);
            Controls.Add(btAll);
            Controls.Add(btSelectResponseAll);
            Controls.Add(btSelectDistortionAll);
            Controls.Add(btOK);
            Controls.Add(flowLayoutPanel1);
            Controls.Add(tableLayoutPanel1);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Name = "DlgAddMeasurements";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Select Measurements";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
