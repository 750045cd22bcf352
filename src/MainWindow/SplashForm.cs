/*
 * Borderless, topmost splash window centred on screen that closes itself after a three-second
 * timer; its background colour is also its transparency key, so only the image shows.
 */
using System;
using System.Windows.Forms;

internal class SplashForm : Form
{
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Timer m_timer = new System.Windows.Forms.Timer();

    public SplashForm()
    {
        InitializeComponent();

        m_timer.Tick += OnTick;
        m_timer.Interval = 3000; // 3 second delay
        m_timer.Enabled = true; // Must be last statement
    }

    private void OnTick(object sender, EventArgs e)
    {
        // The timer is stopped and disposed before closing so it cannot tick again.
        m_timer.Enabled = false;
        m_timer.Dispose();

        Close();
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
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SplashForm));
        this.SuspendLayout();
        // 
        // SplashForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
        this.BackgroundImage = (System.Drawing.Image)resources.GetObject("$this.BackgroundImage");
        this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
        this.ClientSize = new System.Drawing.Size(400, 200);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
        this.Name = "SplashForm";
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Text = "SplashForm";
        this.TopMost = true;
        this.TransparencyKey = System.Drawing.Color.FromArgb(64, 64, 64);
        this.ResumeLayout(false);
    }
}
