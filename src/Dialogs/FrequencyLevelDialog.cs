/*
 * Modal dialog that produces one level value, MeasuredLevel. The value comes from an Analyzer RMS
 * measurement over the configured range or over 950–1050 Hz, or from a typed offset or typed
 * level. Every action first calls CheckRalletraIsConnected, which needs a USB connection and at
 * least one enabled channel button. The DataIsValid flag links the handlers to OnFormClosing:
 * while it is false, closing is cancelled, so the dialog stays open showing the red status text.
 * Successful actions set DialogResult OK and close.
 */
using System;
using RalleTra;
using System.Windows.Forms;
using System.Drawing;

internal class FrequencyLevelDialog : DlgOptionBase
{
    /// <summary>
    /// Result handed back through the form; it is set just before every OK close.
    /// </summary>
    internal double MeasuredLevel;

    private System.ComponentModel.IContainer components = null;
    private Button btnCancel;
    private Button btnSampleRange;
    private TextBox tbOffset;
    private Label lblOffset;
    private Button btnOk;
    private Label lblLevel;
    private TextBox tbLevel;
    private Button btnApplyLevel;
    private Button btnSample1k;
    private Label lbStatus;
    private Label lblAltTitle;
    private TextBox tbDbrAltTitle;
    private Label lblHint;
    private GroupBox gbMeasure;
    private GroupBox gbEnter;

    /// <summary>
    /// Gate read by OnFormClosing, where false blocks closing. Successful paths and Cancel set it
    /// back to true.
    /// </summary>
    bool DataIsValid = true;

    public FrequencyLevelDialog()
    {
        //
        // The InitializeComponent() call is required for Windows Forms designer support.
        //
        InitializeComponent();

        //  Show settings on user interface
        tbOffset.Text = AppState.AppSettings.OffsetDbr.ToString("N2");
        // The offset is shown with two decimals in the current culture, e.g. 3.456 as "3.46", so
        // an untouched box returns the rounded value on OK.
        tbDbrAltTitle.Text = AppState.AppSettings.DbrAltTitle;
    }

    /// <summary>
    /// Display error message if analyzer is not connected or no channel is enabled
    /// </summary>
    /// <returns></returns>
    bool CheckRalletraIsConnected()
    {
        //  Check if we are connected
        if (!UsbConnection.IsConnected)
        {
            // When not connected this sets DialogResult Cancel, which on a modal form starts a
            // close. OnFormClosing then cancels that close because DataIsValid is false, so the
            // dialog stays open with the message.
            lbStatus.Text = "Need to be connected to measure level";
            lbStatus.Visible = true;
            DataIsValid = false;
            DialogResult = DialogResult.Cancel;

            return false;
        }

        //  At least one channel must be enabled
        if (!ControlPanelBuilder.IsButtonOn(ButtonId.WindowYAxisDbr) && !ControlPanelBuilder.IsButtonOn(ButtonId.WindowYAxisV_pm_1))
        {
            // With both channel buttons off there is nothing to read, so the check fails. Passing
            // it guarantees that one of the channel branches in the sample handlers runs.
            lbStatus.Text = Strings.Get(17366);
            lbStatus.Visible = true;
            DataIsValid = false;

            return false;
        }

        return true;
    }

    /// <summary>
    /// Sample level over the measurement range as 0 dBr value
    /// </summary>
    private async void OnBtnSampleAsOkClick(object sender, EventArgs e)
    {
        if (!CheckRalletraIsConnected())
        {
            return;
        }

        // Returns silently, with no status message, for the Time graph preset or when the active
        // preset's Y axis is not dBV, dBu or dBr.
        if (AppState.AppSettings.UiSettings.PresetIndex == GraphType.Time)
        {
            return;
        }

        AmplitudeUnits units = AppState.AppSettings.UiSettings.GetActivePreset().YAxisUnits;
        if (units != AmplitudeUnits.Dbv && units != AmplitudeUnits.Dbu && units != AmplitudeUnits.Dbr)
        {
            return;
        }

        //  Left and Right
        if (ControlPanelBuilder.IsButtonOn(ButtonId.WindowYAxisDbr) && ControlPanelBuilder.IsButtonOn(ButtonId.WindowYAxisV_pm_1))
        {
            // With both channels on, only the left level is kept, after the warning box is
            // dismissed.
            MessageBox.Show("Using the left channel; use only for testing with loop attached.",
                Strings.Get(16463), MessageBoxButtons.OK);
            var result = await Analyzer.MeasureRms(AppState.AppSettings.MeasureStartFreq, AppState.AppSettings.MeasureStopFreq);
            MeasuredLevel = result.LeftLevel;
        }
        //  Left
        else if (ControlPanelBuilder.IsButtonOn(ButtonId.WindowYAxisDbr))
        {
            var result = await Analyzer.MeasureRms(AppState.AppSettings.MeasureStartFreq, AppState.AppSettings.MeasureStopFreq);
            MeasuredLevel = result.LeftLevel;
        }
        //  Right
        else if (ControlPanelBuilder.IsButtonOn(ButtonId.WindowYAxisV_pm_1))
        {
            var result = await Analyzer.MeasureRms(AppState.AppSettings.MeasureStartFreq, AppState.AppSettings.MeasureStopFreq);
            MeasuredLevel = result.RightLevel;
        }

        DataIsValid = true;
        DialogResult = DialogResult.OK;
        Close();
    }

