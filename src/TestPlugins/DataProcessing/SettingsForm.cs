/*
 * Lets the user edit a PlotSettings object in place and tells the caller what to do through three
 * callbacks. The constructor copies the six current values into text boxes. Apply writes them back
 * and calls the apply callback only when all six parse and pass their range checks. Closing the
 * form calls the close callback, unless Reset swapped in the reset callback first.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RalleTra.TestPlugins.DataProcessing
{
    /// <summary>
    /// Modeless editor of the Auto Level Control band parameters. Apply redraws the bands,
    /// Close keeps them, Reset takes them off the graph.
    /// </summary>
    public class SettingsForm : Form
    {
        public delegate void ActionCallback();

        /// <summary>
        /// This is the caller's own instance, not a copy, so values written by Apply are seen by
        /// the caller at once.
        /// </summary>
        public PlotSettings settings;

        private ActionCallback applyCallback;
        private ActionCallback closeCallback;
        /// <summary>
        /// This stays unused until Reset copies it into closeCallback.
        /// </summary>
        private ActionCallback closeAndResetCallback;

        private System.ComponentModel.IContainer components = null;
        private TextBox tbStdDevFactor;
        private TextBox tbPointCount;
        private TextBox tbMaxValue;
        private TextBox tbMinValue;
        private TextBox tbStartFrequency;
        private TextBox tbStopFrequency;
        private Label lbStatus;
        private Button btnApply;
        private Button btnClose;
        private Button btnReset;

        public SettingsForm(PlotSettings settings, ActionCallback apply, ActionCallback stop, ActionCallback closeAndReset)
        {
            InitializeComponent();
            this.settings = settings;
            applyCallback = apply;
            closeCallback = stop;
            closeAndResetCallback = closeAndReset;

            tbStdDevFactor.Text = settings.StdDevFactor.ToString();
            tbPointCount.Text = settings.PointCount.ToString();
            tbMaxValue.Text = settings.MaxValue.ToString();
            tbMinValue.Text = settings.MinValue.ToString();
            tbStartFrequency.Text = settings.StartFrequency.ToString();
            tbStopFrequency.Text = settings.StopFrequency.ToString();
        }

        private void OnApplyClick(object sender, EventArgs e)
        {
            // Nothing is written unless all six values parse and pass the checks, so one bad box
            // leaves every setting unchanged. For example, min 2 with max 1 fails. Parsing and the
            // constructor's ToString both use the current culture, so the values shown round-trip.
            if (double.TryParse(tbStdDevFactor.Text, out double stdDevFactor)
                && int.TryParse(tbPointCount.Text, out int pointCount)
                && double.TryParse(tbMaxValue.Text, out double maxValue)
                && double.TryParse(tbMinValue.Text, out double minValue)
                && double.TryParse(tbStartFrequency.Text, out double startFrequency)
                && double.TryParse(tbStopFrequency.Text, out double stopFrequency)
                && pointCount >= 1 && minValue <= maxValue && startFrequency < stopFrequency)
            {
                lbStatus.Visible = false;
                settings.StdDevFactor = stdDevFactor;
                settings.PointCount = pointCount;
                settings.MaxValue = maxValue;
                settings.MinValue = minValue;
                settings.StartFrequency = startFrequency;
                settings.StopFrequency = stopFrequency;
                applyCallback();
            }
            else
            {
                // The error stays visible until a later Apply succeeds.
                lbStatus.Visible = true;
            }
        }

        private void OnCloseClick(object sender, EventArgs e)
        {
            Close();
        }

        private void OnResetClick(object sender, EventArgs e)
        {
            // OnFormClosed runs on every way of closing, so swapping the callback here makes that
            // single handler call the reset callback instead of the plain close one.
            closeCallback = closeAndResetCallback;
            Close();
        }

        private void OnFormClosed(object sender, FormClosedEventArgs e)
        {
            // This runs for the Close button, for Reset and for the window's own close box alike.
            closeCallback();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each row sits 26 px below the one before, with the text box at y = 12 + 26·row (row 5
        /// gives 142) and its label 3 px lower. TabIndex equals the row, so tabbing goes through
        /// rows 0 to 5 and then the buttons at 6 to 8.
        /// </summary>
        private TextBox AddRow(string text, int row)
        {
            Controls.Add(new Label { Text = text, Location = new Point(12, 15 + row * 26), AutoSize = true });
            TextBox textBox = new TextBox { Location = new Point(200, 12 + row * 26), Size = new Size(80, 20), TabIndex = row };
            Controls.Add(textBox);
            return textBox;
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            tbStdDevFactor = AddRow("Band width (standard deviations)", 0);
            tbPointCount = AddRow("Moving average (points)", 1);
            tbMaxValue = AddRow("Max. distance from envelope (dB)", 2);
            tbMinValue = AddRow("Min. distance from envelope (dB)", 3);
            tbStartFrequency = AddRow("Start frequency (Hz)", 4);
            tbStopFrequency = AddRow("Stop frequency (Hz)", 5);
            lbStatus = new Label();
            btnApply = new Button();
            btnClose = new Button();
            btnReset = new Button();
            //
            // lbStatus
            //
            lbStatus.AutoSize = true;
            lbStatus.ForeColor = Color.Red;
            lbStatus.Location = new Point(12, 170);
            lbStatus.Text = "Invalid value entered";
            lbStatus.Visible = false;
            //
            // btnApply
            //
            btnApply.Location = new Point(43, 192);
            btnApply.Size = new Size(75, 23);
            btnApply.TabIndex = 6;
            btnApply.Text = "Apply";
            btnApply.UseVisualStyleBackColor = true;
            btnApply.Click += new EventHandler(OnApplyClick);
            //
            // btnClose
            //
            btnClose.Location = new Point(124, 192);
            btnClose.Size = new Size(75, 23);
            btnClose.TabIndex = 7;
            btnClose.Text = "Close";
            btnClose.UseVisualStyleBackColor = true;
            btnClose.Click += new EventHandler(OnCloseClick);
            //
            // btnReset
            //
            btnReset.Location = new Point(205, 192);
            btnReset.Size = new Size(75, 23);
            btnReset.TabIndex = 8;
            btnReset.Text = "Reset";
            btnReset.UseVisualStyleBackColor = true;
            btnReset.Click += new EventHandler(OnResetClick);
            //
            // SettingsForm
            //
            AcceptButton = btnApply;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(292, 227);
            Controls.Add(lbStatus);
            Controls.Add(btnApply);
            Controls.Add(btnClose);
            Controls.Add(btnReset);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Name = "SettingsForm";
            Text = "Auto Level Control";
            FormClosed += new FormClosedEventHandler(OnFormClosed);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
