/*
 * A fixed-size modal dialog prefilled with a path. When it closes, whether by OK or Cancel, the
 * text box contents are copied to EnteredText for the caller to read.
 */
using System;
using RalleTra.TestPlugins.DataProcessing;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

internal class TraceNameDialog : Form
{
    public string EnteredText;

    private IContainer components;

    private TextBox tbPath;

    private Button button1;

    private Button button2;

    public TraceNameDialog(string path)
    {
        InitializeComponent();
        tbPath.Text = path;
    }

    /// <summary>
    /// Runs on every close, so callers must check DialogResult to tell OK from Cancel.
    /// </summary>
    private void TraceNameDialog_FormClosing(object sender, FormClosingEventArgs e)
    {
        EnteredText = tbPath.Text;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        tbPath = new TextBox();
        button1 = new Button();
        button2 = new Button();
        SuspendLayout();
        tbPath.Location = new Point(13, 13);
        tbPath.Name = "tbPath";
        tbPath.Size = new Size(292, 20);
        tbPath.TabIndex = 0;
        button1.DialogResult = DialogResult.OK;
        button1.Location = new Point(43, 54);
        button1.Name = "button1";
        button1.Size = new Size(75, 23);
        button1.TabIndex = 1;
        button1.Text = "Ok";
        button1.UseVisualStyleBackColor = true;
        button2.DialogResult = DialogResult.Cancel;
        button2.Location = new Point(181, 54);
        button2.Name = "button2";
        button2.Size = new Size(75, 23);
        button2.TabIndex = 2;
        button2.Text = "Cancel";
        button2.UseVisualStyleBackColor = true;
        AcceptButton = button1;
        base.AutoScaleDimensions = new SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        CancelButton = button2;
        base.ClientSize = new Size(317, 93);
        ControlBox = false;
        base.Controls.Add(button2);
        base.Controls.Add(button1);
        base.Controls.Add(tbPath);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        base.Name = "TraceNameDialog";
        StartPosition = FormStartPosition.CenterParent;
        Text = "Enter file path to save";
        base.FormClosing += new FormClosingEventHandler(TraceNameDialog_FormClosing);
        base.Load += new EventHandler(TraceNameDialog_Load);
        ResumeLayout(false);
        PerformLayout();
    }

    private void TraceNameDialog_Load(object sender, EventArgs e)
    {
    }
}
