/*
 * Modal dialog that collects a test-wave level in dBV (-120 to 0, one decimal, default -10), a
 * buffer size and a sample rate. The constructor fills both drop-down lists from the application's
 * buffer-size bounds and the engine's sample rates. It then preselects the current acquisition
 * settings, so reopening the dialog starts from them. OK and Cancel close it through their
 * DialogResult values.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RalleTra;

/// <summary>
/// File > Export > Generate test wave: level, length and sample rate of the test wave.
/// The caller sets the description and reads the choices.
/// </summary>
internal class TestWaveForm : Form
{
    private System.ComponentModel.IContainer components = null;
    public System.Windows.Forms.Label DescriptionLabel;
    public System.Windows.Forms.NumericUpDown LevelInput;
    public System.Windows.Forms.ComboBox BufferSizeBox;
    public System.Windows.Forms.ComboBox SampleRateBox;
    private System.Windows.Forms.Label labelLevel;
    private System.Windows.Forms.Label labelBufferSize;
    private System.Windows.Forms.Label labelSampleRate;
    private System.Windows.Forms.Button buttonOk;
    private System.Windows.Forms.Button buttonCancel;

    public TestWaveForm()
    {
        InitializeComponent();

        List<ComboItem> bufferSizes = new List<ComboItem>();
        // Sizes double from the minimum to the maximum inclusive, so each entry is a power-of-two
        // step above the previous one.
        for (int size = AppDefaults.MinBufferSize; size <= AppDefaults.MaxBufferSize; size *= 2)
        {
            bufferSizes.Add(new ComboItem { Text = (size / 1024).ToString() + "k", Value = size });
        }
        BufferSizeBox.DataSource = bufferSizes;
        BufferSizeBox.DisplayMember = "Text";
        BufferSizeBox.ValueMember = "Value";
        // FindIndex returns -1 when the current buffer size is not in the list, and Math.Max turns
        // that into the first entry.
        BufferSizeBox.SelectedIndex = Math.Max(0, bufferSizes.FindIndex(i => i.Value == AppState.AppSettings.AcqSettings.BufferSize));

        List<ComboItem> sampleRates = new List<ComboItem>();
        foreach (int rate in AppState.Engine.SampleRates)
        {
            // 48000 shows as "48 kHz" and 44100 as "44.1 kHz", with a culture-dependent decimal
            // separator.
            sampleRates.Add(new ComboItem { Text = (rate / 1000.0).ToString() + " kHz", Value = rate });
        }
        SampleRateBox.DataSource = sampleRates;
        SampleRateBox.DisplayMember = "Text";
        SampleRateBox.ValueMember = "Value";
        SampleRateBox.SelectedIndex = Math.Max(0, sampleRates.FindIndex(i => i.Value == AppState.AppSettings.AcqSettings.SampleRate));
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
        this.DescriptionLabel = new System.Windows.Forms.Label();
        this.labelLevel = new System.Windows.Forms.Label();
        this.LevelInput = new System.Windows.Forms.NumericUpDown();
        this.labelBufferSize = new System.Windows.Forms.Label();
        this.BufferSizeBox = new System.Windows.Forms.ComboBox();
        this.labelSampleRate = new System.Windows.Forms.Label();
        this.SampleRateBox = new System.Windows.Forms.ComboBox();
        this.buttonOk = new System.Windows.Forms.Button();
        this.buttonCancel = new System.Windows.Forms.Button();
        ((System.ComponentModel.ISupportInitialize)(this.LevelInput)).BeginInit();
        this.SuspendLayout();
        // 
        // DescriptionLabel
        // 
        this.DescriptionLabel.Location = new System.Drawing.Point(12, 9);
        this.DescriptionLabel.Name = "DescriptionLabel";
        this.DescriptionLabel.Size = new System.Drawing.Size(260, 52);
        // 
        // labelLevel
        // 
        this.labelLevel.AutoSize = true;
        this.labelLevel.Location = new System.Drawing.Point(12, 72);
        this.labelLevel.Name = "labelLevel";
        this.labelLevel.Text = "Level (dBV)";
        // 
        // LevelInput
        // 
        this.LevelInput.DecimalPlaces = 1;
        this.LevelInput.Location = new System.Drawing.Point(152, 70);
        this.LevelInput.Maximum = new decimal(new int[] { 0, 0, 0, 0 });
        this.LevelInput.Minimum = new decimal(new int[] { 120, 0, 0, int.MinValue });
        this.LevelInput.Name = "LevelInput";
        this.LevelInput.Size = new System.Drawing.Size(120, 20);
        this.LevelInput.TabIndex = 0;
        this.LevelInput.Value = new decimal(new int[] { 10, 0, 0, int.MinValue });
        // 
        // labelBufferSize
        // 
        this.labelBufferSize.AutoSize = true;
        this.labelBufferSize.Location = new System.Drawing.Point(12, 99);
        this.labelBufferSize.Name = "labelBufferSize";
        this.labelBufferSize.Text = "Buffer size (samples)";
        // 
        // BufferSizeBox
        // 
        this.BufferSizeBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.BufferSizeBox.Location = new System.Drawing.Point(152, 96);
        this.BufferSizeBox.Name = "BufferSizeBox";
        this.BufferSizeBox.Size = new System.Drawing.Size(120, 21);
        this.BufferSizeBox.TabIndex = 1;
        // 
        // labelSampleRate
        // 
        this.labelSampleRate.AutoSize = true;
        this.labelSampleRate.Location = new System.Drawing.Point(12, 126);
        this.labelSampleRate.Name = "labelSampleRate";
        this.labelSampleRate.Text = "Sample rate";
        // 
        // SampleRateBox
        // 
        this.SampleRateBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.SampleRateBox.Location = new System.Drawing.Point(152, 123);
        this.SampleRateBox.Name = "SampleRateBox";
        this.SampleRateBox.Size = new System.Drawing.Size(120, 21);
        this.SampleRateBox.TabIndex = 2;
        // 
        // buttonOk
        // 
        this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
        this.buttonOk.Location = new System.Drawing.Point(116, 158);
        this.buttonOk.Name = "buttonOk";
        this.buttonOk.Size = new System.Drawing.Size(75, 23);
        this.buttonOk.TabIndex = 3;
        this.buttonOk.Text = "OK";
        this.buttonOk.UseVisualStyleBackColor = true;
        // 
        // buttonCancel
        // 
        this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.buttonCancel.Location = new System.Drawing.Point(197, 158);
        this.buttonCancel.Name = "buttonCancel";
        this.buttonCancel.Size = new System.Drawing.Size(75, 23);
        this.buttonCancel.TabIndex = 4;
        this.buttonCancel.Text = "Cancel";
        this.buttonCancel.UseVisualStyleBackColor = true;
        // 
        // TestWaveForm
        // 
        this.AcceptButton = this.buttonOk;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.buttonCancel;
        this.ClientSize = new System.Drawing.Size(284, 193);
        this.Controls.Add(this.DescriptionLabel);
        this.Controls.Add(this.labelLevel);
        this.Controls.Add(this.LevelInput);
        this.Controls.Add(this.labelBufferSize);
        this.Controls.Add(this.BufferSizeBox);
        this.Controls.Add(this.labelSampleRate);
        this.Controls.Add(this.SampleRateBox);
        this.Controls.Add(this.buttonOk);
        this.Controls.Add(this.buttonCancel);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "TestWaveForm";
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "Test Wave";
        ((System.ComponentModel.ISupportInitialize)(this.LevelInput)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    /// <summary>
    /// Binding finds these properties through the strings "Text" and "Value", so renaming them
    /// breaks the drop-down lists.
    /// </summary>
    private class ComboItem
    {
        public string Text { get; set; }
        public int Value { get; set; }
    }
}
