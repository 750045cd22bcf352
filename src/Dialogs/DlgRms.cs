/*
 * Dialog that edits the measurement frequency range in the app settings. It fills both boxes from
 * the stored start and stop frequencies, and the OK click parses and checks them, writing them
 * back only when both are valid. OK and Cancel both carry a DialogResult, so either click starts a
 * close, and the FormClosing handler vetoes that close while the flag from the last OK click is
 * false, keeping the dialog open with the red message shown.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RalleTra
{
    public class DlgRms : DlgOptionBase
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button buttonOk;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Label labelRmsStart;
        private System.Windows.Forms.TextBox textBoxRmsStart;
        private System.Windows.Forms.TextBox textBoxRmsEnd;
        private System.Windows.Forms.Label labelRmsEnd;
        private System.Windows.Forms.GroupBox groupBoxRms;
        private System.Windows.Forms.CheckBox checkBoxRms;
        private System.Windows.Forms.Label labelRms;
        private System.Windows.Forms.TextBox textBoxRms;
        private System.Windows.Forms.Label labelMessage;

        /// <summary>
        /// Cleared by a rejected OK click and set again by Cancel; it starts true so a close before
        /// any OK click goes through.
        /// </summary>
        bool m_ok = true;

        public DlgRms()
        {
            InitializeComponent();
            textBoxRmsStart.Text = Utils.EngineeringFormat.FormatCompactDefault(AppState.AppSettings.MeasureStartFreq);
            textBoxRmsEnd.Text = Utils.EngineeringFormat.FormatCompactDefault(AppState.AppSettings.MeasureStopFreq);
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            bool ok = false;

            double startF;
            bool startOk = Utils.EngineeringFormat.TryParseSiUnits(textBoxRmsStart.Text, out startF);
            double endF;
            bool endOk = Utils.EngineeringFormat.TryParseSiUnits(textBoxRmsEnd.Text, out endF);
            // Start must be non-negative and below stop, and stop may equal half the sample rate:
            // at 48000 samples per second a stop of 24000 passes and 24001 fails. Nothing is saved
            // unless both values parse.
            if (startOk && endOk && startF < endF 
                && startF >= 0 && endF <= AppState.AppSettings.AcqSettings.SampleRate / 2)
            {
                ok = true;

                AppState.AppSettings.MeasureStartFreq = startF;
                AppState.AppSettings.MeasureStopFreq = endF;
            }

            m_ok = ok;
            if (!ok)
                labelMessage.Visible = true;
        }
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // Resets the flag so a Cancel after a rejected OK still closes the dialog.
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DlgRms));
            this.buttonOk = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.labelRmsStart = new System.Windows.Forms.Label();
            this.textBoxRmsStart = new System.Windows.Forms.TextBox();
            this.textBoxRmsEnd = new System.Windows.Forms.TextBox();
            this.labelRmsEnd = new System.Windows.Forms.Label();
            this.groupBoxRms = new System.Windows.Forms.GroupBox();
            this.checkBoxRms = new System.Windows.Forms.CheckBox();
            this.labelRms = new System.Windows.Forms.Label();
            this.textBoxRms = new System.Windows.Forms.TextBox();
            this.labelMessage = new System.Windows.Forms.Label();
            this.groupBoxRms.SuspendLayout();
            this.SuspendLayout();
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
            // labelRmsStart
            // 
            resources.ApplyResources(this.labelRmsStart, "labelRmsStart");
            this.labelRmsStart.Name = "labelRmsStart";
            // 
            // textBoxRmsStart
            // 
            resources.ApplyResources(this.textBoxRmsStart, "textBoxRmsStart");
            this.textBoxRmsStart.Name = "textBoxRmsStart";
            // 
            // textBoxRmsEnd
            // 
            resources.ApplyResources(this.textBoxRmsEnd, "textBoxRmsEnd");
            this.textBoxRmsEnd.Name = "textBoxRmsEnd";
            // 
            // labelRmsEnd
            // 
            resources.ApplyResources(this.labelRmsEnd, "labelRmsEnd");
            this.labelRmsEnd.Name = "labelRmsEnd";
            // 
            // groupBoxRms
            // 
            this.groupBoxRms.Controls.Add(this.checkBoxRms);
            this.groupBoxRms.Controls.Add(this.labelRms);
            this.groupBoxRms.Controls.Add(this.textBoxRms);
            resources.ApplyResources(this.groupBoxRms, "groupBoxRms");
            this.groupBoxRms.Name = "groupBoxRms";
            this.groupBoxRms.TabStop = false;
            // 
            // checkBoxRms
            // 
            resources.ApplyResources(this.checkBoxRms, "checkBoxRms");
            this.checkBoxRms.Name = "checkBoxRms";
            this.checkBoxRms.UseVisualStyleBackColor = true;
            // 
            // labelRms
            // 
            resources.ApplyResources(this.labelRms, "labelRms");
            this.labelRms.Name = "labelRms";
            // 
            // textBoxRms
            // 
            resources.ApplyResources(this.textBoxRms, "textBoxRms");
            this.textBoxRms.Name = "textBoxRms";
            // 
            // labelMessage
            // 
            resources.ApplyResources(this.labelMessage, "labelMessage");
            this.labelMessage.ForeColor = System.Drawing.Color.Red;
            this.labelMessage.Name = "labelMessage";
            // 
            // DlgRms
            // 
            this.AcceptButton = this.buttonOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.groupBoxRms);
            this.Controls.Add(this.textBoxRmsEnd);
            this.Controls.Add(this.labelRmsEnd);
            this.Controls.Add(this.textBoxRmsStart);
            this.Controls.Add(this.labelRmsStart);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "DlgRms";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Dialog_FormClosing);
            this.groupBoxRms.ResumeLayout(false);
            this.groupBoxRms.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
