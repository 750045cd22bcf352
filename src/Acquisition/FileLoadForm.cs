using System;
using System.Windows.Forms;

internal partial class FileLoadForm : Form
{
    public FileLoadForm()
    {
        InitializeComponent();

        // By default don't allow to click the OK button.
        buttonOK.Enabled = false;

        // Don't show the file name until we have selected something.
        labelFileName.Visible = false;

        // ResponseTable keeps its path between openings of this form, so a file loaded earlier is
        // shown when the form starts.
        if (ResponseTable.SourcePath != "")
        {
            labelFileNameSelected.Text = ArrayHelpers.ShortenName(ResponseTable.SourcePath, 50);
        }
    }

    void buttonBrowse_Click(object sender, EventArgs e)
    {
        using OpenFileDialog ofd = new OpenFileDialog
        {
            CheckFileExists = true,
            InitialDirectory = AppDefaults.AppDataFolder,
            Filter = "Dat Files|*.dat|All Files|*.*"
        };

        if (ofd.ShowDialog() == DialogResult.OK)
        {
            // LoadPoints catches and logs its own errors, so the steps below run whether or not
            // the file parsed.
            labelFileNameSelected.Text = ArrayHelpers.ShortenName(ofd.FileName, 50);

            // Load the selected file.
            ResponseTable.LoadPoints(ofd.FileName);

            // Show the file name so the user can see something happened.
            labelFileName.Visible = true;

            // We can click OK.
            buttonOK.Enabled = true;
        }
    }

    private void FileLoadForm_FormClosing(object sender, FormClosingEventArgs e)
    {
    }
}
