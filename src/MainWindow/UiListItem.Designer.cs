namespace RalleTra
{
    partial class UiListItem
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UiListItem));
            this.labelData = new System.Windows.Forms.Label();
            this.pictureBoxMove = new System.Windows.Forms.PictureBox();
            this.labelHeader = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBoxDelete = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxMove)).BeginInit();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxDelete)).BeginInit();
            this.SuspendLayout();
            // 
            // labelData
            // 
            this.labelData.AutoEllipsis = true;
            this.labelData.Font = new System.Drawing.Font(Strings.Get(59615), 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelData.Location = new System.Drawing.Point(1, 28);
            this.labelData.Name = Strings.Get(17942);
            this.labelData.Size = new System.Drawing.Size(131, 36);
            this.labelData.TabIndex = 1;
            this.labelData.Text = Strings.Get(59636);
            // 
            // pictureBoxMove
            // 
            this.pictureBoxMove.BackColor = System.Drawing.Color.Gray;
            this.pictureBoxMove.Image = ((System.Drawing.Image)(resources.GetObject(Strings.Get(59646))));
            this.pictureBoxMove.Location = new System.Drawing.Point(141, 7);
            this.pictureBoxMove.Name = Strings.Get(59624);
            this.pictureBoxMove.Size = new System.Drawing.Size(15, 15);
            this.pictureBoxMove.TabIndex = 1;
            this.pictureBoxMove.TabStop = false;
            // 
            // labelHeader
            // 
            this.labelHeader.AutoEllipsis = true;
            this.labelHeader.BackColor = System.Drawing.Color.Silver;
            this.labelHeader.Font = new System.Drawing.Font(Strings.Get(59615), 13F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelHeader.Location = new System.Drawing.Point(3, 1);
            this.labelHeader.Name = Strings.Get(17928);
            this.labelHeader.Size = new System.Drawing.Size(132, 22);
            this.labelHeader.TabIndex = 0;
            this.labelHeader.Text = Strings.Get(59548);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Silver;
            this.panel1.Controls.Add(this.pictureBoxDelete);
            this.panel1.Controls.Add(this.pictureBoxMove);
            this.panel1.Controls.Add(this.labelHeader);
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = Strings.Get(16622);
            this.panel1.Size = new System.Drawing.Size(180, 25);
            this.panel1.TabIndex = 2;
            this.panel1.MouseEnter += new System.EventHandler(this.panel1_MouseEnter);
            this.panel1.MouseLeave += new System.EventHandler(this.panel1_MouseLeave);
            // 
            // pictureBoxDelete
            // 
            this.pictureBoxDelete.BackColor = System.Drawing.Color.Gray;
            this.pictureBoxDelete.Image = ((System.Drawing.Image)(resources.GetObject(Strings.Get(59546))));
            this.pictureBoxDelete.Location = new System.Drawing.Point(162, 7);
            this.pictureBoxDelete.Name = Strings.Get(59572);
            this.pictureBoxDelete.Size = new System.Drawing.Size(15, 15);
            this.pictureBoxDelete.TabIndex = 2;
            this.pictureBoxDelete.TabStop = false;
            // 
            // UiListItem
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.labelData);
            this.Name = Strings.Get(59576);
            this.Size = new System.Drawing.Size(180, 65);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.UiListItem_MouseDown);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxMove)).EndInit();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxDelete)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label labelData;
        private System.Windows.Forms.PictureBox pictureBoxMove;
        private System.Windows.Forms.Label labelHeader;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.PictureBox pictureBoxDelete;
    }
}
