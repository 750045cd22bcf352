partial class FileLoadForm
{
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;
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
        this.buttonBrowse = new System.Windows.Forms.Button();
        this.buttonOK = new System.Windows.Forms.Button();
        this.buttonCancel = new System.Windows.Forms.Button();
        this.labelExplanation = new System.Windows.Forms.Label();
        this.labelFileName = new System.Windows.Forms.Label();
        this.labelStatus = new System.Windows.Forms.Label();
        this.labelFileNameSelected = new System.Windows.Forms.Label();
        this.SuspendLayout();
        // 
        // buttonBrowse
        // 
        this.buttonBrowse.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.buttonBrowse.Location = new System.Drawing.Point(37, 57);
        this.buttonBrowse.Name = "buttonBrowse";
        this.buttonBrowse.Size = new System.Drawing.Size(115, 23);
        this.buttonBrowse.TabIndex = 1;
        this.buttonBrowse.Text = "Browse";
        this.buttonBrowse.UseVisualStyleBackColor = true;
        this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
        // 
        // buttonOK
        // 
        this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
        this.buttonOK.Location = new System.Drawing.Point(88, 346);
        this.buttonOK.Name = "buttonOK";
        this.buttonOK.Size = new System.Drawing.Size(75, 23);
        this.buttonOK.TabIndex = 2;
        this.buttonOK.Text = "OK";
        this.buttonOK.UseVisualStyleBackColor = true;
        // 
        // buttonCancel
        // 
        this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.buttonCancel.Location = new System.Drawing.Point(203, 346);
        this.buttonCancel.Name = "buttonCancel";
        this.buttonCancel.Size = new System.Drawing.Size(75, 23);
        this.buttonCancel.TabIndex = 3;
        this.buttonCancel.Text = "Cancel";
        this.buttonCancel.UseVisualStyleBackColor = true;
        // 
        // labelExplanation
        // 
        this.labelExplanation.Location = new System.Drawing.Point(34, 96);
        this.labelExplanation.Name = "labelExplanation";
        this.labelExplanation.Size = new System.Drawing.Size(323, 236);
        this.labelExplanation.TabIndex = 4;
        this.labelExplanation.Text = "Here you can add a file that will be written as power noise into the RalleTra\'s int" +
"erface board";
        // 
        // labelFileName
        // 
        this.labelFileName.AutoSize = true;
        this.labelFileName.Location = new System.Drawing.Point(126, 388);
        this.labelFileName.Name = "labelFileName";
        this.labelFileName.Size = new System.Drawing.Size(131, 13);
        this.labelFileName.TabIndex = 5;
        this.labelFileName.Text = "File to add has been selected";
        this.labelFileName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        // 
        // labelStatus
        // 
        this.labelStatus.AutoSize = true;
        this.labelStatus.Location = new System.Drawing.Point(36, 9);
        this.labelStatus.Name = "labelStatus";
        this.labelStatus.Size = new System.Drawing.Size(102, 13);
        this.labelStatus.TabIndex = 6;
        this.labelStatus.Text = "Status of file to add:";
        // 
        // labelFileNameSelected
        // 
        this.labelFileNameSelected.AutoSize = true;
        this.labelFileNameSelected.Location = new System.Drawing.Point(36, 31);
        this.labelFileNameSelected.Name = "labelFileNameSelected";
        this.labelFileNameSelected.Size = new System.Drawing.Size(88, 13);
        this.labelFileNameSelected.TabIndex = 7;
        this.labelFileNameSelected.Text = "No File selected";
        // 
        // FileLoadForm
        // 
        this.AcceptButton = this.buttonBrowse;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.buttonCancel;
        this.ClientSize = new System.Drawing.Size(394, 417);
        this.ControlBox = false;
        this.Controls.Add(this.labelFileNameSelected);
        this.Controls.Add(this.labelStatus);
        this.Controls.Add(this.labelFileName);
        this.Controls.Add(this.labelExplanation);
        this.Controls.Add(this.buttonCancel);
        this.Controls.Add(this.buttonOK);
        this.Controls.Add(this.buttonBrowse);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "FileLoadForm";
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "RalleTra File add";
        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FileLoadForm_FormClosing);
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.Button buttonBrowse;
    private System.Windows.Forms.Button buttonOK;
    private System.Windows.Forms.Button buttonCancel;
    private System.Windows.Forms.Label labelExplanation;
    private System.Windows.Forms.Label labelFileName;
    private System.Windows.Forms.Label labelStatus;
    private System.Windows.Forms.Label labelFileNameSelected;
}
