/*
 * Dialog for choosing how the THD fundamental is found: tracking the highest peak, generator 1's
 * frequency, or a frequency the user types. The constructor mirrors the stored settings into the
 * radio buttons and text box. The OK click handler validates the input and writes the settings,
 * and records in m_ok whether the form may close. The click handler runs before FormClosing, so an
 * invalid user frequency cancels that one close and shows the red message.
 */
using System;
using System.Windows.Forms;
using RalleTra;

/// <summary>
/// Options of the THD measurement button: how the fundamental of the distortion measurements is found
/// </summary>
internal class ThdSettingsDialog : DlgOptionBase
{
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.GroupBox groupBoxFundamental;
    private System.Windows.Forms.RadioButton radioButtonTrackPeak;
    private System.Windows.Forms.RadioButton radioButtonGenerator1;
    private System.Windows.Forms.RadioButton radioButtonUser;
    private System.Windows.Forms.TextBox textBoxUserFreq;
    private System.Windows.Forms.Label labelMessage;
    private System.Windows.Forms.Button buttonOk;
    private System.Windows.Forms.Button buttonCancel;

    /// <summary>
    /// Defaults to true so that any close not preceded by a failed OK goes through.
    /// </summary>
    bool m_ok = true;

    public ThdSettingsDialog()
    {
        InitializeComponent();
        radioButtonTrackPeak.Checked = AppState.AppSettings.FundSelection == EFundSelection.TrackPeak;
        radioButtonGenerator1.Checked = AppState.AppSettings.FundSelection == EFundSelection.UseSG1;
        radioButtonUser.Checked = AppState.AppSettings.FundSelection == EFundSelection.UserDefined;
        textBoxUserFreq.Text = AppState.AppSettings.UserFundFreq.ToString("0.##");
    }

    private void buttonOk_Click(object sender, EventArgs e)
    {
        double freq;
        // The value must parse and lie strictly between 0 and half the sample rate; at 48000 Hz,
        // 24000 is rejected and 23999 accepted.
        bool ok = double.TryParse(textBoxUserFreq.Text, out freq)
            && freq > 0 && freq < AppState.AppSettings.AcqSettings.SampleRate / 2;

        // The user frequency is only needed when it is the one selected
        if (!ok && !radioButtonUser.Checked)
        {
            ok = true;
            // The stored frequency is kept so the write below leaves it unchanged.
            freq = AppState.AppSettings.UserFundFreq;
        }

        if (ok)
        {
            AppState.AppSettings.UserFundFreq = freq;
            // If no radio button is checked, the last branch selects UserDefined.
            if (radioButtonTrackPeak.Checked)
                AppState.AppSettings.FundSelection = EFundSelection.TrackPeak;
            else if (radioButtonGenerator1.Checked)
                AppState.AppSettings.FundSelection = EFundSelection.UseSG1;
            else
                AppState.AppSettings.FundSelection = EFundSelection.UserDefined;
        }

        m_ok = ok;
        if (!ok)
            labelMessage.Visible = true;
    }

    private void buttonCancel_Click(object sender, EventArgs e)
    {
        // Cancel always closes, even right after a refused OK.
        m_ok = true;
    }

