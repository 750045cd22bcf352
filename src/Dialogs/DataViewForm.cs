/*
 * Shows a byte array in two tabs: a hex dump built here and a log decoded by LogDecoder into the
 * rich text box. ShowBytes stores the bytes in content, fills the hex tab and then decodes the
 * log. Pressing Enter in the filter box decodes the same bytes again with the current filter
 * texts.
 */
using System;
using System.Text;
using System.Windows.Forms;

/// <summary>
/// Data > Show dump file / Show device dump: the bytes in hex and as decoded log.
/// The log lines can be filtered: comma separated texts, a line shows when it holds one of them.
/// </summary>
internal class DataViewForm : Form
{
    /// <summary>
    /// Starts empty, so decoding before ShowBytes works on zero bytes.
    /// </summary>
    private byte[] content = new byte[0];

    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.TabControl tabControl;
    private System.Windows.Forms.TabPage tabPageBytes;
    private System.Windows.Forms.TabPage tabPageLog;
    private System.Windows.Forms.TextBox textBoxBytes;
    private System.Windows.Forms.RichTextBox richTextBoxLog;
    private System.Windows.Forms.TextBox textBoxFilter;

    public DataViewForm()
    {
        InitializeComponent();
    }

    public void ShowBytes(byte[] data)
    {
        content = data;

        StringBuilder text = new StringBuilder();
        for (int offset = 0; offset < data.Length; offset += 16)
        {
            int count = Math.Min(16, data.Length - offset);
            // Sixteen bytes take 16 × 3 = 48 characters, so a short last row of 5 bytes ("01 02 03
            // 04 05", 14 characters) is padded to 48 and its text column lines up with the full
            // rows.
            text.Append(offset.ToString("X8") + "  " + BitConverter.ToString(data, offset, count).Replace('-', ' ').PadRight(48) + "  ");
            for (int i = offset; i < offset + count; i++)
            {
                // Only printable ASCII (32 to 126) is shown as itself; every other byte becomes
                // '.'.
                text.Append(data[i] >= 32 && data[i] < 127 ? (char)data[i] : '.');
            }
            text.AppendLine();
        }
        textBoxBytes.Text = text.ToString();

        DecodeLog();
    }

    private void DecodeLog()
    {
        // The texts are not trimmed, so "a, b" gives "a" and " b" with its leading space.
        string[] filters = textBoxFilter.Text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        try
        {
            // With no filter text, a single empty entry is passed, so the decoder always gets at
            // least one filter.
            LogDecoder.DecodeLog(richTextBoxLog, Text, filters.Length == 0 ? new string[] { "" } : filters, content);
        }
        catch (Exception ex)
        {
            // Any failure while decoding replaces the whole log text with this message.
            richTextBoxLog.Text = "Not a log: " + ex.Message;
        }
    }

    private void textBoxFilter_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Enter)
        {
            DecodeLog();
        }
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
        this.tabControl = new System.Windows.Forms.TabControl();
        this.tabPageBytes = new System.Windows.Forms.TabPage();
        this.tabPageLog = new System.Windows.Forms.TabPage();
        this.textBoxBytes = new System.Windows.Forms.TextBox();
        this.richTextBoxLog = new System.Windows.Forms.RichTextBox();
        this.textBoxFilter = new System.Windows.Forms.TextBox();
        this.tabControl.SuspendLayout();
        this.tabPageBytes.SuspendLayout();
        this.tabPageLog.SuspendLayout();
        this.SuspendLayout();
        // 
        // tabControl
        // 
        this.tabControl.Controls.Add(this.tabPageBytes);
        this.tabControl.Controls.Add(this.tabPageLog);
        this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tabControl.Name = "tabControl";
        // 
        // tabPageBytes
        // 
        this.tabPageBytes.Controls.Add(this.textBoxBytes);
        this.tabPageBytes.Name = "tabPageBytes";
        this.tabPageBytes.Text = "Bytes";
        // 
        // textBoxBytes
        // 
        this.textBoxBytes.Dock = System.Windows.Forms.DockStyle.Fill;
        this.textBoxBytes.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9F);
        this.textBoxBytes.Multiline = true;
        this.textBoxBytes.Name = "textBoxBytes";
        this.textBoxBytes.ReadOnly = true;
        this.textBoxBytes.ScrollBars = System.Windows.Forms.ScrollBars.Both;
        this.textBoxBytes.WordWrap = false;
        // 
        // tabPageLog
        // 
        this.tabPageLog.Controls.Add(this.richTextBoxLog);
        this.tabPageLog.Controls.Add(this.textBoxFilter);
        this.tabPageLog.Name = "tabPageLog";
        this.tabPageLog.Text = "Log";
        // 
        // richTextBoxLog
        // 
        this.richTextBoxLog.Dock = System.Windows.Forms.DockStyle.Fill;
        this.richTextBoxLog.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9F);
        this.richTextBoxLog.Name = "richTextBoxLog";
        this.richTextBoxLog.ReadOnly = true;
        this.richTextBoxLog.WordWrap = false;
        // 
        // textBoxFilter
        // 
        this.textBoxFilter.Dock = System.Windows.Forms.DockStyle.Top;
        this.textBoxFilter.Name = "textBoxFilter";
        this.textBoxFilter.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxFilter_KeyDown);
        // 
        // DataViewForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(760, 520);
        this.Controls.Add(this.tabControl);
        this.Name = "DataViewForm";
        this.Text = "Data View";
        this.tabControl.ResumeLayout(false);
        this.tabPageBytes.ResumeLayout(false);
        this.tabPageBytes.PerformLayout();
        this.tabPageLog.ResumeLayout(false);
        this.tabPageLog.PerformLayout();
        this.ResumeLayout(false);
    }
}
