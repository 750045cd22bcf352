using System;
using System.Windows.Forms;
using RalleTra.Properties;
using System.Drawing;

namespace RalleTra
{
    /// <summary>
    /// UiListItem is a user control that shows a single measurement in the list.
    /// Items can be reordered by dragging and removed with the delete button.
    /// </summary>
    public partial class UiListItem : UserControl
    {
        public const int BorderPad = 1; // Border size gets trimed off both sides of controls
        private Color m_BackColor = Color.Silver; // default background
        private Color m_HoverColor = Color.CornflowerBlue; // default hover
        private Font m_DataFont = new Font("Arial",14.0f);

        private static int MinimumHeaderWidth = 180;
        private static int MinimumHeight = 65;

        public UiListItem()
        {
            BackColor = Color.White;
            InitializeComponent();
            Margin = new Padding(BorderPad);
            // DefaultBackColor is the static Control default. MouseLeave restores the panel and
            // header to the same colour.
            labelHeader.BackColor = DefaultBackColor;
            panel1.BackColor = DefaultBackColor;

            // Drag and drop events
            AllowDrop = true;
            DragOver += new DragEventHandler(UiListItem_DragOver);
            // Only the move icon starts a drag. The designer also wires UiListItem_MouseDown to
            // the control itself, but the handler acts only when the sender is a PictureBox.
            pictureBoxMove.MouseDown += new MouseEventHandler(UiListItem_MouseDown);
            pictureBoxDelete.MouseDown += new MouseEventHandler(pictureBoxDelete_MouseDown);

            // This runs after InitializeComponent because both setters resize labelData.
            SetWidth(MinimumWidth);
            SetHeight(MinimumHeight);

            labelData.Text = "0 dBrA";
        }

        private void pictureBoxDelete_MouseDown(object sender, MouseEventArgs e)
        {
            // The measurement to remove is identified from the header text.
            AcquisitionController.RemoveMeasurement(MeasurementLabels.FromLabel(Header), false);
        }

        public static int MinimumWidth { get { return MinimumHeaderWidth; } }

        /// <summary>
        /// Width wrapper to make the acq items resizeable
        /// </summary>
        /// <param name="newWidth"></param>
        public void SetWidth(int newWidth)
        {
            this.Width = newWidth;
            // For example, width 180 gives a 160-pixel data label.
            labelData.Width = newWidth-20; // Pad the display by 10 pixels on either side
        }

        /// <summary>
        /// Height wrapper to make the acq items resizeable
        /// </summary>
        /// <param name="newHeight"></param>
        public void SetHeight(int newHeight)
        {
            this.Height = newHeight;
            // For example, height 65 gives a 30-pixel data label. Heights of 35 or less leave a
            // zero or negative height, and the Bitmap in Data then throws.
            labelData.Height = newHeight-35; // Leave room for the header
        }

        public string Header { get { return labelHeader.Text; } set { 
                labelHeader.Text = value;
                // The first character picks the background: 'L' gives yellow, 'R' gives pink,
                // anything else gives light blue. An empty header throws here.
                if (labelHeader.Text[0] == 'L')
                {
                    BackColor = Color.LightYellow;
                    return;
                }
                else if (labelHeader.Text[0] == 'R')
                {
                    BackColor = Color.Pink;
                    return;
                }
                BackColor = Color.LightBlue;
            } }

        public string Data
        {
            get
            {
                return labelData.Text;
            }
            set
            {
                labelData.Text = value;

                // Pick a font size that fits the label
                using (var bmp = new Bitmap(labelData.Width, labelData.Height))
                using (var g = Graphics.FromImage(bmp))
                {
                    // The bitmap only provides a Graphics sized like the label. Sizes are tried
                    // from 30 down to 8, and because smallestOnFail is true a new font always
                    // comes back.
                    var fittedFont = GetAdjustedFont(g, labelData.Text, m_DataFont, bmp.Width, bmp.Height, 30, 8, true);
                    var oldFont = labelData.Font;
                    labelData.Font = fittedFont;
                    // The label now owns the fitted font. The replaced font is disposed, and on
                    // the first set that is the designer's font.
                    oldFont.Dispose();
                }
            }
        }

        // Controls highlighting on hover
        private void panel1_MouseEnter(object sender, EventArgs e)
        {
            panel1.BackColor = m_HoverColor;
            labelHeader.BackColor = m_HoverColor;
            OnMouseEnter(e);
        }

        private void panel1_MouseLeave(object sender, EventArgs e)
        {
            panel1.BackColor = DefaultBackColor;
            labelHeader.BackColor = DefaultBackColor;
            OnMouseLeave(e);
        }

        private void UiListItem_MouseDown(object sender, MouseEventArgs e)
        {
            if ((sender as PictureBox) != null)
            {
                // The sender is the icon, its parent is panel1, and panel1's parent is the item.
                UiListItem ui = (UiListItem)((sender as PictureBox).Parent.Parent);
                DoDragDrop(ui, DragDropEffects.Move);
            }
        }

        private void UiListItem_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetData(typeof(UiListItem)) != null)
            {
                // The item must sit directly in a FlowLayoutPanel, or this cast throws. The
                // dragged item takes the hovered item's index, and the others shift.
                FlowLayoutPanel flp = (FlowLayoutPanel)((sender as UiListItem).Parent);

                // Find new insertion point of the item
                int newIndex = flp.Controls.GetChildIndex(sender as UiListItem);

                // Find the item being dragged
                UiListItem tempUi = (UiListItem)e.Data.GetData(typeof(UiListItem));

                // Move
                flp.Controls.SetChildIndex(tempUi, newIndex);
            }
        }

        /// <summary>
        /// Find a font size that will fit a string into a containing graphic element
        /// </summary>
        /// <param name="g">The Graphics surface to measure against.</param>
        /// <param name="graphicString">The string to measure</param>
        /// <param name="originalFont">The original Font object</param>
        /// <param name="containerWidth">Maximum width of the graphical element.</param>
        /// <param name="containerHeight">Maximum height of the graphical element.</param>
        /// <param name="maxFontSize">Maximum font size to return.</param>
        /// <param name="minFontSize">Minimum font size to return.</param>
        /// <param name="smallestOnFail">Whether to return the smallest font, or the originalFont, on failure.</param>
        public Font GetAdjustedFont(Graphics g, string graphicString, Font originalFont, int containerWidth, int containerHeight, int maxFontSize, int minFontSize, bool smallestOnFail)
        {
            Font testFont = null;

            // The first size that fits is the largest one. If maxFontSize is below minFontSize the
            // loop never runs, and testFont stays null.
            for (int adjustedSize = maxFontSize; adjustedSize >= minFontSize; adjustedSize--)
            {
                // Each failed size is disposed. The caller owns the font that is returned.
                if (testFont != null)
                    testFont.Dispose(); // the last size did not fit
                testFont = new Font(originalFont.Name, adjustedSize, originalFont.Style);

                SizeF adjustedSizeNew = g.MeasureString(graphicString, testFont);

                // Both dimensions are rounded and must be strictly inside the container.
                if (containerWidth > Convert.ToInt32(adjustedSizeNew.Width))
                {
                    if (containerHeight > Convert.ToInt32(adjustedSizeNew.Height))
                    {
                        return testFont;
                    }
                }
            }

            //If we're here, means the font won't fit
            if (smallestOnFail)
            {
                // This is the font built at minFontSize.
                return testFont;
            }
            return originalFont;
        }
    }
}
