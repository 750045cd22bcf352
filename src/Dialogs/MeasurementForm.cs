/*
 * On OK, the handler smooths the left spectrum of the current result and builds a mirrored real
 * spectrum twice its length. It inverse-transforms that spectrum and rotates the result by half
 * its length into Impulse. The two choices live in static fields: the constructor loads them into
 * the controls, and OK stores them back once a measurement is found.
 */
using System;
using System.Windows.Forms;
using RalleTra;

/// <summary>
/// File > Export > Save measurement wave: turns the measured left channel response into an impulse
/// (zero phase, centered in the wave) after 1/N octave smoothing, with 0 dB at the reference level.
/// The caller saves Impulse as wave file; the choices are kept for the next time.
/// </summary>
internal class MeasurementForm : Form
{
    public static int SmoothingOrder = 12;
    public static double ReferenceLevel = 0;

    /// <summary>
    /// Stays null unless OK finds a measurement; the caller reads it after a DialogResult of OK.
    /// </summary>
    public double[] Impulse;

    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Label labelSmoothing;
    private System.Windows.Forms.NumericUpDown numericSmoothing;
    private System.Windows.Forms.Label labelReference;
    private System.Windows.Forms.NumericUpDown numericReference;
    private System.Windows.Forms.Label labelMessage;
    private System.Windows.Forms.Button buttonOk;
    private System.Windows.Forms.Button buttonCancel;

    public MeasurementForm()
    {
        InitializeComponent();
        numericSmoothing.Value = SmoothingOrder;
        numericReference.Value = (decimal)ReferenceLevel;
    }

    private void buttonOk_Click(object sender, EventArgs e)
    {
        AcquisitionResult measurement = AppState.CurrentResult;
        if (measurement == null || measurement.SpectrumLeft == null)
        {
            labelMessage.Visible = true;
            return;
        }
        SmoothingOrder = (int)numericSmoothing.Value;
        ReferenceLevel = (double)numericReference.Value;

        double[] magnitude = SignalMath.SmoothSpectrum(measurement.SpectrumLeft, 1.0 / SmoothingOrder, measurement.Settings.SampleRate, measurement.Settings.RateToBufferRatio);
        double[] response = new double[magnitude.Length * 2];
        // Example: 4096 smoothed bins give 8192 response points, so each magnitude is divided by
        // FromDecibels(ReferenceLevel) and by sqrt(8192), about 90.5.
        double scale = 1 / SignalExtensions.FromDecibels(ReferenceLevel) / Math.Sqrt(response.Length);
        for (int i = 0; i < magnitude.Length; i++)
        {
            response[i] = magnitude[i] * scale;
            // Bin i is copied to length - i, which makes the spectrum symmetric and real, so the
            // inverse transform is real. Bin 0 and the middle bin, at index magnitude.Length, have
            // no mirror, and the middle bin stays zero.
            if (i > 0)
            {
                response[response.Length - i] = response[i];
            }
        }
        double[] impulse = SignalExtensions.GetRealParts(FftHelpers.InverseFft(SignalExtensions.ToComplexInterleaved(response)));
        Impulse = SignalExtensions.CircularShift(impulse, impulse.Length / 2);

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
        this.labelSmoothing = new System.Windows.Forms.Label();
        this.numericSmoothing = new System.Windows.Forms.NumericUpDown();
        this.labelReference = new System.Windows.Forms.Label();
        this.numericReference = new System.Windows.Forms.NumericUpDown();
        this.labelMessage = new System.Windows.Forms.Label();
        this.buttonOk = new System.Windows.Forms.Button();
        this.buttonCancel = new System.Windows.Forms.Button();
        ((System.ComponentModel.ISupportInitialize)(this.numericSmoothing)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.numericReference)).BeginInit();
        this.SuspendLayout();
        // 
        // labelSmoothing
        // 
        this.labelSmoothing.AutoSize = true;
        this.labelSmoothing.Location = new System.Drawing.Point(12, 14);
        this.labelSmoothing.Name = "labelSmoothing";
        this.labelSmoothing.Text = "Octave smoothing 1/N, N =";
        // 
        // numericSmoothing
        // 
        this.numericSmoothing.Location = new System.Drawing.Point(172, 12);
        this.numericSmoothing.Maximum = new decimal(new int[] { 96, 0, 0, 0 });
        this.numericSmoothing.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        this.numericSmoothing.Name = "numericSmoothing";
        this.numericSmoothing.Size = new System.Drawing.Size(100, 20);
        this.numericSmoothing.TabIndex = 0;
        this.numericSmoothing.Value = new decimal(new int[] { 12, 0, 0, 0 });
        // 
        // labelReference
        // 
        this.labelReference.AutoSize = true;
        this.labelReference.Location = new System.Drawing.Point(12, 40);
        this.labelReference.Name = "labelReference";
        this.labelReference.Text = "Reference level (dBV)";
        // 
        // numericReference
        // 
        this.numericReference.DecimalPlaces = 1;
        this.numericReference.Location = new System.Drawing.Point(172, 38);
        this.numericReference.Maximum = new decimal(new int[] { 40, 0, 0, 0 });
        this.numericReference.Minimum = new decimal(new int[] { 120, 0, 0, int.MinValue });
        this.numericReference.Name = "numericReference";
        this.numericReference.Size = new System.Drawing.Size(100, 20);
        this.numericReference.TabIndex = 1;
        // 
        // labelMessage
        // 
        this.labelMessage.AutoSize = true;
        this.labelMessage.ForeColor = System.Drawing.Color.Red;
        this.labelMessage.Location = new System.Drawing.Point(12, 66);
        this.labelMessage.Name = "labelMessage";
        this.labelMessage.Text = "No measurement to save";
        this.labelMessage.Visible = false;
        // 
        // buttonOk
        // 
        this.buttonOk.Location = new System.Drawing.Point(116, 88);
        this.buttonOk.Name = "buttonOk";
        this.buttonOk.Size = new System.Drawing.Size(75, 23);
        this.buttonOk.TabIndex = 2;
        this.buttonOk.Text = "OK";
        this.buttonOk.UseVisualStyleBackColor = true;
        this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
        // 
        // buttonCancel
        // 
        this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.buttonCancel.Location = new System.Drawing.Point(197, 88);
        this.buttonCancel.Name = "buttonCancel";
        this.buttonCancel.Size = new System.Drawing.Size(75, 23);
        this.buttonCancel.TabIndex = 3;
        this.buttonCancel.Text = "Cancel";
        this.buttonCancel.UseVisualStyleBackColor = true;
        // 
        // MeasurementForm
        // 
        this.AcceptButton = this.buttonOk;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.buttonCancel;
        this.ClientSize = new System.Drawing.Size(284, 123);
        this.Controls.Add(this.labelSmoothing);
        this.Controls.Add(this.numericSmoothing);
        this.Controls.Add(this.labelReference);
        this.Controls.Add(this.numericReference);
        this.Controls.Add(this.labelMessage);
        this.Controls.Add(this.buttonOk);
        this.Controls.Add(this.buttonCancel);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "MeasurementForm";
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "Measurement Wave";
        ((System.ComponentModel.ISupportInitialize)(this.numericSmoothing)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.numericReference)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
