/*
 * Collects measured left and right output voltages in two stages. The first OK parses both boxes
 * into LeftVolts and RightVolts and asks for confirmation when Utils.IsInRange rejects either
 * value. It then hides its buttons and reveals a flash-writing notice with a second OK and Cancel,
 * plus revision pickers in Factory mode. The second OK stores the chosen revision characters in
 * HwRev and BuildRev and closes with OK; either Cancel closes with Cancel.
 */
using System;
using System.Windows.Forms;

namespace RalleTra
{
    public class DlgCalibrationEntry : Form
    {
        public double LeftVolts = 0;
        public double RightVolts = 0;
        public uint HwRev = 0;
        public uint BuildRev = 0;
        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private Label label2;
        private Button buttonOK;
        private Button buttonCancel;
        private Label label3;
        public TextBox LeftTb;
        public TextBox RightTb;
        private Label label4;
        private Label label5;
        private Button button1;
        private Button button2;
        private ComboBox MajorRev;
        private Label label6;
        private Label label7;
        private ComboBox MinorRev;

        public DlgCalibrationEntry()
        {
            InitializeComponent();
            label4.Visible = false;      // Error message.

            // Fills both pickers with ten consecutive characters: 'J' through 'S' and '0' through
            // '9'.
            for (int i = 0; i < 10; i++)
            {
                MajorRev.Items.Add((char)('J' + i));        // J,K,L,M,...
                MinorRev.Items.Add((char)('0' + i));        // 0,1,2,3
            }
            MajorRev.SelectedIndex = 2;     // L
            MinorRev.SelectedIndex = 1;     // 1

            // The second stage starts hidden; ButtonOK_Click reveals it.
            label6.Visible = false;
            label7.Visible = false;
            MajorRev.Visible = false;
            MinorRev.Visible = false;
            label5.Visible = false;
            button1.Visible = false;
            button2.Visible = false;
        }

