namespace RalleTra.Visualizers
{
    partial class WowAndFlutterForm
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
            this.graphControl = new ZedGraph.ZedGraphControl();
            this.dataGridResults = new System.Windows.Forms.DataGridView();
            this.panelButtons = new System.Windows.Forms.Panel();
            this.buttonAutorange = new System.Windows.Forms.Button();
            this.labelScale = new System.Windows.Forms.Label();
            this.numericScale = new System.Windows.Forms.NumericUpDown();
            this.buttonFixedScale = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridResults)).BeginInit();
            this.panelButtons.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericScale)).BeginInit();
            this.SuspendLayout();
            // 
            // graphControl
            // 
            this.graphControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.graphControl.Name = "graphControl";
            this.graphControl.TabIndex = 0;
            // 
            // dataGridResults
            // 
            this.dataGridResults.AllowUserToAddRows = false;
            this.dataGridResults.AllowUserToDeleteRows = false;
            this.dataGridResults.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridResults.ColumnHeadersVisible = false;
            this.dataGridResults.Dock = System.Windows.Forms.DockStyle.Left;
            this.dataGridResults.Name = "dataGridResults";
            this.dataGridResults.ReadOnly = true;
            this.dataGridResults.RowHeadersVisible = false;
            this.dataGridResults.Size = new System.Drawing.Size(360, 450);
            this.dataGridResults.TabIndex = 1;
            // 
            // panelButtons
            // 
            this.panelButtons.Controls.Add(this.buttonAutorange);
            this.panelButtons.Controls.Add(this.labelScale);
            this.panelButtons.Controls.Add(this.numericScale);
            this.panelButtons.Controls.Add(this.buttonFixedScale);
            this.panelButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelButtons.Name = "panelButtons";
            this.panelButtons.Size = new System.Drawing.Size(900, 40);
            this.panelButtons.TabIndex = 2;
            // 
            // buttonAutorange
            // 
            this.buttonAutorange.Location = new System.Drawing.Point(12, 8);
            this.buttonAutorange.Name = "buttonAutorange";
            this.buttonAutorange.Size = new System.Drawing.Size(90, 23);
            this.buttonAutorange.TabIndex = 0;
            this.buttonAutorange.Text = "Autorange";
            this.buttonAutorange.UseVisualStyleBackColor = true;
            this.buttonAutorange.Click += new System.EventHandler(this.buttonAutorange_Click);
            // 
            // labelScale
            // 
            this.labelScale.AutoSize = true;
            this.labelScale.Location = new System.Drawing.Point(120, 13);
            this.labelScale.Name = "labelScale";
            this.labelScale.Size = new System.Drawing.Size(45, 13);
            this.labelScale.TabIndex = 1;
            this.labelScale.Text = "Hz/div";
            // 
            // numericScale
            // 
            this.numericScale.DecimalPlaces = 2;
            this.numericScale.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
            this.numericScale.Location = new System.Drawing.Point(170, 10);
            this.numericScale.Minimum = new decimal(new int[] { 1, 0, 0, 131072 });
            this.numericScale.Name = "numericScale";
            this.numericScale.Size = new System.Drawing.Size(70, 20);
            this.numericScale.TabIndex = 2;
            this.numericScale.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // buttonFixedScale
            // 
            this.buttonFixedScale.Location = new System.Drawing.Point(250, 8);
            this.buttonFixedScale.Name = "buttonFixedScale";
            this.buttonFixedScale.Size = new System.Drawing.Size(90, 23);
            this.buttonFixedScale.TabIndex = 3;
            this.buttonFixedScale.Text = "Fixed Scale";
            this.buttonFixedScale.UseVisualStyleBackColor = true;
            this.buttonFixedScale.Click += new System.EventHandler(this.buttonFixedScale_Click);
            // 
            // WowAndFlutterForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(900, 490);
            this.Controls.Add(this.graphControl);
            this.Controls.Add(this.dataGridResults);
            this.Controls.Add(this.panelButtons);
            this.Name = "WowAndFlutterForm";
            this.Text = "Wow And Flutter";
            this.Load += new System.EventHandler(this.WowAndFlutterForm_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.WowAndFlutterForm_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridResults)).EndInit();
            this.panelButtons.ResumeLayout(false);
            this.panelButtons.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericScale)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        internal ZedGraph.ZedGraphControl graphControl;
        private System.Windows.Forms.DataGridView dataGridResults;
        private System.Windows.Forms.Panel panelButtons;
        private System.Windows.Forms.Button buttonAutorange;
        private System.Windows.Forms.Label labelScale;
        private System.Windows.Forms.NumericUpDown numericScale;
        private System.Windows.Forms.Button buttonFixedScale;
    }
}
