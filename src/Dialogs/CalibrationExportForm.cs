/*
 * Lets the user pick a channel, a frequency span, a point density and a reference frequency for
 * the current measurement. LevelAt interpolates the chosen spectrum at each frequency. Save
 * divides each level by the level at the reference frequency and writes it in dB. Nothing is
 * written until the inputs pass their checks and a file name is chosen.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using RalleTra;

/// <summary>
/// File > Export > Export calibration: writes the measured frequency response of one channel,
/// relative to its level at a reference frequency, as a "freq,dB" file. Loaded as User EQ
/// (FileLoadForm, ResponseTable) the file corrects that response.
/// </summary>
internal class CalibrationExportForm : Form
{
    private AcquisitionResult measurement;

    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.RadioButton radioButtonLeft;
    private System.Windows.Forms.RadioButton radioButtonRight;
    private System.Windows.Forms.Label labelStart;
    private System.Windows.Forms.NumericUpDown numericStart;
    private System.Windows.Forms.Label labelStop;
    private System.Windows.Forms.NumericUpDown numericStop;
    private System.Windows.Forms.Label labelPoints;
    private System.Windows.Forms.NumericUpDown numericPoints;
    private System.Windows.Forms.Label labelReference;
    private System.Windows.Forms.NumericUpDown numericReference;
    private System.Windows.Forms.Label labelMessage;
    private System.Windows.Forms.Button buttonSave;
    private System.Windows.Forms.Button buttonCancel;

    public CalibrationExportForm(AcquisitionResult measurement)
    {
        InitializeComponent();
        this.measurement = measurement;

        if (measurement == null || measurement.SpectrumLeft == null || measurement.SpectrumRight == null)
        {
            labelMessage.Text = "No measurement to export";
            labelMessage.Visible = true;
            buttonSave.Enabled = false;
            return;
        }
        // Replaces the designer's fixed 96000 maximum with half the sample rate.
        numericStart.Maximum = numericStop.Maximum = numericReference.Maximum = measurement.Settings.SampleRate / 2;
    }

    /// <summary>
    /// Level of a linear magnitude spectrum at a frequency, interpolated between the bins
    /// </summary>
    private static double LevelAt(double[] spectrum, double binWidth, double freq)
    {
        // The position is counted in fractional bins and clamped to the last bin. The index is
        // then clamped to the one before last, so bin + 1 stays inside the spectrum; this needs at
        // least two bins. Example: with binWidth 10 Hz, freq 25 Hz gives position 2.5 and bin 2,
        // so the result lies halfway between spectrum[2] and spectrum[3]. A freq past the end
        // gives spectrum[Length - 1], with fraction 1.
        double position = Math.Min(freq / binWidth, spectrum.Length - 1);
        int bin = Math.Min((int)position, spectrum.Length - 2);
        return spectrum[bin] + (spectrum[bin + 1] - spectrum[bin]) * (position - bin);
    }

    private void buttonSave_Click(object sender, EventArgs e)
    {
        double[] spectrum = radioButtonLeft.Checked ? measurement.SpectrumLeft : measurement.SpectrumRight;
        // LevelAt uses this value as the bin spacing in Hz.
        double binWidth = measurement.Settings.RateToBufferRatio;
        double start = (double)numericStart.Value;
        double stop = (double)numericStop.Value;
        double reference = LevelAt(spectrum, binWidth, (double)numericReference.Value);

        // Start must be below stop, or the sweep writes no point. The reference must be positive
        // because every point is divided by it and then taken as a logarithm.
        if (start >= stop || reference <= 0)
        {
            labelMessage.Text = start >= stop ? "Start must be below stop" : "No signal at the reference frequency";
            labelMessage.Visible = true;
            return;
        }

        using SaveFileDialog dialog = new SaveFileDialog();
        dialog.InitialDirectory = AppDefaults.AppDataFolder;
        dialog.Filter = "Dat Files|*.dat|All Files|*.*";
        dialog.OverwritePrompt = true;
        if (dialog.ShowDialog() != DialogResult.OK)
        {
            return;
        }

        StringBuilder text = new StringBuilder();
        text.AppendLine("# Calibration export " + DateTime.Now.ToString());
        text.AppendLine("# " + (radioButtonLeft.Checked ? "Left" : "Right") + " channel, dB relative to " + numericReference.Value + " Hz");
        // This is the ratio between neighbouring points. At 12 points per octave it is about
        // 1.0595, so from 20 Hz the points run 20, 21.19, 22.45 and on.
        double step = Math.Pow(2, 1.0 / (double)numericPoints.Value);
        // The tiny margin keeps a stop frequency that lies on the grid, despite rounding in the
        // repeated multiplication.
        for (double freq = start; freq <= stop * 1.000001; freq *= step)
        {
            double db = 20 * Math.Log10(LevelAt(spectrum, binWidth, freq) / reference);
            // Invariant culture keeps the decimal point a dot, so the comma always separates the
            // two columns.
            text.AppendLine(freq.ToString("0.###", CultureInfo.InvariantCulture) + "," + db.ToString("0.###", CultureInfo.InvariantCulture));
        }

        try
        {
            File.WriteAllText(dialog.FileName, text.ToString());
        }
        catch (Exception ex)
        {
            // A failed write shows the error and leaves the dialog open for another try.
            MessageBox.Show(ex.Message);
            return;
        }
        DialogResult = DialogResult.OK;
        Close();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.radioButtonLeft = new System.Windows.Forms.RadioButton();
        this.radioButtonRight = new System.Windows.Forms.RadioButton();
        this.labelStart = new System.Windows.Forms.Label();
        this.numericStart = new System.Windows.Forms.NumericUpDown();
        this.labelStop = new System.Windows.Forms.Label();
        this.numericStop = new System.Windows.Forms.NumericUpDown();
        this.labelPoints = new System.Windows.Forms.Label();
        this.numericPoints = new System.Windows.Forms.NumericUpDown();
        this.labelReference = new System.Windows.Forms.Label();
        this.numericReference = new System.Windows.Forms.NumericUpDown();
        this.labelMessage = new System.Windows.Forms.Label();
        this.buttonSave = new System.Windows.Forms.Button();
        this.buttonCancel = new System.Windows.Forms.Button();
        ((System.ComponentModel.ISupportInitialize)(this.numericStart)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.numericStop)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.numericPoints)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.numericReference)).BeginInit();
        this.SuspendLayout();
        // 
        // radioButtonLeft
        // 
        this.radioButtonLeft.AutoSize = true;
        this.radioButtonLeft.Checked = true;
        this.radioButtonLeft.Location = new System.Drawing.Point(12, 12);
        this.radioButtonLeft.Name = "radioButtonLeft";
        this.radioButtonLeft.TabIndex = 0;
        this.radioButtonLeft.TabStop = true;
        this.radioButtonLeft.Text = "Left channel";
        // 
        // radioButtonRight
        // 
        this.radioButtonRight.AutoSize = true;
        this.radioButtonRight.Location = new System.Drawing.Point(130, 12);
        this.radioButtonRight.Name = "radioButtonRight";
        this.radioButtonRight.TabIndex = 1;
        this.radioButtonRight.Text = "Right channel";
        // 
        // labelStart
        // 
        this.labelStart.AutoSize = true;
        this.labelStart.Location = new System.Drawing.Point(12, 44);
        this.labelStart.Name = "labelStart";
        this.labelStart.Text = "Start frequency (Hz)";
        // 
        // numericStart
        // 
        this.numericStart.Location = new System.Drawing.Point(170, 42);
        this.numericStart.Maximum = new decimal(new int[] { 96000, 0, 0, 0 });
        this.numericStart.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        this.numericStart.Name = "numericStart";
        this.numericStart.Size = new System.Drawing.Size(80, 20);
        this.numericStart.TabIndex = 2;
        this.numericStart.Value = new decimal(new int[] { 20, 0, 0, 0 });
        // 
        // labelStop
        // 
        this.labelStop.AutoSize = true;
        this.labelStop.Location = new System.Drawing.Point(12, 70);
        this.labelStop.Name = "labelStop";
        this.labelStop.Text = "Stop frequency (Hz)";
        // 
        // numericStop
        // 
        this.numericStop.Location = new System.Drawing.Point(170, 68);
        this.numericStop.Maximum = new decimal(new int[] { 96000, 0, 0, 0 });
        this.numericStop.Minimum = new decimal(new int[] { 2, 0, 0, 0 });
        this.numericStop.Name = "numericStop";
        this.numericStop.Size = new System.Drawing.Size(80, 20);
        this.numericStop.TabIndex = 3;
        this.numericStop.Value = new decimal(new int[] { 20000, 0, 0, 0 });
        // 
        // labelPoints
        // 
        this.labelPoints.AutoSize = true;
        this.labelPoints.Location = new System.Drawing.Point(12, 96);
        this.labelPoints.Name = "labelPoints";
        this.labelPoints.Text = "Points per octave";
        // 
        // numericPoints
        // 
        this.numericPoints.Location = new System.Drawing.Point(170, 94);
        this.numericPoints.Maximum = new decimal(new int[] { 96, 0, 0, 0 });
        this.numericPoints.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        this.numericPoints.Name = "numericPoints";
        this.numericPoints.Size = new System.Drawing.Size(80, 20);
        this.numericPoints.TabIndex = 4;
        this.numericPoints.Value = new decimal(new int[] { 12, 0, 0, 0 });
        // 
        // labelReference
        // 
        this.labelReference.AutoSize = true;
        this.labelReference.Location = new System.Drawing.Point(12, 122);
        this.labelReference.Name = "labelReference";
        this.labelReference.Text = "0 dB at frequency (Hz)";
        // 
        // numericReference
        // 
        this.numericReference.Location = new System.Drawing.Point(170, 120);
        this.numericReference.Maximum = new decimal(new int[] { 96000, 0, 0, 0 });
        this.numericReference.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        this.numericReference.Name = "numericReference";
        this.numericReference.Size = new System.Drawing.Size(80, 20);
        this.numericReference.TabIndex = 5;
        this.numericReference.Value = new decimal(new int[] { 1000, 0, 0, 0 });
        // 
        // labelMessage
        // 
        this.labelMessage.AutoSize = true;
        this.labelMessage.ForeColor = System.Drawing.Color.Red;
        this.labelMessage.Location = new System.Drawing.Point(12, 150);
        this.labelMessage.Name = "labelMessage";
        this.labelMessage.Visible = false;
        // 
        // buttonSave
        // 
        this.buttonSave.Location = new System.Drawing.Point(94, 172);
        this.buttonSave.Name = "buttonSave";
        this.buttonSave.Size = new System.Drawing.Size(75, 23);
        this.buttonSave.TabIndex = 6;
        this.buttonSave.Text = "Save...";
        this.buttonSave.UseVisualStyleBackColor = true;
        this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
        // 
        // buttonCancel
        // 
        this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.buttonCancel.Location = new System.Drawing.Point(175, 172);
        this.buttonCancel.Name = "buttonCancel";
        this.buttonCancel.Size = new System.Drawing.Size(75, 23);
        this.buttonCancel.TabIndex = 7;
        this.buttonCancel.Text = "Cancel";
        this.buttonCancel.UseVisualStyleBackColor = true;
        // 
        // CalibrationExportForm
        // 
        this.AcceptButton = this.buttonSave;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.buttonCancel;
        this.ClientSize = new System.Drawing.Size(262, 207);
        this.Controls.Add(this.radioButtonLeft);
        this.Controls.Add(this.radioButtonRight);
        this.Controls.Add(this.labelStart);
        this.Controls.Add(this.numericStart);
        this.Controls.Add(this.labelStop);
        this.Controls.Add(this.numericStop);
        this.Controls.Add(this.labelPoints);
        this.Controls.Add(this.numericPoints);
        this.Controls.Add(this.labelReference);
        this.Controls.Add(this.numericReference);
        this.Controls.Add(this.labelMessage);
        this.Controls.Add(this.buttonSave);
        this.Controls.Add(this.buttonCancel);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "CalibrationExportForm";
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "Export Calibration";
        ((System.ComponentModel.ISupportInitialize)(this.numericStart)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.numericStop)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.numericPoints)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.numericReference)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
