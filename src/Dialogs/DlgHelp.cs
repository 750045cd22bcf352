/*
 * Shows a read-only text in a monospace box with one OK button.
 */
using System;
using System.Windows.Forms;

/// <summary>
/// Shows a text, e.g. Help > About. Long lines (the flash page dumps) wrap only when asked.
/// </summary>
internal class DlgHelp : Form
{
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.TextBox textBoxText;
    private System.Windows.Forms.Button buttonOk;

    public DlgHelp(bool wordWrap)
    {
        InitializeComponent();
        textBoxText.WordWrap = wordWrap;
        // Without wrapping, both scroll bars are given so long lines can be scrolled sideways.
        textBoxText.ScrollBars = wordWrap ? ScrollBars.Vertical : ScrollBars.Both;
    }

    public void SetText(string text)
    {
        textBoxText.Text = text;
        // Puts the caret at the start with nothing selected.
        textBoxText.Select(0, 0);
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
        this.textBoxText = new System.Windows.Forms.TextBox();
        this.buttonOk = new System.Windows.Forms.Button();
        this.SuspendLayout();
        // 
        // textBoxText
        // 
        this.textBoxText.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
        this.textBoxText.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9F);
        this.textBoxText.Location = new System.Drawing.Point(12, 12);
        this.textBoxText.Multiline = true;
        this.textBoxText.Name = "textBoxText";
        this.textBoxText.ReadOnly = true;
        this.textBoxText.Size = new System.Drawing.Size(576, 347);
        this.textBoxText.TabIndex = 1;
        // 
        // buttonOk
        // 
        this.buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
        this.buttonOk.Location = new System.Drawing.Point(513, 367);
        this.buttonOk.Name = "buttonOk";
        this.buttonOk.Size = new System.Drawing.Size(75, 23);
        this.buttonOk.TabIndex = 0;
        this.buttonOk.Text = "OK";
        this.buttonOk.UseVisualStyleBackColor = true;
        // 
        // DlgHelp
        // 
        this.AcceptButton = this.buttonOk;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.buttonOk;
        this.ClientSize = new System.Drawing.Size(600, 400);
        this.Controls.Add(this.textBoxText);
        this.Controls.Add(this.buttonOk);
        this.MinimizeBox = false;
        this.Name = "DlgHelp";
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "About";
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
