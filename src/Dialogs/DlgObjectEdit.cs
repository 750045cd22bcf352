/*
 * Builds a modal WinForms editor for the public fields of any object, one table row per field,
 * driven by each field's AutobuildAttribute settings through reflection. ObjectFieldPanel reads
 * the field values into text boxes, check boxes and a unit combo box, and its handlers only raise
 * a dirty flag or rewrite unit tags in labels. When the dialog closes, DlgObjectEdit calls
 * ValidateAndApply twice: once to check every row and show messages, then with apply set to write
 * the parsed values back into the object. Construction and validation both sort the fields by
 * attribute Index, so row N in the table always means the same field in both passes. Cancel marks
 * the dialog abandoned, so closing then skips validation and nothing is written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;

using RalleTra;

/// <summary>
/// Browse button that remembers which text box it fills, so the shared OnBrowseClick handler can
/// reach that box through the sender.
/// </summary>
class FileBrowseButton : Button
{
    /// <summary>
    /// Set when the button is created, next to the string field's text box in the same row.
    /// </summary>
    public TextBox TargetTextBox;
}

/// <summary>
/// Builds the field rows into a caller-supplied TableLayoutPanel, then validates and writes them
/// back into the target object. Column 0 holds the caption, column 1 the input, column 2 an
/// optional browse button and column 3 the validation message.
/// </summary>
class ObjectFieldPanel
{
    /// <summary>
    /// Raised by every edit, browse or unit change handler and cleared at the end of the
    /// constructor; read through HasUnsavedChanges.
    /// </summary>
    private bool hasUnsavedChanges;
    internal Button okButton;
    internal Button cancelButton;
    private object target;
    private TableLayoutPanel panel;
    /// <summary>
    /// The hosting dialog; receives the Accept and Cancel buttons and is told to close by the
    /// button handlers.
    /// </summary>
    private AutobuildUi.DlgObjectEdit owner;
    public ObjectFieldPanel(AutobuildUi.DlgObjectEdit owner, object target, TableLayoutPanel panel)
    {
        this.target = target;
        this.panel = panel;
        this.owner = owner;
        var fields = this.target.GetType().GetFields();
        // Fields without the attribute sort first with key -1. ValidateAndApply repeats exactly
        // this sort, because it maps table rows back to fields by this position.
        fields = fields.OrderBy((f) => f.GetCustomAttribute<AutobuildAttribute>()?.Index ?? -1).ToArray();
        this.panel.Controls.Clear();
        this.panel.ColumnStyles.Clear();
        this.panel.RowStyles.Clear();
        this.panel.ColumnCount = 3;
        this.panel.RowCount = fields.Length;
        this.panel.ColumnCount = 4;
        // Starts at -1 and is incremented at the top of each pass, so hidden fields still take a
        // row number and row stays equal to the field's position in the sorted array.
        int row = -1;
        const int inputWidth = 100;
        // Carries the unit chosen in a ConversionSetting row into the captions of the rows built
        // after it; rows built before it get unitName's starting value.
        string unitName = "";
        ToolTip toolTip = new ToolTip();
        foreach (var field in fields)
        {
            bool enabled = true;
            row++;
            // Dispatch below is on the boxed runtime type, so a field holding a null string
            // matches none of the branches and gets no input control.
            object value = field.GetValue(this.target);
            if (row == 0)
            {
                this.panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }
            if (!field.GetCustomAttribute<AutobuildAttribute>().Hide)
            {
                if (!field.GetCustomAttribute<AutobuildAttribute>().Enabled)
                {
                    enabled = false;
                }
                // Spacer rows get neither a caption nor a message label, only the placeholder
                // input added further down.
                if (!(value is AutoBuildSpacer))
                {
                    string displayText = field.GetCustomAttribute<AutobuildAttribute>().DisplayText;
                    Label label = new Label { Anchor = AnchorStyles.Right, AutoSize = true, Enabled = enabled };
                    // The caption text doubles as a string table key; a tooltip is added only when
                    // the lookup returns text.
                    if (StringTable.Lookup(displayText) != "")
                    {
                        toolTip.SetToolTip(label, StringTable.Lookup(displayText));
                    }
                    label.Text = ReplaceUnitTag(displayText, unitName);
                    this.panel.Controls.Add(label, 0, row);
                    // Empty message cell that ValidateAndApply later fills with "Bad Number",
                    // range errors and similar text.
                    this.panel.Controls.Add(new Label { Text = "", Anchor = AnchorStyles.Left, AutoSize = true }, 3, row);
                }
                if (value is int)
                {
                    int intValue = (int)field.GetValue(this.target);
                    TextBox intBox = new TextBox { Text = intValue.ToString(), Enabled = enabled, Width = inputWidth };
                    // The handler is attached after Text is set, so filling the box does not count
                    // as a change.
                    intBox.TextChanged += OnValueChanged;
                    this.panel.Controls.Add(intBox, 1, row);
                }
                // This test starts a separate chain, so an int value gets only the box above; none
                // of the branches below match an int.
                if (value is uint)
                {
                    uint uintValue = (uint)field.GetValue(this.target);
                    TextBox uintBox = new TextBox { Text = uintValue.ToString(), Enabled = enabled, Width = inputWidth };
                    uintBox.TextChanged += OnValueChanged;
                    this.panel.Controls.Add(uintBox, 1, row);
                }
                else if (value is double)
                {
                    double doubleValue = (double)field.GetValue(this.target);
                    // The attribute's FormatString controls how many digits the double shows, and
                    // ValidateAndApply parses that same displayed text back.
                    TextBox doubleBox = new TextBox { Text = doubleValue.ToString(field.GetCustomAttribute<AutobuildAttribute>().FormatString), Enabled = enabled, Width = inputWidth };
                    doubleBox.TextChanged += OnValueChanged;
                    this.panel.Controls.Add(doubleBox, 1, row);
                }
                else if (value is string)
                {
                    string stringValue = (string)field.GetValue(this.target);
                    bool isFileName = field.GetCustomAttribute<AutobuildAttribute>().IsFileName;
                    bool canBeEmpty = field.GetCustomAttribute<AutobuildAttribute>().FileNameCanBeEmpty;
                    TextBox stringBox = new TextBox { Text = stringValue, Enabled = enabled, Width = inputWidth };
                    stringBox.TextChanged += OnValueChanged;
                    this.panel.Controls.Add(stringBox, 1, row);
                    if (isFileName)
                    {
                        // File name fields get a browse button in column 2 that writes the chosen
                        // name into this row's text box.
                        FileBrowseButton browseButton = new FileBrowseButton { Text = "..." };
                        browseButton.Click += OnBrowseClick;
                        browseButton.TargetTextBox = stringBox;
                        this.panel.Controls.Add(browseButton, 2, row);
                        if (!canBeEmpty && !File.Exists(stringBox.Text))
                        {
                            hasUnsavedChanges = true;
                        }
                    }

                }
                else if (value is bool)
                {
                    bool boolValue = (bool)field.GetValue(this.target);
                    CheckBox checkBox = new CheckBox { Checked = boolValue, Enabled = enabled, Width = inputWidth };
                    checkBox.CheckedChanged += OnValueChanged;
                    this.panel.Controls.Add(checkBox, 1, row);
                }
                else if (value is AutoBuildSpacer)
                {
                    this.panel.Controls.Add(new Label { Text = "" }, 1, row);
                }

                else if (value is ConversionSetting)
                {
                    // Offers exactly two units; the combo shows their symbols and uses the
                    // Amplitude value as the item value.
                    List<ConversionSetting> conversionChoices = new List<ConversionSetting> { new ConversionSetting { DisplayMember = UnitConversion.GetUnitSymbol(AmplitudeUnits.Dbv), Amplitude = AmplitudeUnits.Dbv }, new ConversionSetting { DisplayMember = UnitConversion.GetUnitSymbol(AmplitudeUnits.Dbu), Amplitude = AmplitudeUnits.Dbu } };
                    ConversionSetting currentSetting = (ConversionSetting)field.GetValue(this.target);
                    ComboBox comboBox = new ComboBox { Width = inputWidth };
                    this.panel.Controls.Add(comboBox, 1, row);
                    comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
                    comboBox.DataSource = conversionChoices;
                    comboBox.DisplayMember = "DisplayMember";
                    comboBox.ValueMember = "Amplitude";
                    // Selects the entry whose symbol matches the field's current DisplayMember.
                    comboBox.SelectedIndex = comboBox.FindString(currentSetting.DisplayMember);
                    unitName = currentSetting.DisplayMember;
                    // Subscribed after the initial selection so that setting SelectedIndex does
                    // not mark the dialog as changed.
                    comboBox.SelectedIndexChanged += OnConversionChanged;
                }
            }
        }
        // The button row follows the last field row, so ValidateAndApply's loop over field rows
        // never reaches it as a field.
        row++;
        okButton = new Button
        {
            Text = "OK",
            Anchor = AnchorStyles.Right,
            AutoSize = true,
            Enabled = true
        };
        okButton.Click += OnOkClick;
        // With DialogResult.OK on the button, a dialog shown modally tries to close on every
        // click; OnFormClosing cancels that close when validation fails.
        okButton.DialogResult = DialogResult.OK;
        this.owner.AcceptButton = okButton;
        this.panel.Controls.Add(okButton, 0, row);
        cancelButton = new Button
        {
            Text = "Cancel",
            Anchor = AnchorStyles.Left,
            AutoSize = true,
            Enabled = true
        };
        cancelButton.Click += OnCancelClick;
        // Escape clicks this button, which abandons the edit.
        this.owner.CancelButton = cancelButton;
        this.panel.Controls.Add(cancelButton, 1, row);
        this.panel.Controls.Add(new Label
        {
            Text = "",
            Anchor = AnchorStyles.Right
        }, 0, (row = row + 1));
        // Whatever the setup above set, the panel starts out with no unsaved changes.
        hasUnsavedChanges = false;
    }
    private void OnConversionChanged(object sender, EventArgs e)
    {
        hasUnsavedChanges = true;
        // Takes the symbol of the newly selected unit and rewrites the bracketed tag in every
        // label in the panel, including the message labels.
        string unitName = ((ConversionSetting)((ComboBox)sender).SelectedItem).DisplayMember;
        foreach (Control control in panel.Controls) { if (control is Label label) { label.Text = ReplaceUnitTag(label.Text, unitName); } }
    }
    private void OnBrowseClick(object sender, EventArgs e)
    {
        // Re-enables both buttons and marks the dialog dirty before the file dialog opens, even if
        // the user then cancels it.
        okButton.Enabled = true;
        cancelButton.Enabled = true;
        hasUnsavedChanges = true;
        OpenFileDialog dialog = new OpenFileDialog();
        dialog.InitialDirectory = AppDefaults.AppDataFolder;
        dialog.CheckFileExists = true;
        dialog.Filter = "*.TXT; *.WAV | *.TXT; *.WAV | All files (*.*) | *.*";
        // Only the file name is stored, without its folder; validation later resolves it against
        // AppDefaults.AppDataFolder.
        if (dialog.ShowDialog() == DialogResult.OK)
        {
            (sender as FileBrowseButton).TargetTextBox.Text = Path.GetFileName(dialog.FileName);
        }
    }
    /// <summary>
    /// Replaces whatever lies between the first '[' and the first ']' with unitName. Example:
    /// "Level [dBV]" with "dBu" has '[' at 6 and ']' at 10, giving "Level [" + "dBu" + "]". Text
    /// without both brackets is returned unchanged.
    /// </summary>
    private string ReplaceUnitTag(string text, string unitName)
    {
        if (text.Contains('[') && text.Contains(']'))
        {
            int openIndex = text.IndexOf('[');
            int closeIndex = text.IndexOf(']');
            text = text.Substring(0, (openIndex + 1)) + unitName + text.Substring(closeIndex, (text.Length - closeIndex));
        }
        return text;
    }
    private void OnValueChanged(object sender, EventArgs e) { hasUnsavedChanges = true; }
    public bool HasUnsavedChanges { get { return hasUnsavedChanges; } }
    /// <summary>
    /// Clearing the lowest set bit leaves zero only when one bit was set: 8 &amp; 7 = 0 passes, 6
    /// &amp; 5 = 4 fails. Zero also passes, because 0 &amp; anything is 0.
    /// </summary>
    private bool IsPowerOfTwo(uint value)
    {
        return (value & (value - 1)) == 0;
    }
    private bool IsPowerOfTwo(int value)
    {
        return (value & (value - 1)) == 0;
    }
    /// <summary>
    /// Checks every visible row against its attribute rules and writes each row's message to column
    /// 3. With apply true it also stores each valid parsed value in the target. Returns true only
    /// if no row failed. Any exception ends the whole pass and returns false.
    /// </summary>
    public bool ValidateAndApply(bool apply = false)
    {
        bool allValid = true;
        var fields = target.GetType().GetFields();
        fields = fields.OrderBy((f) => f.GetCustomAttribute<AutobuildAttribute>()?.Index ?? -1).ToArray();
        try
        {
            // Loops over the panel's rows and indexes fields by the same row number, relying on
            // the matching sort order from the constructor.
            for (int row = 0; row < panel.RowCount; row++)
            {
                int[] validInts = fields[row].GetCustomAttribute<AutobuildAttribute>().ValidInts;
                int greaterThanIndex = fields[row].GetCustomAttribute<AutobuildAttribute>().MustBeGreaterThanIndex;
                double greaterThanValue = 0;
                // Looks up the field whose attribute Index equals the one named, then reads the
                // text currently shown in that field's column-1 control rather than the stored
                // value, so two fields edited together are compared as typed. Text that does not
                // convert throws and lands in the catch below.
                if (greaterThanIndex != -1) {
                    FieldInfo greaterThanField = fields.FirstOrDefault((f) => f.GetCustomAttribute<AutobuildAttribute>().Index == greaterThanIndex);
                    greaterThanValue = Convert.ToDouble(panel.GetControlFromPosition(1, Array.IndexOf(fields, greaterThanField)).Text);
                }
                int greaterOrEqualIndex = fields[row].GetCustomAttribute<AutobuildAttribute>().MustBeGreaterThanOrEqualIndex;
                double greaterOrEqualValue = 0;
                if (greaterOrEqualIndex != -1) {
                    FieldInfo greaterOrEqualField = fields.FirstOrDefault((f) => f.GetCustomAttribute<AutobuildAttribute>().Index == greaterOrEqualIndex);
                    greaterOrEqualValue = Convert.ToDouble(panel.GetControlFromPosition(1, Array.IndexOf(fields, greaterOrEqualField)).Text);
                }
                if (!fields[row].GetCustomAttribute<AutobuildAttribute>().Hide)
                {
                    if (fields[row].GetValue(target) is double)
                    {
                        bool isValid = true;
                        string message = "";
                        double doubleValue;
                        // Checks run in order and only the first failure is reported: parse,
                        // MinValue, MaxValue, strictly greater than the linked field, then at
                        // least the linked field.
                        if (!double.TryParse(panel.GetControlFromPosition(1, row).Text, out doubleValue))
                        {
                            isValid = false;
                            message = "Bad Number";
                        }
                        else if (doubleValue < fields[row].GetCustomAttribute<AutobuildAttribute>().MinValue)
                        {
                            isValid = false;
                            message = "Value too small, min: " + fields[row].GetCustomAttribute<AutobuildAttribute>().MinValue.ToString();
                        }
                        else if (doubleValue > fields[row].GetCustomAttribute<AutobuildAttribute>().MaxValue)
                        {
                            isValid = false;
                            message = "Value too large, max: " + fields[row].GetCustomAttribute<AutobuildAttribute>().MaxValue.ToString();
                        }
                        else if (greaterThanIndex != -1 && doubleValue <= greaterThanValue)
                        {
                            isValid = false;
                            message = "Value must be greater than " + greaterThanValue.ToString();
                        }
                        else if (greaterOrEqualIndex != -1 && doubleValue < greaterOrEqualValue)
                        {
                            isValid = false;
                            message = "Value too small, min: " + greaterOrEqualValue.ToString();
                        }
                        // A valid row writes the empty message, which clears any error left by an
                        // earlier pass.
                        if (isValid)
                        {
                            if (apply)
                            {
                                fields[row].SetValue(target, doubleValue);
                            }
                            panel.GetControlFromPosition(3, row).Text = message;
                        }
                        else
                        {
                            panel.GetControlFromPosition(3, row).Text = message;
                            allValid = false;
                        }
                    }
                    else if (fields[row].GetValue(target) is int)
                    {
                        bool isValid = true;
                        string message = "";
                        int intValue;
                        // The order for ints is parse, power of two, allowed list, MinValue,
                        // MaxValue, then the two links to other fields. Example: with ValidInts
                        // {256, 512} and input 300, the power-of-two check fails first when it is
                        // enabled; otherwise the list check reports "Must be one of these values:
                        // 256, 512".
                        if (!int.TryParse(panel.GetControlFromPosition(1, row).Text, out intValue))
                        {
                            isValid = false;
                            message = "Bad Number";
                        }
                        else if (fields[row].GetCustomAttribute<AutobuildAttribute>().MustBePowerOfTwo && !IsPowerOfTwo(intValue))
                        {
                            isValid = false;
                            message = "Must be Power of 2";
                        }
                        else if (validInts != null && !validInts.Contains(intValue))
                        {
                            isValid = false;
                            message = "Must be one of these values: " + string.Join(", ", validInts.ToList());
                        }
                        else if (intValue < fields[row].GetCustomAttribute<AutobuildAttribute>().MinValue)
                        {
                            isValid = false;
                            message = "Value too small, min: " + fields[row].GetCustomAttribute<AutobuildAttribute>().MinValue.ToString();
                        }
                        else if (intValue > fields[row].GetCustomAttribute<AutobuildAttribute>().MaxValue)
                        {
                            isValid = false;
                            message = "Value too large, max: " + fields[row].GetCustomAttribute<AutobuildAttribute>().MaxValue.ToString();
                        }
                        else if (greaterThanIndex != -1 && intValue <= greaterThanValue)
                        {
                            isValid = false;
                            message = "Value must be greater than " + greaterThanValue.ToString();
                        }
                        else if (greaterOrEqualIndex != -1 && intValue < greaterOrEqualValue)
                        {
                            isValid = false;
                            message = "Value too small, min: " + greaterOrEqualValue.ToString();
                        }
                        if (isValid)
                        {
                            if (apply)
                            {
                                fields[row].SetValue(target, intValue);
                            }
                            panel.GetControlFromPosition(3, row).Text = message;
                        }
                        else
                        {
                            panel.GetControlFromPosition(3, row).Text = message;
                            allValid = false;
                        }
                    }
                    else if (fields[row].GetValue(target) is uint)
                    {

                        bool isValid = true;
                        string message = "";
                        uint uintValue;
                        // Same order as the int case without the allowed-values list; a negative
                        // number fails to parse as a uint and reports "Bad Value".
                        if (!uint.TryParse(panel.GetControlFromPosition(1, row).Text, out uintValue))
                        {
                            isValid = false;
                            message = "Bad Value";
                        }
                        else if (fields[row].GetCustomAttribute<AutobuildAttribute>().MustBePowerOfTwo && !IsPowerOfTwo(uintValue))
                        {
                            isValid = false;
                            message = "Must be Power of 2";
                        }
                        else if (uintValue < fields[row].GetCustomAttribute<AutobuildAttribute>().MinValue)
                        {
                            isValid = false;
                            message = "Value too small, min: " + fields[row].GetCustomAttribute<AutobuildAttribute>().MinValue.ToString();
                        }
                        else if (uintValue > fields[row].GetCustomAttribute<AutobuildAttribute>().MaxValue)
                        {
                            isValid = false;
                            message = "Value too large, max: " + fields[row].GetCustomAttribute<AutobuildAttribute>().MaxValue.ToString();
                        }
                        else if (greaterThanIndex != -1 && uintValue <= greaterThanValue)
                        {
                            isValid = false;
                            message = "Value must be greater than " + greaterThanValue.ToString();
                        }
                        else if (greaterOrEqualIndex != -1 && uintValue < greaterOrEqualValue)
                        {
                            isValid = false;
                            message = "Value too small, min: " + greaterOrEqualValue.ToString();
                        }
                        if (isValid)
                        {
                            if (apply)
                            {
                                fields[row].SetValue(target, uintValue);
                            }
                            panel.GetControlFromPosition(3, row).Text = message;


                        }
                        else
                        {
                            panel.GetControlFromPosition(3, row).Text = message;
                            allValid = false;
                        }
                    }
                    else if (fields[row].GetValue(target) is string)
                    {
                        bool isValid = true;
                        string message = "";


                        if (fields[row].GetCustomAttribute<AutobuildAttribute>().IsFileName)
                        {
                            // An empty name is accepted only when the attribute allows an empty
                            // file name; any other text must name a file in the app data folder.
                            if (!(panel.GetControlFromPosition(1, row).Text == "" && fields[row].GetCustomAttribute<AutobuildAttribute>().FileNameCanBeEmpty))
                            {
                                if (!File.Exists(Path.Combine(AppDefaults.AppDataFolder, panel.GetControlFromPosition(1, row).Text)))
                                {
                                    isValid = false;
                                    message = "File does not exist";
                                }
                            }
                        }
                        if (isValid)
                        {
                            if (apply)
                            {
                                string text = panel.GetControlFromPosition(1, row).Text;
                                // Cuts the stored text to the attribute's MaxLength; with
                                // MaxLength 8, "abcdefghij" is stored as "abcdefgh".
                                fields[row].SetValue(target, text.Substring(0, Math.Min(text.Length, fields[row].GetCustomAttribute<AutobuildAttribute>().MaxLength)));
                            }
                            panel.GetControlFromPosition(3, row).Text = message;
                            // String rows also color the caption: black when valid, red when the
                            // file is missing.
                            panel.GetControlFromPosition(0, row).ForeColor = Color.Black;
                        }
                        else
                        {
                            panel.GetControlFromPosition(3, row).Text = message;
                            panel.GetControlFromPosition(0, row).ForeColor = Color.Red;
                            allValid = false;

                        }
                    }
                    else if (fields[row].GetValue(target) is bool)
                    {
                        // Check boxes cannot hold invalid input, so they are only applied and have
                        // their message cleared.
                        if (apply)
                        {
                            fields[row].SetValue(target, ((CheckBox)panel.GetControlFromPosition(1, row)).Checked);
                        }
                        panel.GetControlFromPosition(3, row).Text = "";
                    }
                    else if (fields[row].GetValue(target) is ConversionSetting)
                    {
                        // Stores the whole selected ConversionSetting item from the combo's data
                        // source.
                        object selected = ((ComboBox)panel.GetControlFromPosition(1, row)).SelectedItem;
                        if (apply)
                        {
                            fields[row].SetValue(target, selected);
                        }
                        panel.GetControlFromPosition(3, row).Text = "";
                    }


                }


            }
        }
        catch (Exception ex)
        {
            // Shows the exception text to the user and reports the panel as invalid, which keeps
            // the dialog open when called from OnFormClosing.
            MessageBox.Show("Malformed File. " + ex.Message);
            return false;
        }
        return allValid;
    }
    private void OnOkClick(object sender, EventArgs e)
    {

        // Only checks the rows here; the values are written in OnFormClosing, which validates
        // again and then applies them.
        if (ValidateAndApply())
        {
            owner.AcceptChanges();
        }
    }
    private void OnCancelClick(object sender, EventArgs e)
    {
        // Setting abandoned before closing makes OnFormClosing skip validation and report Cancel.
        owner.AbandonChanges();
        owner.Close();
    }
}

namespace AutobuildUi
{
    /// <summary>
    /// Modal dialog that hosts an ObjectFieldPanel, shows an optional help menu and gates closing
    /// on the panel's validation.
    /// </summary>
    public class DlgObjectEdit : Form
    {
        string helpFileName = "";
        private ObjectFieldPanel fieldPanel;
        private bool abandoned = false;
        private System.ComponentModel.IContainer components;
        private MenuStrip menu;
        private ToolStripMenuItem helpMenuItem;
        private TableLayoutPanel mainPanel;
        /// <summary>
        /// Builds the base layout, then lets ObjectFieldPanel replace the main panel's contents and
        /// styles with the field rows for obj.
        /// </summary>
        public DlgObjectEdit(string text, object obj, string helpFile = "")
        {
            InitializeComponent();
            helpFileName = helpFile;
            // With no help file, the menu strip is hidden completely rather than just shown greyed
            // out.
            if (helpFileName == "")
            {
                helpMenuItem.Enabled = false;
                menu.Visible = false;
            }
            this.Text = text;
            // Removes the title-bar buttons, so closing normally goes through the OK and Cancel
            // buttons.
            this.ControlBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            mainPanel.Dock = DockStyle.Fill;
            // Must come after InitializeComponent, which creates mainPanel, and hands this form to
            // the panel so it can set the Accept and Cancel buttons.
            this.fieldPanel = new ObjectFieldPanel(this, obj, this.mainPanel);
            this.mainPanel.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            FormClosing += OnFormClosing;
            AutoSize = true;
        }
        /// <summary>
        /// Clears the abandoned flag so that the close below runs validation and the write-back.
        /// </summary>
        public void AcceptChanges()
        {
            abandoned = false;
            this.Close();
        }
        public void AbandonChanges()
        {
            abandoned = true;
            this.Close();
        }
        /// <summary>
        /// Every close path ends here. A close that is not abandoned and not already Cancel
        /// validates first; on success it writes the values and returns OK, and on failure it
        /// cancels the close so the user can fix the red or flagged rows.
        /// </summary>
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            if (!abandoned && DialogResult != DialogResult.Cancel)
            {
                if (fieldPanel.ValidateAndApply())
                {
                    // The first call only checks the rows; this second call repeats the checks and
                    // stores the values.
                    fieldPanel.ValidateAndApply(true);
                    this.DialogResult = DialogResult.OK;
                    return;
                }
                e.Cancel = true; // Don't close
                return;
            }
            // Abandoned or cancelled closes always report Cancel, and the target object is left as
            // it was.
            DialogResult = DialogResult.Cancel;
        }
        private void OnHelpClick(object sender, EventArgs e)
        {
            if (helpFileName != "")
            {
                // Opens the help file from the Help folder under the application's base directory.
                System.Diagnostics.Process.Start(AppDomain.CurrentDomain.BaseDirectory + @"\Help\" + helpFileName);
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);

        }
        /// <summary>
        /// Creates the menu and a two-by-two main panel; the panel's rows and columns are rebuilt
        /// by ObjectFieldPanel right after this runs.
        /// </summary>
        private void InitializeComponent()
        {
            this.menu = new MenuStrip();
            this.helpMenuItem = new ToolStripMenuItem();
            this.mainPanel = new TableLayoutPanel();
            menu.SuspendLayout();
            SuspendLayout();
            menu.Items.AddRange(new ToolStripItem[] { helpMenuItem });
            menu.Location = new Point(0, 0);
            menu.Name = "menu";
            menu.Size = new Size(800, 24);
            menu.TabIndex = 1;
            menu.Text = "menu";
            helpMenuItem.Name = "helpToolStripMenuItem";
            helpMenuItem.Size = new Size(44, 20);
            helpMenuItem.Text = "Help";
            helpMenuItem.Click += OnHelpClick;
            this.mainPanel.ColumnCount = 2;
            this.mainPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.mainPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.mainPanel.Dock = DockStyle.Fill;
            this.mainPanel.Location = new Point(0, 24);
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.RowCount = 2;
            this.mainPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.mainPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.mainPanel.Size = new Size(800, 426);
            this.mainPanel.TabIndex = 2;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(800, 450);
            this.Controls.Add(this.mainPanel);
            this.Controls.Add(menu);
            this.MainMenuStrip = menu;
            this.Name = "ObjectEdit";
            this.Text = "ObjectEdit";
            this.menu.ResumeLayout(false);
            this.menu.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
