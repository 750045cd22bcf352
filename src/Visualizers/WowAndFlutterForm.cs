using System;
using System.Windows.Forms;

namespace RalleTra.Visualizers
{
    /// <summary>
    /// Window of the wow and flutter visualizer: a table of results and a graph of the frequency over time
    /// </summary>
    internal partial class WowAndFlutterForm : Form
    {
        internal WowAndFlutter Visualizer;

        public WowAndFlutterForm()
        {
            InitializeComponent();

            // Rows and columns for the results table
            dataGridResults.Columns.Add("name", "");
            dataGridResults.Columns.Add("left", "");
            dataGridResults.Columns.Add("right", "");
            // Ten fixed rows: SetCellText only fills existing cells, so its row must be 0 to 9.
            dataGridResults.Rows.Add(10);
        }

        /// <summary>
        /// Sets the text of one cell of the results table
        /// </summary>
        public void SetCellText(int col, int row, string text)
        {
            // col follows the column order above: 0 name, 1 left, 2 right.
            dataGridResults.Rows[row].Cells[col].Value = text;
        }

        private void WowAndFlutterForm_Load(object sender, EventArgs e)
        {
            // Visualizer must be assigned before the form is shown, since Load uses it.
            Visualizer.UpdateGraphLabels();
        }

        private void WowAndFlutterForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            Visualizer.ClearVisualizers();
        }

        private void buttonAutorange_Click(object sender, EventArgs e)
        {
            WowAndFlutter.Autorange();
        }

        private void buttonFixedScale_Click(object sender, EventArgs e)
        {
            WowAndFlutter.SetFixedScale((double)numericScale.Value);
        }
    }
}