        private void ButtonOK_Click(object sender, EventArgs e)
        {
            // On a parse failure TryParse sets the field to 0, and the dialog stays open with the
            // error shown.
            if (!Double.TryParse(LeftTb.Text, out LeftVolts))
            {
                label4.Text = "L is not a number.";
                label4.Visible = true;
                return;
            }
            if (!Double.TryParse(RightTb.Text, out RightVolts))
            {
                label4.Text = "R is not a number.";
                label4.Visible = true;
                return;
            }
            // Choosing Cancel in the confirmation leaves the first stage visible so the values can
            // be corrected.
            if (!Utils.IsInRange(LeftVolts, 1.5, 0.9) || !Utils.IsInRange(RightVolts, 1.5, 0.9))
            {
                if (System.Windows.Forms.MessageBox.Show("L location is not 1.5 V.\nIs this really OK?", "VERIFY LEFT LOCATION", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                {
                    label4.Text = "Cancelled.";
                    label4.Visible = true;
                    return;
                }
            }

            buttonOK.Visible = false;
            buttonCancel.Visible = false;
            // Outside Factory mode the pickers stay hidden, yet ButtonOK2_Click still reads their
            // default selections.
            if (AppState.Mode == AppMode.Factory)
            {
                label6.Visible = true;
                label7.Visible = true;
                MajorRev.Visible = true;
                MinorRev.Visible = true;
            }
            label5.Visible = true;
            button1.Visible = true;
            button2.Visible = true;
        }

        private void ButtonOK2_Click(object sender, EventArgs e)
        {
            // The char converts to uint as its character code, so the defaults 'L' and '1' give 76
            // and 49.
            HwRev = (char)MajorRev.SelectedItem;
            BuildRev = (char)MinorRev.SelectedItem;
            DialogResult = DialogResult.OK;
            Close();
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

        private void InitializeComponent()
        {
            label1 = new Label();
            label2 = new Label();
            LeftTb = new TextBox();
            RightTb = new TextBox();
            buttonOK = new Button();
            buttonCancel = new Button();
            label3 = new Label();
            label4 = new Label();
            label5 = new Label();
            button1 = new Button();
            button2 = new Button();
            MajorRev = new ComboBox();
            label6 = new Label();
            label7 = new Label();
            MinorRev = new ComboBox();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(29, 55);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(28, 13);
            label1.TabIndex = 0;
            label1.Text = "Left";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(22, 82);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(35, 13);
            label2.TabIndex = 1;
            label2.Text = "Right";
            // 
            // LeftTb
            // 
            LeftTb.Location = new System.Drawing.Point(63, 48);
            LeftTb.Name = "LeftTb";
            LeftTb.Size = new System.Drawing.Size(172, 20);
            LeftTb.TabIndex = 2;
            LeftTb.Text = "+1.321";
            // 
            // RightTb
            // 
            RightTb.Location = new System.Drawing.Point(63, 75);
            RightTb.Name = "RightTb";
            RightTb.Size = new System.Drawing.Size(172, 20);
            RightTb.TabIndex = 3;
            RightTb.Text = "+1.323";
            // 
            // buttonOK
            // 
            buttonOK.Location = new System.Drawing.Point(25, 121);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new System.Drawing.Size(75, 23);
            buttonOK.TabIndex = 4;
            buttonOK.Text = "OK";
            buttonOK.UseVisualStyleBackColor = true;
            buttonOK.Click += ButtonOK_Click;
            // 
            // buttonCancel
            // 
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new System.Drawing.Point(160, 121);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(75, 23);
            buttonCancel.TabIndex = 5;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            label3.Location = new System.Drawing.Point(12, 11);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(245, 34);
            label3.TabIndex = 6;
            label3.Text = "Enter the measured output level (in V) at the 1.5 V test point.";
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.ForeColor = System.Drawing.Color.Red;
            label4.Location = new System.Drawing.Point(116, 102);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(35, 13);
            label4.TabIndex = 7;
            label4.Text = "label4";
            // 
            // label5
            // 
            label5.Location = new System.Drawing.Point(12, 158);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(238, 34);
            label5.TabIndex = 8;
            label5.Text = "Writing Flash memory. Please do not turn your computer off";
            // 
            // button1
            // 
            button1.Location = new System.Drawing.Point(25, 255);
            button1.Name = "button1";
            button1.Size = new System.Drawing.Size(75, 23);
            button1.TabIndex = 9;
            button1.Text = "OK";
            button1.UseVisualStyleBackColor = true;
            button1.Click += ButtonOK2_Click;
            // 
            // button2
            // 
            button2.DialogResult = DialogResult.Cancel;
            button2.Location = new System.Drawing.Point(160, 254);
            button2.Name = "button2";
            button2.Size = new System.Drawing.Size(75, 23);
            button2.TabIndex = 10;
            button2.Text = "Cancel";
            button2.UseVisualStyleBackColor = true;
            // 
            // MajorRev
            // 
            MajorRev.DropDownStyle = ComboBoxStyle.DropDownList;
            MajorRev.FormattingEnabled = true;
            MajorRev.Location = new System.Drawing.Point(25, 215);
            MajorRev.Name = "MajorRev";
            MajorRev.Size = new System.Drawing.Size(75, 21);
            MajorRev.TabIndex = 11;
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new System.Drawing.Point(22, 196);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(51, 13);
            label6.TabIndex = 12;
            label6.Text = "Hardware";
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Location = new System.Drawing.Point(157, 196);
            label7.Name = "label7";
            label7.Size = new System.Drawing.Size(50, 13);
            label7.TabIndex = 14;
            label7.Text = "Software";
            // 
            // MinorRev
            // 
            MinorRev.DropDownStyle = ComboBoxStyle.DropDownList;
            MinorRev.FormattingEnabled = true;
            MinorRev.Location = new System.Drawing.Point(160, 212);
            MinorRev.Name = "MinorRev";
            MinorRev.Size = new System.Drawing.Size(75, 21);
            MinorRev.TabIndex = 13;
            // 
            // DlgCalibrationEntry
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = button2;
            ClientSize = new System.Drawing.Size(263, 292);
            ControlBox = false;
            Controls.Add(label7);
            Controls.Add(MinorRev);
            Controls.Add(label6);
            Controls.Add(MajorRev);
            Controls.Add(button2);
            Controls.Add(button1);
            Controls.Add(label5);
            Controls.Add(label4);
            Controls.Add(label3);
            Controls.Add(buttonCancel);
            Controls.Add(buttonOK);
            Controls.Add(RightTb);
            Controls.Add(LeftTb);
            Controls.Add(label2);
            Controls.Add(label1);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Name = "DlgCalibrationEntry";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Calibration data entry";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
