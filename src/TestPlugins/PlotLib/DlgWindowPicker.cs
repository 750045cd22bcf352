/*
 * Lists the given window titles with the last one preselected. All three buttons close the dialog
 * through their DialogResult. Plot Here stores the selected title in Result, New Window sets
 * CreateNew, and Cancel leaves both at their defaults for the caller to read afterwards.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace RalleTra.TestPlugins.PlotLib
{
    /// <summary>
    /// Asks which open graph window a test plots into, or whether it opens a new one
    /// </summary>
    public class DlgWindowPicker : Form
    {
        public bool CreateNew;
        public string Result;

        private System.ComponentModel.IContainer components = null;
        private ListBox listBoxWindows;
        private Button buttonOk;
        private Button buttonNew;
        private Button buttonCancel;

        public DlgWindowPicker(List<string> titles)
        {
            InitializeComponent();
            listBoxWindows.Items.AddRange(titles.ToArray());
            // With an empty list this sets the index to -1, so nothing is selected.
            listBoxWindows.SelectedIndex = titles.Count - 1;
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            // This is null when nothing is selected.
            Result = (string)listBoxWindows.SelectedItem;
        }

        private void buttonNew_Click(object sender, EventArgs e)
        {
            CreateNew = true;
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
            listBoxWindows = new ListBox();
            buttonOk = new Button();
            buttonNew = new Button();
            buttonCancel = new Button();
            SuspendLayout();
            //
            // listBoxWindows
            //
            listBoxWindows.Location = new System.Drawing.Point(12, 12);
            listBoxWindows.Name = "listBoxWindows";
            listBoxWindows.Size = new System.Drawing.Size(260, 108);
            listBoxWindows.TabIndex = 0;
            //
            // buttonOk
            //
            buttonOk.DialogResult = DialogResult.OK;
            buttonOk.Location = new System.Drawing.Point(35, 130);
            buttonOk.Name = "buttonOk";
            buttonOk.Size = new System.Drawing.Size(75, 23);
            buttonOk.TabIndex = 1;
            buttonOk.Text = "Plot Here";
            buttonOk.UseVisualStyleBackColor = true;
            buttonOk.Click += new EventHandler(buttonOk_Click);
            //
            // buttonNew
            //
            buttonNew.DialogResult = DialogResult.OK;
            buttonNew.Location = new System.Drawing.Point(116, 130);
            buttonNew.Name = "buttonNew";
            buttonNew.Size = new System.Drawing.Size(75, 23);
            buttonNew.TabIndex = 2;
            buttonNew.Text = "New Window";
            buttonNew.UseVisualStyleBackColor = true;
            buttonNew.Click += new EventHandler(buttonNew_Click);
            //
            // buttonCancel
            //
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new System.Drawing.Point(197, 130);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(75, 23);
            buttonCancel.TabIndex = 3;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            //
            // DlgWindowPicker
            //
            AcceptButton = buttonOk;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonCancel;
            ClientSize = new System.Drawing.Size(284, 165);
            Controls.Add(listBoxWindows);
            Controls.Add(buttonOk);
            Controls.Add(buttonNew);
            Controls.Add(buttonCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "DlgWindowPicker";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Plot Into";
            ResumeLayout(false);
        }
    }
}
