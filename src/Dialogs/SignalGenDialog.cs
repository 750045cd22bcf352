/*
 * Dialog that edits the settings of one of two signal generators, chosen by the value passed to
 * the constructor, plus the rounding and muting options both generators share. The constructor
 * loads the chosen generator's stored values into the controls, and the OK click parses and
 * range-checks every field before writing anything back. OK and Cancel both start a close, and the
 * FormClosing handler vetoes it while the last OK click was rejected, leaving the red message
 * visible.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RalleTra;

internal class SignalGenDialog : DlgOptionBase
{
    public enum SignalGenerator
    {
        Generator1,
        Generator2
    }

    /// <summary>
    /// Picks which generator's fields the constructor reads and the OK click writes.
    /// </summary>
    public SignalGenerator Mode;

    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Label labelFreqCaption;
    private System.Windows.Forms.TextBox textBoxFreq;
    private System.Windows.Forms.Button buttonOk;
    private System.Windows.Forms.Button buttonCancel;
    private System.Windows.Forms.TextBox textBoxAmp;
    private System.Windows.Forms.Label labelAmp;
    private System.Windows.Forms.Label labelAmpInc;
    private System.Windows.Forms.TextBox textBoxAmpInc;
    private System.Windows.Forms.Label labelAmpIncUnits;
    private System.Windows.Forms.CheckBox checkBoxRoundFreqs;
    private System.Windows.Forms.Label labelRoundFreqs;
    private System.Windows.Forms.Label labelMutingType;
    private System.Windows.Forms.ComboBox comboBoxMutingType;
    private System.Windows.Forms.Label labelMessage;
    private System.Windows.Forms.ComboBox comboBoxOctaveFreqInc;
    private System.Windows.Forms.GroupBox groupBoxGenerator;
    private System.Windows.Forms.GroupBox groupBoxIncrements;
    private System.Windows.Forms.CheckBox checkBoxFreqIncHz;
    private System.Windows.Forms.TextBox textBoxFreqInc;
    private System.Windows.Forms.Label labelFreqInc;

    public SignalGenDialog(SignalGenerator gen)
    {
        InitializeComponent();

        labelMessage.Text = "Invalid value entered";
        labelMessage.Visible = false;
        Mode = gen;

        // Each item's Value is the number kept in the settings for that frequency-step choice; the
        // list is bound with Text displayed and Value returned by SelectedValue, which is why the
        // OK click can cast SelectedValue to int.
        List<ComboItem> oneOversItems = new List<ComboItem>();
        oneOversItems.Add(new ComboItem { Text = "Third octaves", Value = 3 });
        oneOversItems.Add(new ComboItem { Text = "Sixth octaves", Value = 6 });
        oneOversItems.Add(new ComboItem { Text = "Twelth octaves", Value = 12 });
        oneOversItems.Add(new ComboItem { Text = "Three bands per octaves", Value = 2 });
        oneOversItems.Add(new ComboItem { Text = "Six bands per octaves", Value = 1 });

        comboBoxOctaveFreqInc.DataSource = oneOversItems;
        comboBoxOctaveFreqInc.DisplayMember = "Text";
        comboBoxOctaveFreqInc.ValueMember = "Value";

        if (Mode == SignalGenerator.Generator1)
        {
            textBoxFreq.Text = Utils.EngineeringFormat.FormatCompactDefault(AppState.AppSettings.AcqSettings.SigGen1FreqHz);
            // Amplitude is stored in dBV but shown converted with ToDacUnits to one decimal; the
            // OK click converts the edited number back with LinearToDb using the current DAC
            // units.
            textBoxAmp.Text = UnitConversion.ToDacUnits(AppState.AppSettings.AcqSettings.SigGen1AmpDbv).ToString("0.0");
            checkBoxRoundFreqs.Checked = AppState.AppSettings.AcqSettings.RoundFreqs;
            textBoxFreqInc.Text = Utils.EngineeringFormat.FormatCompactDefault(AppState.AppSettings.AcqSettings.SigGen1FreqInc);
            textBoxAmpInc.Text = AppState.AppSettings.AcqSettings.SigGen1AmpInc.ToString("0.0#");
            checkBoxFreqIncHz.Checked = AppState.AppSettings.AcqSettings.SigGen1FreqIncUseHz;
            // FindIndex gives -1 when the stored number matches no item, and a SelectedIndex of -1
            // leaves the combo with no selection.
            comboBoxOctaveFreqInc.SelectedIndex = oneOversItems.FindIndex(i => i.Value == AppState.AppSettings.AcqSettings.SigGen1FreqIncOneOverOctaves);
        }
        else if (Mode == SignalGenerator.Generator2)
        {
            textBoxFreq.Text = Utils.EngineeringFormat.FormatCompactDefault(AppState.AppSettings.AcqSettings.SigGen2FreqHz);
            textBoxAmp.Text = UnitConversion.ToDacUnits(AppState.AppSettings.AcqSettings.SigGen2AmpDbv).ToString("0.0");
            checkBoxRoundFreqs.Checked = AppState.AppSettings.AcqSettings.RoundFreqs;
            textBoxFreqInc.Text = Utils.EngineeringFormat.FormatCompactDefault(AppState.AppSettings.AcqSettings.SigGen2FreqInc);
            textBoxAmpInc.Text = AppState.AppSettings.AcqSettings.SigGen2AmpIncDb.ToString("0.0#");
            checkBoxFreqIncHz.Checked = AppState.AppSettings.AcqSettings.SigGen2FreqIncUseHz;
            comboBoxOctaveFreqInc.SelectedIndex = oneOversItems.FindIndex(i => i.Value == AppState.AppSettings.AcqSettings.SigGen2FreqIncOneOverOctaves);
        }

        // The resource text for this label holds a ### placeholder that is swapped for the unit
        // label of the active preset's Y axis.
        labelAmp.Text = labelAmp.Text.Replace("###", UnitConversion.GetUnitLabel(AppState.AppSettings.UiSettings.GetActivePreset().YAxisUnits));

        // The muting list is rebuilt from the enum's names and the current setting is selected by
        // matching its name, so the OK click can turn the selected text back into the enum with
        // Enum.Parse.
        comboBoxMutingType.Items.Clear();
        foreach (var mutingType in Enum.GetValues(typeof(MutingType)))
            comboBoxMutingType.Items.Add(mutingType.ToString());
        comboBoxMutingType.SelectedIndex = comboBoxMutingType.Items.IndexOf(AppState.AppSettings.AcqSettings.Muting.ToString());
    }

    bool m_ok = true;

    private void buttonOk_Click(object sender, EventArgs e)
    {
        bool ok = false;

        double freq;
        bool freqOk = Utils.EngineeringFormat.TryParseSiUnits(textBoxFreq.Text, out freq);
        double amp;
        // Amplitude and its step use double.TryParse with the current culture, while both
        // frequencies go through TryParseSiUnits.
        bool ampOk = double.TryParse(textBoxAmp.Text, out amp);
        double ampInc;
        bool ampIncOk = double.TryParse(textBoxAmpInc.Text, out ampInc);
        double freqInc;
        bool freqIncOk = Utils.EngineeringFormat.TryParseSiUnits(textBoxFreqInc.Text, out freqInc);

        // All four fields must parse and be in range before anything is saved: frequency above 0.1
        // and strictly below half the sample rate (at 48000 this rejects 24000), amplitude between
        // -200 and 200 exclusive, amplitude step from 0.1 up to but not including 50, and
        // frequency step from 0.01 up to but not including 100000.
        if (freqOk && ampIncOk && ampOk && freqIncOk
            && freq > 0.1 && freq < AppState.AppSettings.AcqSettings.SampleRate / 2
            && amp > -200 && amp < 200
            && ampInc >= 0.1 && ampInc < 50
            && freqInc >= 0.01 && freqInc < 100000)
        {
            ok = true;

            // Rounding is one setting shared by both generators, so it is written whatever Mode
            // is.
            AppState.AppSettings.AcqSettings.RoundFreqs = checkBoxRoundFreqs.Checked;

            if (Mode == SignalGenerator.Generator1)
            {
                AppState.AppSettings.AcqSettings.SigGen1FreqHz = freq;
                AppState.AppSettings.AcqSettings.SigGen1AmpDbv = UnitConversion.LinearToDb(amp, AppState.AppSettings.UiSettings.DacUnits);
                AppState.AppSettings.AcqSettings.SigGen1FreqInc = freqInc;
                AppState.AppSettings.AcqSettings.SigGen1AmpInc = ampInc;
                AppState.AppSettings.AcqSettings.SigGen1FreqIncOneOverOctaves = (int)comboBoxOctaveFreqInc.SelectedValue;
                AppState.AppSettings.AcqSettings.SigGen1FreqIncUseHz = checkBoxFreqIncHz.Checked;
            }
            else if (Mode == SignalGenerator.Generator2)
            {
                AppState.AppSettings.AcqSettings.SigGen2FreqHz = freq;
                AppState.AppSettings.AcqSettings.SigGen2AmpDbv = UnitConversion.LinearToDb(amp, AppState.AppSettings.UiSettings.DacUnits);
                AppState.AppSettings.AcqSettings.SigGen2FreqInc = freqInc;
                AppState.AppSettings.AcqSettings.SigGen2AmpIncDb = ampInc;
                AppState.AppSettings.AcqSettings.SigGen2FreqIncOneOverOctaves = (int)comboBoxOctaveFreqInc.SelectedValue;
                AppState.AppSettings.AcqSettings.SigGen2FreqIncUseHz = checkBoxFreqIncHz.Checked;
            }

            // Muting is shared as well and is saved once, after the per-generator fields.
            AppState.AppSettings.AcqSettings.Muting = (MutingType)Enum.Parse(typeof(MutingType), comboBoxMutingType.SelectedItem.ToString());
        }

        m_ok = ok;
        if (!ok)
            labelMessage.Visible = true;
    }
    private void buttonCancel_Click(object sender, EventArgs e)
    {
        m_ok = true;
    }

    private void Dialog_FormClosing(object sender, FormClosingEventArgs e)
    {
        if (!m_ok)
            e.Cancel = true;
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
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SignalGenDialog));
        this.labelFreqCaption = new System.Windows.Forms.Label();
        this.textBoxFreq = new System.Windows.Forms.TextBox();
        this.buttonOk = new System.Windows.Forms.Button();
        this.buttonCancel = new System.Windows.Forms.Button();
        this.textBoxAmp = new System.Windows.Forms.TextBox();
        this.labelAmp = new System.Windows.Forms.Label();
        this.labelAmpInc = new System.Windows.Forms.Label();
        this.textBoxAmpInc = new System.Windows.Forms.TextBox();
        this.labelAmpIncUnits = new System.Windows.Forms.Label();
        this.checkBoxRoundFreqs = new System.Windows.Forms.CheckBox();
        this.labelRoundFreqs = new System.Windows.Forms.Label();
        this.labelMutingType = new System.Windows.Forms.Label();
        this.comboBoxMutingType = new System.Windows.Forms.ComboBox();
        this.labelMessage = new System.Windows.Forms.Label();
        this.comboBoxOctaveFreqInc = new System.Windows.Forms.ComboBox();
        this.groupBoxGenerator = new System.Windows.Forms.GroupBox();
        this.groupBoxIncrements = new System.Windows.Forms.GroupBox();
        this.checkBoxFreqIncHz = new System.Windows.Forms.CheckBox();
        this.textBoxFreqInc = new System.Windows.Forms.TextBox();
        this.labelFreqInc = new System.Windows.Forms.Label();
        this.groupBoxGenerator.SuspendLayout();
        this.groupBoxIncrements.SuspendLayout();
        this.SuspendLayout();
        // 
        // labelFreqCaption
        // 
        resources.ApplyResources(this.labelFreqCaption, "labelFreqCaption");
        this.labelFreqCaption.Name = "labelFreqCaption";
        // 
        // textBoxFreq
        // 
        resources.ApplyResources(this.textBoxFreq, "textBoxFreq");
        this.textBoxFreq.Name = "textBoxFreq";
        // 
        // buttonOk
        // 
        this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
        resources.ApplyResources(this.buttonOk, "buttonOk");
        this.buttonOk.Name = "buttonOk";
        this.buttonOk.UseVisualStyleBackColor = true;
        this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
        // 
        // buttonCancel
        // 
        this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        resources.ApplyResources(this.buttonCancel, "buttonCancel");
        this.buttonCancel.Name = "buttonCancel";
        this.buttonCancel.UseVisualStyleBackColor = true;
        this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
        // 
        // textBoxAmp
        // 
        resources.ApplyResources(this.textBoxAmp, "textBoxAmp");
        this.textBoxAmp.Name = "textBoxAmp";
        // 
        // labelAmp
        // 
        resources.ApplyResources(this.labelAmp, "labelAmp");
        this.labelAmp.Name = "labelAmp";
        // 
        // labelAmpInc
        // 
        resources.ApplyResources(this.labelAmpInc, "labelAmpInc");
        this.labelAmpInc.Name = "labelAmpInc";
        // 
        // textBoxAmpInc
        // 
        resources.ApplyResources(this.textBoxAmpInc, "textBoxAmpInc");
        this.textBoxAmpInc.Name = "textBoxAmpInc";
        // 
        // labelAmpIncUnits
        // 
        resources.ApplyResources(this.labelAmpIncUnits, "labelAmpIncUnits");
        this.labelAmpIncUnits.Name = "labelAmpIncUnits";
        // 
        // checkBoxRoundFreqs
        // 
        resources.ApplyResources(this.checkBoxRoundFreqs, "checkBoxRoundFreqs");
        this.checkBoxRoundFreqs.Name = "checkBoxRoundFreqs";
        this.checkBoxRoundFreqs.UseVisualStyleBackColor = true;
        // 
        // labelRoundFreqs
        // 
        resources.ApplyResources(this.labelRoundFreqs, "labelRoundFreqs");
        this.labelRoundFreqs.Name = "labelRoundFreqs";
        // 
        // labelMutingType
        // 
        resources.ApplyResources(this.labelMutingType, "labelMutingType");
        this.labelMutingType.Name = "labelMutingType";
        // 
        // comboBoxMutingType
        // 
        this.comboBoxMutingType.FormattingEnabled = true;
        resources.ApplyResources(this.comboBoxMutingType, "comboBoxMutingType");
        this.comboBoxMutingType.Name = "comboBoxMutingType";
        // 
        // labelMessage
        // 
        this.labelMessage.ForeColor = System.Drawing.Color.Red;
        resources.ApplyResources(this.labelMessage, "labelMessage");
        this.labelMessage.Name = "labelMessage";
        // 
        // comboBoxOctaveFreqInc
        // 
        this.comboBoxOctaveFreqInc.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.comboBoxOctaveFreqInc.FormattingEnabled = true;
        resources.ApplyResources(this.comboBoxOctaveFreqInc, "comboBoxOctaveFreqInc");
        this.comboBoxOctaveFreqInc.Name = "comboBoxOctaveFreqInc";
        // 
        // groupBoxGenerator
        // 
        this.groupBoxGenerator.Controls.Add(this.textBoxAmp);
        this.groupBoxGenerator.Controls.Add(this.labelFreqCaption);
        this.groupBoxGenerator.Controls.Add(this.textBoxFreq);
        this.groupBoxGenerator.Controls.Add(this.labelAmp);
        this.groupBoxGenerator.Controls.Add(this.checkBoxRoundFreqs);
        this.groupBoxGenerator.Controls.Add(this.labelRoundFreqs);
        resources.ApplyResources(this.groupBoxGenerator, "groupBoxGenerator");
        this.groupBoxGenerator.Name = "groupBoxGenerator";
        this.groupBoxGenerator.TabStop = false;
        // 
        // groupBoxIncrements
        // 
        this.groupBoxIncrements.Controls.Add(this.checkBoxFreqIncHz);
        this.groupBoxIncrements.Controls.Add(this.textBoxFreqInc);
        this.groupBoxIncrements.Controls.Add(this.labelFreqInc);
        this.groupBoxIncrements.Controls.Add(this.textBoxAmpInc);
        this.groupBoxIncrements.Controls.Add(this.labelAmpInc);
        this.groupBoxIncrements.Controls.Add(this.comboBoxOctaveFreqInc);
        this.groupBoxIncrements.Controls.Add(this.labelAmpIncUnits);
        this.groupBoxIncrements.Controls.Add(this.labelMutingType);
        this.groupBoxIncrements.Controls.Add(this.comboBoxMutingType);
        resources.ApplyResources(this.groupBoxIncrements, "groupBoxIncrements");
        this.groupBoxIncrements.Name = "groupBoxIncrements";
        this.groupBoxIncrements.TabStop = false;
        // 
        // checkBoxFreqIncHz
        // 
        resources.ApplyResources(this.checkBoxFreqIncHz, "checkBoxFreqIncHz");
        this.checkBoxFreqIncHz.Name = "checkBoxFreqIncHz";
        this.checkBoxFreqIncHz.UseVisualStyleBackColor = true;
        // 
        // textBoxFreqInc
        // 
        resources.ApplyResources(this.textBoxFreqInc, "textBoxFreqInc");
        this.textBoxFreqInc.Name = "textBoxFreqInc";
        // 
        // labelFreqInc
        // 
        resources.ApplyResources(this.labelFreqInc, "labelFreqInc");
        this.labelFreqInc.Name = "labelFreqInc";
        // 
        // SignalGenDialog
        // 
        this.AcceptButton = this.buttonOk;
        resources.ApplyResources(this, "$this");
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.buttonCancel;
        this.Controls.Add(this.groupBoxIncrements);
        this.Controls.Add(this.groupBoxGenerator);
        this.Controls.Add(this.labelMessage);
        this.Controls.Add(this.buttonCancel);
        this.Controls.Add(this.buttonOk);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.Name = "SignalGenDialog";
        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Dialog_FormClosing);
        this.groupBoxGenerator.ResumeLayout(false);
        this.groupBoxGenerator.PerformLayout();
        this.groupBoxIncrements.ResumeLayout(false);
        this.groupBoxIncrements.PerformLayout();
        this.ResumeLayout(false);
    }

    /// <summary>
    /// Display and value pair for the octave-step combo; the property names must match the
    /// DisplayMember and ValueMember strings set in the constructor.
    /// </summary>
    private class ComboItem
    {
        public string Text { get; set; }
        public int Value { get; set; }
    }
}
