/*
 * Modal form that edits input and output gain, load impedance, peak display as power or voltage,
 * and the amplitude units of the first preset, all held in AppState.AppSettings. The constructor
 * copies the settings into the controls, and OnOKButtonClick validates them and writes them back.
 * btnOk closes through its DialogResult, so a failed validation sets DataIsValid false and
 * OnFormClosing cancels that close.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RalleTra;

internal class GainSettingsForm : Form
{
    private System.ComponentModel.IContainer components = null;
    private Button btnOk;
    private Button btnCancel;
    private GroupBox gbLoad;
    private TextBox tbLoadImpedance;
    private Label lblLoadImpedance;
    private RadioButton RbPower;
    private RadioButton RbVoltage;
    private GroupBox gbGain;
    private TextBox tbOutputGain;
    private Label lblOutputGain;
    private TextBox tbInputGain;
    private Label lblInputGain;
    private Label lbStatus;
    private GroupBox gbUnits;
    private RadioButton RbDbu;
    private RadioButton RbDbv;
    private Label lblUnits;
    private CheckBox chkDensity;

    bool DataIsValid = true;

    public GainSettingsForm()
    {
        //
        // The InitializeComponent() call is required for Windows Forms designer support.
        //
        InitializeComponent();

        //  Show settings on user interface
        tbInputGain.Text = AppState.AppSettings.AcqSettings.InputGainDB.ToString("N2");
        tbOutputGain.Text = AppState.AppSettings.AcqSettings.OutputGainDB.ToString("N2");
        // Impedance is shown with no decimals, e.g. 8.4 as "8", so pressing OK without editing
        // saves the rounded value.
        tbLoadImpedance.Text = AppState.AppSettings.LoadImpedance.ToString("N0");

        if(AppState.AppSettings.DisplayPeakAsPower)
        {
            RbPower.Checked = true;
        }
        else
        {
            RbVoltage.Checked = true;
        }
        // Any unit other than dBu, including the density unit, selects the dBV button.
        if (AppState.AppSettings.UiSettings.Presets.PresetList[0].YAxisUnits == AmplitudeUnits.Dbu)
        {
            RbDbu.Checked = true;
        }
        else
        {
            RbDbv.Checked = true;
        }
        if (AppState.AppSettings.UiSettings.Presets.PresetList[0].YAxisUnits == AmplitudeUnits.DbvRtHz)
        {
            chkDensity.Checked = true;
        }
        // These two controls are shown read-only, yet OK still parses and saves the output gain
        // text.
        tbOutputGain.Enabled = false;
        chkDensity.Enabled = false;
    }

    private void OnOKButtonClick(object sender, EventArgs e)
    {
        // All three fields must parse before anything is written; a single failure shows the
        // status label and blocks the close.
        if (Double.TryParse(tbInputGain.Text, out double inputDb)
            && Double.TryParse(tbOutputGain.Text, out double outputDb)
            && Double.TryParse(tbLoadImpedance.Text, out double loadImp))
        {
            DataIsValid = true;
            // Rejects zero, negative and very small impedances such as 0.005, before any setting
            // changes.
            if (loadImp < 0.01)
            {
                lbStatus.Visible = true;
                DataIsValid = false;
                return;
            }
            AppState.AppSettings.AcqSettings.InputGainDB = inputDb;
            AppState.AppSettings.AcqSettings.OutputGainDB = outputDb;
            AppState.AppSettings.LoadImpedance = loadImp;

            if (RbPower.Checked)
            {
                AppState.AppSettings.DisplayPeakAsPower = true;
            }
            else
            {
                AppState.AppSettings.DisplayPeakAsPower = false;
            }

            if (RbDbv.Checked)
            {
                AppState.AppSettings.UiSettings.Presets.PresetList[0].YAxisUnits = AmplitudeUnits.Dbv;
                AppState.AppSettings.UiSettings.DacUnits = AmplitudeUnits.Dbv;
            }
            if (RbDbu.Checked)
            {
                AppState.AppSettings.UiSettings.Presets.PresetList[0].YAxisUnits = AmplitudeUnits.Dbu;
                AppState.AppSettings.UiSettings.DacUnits = AmplitudeUnits.Dbu;
            }
            // This is checked after the radio buttons, so it overrides the preset's unit with the
            // density unit while DacUnits keeps the dBV or dBu choice.
            if (chkDensity.Checked)
            {
                AppState.AppSettings.UiSettings.Presets.PresetList[0].YAxisUnits = AmplitudeUnits.DbvRtHz;
            }
        }
        else
        {
            lbStatus.Visible = true;
            DataIsValid = false;
        }
    }

    private void OnCancelButtonClick(object sender, EventArgs e)
    {
        // Resets the flag so that a Cancel after a failed OK is not blocked by OnFormClosing.
        DataIsValid = true;
    }

    private void OnFormClosing(object sender, FormClosingEventArgs e)
    {
        if (!DataIsValid)
        {
            e.Cancel = true;
        }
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
    /// Builds the controls, defaults to voltage display, hides the title bar control box, makes
    /// Enter and Escape press OK and Cancel, and wires the handlers.
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GainSettingsForm));
        btnOk = new Button();
        btnCancel = new Button();
        gbLoad = new GroupBox();
        tbLoadImpedance = new TextBox();
        lblLoadImpedance = new Label();
        RbPower = new RadioButton();
        RbVoltage = new RadioButton();
        gbGain = new GroupBox();
        tbOutputGain = new TextBox();
        lblOutputGain = new Label();
        tbInputGain = new TextBox();
        lblInputGain = new Label();
        lbStatus = new Label();
        gbUnits = new GroupBox();
        lblUnits = new Label();
        chkDensity = new CheckBox();
        RbDbu = new RadioButton();
        RbDbv = new RadioButton();
        gbLoad.SuspendLayout();
        gbGain.SuspendLayout();
        gbUnits.SuspendLayout();
        SuspendLayout();
        //
        // btnOk
        //
        btnOk.DialogResult = DialogResult.OK;
        resources.ApplyResources(btnOk, Strings.Get(18037));
        btnOk.Name = Strings.Get(18037);
        btnOk.UseVisualStyleBackColor = true;
        btnOk.Click += new EventHandler(OnOKButtonClick);
        //
        // btnCancel
        //
        btnCancel.DialogResult = DialogResult.Cancel;
        resources.ApplyResources(btnCancel, Strings.Get(18099));
        btnCancel.Name = Strings.Get(18099);
        btnCancel.UseVisualStyleBackColor = true;
        btnCancel.Click += new EventHandler(OnCancelButtonClick);
        //
        // gbLoad
        //
        gbLoad.Controls.Add(tbLoadImpedance);
        gbLoad.Controls.Add(lblLoadImpedance);
        gbLoad.Controls.Add(RbPower);
        gbLoad.Controls.Add(RbVoltage);
        resources.ApplyResources(gbLoad, Strings.Get(22965));
        gbLoad.Name = Strings.Get(22965);
        gbLoad.TabStop = false;
        //
        // tbLoadImpedance
        //
        resources.ApplyResources(tbLoadImpedance, Strings.Get(17789));
        tbLoadImpedance.Name = Strings.Get(17789);
        //
        // lblLoadImpedance
        //
        resources.ApplyResources(lblLoadImpedance, Strings.Get(17928));
        lblLoadImpedance.Name = Strings.Get(17928);
        //
        // RbPower
        //
        resources.ApplyResources(RbPower, Strings.Get(16435));
        RbPower.Name = Strings.Get(16435);
        RbPower.UseVisualStyleBackColor = true;
        //
        // RbVoltage
        //
        resources.ApplyResources(RbVoltage, Strings.Get(16416));
        RbVoltage.Checked = true;
        RbVoltage.Name = Strings.Get(16416);
        RbVoltage.TabStop = true;
        RbVoltage.UseVisualStyleBackColor = true;
        //
        // gbGain
        //
        gbGain.Controls.Add(tbOutputGain);
        gbGain.Controls.Add(lblOutputGain);
        gbGain.Controls.Add(tbInputGain);
        gbGain.Controls.Add(lblInputGain);
        resources.ApplyResources(gbGain, Strings.Get(18052));
        gbGain.Name = Strings.Get(18052);
        gbGain.TabStop = false;
        //
        // tbOutputGain
        //
        resources.ApplyResources(tbOutputGain, Strings.Get(17299));
        tbOutputGain.Name = Strings.Get(17299);
        //
        // lblOutputGain
        //
        resources.ApplyResources(lblOutputGain, Strings.Get(18043));
        lblOutputGain.Name = Strings.Get(18043);
        //
        // tbInputGain
        //
        resources.ApplyResources(tbInputGain, Strings.Get(17714));
        tbInputGain.Name = Strings.Get(17714);
        //
        // lblInputGain
        //
        resources.ApplyResources(lblInputGain, Strings.Get(17942));
        lblInputGain.Name = Strings.Get(17942);
        //
        // lbStatus
        //
        resources.ApplyResources(lbStatus, Strings.Get(18107));
        lbStatus.ForeColor = Color.Red;
        lbStatus.Name = Strings.Get(18107);
        //
        // gbUnits
        //
        gbUnits.Controls.Add(lblUnits);
        gbUnits.Controls.Add(chkDensity);
        gbUnits.Controls.Add(RbDbu);
        gbUnits.Controls.Add(RbDbv);
        resources.ApplyResources(gbUnits, Strings.Get(18240));
        gbUnits.Name = Strings.Get(18240);
        gbUnits.TabStop = false;
        //
        // lblUnits
        //
        resources.ApplyResources(lblUnits, Strings.Get(18313));
        lblUnits.Name = Strings.Get(18313);
        //
        // chkDensity
        //
        resources.ApplyResources(chkDensity, Strings.Get(16597));
        chkDensity.Name = Strings.Get(16597);
        chkDensity.UseVisualStyleBackColor = true;
        //
        // RbDbu
        //
        resources.ApplyResources(RbDbu, Strings.Get(16602));
        RbDbu.Name = Strings.Get(16602);
        RbDbu.TabStop = true;
        RbDbu.UseVisualStyleBackColor = true;
        //
        // RbDbv
        //
        resources.ApplyResources(RbDbv, Strings.Get(16590));
        RbDbv.Name = Strings.Get(16590);
        RbDbv.TabStop = true;
        RbDbv.UseVisualStyleBackColor = true;
        //
        // GainSettingsForm
        //
        AcceptButton = btnOk;
        resources.ApplyResources(this, Strings.Get(17284));
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ControlBox = false;
        Controls.Add(gbUnits);
        Controls.Add(lbStatus);
        Controls.Add(gbGain);
        Controls.Add(gbLoad);
        Controls.Add(btnCancel);
        Controls.Add(btnOk);
        FormBorderStyle = FormBorderStyle.FixedSingle;
        Name = Strings.Get(16626);
        FormClosing += new FormClosingEventHandler(OnFormClosing);
        gbLoad.ResumeLayout(false);
        gbLoad.PerformLayout();
        gbGain.ResumeLayout(false);
        gbGain.PerformLayout();
        gbUnits.ResumeLayout(false);
        gbUnits.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }
}
