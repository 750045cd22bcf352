/*
 * Test window that logs each event raised by one toggle button, one one-shot button, two buttons
 * sharing a group and a roller. All button presses go through OnButtonPressed, options clicks
 * through OnButtonOptions and roller turns through OnKnobTurned. Each handler builds a line of
 * text and passes it to ShowEvent.
 */
using System;
using System.Windows.Forms;

/// <summary>
/// Data > Test buttons: one of each kind of control panel button and a roller; every event they raise is listed.
/// </summary>
internal class DlgTestButtons : Form
{
    private System.ComponentModel.IContainer components = null;
    private QAControls.QAButton buttonToggle;
    private QAControls.QAButton buttonOneShot;
    private QAControls.QAButton buttonGroupA;
    private QAControls.QAButton buttonGroupB;
    private QAControls.QARoller roller;
    private System.Windows.Forms.ListBox listBoxEvents;

    public DlgTestButtons()
    {
        InitializeComponent();
    }

    private void OnButtonPressed(object sender, EventArgs e)
    {
        // The cast holds because only QAButton controls are wired to this handler.
        QAControls.QAButton button = (QAControls.QAButton)sender;
        ShowEvent(button.Name + " pressed, On = " + button.On);
    }

    private void OnButtonOptions(object sender, EventArgs e)
    {
        // Only the toggle button has this handler and the option indicator.
        ShowEvent(((QAControls.QAButton)sender).Name + " options");
    }

    private void OnKnobTurned(object sender, QAControls.KnobTurnedEventArgs e)
    {
        ShowEvent("roller turned " + (e.Increase ? "up" : "down"));
    }

    private void ShowEvent(string text)
    {
        listBoxEvents.Items.Add(text);
        // Scrolls so the newest line is visible.
        listBoxEvents.TopIndex = listBoxEvents.Items.Count - 1;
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
        this.buttonToggle = new QAControls.QAButton();
        this.buttonOneShot = new QAControls.QAButton();
        this.buttonGroupA = new QAControls.QAButton();
        this.buttonGroupB = new QAControls.QAButton();
        this.roller = new QAControls.QARoller();
        this.listBoxEvents = new System.Windows.Forms.ListBox();
        this.SuspendLayout();
        // 
        // buttonToggle
        // 
        this.buttonToggle.AllowAllOff = true;
        this.buttonToggle.Location = new System.Drawing.Point(12, 12);
        this.buttonToggle.Name = "Toggle";
        this.buttonToggle.OptionMenuIndicator = true;
        this.buttonToggle.Size = new System.Drawing.Size(80, 30);
        this.buttonToggle.TextWhenOff = "Off";
        this.buttonToggle.TextWhenOn = "On";
        this.buttonToggle.ButtonPressed += new System.EventHandler(this.OnButtonPressed);
        this.buttonToggle.ButtonOptions += new System.EventHandler(this.OnButtonOptions);
        // 
        // buttonOneShot
        // 
        this.buttonOneShot.Location = new System.Drawing.Point(98, 12);
        this.buttonOneShot.Name = "One shot";
        this.buttonOneShot.OneShot = true;
        this.buttonOneShot.Size = new System.Drawing.Size(80, 30);
        this.buttonOneShot.TextWhenOff = "One shot";
        this.buttonOneShot.TextWhenOn = "One shot";
        this.buttonOneShot.ButtonPressed += new System.EventHandler(this.OnButtonPressed);
        // 
        // buttonGroupA
        // 
        this.buttonGroupA.GroupName = "Group";
        this.buttonGroupA.Location = new System.Drawing.Point(12, 48);
        this.buttonGroupA.Name = "Group A";
        this.buttonGroupA.Size = new System.Drawing.Size(80, 30);
        this.buttonGroupA.TextWhenOff = "A";
        this.buttonGroupA.TextWhenOn = "A";
        this.buttonGroupA.ButtonPressed += new System.EventHandler(this.OnButtonPressed);
        // 
        // buttonGroupB
        // 
        this.buttonGroupB.GroupName = "Group";
        this.buttonGroupB.Location = new System.Drawing.Point(98, 48);
        this.buttonGroupB.Name = "Group B";
        this.buttonGroupB.Size = new System.Drawing.Size(80, 30);
        this.buttonGroupB.TextWhenOff = "B";
        this.buttonGroupB.TextWhenOn = "B";
        this.buttonGroupB.ButtonPressed += new System.EventHandler(this.OnButtonPressed);
        // 
        // roller
        // 
        this.roller.Location = new System.Drawing.Point(190, 12);
        this.roller.Name = "roller";
        this.roller.Size = new System.Drawing.Size(40, 66);
        this.roller.ToolTip = "Roller";
        this.roller.KnobTurned += new System.EventHandler<QAControls.KnobTurnedEventArgs>(this.OnKnobTurned);
        // 
        // listBoxEvents
        // 
        this.listBoxEvents.Location = new System.Drawing.Point(12, 88);
        this.listBoxEvents.Name = "listBoxEvents";
        this.listBoxEvents.Size = new System.Drawing.Size(218, 160);
        // 
        // DlgTestButtons
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(242, 260);
        this.Controls.Add(this.buttonToggle);
        this.Controls.Add(this.buttonOneShot);
        this.Controls.Add(this.buttonGroupA);
        this.Controls.Add(this.buttonGroupB);
        this.Controls.Add(this.roller);
        this.Controls.Add(this.listBoxEvents);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
        this.Name = "DlgTestButtons";
        this.Text = "Test Buttons";
        this.ResumeLayout(false);
    }
}
