using System.Drawing;
using System.Windows.Forms;

partial class MainForm
{
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        menuStrip = new MenuStrip();
        StatusBar = new StatusStrip();
        MainSplitter = new SplitContainer();
        panelControlsLeft = new Panel();
        MainSplitter.Panel1.SuspendLayout();
        MainSplitter.SuspendLayout();
        SuspendLayout();
        //
        // menuStrip
        //
        menuStrip.Location = new Point(0, 0);
        menuStrip.Name = "menuStrip";
        menuStrip.Size = new Size(1264, 24);
        menuStrip.TabIndex = 0;
        //
        // StatusBar
        //
        StatusBar.Location = new Point(0, 839);
        StatusBar.Name = "StatusBar";
        StatusBar.Size = new Size(1264, 22);
        StatusBar.TabIndex = 2;
        //
        // MainSplitter
        //
        MainSplitter.Dock = DockStyle.Fill;
        MainSplitter.FixedPanel = FixedPanel.Panel1;
        MainSplitter.IsSplitterFixed = true;
        MainSplitter.Location = new Point(0, 24);
        MainSplitter.Name = "MainSplitter";
        //
        // MainSplitter.Panel1
        //
        MainSplitter.Panel1.Controls.Add(panelControlsLeft);
        MainSplitter.Size = new Size(1264, 815);
        MainSplitter.SplitterDistance = 415;
        MainSplitter.TabIndex = 1;
        //
        // panelControlsLeft
        //
        panelControlsLeft.AutoScroll = true;
        panelControlsLeft.Dock = DockStyle.Fill;
        panelControlsLeft.Location = new Point(0, 0);
        panelControlsLeft.Name = "panelControlsLeft";
        panelControlsLeft.Size = new Size(415, 815);
        panelControlsLeft.TabIndex = 0;
        //
        // MainForm
        //
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(1264, 861);
        Controls.Add(MainSplitter);
        Controls.Add(StatusBar);
        Controls.Add(menuStrip);
        KeyPreview = true;
        MainMenuStrip = menuStrip;
        Name = "MainForm";
        StartPosition = FormStartPosition.CenterScreen;
        Text = "RalleTra";
        MainSplitter.Panel1.ResumeLayout(false);
        MainSplitter.ResumeLayout(false);
        ResumeLayout(false);
        PerformLayout();
    }

    #endregion

    private MenuStrip menuStrip;
    internal StatusStrip StatusBar;
    internal SplitContainer MainSplitter;
    private Panel panelControlsLeft;
}