    private void Dialog_FormClosing(object sender, FormClosingEventArgs e)
    {
        if (!m_ok)
            e.Cancel = true;
        // Refused once, after an invalid OK; the next close is the user's own
        m_ok = true;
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
        this.groupBoxFundamental = new System.Windows.Forms.GroupBox();
        this.radioButtonTrackPeak = new System.Windows.Forms.RadioButton();
        this.radioButtonGenerator1 = new System.Windows.Forms.RadioButton();
        this.radioButtonUser = new System.Windows.Forms.RadioButton();
        this.textBoxUserFreq = new System.Windows.Forms.TextBox();
        this.labelMessage = new System.Windows.Forms.Label();
        this.buttonOk = new System.Windows.Forms.Button();
        this.buttonCancel = new System.Windows.Forms.Button();
        this.groupBoxFundamental.SuspendLayout();
        this.SuspendLayout();
        // 
        // groupBoxFundamental
        // 
        this.groupBoxFundamental.Controls.Add(this.radioButtonTrackPeak);
        this.groupBoxFundamental.Controls.Add(this.radioButtonGenerator1);
        this.groupBoxFundamental.Controls.Add(this.radioButtonUser);
        this.groupBoxFundamental.Controls.Add(this.textBoxUserFreq);
        this.groupBoxFundamental.Location = new System.Drawing.Point(12, 12);
        this.groupBoxFundamental.Name = "groupBoxFundamental";
        this.groupBoxFundamental.Size = new System.Drawing.Size(260, 100);
        this.groupBoxFundamental.TabIndex = 0;
        this.groupBoxFundamental.TabStop = false;
        this.groupBoxFundamental.Text = "Fundamental";
        // 
        // radioButtonTrackPeak
        // 
        this.radioButtonTrackPeak.AutoSize = true;
        this.radioButtonTrackPeak.Location = new System.Drawing.Point(12, 22);
        this.radioButtonTrackPeak.Name = "radioButtonTrackPeak";
        this.radioButtonTrackPeak.TabIndex = 0;
        this.radioButtonTrackPeak.Text = "Track the highest peak";
        // 
        // radioButtonGenerator1
        // 
        this.radioButtonGenerator1.AutoSize = true;
        this.radioButtonGenerator1.Location = new System.Drawing.Point(12, 45);
        this.radioButtonGenerator1.Name = "radioButtonGenerator1";
        this.radioButtonGenerator1.TabIndex = 1;
        this.radioButtonGenerator1.Text = "Generator 1 frequency";
        // 
        // radioButtonUser
        // 
        this.radioButtonUser.AutoSize = true;
        this.radioButtonUser.Location = new System.Drawing.Point(12, 68);
        this.radioButtonUser.Name = "radioButtonUser";
        this.radioButtonUser.TabIndex = 2;
        this.radioButtonUser.Text = "User frequency (Hz)";
        // 
        // textBoxUserFreq
        // 
        this.textBoxUserFreq.Location = new System.Drawing.Point(160, 67);
        this.textBoxUserFreq.Name = "textBoxUserFreq";
        this.textBoxUserFreq.Size = new System.Drawing.Size(88, 20);
        this.textBoxUserFreq.TabIndex = 3;
        // 
        // labelMessage
        // 
        this.labelMessage.AutoSize = true;
        this.labelMessage.ForeColor = System.Drawing.Color.Red;
        this.labelMessage.Location = new System.Drawing.Point(12, 120);
        this.labelMessage.Name = "labelMessage";
        this.labelMessage.Text = "Invalid frequency entered";
        this.labelMessage.Visible = false;
        // 
        // buttonOk
        // 
        this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
        this.buttonOk.Location = new System.Drawing.Point(116, 142);
        this.buttonOk.Name = "buttonOk";
        this.buttonOk.Size = new System.Drawing.Size(75, 23);
        this.buttonOk.TabIndex = 1;
        this.buttonOk.Text = "OK";
        this.buttonOk.UseVisualStyleBackColor = true;
        this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
        // 
        // buttonCancel
        // 
        this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.buttonCancel.Location = new System.Drawing.Point(197, 142);
        this.buttonCancel.Name = "buttonCancel";
        this.buttonCancel.Size = new System.Drawing.Size(75, 23);
        this.buttonCancel.TabIndex = 2;
        this.buttonCancel.Text = "Cancel";
        this.buttonCancel.UseVisualStyleBackColor = true;
        this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
        // 
        // ThdSettingsDialog
        // 
        this.AcceptButton = this.buttonOk;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.buttonCancel;
        this.ClientSize = new System.Drawing.Size(284, 177);
        this.Controls.Add(this.groupBoxFundamental);
        this.Controls.Add(this.labelMessage);
        this.Controls.Add(this.buttonOk);
        this.Controls.Add(this.buttonCancel);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.Name = "ThdSettingsDialog";
        this.Text = "THD Settings";
        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Dialog_FormClosing);
        this.groupBoxFundamental.ResumeLayout(false);
        this.groupBoxFundamental.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
