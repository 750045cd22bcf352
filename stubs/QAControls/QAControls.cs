// Stand-in for the QAControls WinForms control library (which can't be had), written from this
// project's callers only (src/MainWindow/ControlPanelBuilder.cs). It holds just
// the members the project calls: QAButton (latching / radio group / one-shot button with an option
// indicator), QARoller (an up/down roller) and KnobTurnedEventArgs. Drawing is kept plain.

using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace QAControls
{
    /// <summary>
    /// Event data of QARoller.KnobTurned: the way the roller was turned.
    /// </summary>
    public class KnobTurnedEventArgs : EventArgs
    {
        public KnobTurnedEventArgs(bool increase)
        {
            Increase = increase;
        }

        public bool Increase { get; }
    }

    /// <summary>
    /// A state button. A click toggles On and then raises ButtonPressed. Buttons of the same parent that
    /// share a non-empty GroupName act as radio buttons; with AllowAllOff false the selected one stays on.
    /// A OneShot button does not stay on. A click on the option indicator raises ButtonOptions instead.
    /// SetState changes the state without raising ButtonPressed.
    /// </summary>
    public class QAButton : Control
    {
        private const int IndicatorSize = 10;
        private static readonly Color LitColor = Color.FromArgb(255, 200, 70);

        private bool on;
        private bool pressed;
        private bool optionMenuIndicator;
        private string textWhenOn = "";
        private string textWhenOff = "";

        public event EventHandler ButtonPressed;
        public event EventHandler ButtonOptions;

        public QAButton()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            // Every click counts, also two in quick succession
            SetStyle(ControlStyles.StandardDoubleClick, false);
        }

        public bool On
        {
            get { return on; }
        }

        public string GroupName { get; set; } = "";

        public bool AllowAllOff { get; set; }

        public bool OneShot { get; set; }

        public bool OptionMenuIndicator
        {
            get { return optionMenuIndicator; }
            set
            {
                optionMenuIndicator = value;
                Invalidate();
            }
        }

        public string TextWhenOn
        {
            get { return textWhenOn; }
            set
            {
                textWhenOn = value ?? "";
                UpdateCaption();
            }
        }

        public string TextWhenOff
        {
            get { return textWhenOff; }
            set
            {
                textWhenOff = value ?? "";
                UpdateCaption();
            }
        }

        /// <summary>
        /// Sets the state without raising ButtonPressed. Turning a grouped button on turns the rest of its group off.
        /// </summary>
        public void SetState(bool state)
        {
            on = state;

            if (on && !string.IsNullOrEmpty(GroupName) && Parent != null)
            {
                foreach (var b in Parent.Controls.OfType<QAButton>())
                {
                    if (b != this && b.GroupName == GroupName && b.on)
                    {
                        b.SetState(false);
                    }
                }
            }

            UpdateCaption();
        }

        private Rectangle IndicatorRectangle
        {
            get { return new Rectangle(Width - IndicatorSize - 2, 2, IndicatorSize, IndicatorSize); }
        }

        private void UpdateCaption()
        {
            Text = on ? textWhenOn : textWhenOff;
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left)
            {
                pressed = true;
                Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (!pressed)
                return;

            pressed = false;
            Invalidate();

            if (e.Button != MouseButtons.Left || !ClientRectangle.Contains(e.Location))
                return;

            if (optionMenuIndicator && IndicatorRectangle.Contains(e.Location))
            {
                ButtonOptions?.Invoke(this, EventArgs.Empty);
                return;
            }

            if (OneShot)
            {
                // Stays off; it only reports the press
            }
            else if (!on)
            {
                SetState(true);
            }
            else if (string.IsNullOrEmpty(GroupName) || AllowAllOff)
            {
                SetState(false);
            }

            ButtonPressed?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            var r = ClientRectangle;

            using (var brush = new SolidBrush(on || pressed ? LitColor : BackColor))
            {
                g.FillRectangle(brush, r);
            }
            g.DrawRectangle(SystemPens.ControlDarkDark, 0, 0, Width - 1, Height - 1);

            TextRenderer.DrawText(
                g,
                Text,
                Font,
                r,
                Enabled ? ForeColor : SystemColors.GrayText,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak
            );

            if (optionMenuIndicator)
            {
                // A small down triangle in the upper right corner marks the option area
                var ir = IndicatorRectangle;
                var points = new[]
                {
                    new Point(ir.Left, ir.Top + 2),
                    new Point(ir.Right, ir.Top + 2),
                    new Point(ir.Left + ir.Width / 2, ir.Bottom - 2)
                };
                g.FillPolygon(Enabled ? SystemBrushes.ControlDarkDark : SystemBrushes.GrayText, points);
            }
        }
    }

    /// <summary>
    /// A roller. Turning the mouse wheel over it, or clicking its upper / lower half, raises KnobTurned
    /// with Increase set for up.
    /// </summary>
    public class QARoller : Control
    {
        private readonly System.Windows.Forms.ToolTip toolTip = new System.Windows.Forms.ToolTip();
        private int pressedHalf; // 0 none, 1 upper, -1 lower

        public event EventHandler<KnobTurnedEventArgs> KnobTurned;

        public QARoller()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.StandardDoubleClick, false);
        }

        public string ToolTip
        {
            get { return toolTip.GetToolTip(this); }
            set { toolTip.SetToolTip(this, value); }
        }

        private void Turn(bool increase)
        {
            KnobTurned?.Invoke(this, new KnobTurnedEventArgs(increase));
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            // The wheel goes to the focused control
            Focus();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left)
                return;

            Focus();
            pressedHalf = e.Y < Height / 2 ? 1 : -1;
            Invalidate();
            Turn(pressedHalf > 0);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            pressedHalf = 0;
            Invalidate();
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (e is HandledMouseEventArgs h)
                h.Handled = true;

            if (e.Delta != 0)
                Turn(e.Delta > 0);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            var half = Height / 2;
            var upper = new Rectangle(0, 0, Width, half);
            var lower = new Rectangle(0, half, Width, Height - half);

            using (var brush = new SolidBrush(BackColor))
            {
                g.FillRectangle(brush, ClientRectangle);
            }
            if (pressedHalf != 0)
            {
                g.FillRectangle(SystemBrushes.ControlDark, pressedHalf > 0 ? upper : lower);
            }
            g.DrawRectangle(SystemPens.ControlDarkDark, 0, 0, Width - 1, Height - 1);
            g.DrawLine(SystemPens.ControlDarkDark, 0, half, Width - 1, half);

            var arrow = Enabled ? SystemBrushes.ControlText : SystemBrushes.GrayText;
            int cx = Width / 2;
            int s = Math.Max(2, Math.Min(Width, half) / 5);
            g.FillPolygon(arrow, new[] { new Point(cx - s, half / 2 + s / 2), new Point(cx + s, half / 2 + s / 2), new Point(cx, half / 2 - s / 2) });
            int ly = half + (Height - half) / 2;
            g.FillPolygon(arrow, new[] { new Point(cx - s, ly - s / 2), new Point(cx + s, ly - s / 2), new Point(cx, ly + s / 2) });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                toolTip.Dispose();
            base.Dispose(disposing);
        }
    }
}
