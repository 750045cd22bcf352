using System;
using System.Drawing;
using System.Windows.Forms;

namespace RalleTra
{
    /// <summary>
    /// Base of the dialogs opened from the option indicator of a control panel button.
    /// The dialog opens at the mouse pointer, i.e. next to the button, and stays on the screen.
    /// </summary>
    public class DlgOptionBase : Form
    {
        public DlgOptionBase()
        {
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            MaximizeBox = false;
            MinimizeBox = false;
        }

        protected override void OnLoad(EventArgs e)
        {
            Rectangle screen = Screen.FromPoint(Cursor.Position).WorkingArea;
            Location = new Point(Math.Max(screen.Left, Math.Min(Cursor.Position.X, screen.Right - Width)),
                Math.Max(screen.Top, Math.Min(Cursor.Position.Y, screen.Bottom - Height)));
            base.OnLoad(e);
        }
    }
}