    /// <summary>
    /// Sample level around 1 kHz as 0 dBr value
    /// </summary>
    private async void OnBtnSample1kClick(object sender, EventArgs e)
    {
        if (!CheckRalletraIsConnected())
        {
            return;
        }

        if (!UsbConnection.IsConnected)
        {
            return;
        }

        //  Left and Right
        if (ControlPanelBuilder.IsButtonOn(ButtonId.WindowYAxisDbr) && ControlPanelBuilder.IsButtonOn(ButtonId.WindowYAxisV_pm_1))
        {
            MessageBox.Show(Strings.Get(16500), Strings.Get(16463), MessageBoxButtons.OK);
            // Uses a fixed 100 Hz window centred on 1 kHz instead of the configured range, and no
            // preset or unit check applies here.
            var result = await Analyzer.MeasureRms(950.0, 1050.0);
            MeasuredLevel = result.LeftLevel;
        }
        //  Left
        else if (ControlPanelBuilder.IsButtonOn(ButtonId.WindowYAxisDbr))
        {
            var result = await Analyzer.MeasureRms(950.0, 1050.0);
            MeasuredLevel = result.LeftLevel;
        }
        //  Right
        else if (ControlPanelBuilder.IsButtonOn(ButtonId.WindowYAxisV_pm_1))
        {
            var result = await Analyzer.MeasureRms(950.0, 1050.0);
            MeasuredLevel = result.RightLevel;
        }

        DataIsValid = true;
        DialogResult = DialogResult.OK;
        Close();
    }

    private void OnOKButtonClick(object sender, EventArgs e)
    {
        if (!CheckRalletraIsConnected())
        {
            return;
        }

        // On a parse failure DataIsValid stays unchanged and the dialog stays open with the status
        // text, because this button has no DialogResult of its own.
        if (double.TryParse(tbOffset.Text, out double offset))
        {
            MeasuredLevel = offset;
            // A blank or whitespace-only title leaves the stored alternative title unchanged.
            if (tbDbrAltTitle.Text.Trim() != "")
            {
                AppState.AppSettings.DbrAltTitle = tbDbrAltTitle.Text.Trim();
            }
            DataIsValid = true;
            DialogResult = DialogResult.OK;
            Close();
        }
        else
        {
            lbStatus.Text = Strings.Get(17390);
            lbStatus.Visible = true;
        }
    }

    private void OnBtnApplyLevelClick(object sender, EventArgs e)
    {
        if (!CheckRalletraIsConnected())
        {
            return;
        }

        if (double.TryParse(tbLevel.Text, out double level))
        {
            // Stores the negated entry, e.g. a typed 6 gives -6, whereas OK stores the offset as
            // typed.
            MeasuredLevel = -level;
            if (tbDbrAltTitle.Text.Trim() != "")
            {
                AppState.AppSettings.DbrAltTitle = tbDbrAltTitle.Text.Trim();
            }
            DataIsValid = true;
            DialogResult = DialogResult.OK;
            Close();
        }
        else
        {
            lbStatus.Text = Strings.Get(17390);
            lbStatus.Visible = true;
        }
    }

    /// <summary>
    /// Keep dialog open while data is not valid
    /// </summary>
    private void OnFormClosing(object sender, FormClosingEventArgs e)
    {
        // This also blocks the title bar close button while DataIsValid is false.
        if (!DataIsValid)
        {
            e.Cancel = true;
        }
    }

