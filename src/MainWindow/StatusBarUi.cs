/*
 * Builds the main window's status strip with one label per status field and then updates those
 * labels from any thread. Labels are added in enum-value order, so each label's index in the
 * strip's items equals its enum's integer value, and every setter relies on this to find its label
 * as Items[(int)status]. Setters move their work onto the UI thread with InvokeIfRequired, or
 * BeginInvoke for the acquisition engine field, before touching a label.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RalleTra;

/// <summary>
/// Fills and updates the fields of the main window's status bar
/// </summary>
static class StatusBarUi
{
    private static readonly Color DefaultColor = SystemColors.ButtonShadow;

    /// <summary>
    /// Create one status label for each status field
    /// </summary>
    public static void InitializeStatusStrip()
    {
        AppState.MainWindow.StatusBar.ShowItemToolTips = true;

        // The count is the largest enum value plus one, so every integer from 0 up to that maximum
        // gets a label; for example, a maximum of 13 gives 14 labels. An integer in that range
        // that is not a listed member reaches the default branch and throws.
        int count = Enum.GetValues(typeof(StatusStripEnum)).Cast<int>().Max() + 1;
        for (int i = 0; i < count; i++)
        {
            ToolStripStatusLabel label = new ToolStripStatusLabel();
            label.BorderSides = ToolStripStatusLabelBorderSides.All;
            label.BorderStyle = Border3DStyle.SunkenInner;
            label.BackColor = DefaultColor;
            label.AutoSize = true;

            switch ((StatusStripEnum)i)
            {
                case StatusStripEnum.AcqEngineStatus:
                    // A fixed width of 100 with AutoSize off keeps this field from resizing as the
                    // engine status text changes.
                    label.Width = 100;
                    label.AutoSize = false;
                    break;
                case StatusStripEnum.AcqStats:
                    label.Click += new EventHandler(AcqStats_Click);
                    break;
                case StatusStripEnum.USBState:
                case StatusStripEnum.Remote:
                case StatusStripEnum.TestStats:
                case StatusStripEnum.FwVersion:
                case StatusStripEnum.Freq:
                case StatusStripEnum.Amp:
                case StatusStripEnum.UsbVolts:
                case StatusStripEnum.UsbCurrent:
                case StatusStripEnum.IsoCurrent:
                case StatusStripEnum.Temperature:
                case StatusStripEnum.Calibration:
                case StatusStripEnum.Updates:
                    break;
                default:
                    throw new CalibrationException(Strings.Get(59496));
            }

            // Adding labels in loop order is what keeps the item index equal to the enum value.
            AppState.MainWindow.StatusBar.Items.Add(label);
        }
    }

    // Clicking the acquisition statistics resets the count
    private static void AcqStats_Click(object sender, EventArgs e)
    {
        AcquisitionController.ResetAcqCount();
    }

    public static void SetStatus(StatusStripEnum status, string text)
    {
        // Plain status updates also reset the color to the default and clear the tooltip.
        SetStatusItem(status, text, DefaultColor, "");
    }

    public static void SetStatusItem(StatusStripEnum status, string text, Color color, string toolTip)
    {
        AppState.MainWindow.InvokeIfRequired(form =>
        {
            AppState.MainWindow.StatusBar.Items[(int)status].Text = text;
            AppState.MainWindow.StatusBar.Items[(int)status].BackColor = color;
            AppState.MainWindow.StatusBar.Items[(int)status].ToolTipText = toolTip;
        });
    }

    public static void SetUsbState(bool usbConnected)
    {
        AppState.MainWindow.InvokeIfRequired(form =>
        {
            string text = usbConnected ? Strings.Get(11139) : Strings.Get(59395);
            Color color = usbConnected ? DefaultColor : AppDefaults.WarningColor;

            // While firmware is updating, this text and color replace the connected or
            // disconnected state.
            if (AppState.IsUpdatingFirmware)
            {
                text = Strings.Get(59451);
                color = AppDefaults.PassColor;
            }

            SetStatusItem(StatusStripEnum.USBState, text, color, "");
        });
    }

    public static void SetAcqEngineStatus(string text)
    {
        if (AppState.MainWindow.StatusBar.InvokeRequired)
        {
            // This queues the same call on the UI thread and returns without waiting for it to
            // run.
            AppState.MainWindow.StatusBar.BeginInvoke(new Action(() => SetAcqEngineStatus(text)));
            return;
        }

        // Any exception from setting the text is discarded here, so the caller never sees it.
        try
        {
            AppState.MainWindow.StatusBar.Items[(int)StatusStripEnum.AcqEngineStatus].Text = text;
        }
        catch
        {
        }
    }

    public static void SetTestStats(string text)
    {
        AppState.MainWindow.InvokeIfRequired(form =>
        {
            AppState.MainWindow.StatusBar.Items[(int)StatusStripEnum.TestStats].Text = text;
        });
    }

    public static void SetRemoteState(string text)
    {
        AppState.MainWindow.InvokeIfRequired(form =>
        {
            AppState.MainWindow.StatusBar.Items[(int)StatusStripEnum.Remote].Text = text;
        });
    }
}