    /// <summary>
    /// Close dialog; do not apply values
    /// </summary>
    private void OnCancelButtonClick(object sender, EventArgs e)
    {
        // btnCancel already closes through its DialogResult. Resetting DataIsValid keeps an
        // earlier failed check from blocking this close.
        DialogResult = DialogResult.Cancel;
        DataIsValid = true;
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
    /// Creates the controls, applies resources under names looked up through Strings.Get, groups
    /// the measure and entry controls, and wires the click and FormClosing handlers.
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrequencyLevelDialog));
        btnCancel = new Button();
        btnSampleRange = new Button();
        tbOffset = new TextBox();
        lblOffset = new Label();
        btnOk = new Button();
        lblLevel = new Label();
        tbLevel = new TextBox();
        btnApplyLevel = new Button();
        btnSample1k = new Button();
        lbStatus = new Label();
        lblAltTitle = new Label();
        tbDbrAltTitle = new TextBox();
        lblHint = new Label();
        gbMeasure = new GroupBox();
        gbEnter = new GroupBox();
        gbMeasure.SuspendLayout();
        gbEnter.SuspendLayout();
        SuspendLayout();
        //
        // btnCancel
        //
        btnCancel.DialogResult = DialogResult.Cancel;
        resources.ApplyResources(btnCancel, Strings.Get(18099));
        btnCancel.Name = Strings.Get(18099);
        btnCancel.UseVisualStyleBackColor = true;
        btnCancel.Click += new EventHandler(OnCancelButtonClick);
        //
        // btnSampleRange
        //
        resources.ApplyResources(btnSampleRange, Strings.Get(18062));
        btnSampleRange.Name = Strings.Get(18062);
        btnSampleRange.UseVisualStyleBackColor = true;
        btnSampleRange.Click += new EventHandler(OnBtnSampleAsOkClick);
        //
        // tbOffset
        //
        resources.ApplyResources(tbOffset, Strings.Get(17789));
        tbOffset.ForeColor = SystemColors.MenuText;
        tbOffset.Name = Strings.Get(17789);
        //
        // lblOffset
        //
        resources.ApplyResources(lblOffset, Strings.Get(17928));
        lblOffset.Name = Strings.Get(17928);
        //
        // btnOk
        //
        resources.ApplyResources(btnOk, Strings.Get(17752));
        btnOk.Name = Strings.Get(17752);
        btnOk.UseVisualStyleBackColor = true;
        btnOk.Click += new EventHandler(OnOKButtonClick);
        //
        // lblLevel
        //
        resources.ApplyResources(lblLevel, Strings.Get(17942));
        lblLevel.Name = Strings.Get(17942);
        //
        // tbLevel
        //
        resources.ApplyResources(tbLevel, Strings.Get(17714));
        tbLevel.ForeColor = SystemColors.MenuText;
        tbLevel.Name = Strings.Get(17714);
        //
        // btnApplyLevel
        //
        resources.ApplyResources(btnApplyLevel, Strings.Get(17882));
        btnApplyLevel.Name = Strings.Get(17882);
        btnApplyLevel.UseVisualStyleBackColor = true;
        btnApplyLevel.Click += new EventHandler(OnBtnApplyLevelClick);
        //
        // btnSample1k
        //
        resources.ApplyResources(btnSample1k, Strings.Get(18335));
        btnSample1k.Name = Strings.Get(18335);
        btnSample1k.UseVisualStyleBackColor = true;
        btnSample1k.Click += new EventHandler(OnBtnSample1kClick);
        //
        // lbStatus
        //
        lbStatus.ForeColor = Color.Red;
        resources.ApplyResources(lbStatus, Strings.Get(18043));
        lbStatus.Name = Strings.Get(18043);
        //
        // lblAltTitle
        //
        resources.ApplyResources(lblAltTitle, Strings.Get(18107));
        lblAltTitle.Name = Strings.Get(18107);
        //
        // tbDbrAltTitle
        //
        resources.ApplyResources(tbDbrAltTitle, Strings.Get(17299));
        tbDbrAltTitle.Name = Strings.Get(17299);
        //
        // lblHint
        //
        resources.ApplyResources(lblHint, Strings.Get(18313));
        lblHint.Name = Strings.Get(18313);
        //
        // gbMeasure
        //
        gbMeasure.Controls.Add(btnSampleRange);
        gbMeasure.Controls.Add(btnSample1k);
        resources.ApplyResources(gbMeasure, Strings.Get(22965));
        gbMeasure.Name = Strings.Get(22965);
        gbMeasure.TabStop = false;
        //
        // gbEnter
        //
        gbEnter.Controls.Add(btnOk);
        gbEnter.Controls.Add(tbOffset);
        gbEnter.Controls.Add(lblHint);
        gbEnter.Controls.Add(tbDbrAltTitle);
        gbEnter.Controls.Add(lblOffset);
        gbEnter.Controls.Add(lblAltTitle);
        gbEnter.Controls.Add(btnApplyLevel);
        gbEnter.Controls.Add(tbLevel);
        gbEnter.Controls.Add(lblLevel);
        resources.ApplyResources(gbEnter, Strings.Get(18052));
        gbEnter.Name = Strings.Get(18052);
        gbEnter.TabStop = false;
        //
        // FrequencyLevelDialog
        //
        resources.ApplyResources(this, Strings.Get(17284));
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        Controls.Add(gbEnter);
        Controls.Add(gbMeasure);
        Controls.Add(lbStatus);
        Controls.Add(btnCancel);
        FormBorderStyle = FormBorderStyle.FixedSingle;
        Name = Strings.Get(17282);
        FormClosing += new FormClosingEventHandler(OnFormClosing);
        gbMeasure.ResumeLayout(false);
        gbEnter.ResumeLayout(false);
        gbEnter.PerformLayout();
        ResumeLayout(false);
    }
}
