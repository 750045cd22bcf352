 /*
  * Shows a small wait dialog with one Cancel button that cancels a caller-supplied
  * CancellationTokenSource and then closes the form. The control box is hidden, and Enter also
  * presses the button because it is the AcceptButton.
  */
 using System;
 using System.ComponentModel;
 using System.Drawing;
 using System.Threading;
 using System.Windows.Forms;

     class CancelForm : Form
     {
         public CancellationTokenSource CancelSource;

         private void ButtonCancel_Click(object sender, EventArgs e)
         {
             CancelSource.Cancel();
             this.Close();
         }

         private System.ComponentModel.IContainer components = null;

         private System.Windows.Forms.Button ButtonCancel;
         private Label label1;

         protected override void Dispose(bool disposing)
         {
             if (disposing && components != null)
             {
                 components.Dispose();
             }
             base.Dispose(disposing);
         }

     #region Windows Form Designer generated code

         /// <summary>
         /// The caller keeps ownership of the token source; this form only calls Cancel on it and
         /// does not dispose it.
         /// </summary>
         public CancelForm(CancellationTokenSource cts)
         {
             InitializeComponent();
             this.CancelSource = cts;
         }

         private void InitializeComponent()
         {
             this.ButtonCancel = new System.Windows.Forms.Button();
             this.label1 = new System.Windows.Forms.Label();
             this.SuspendLayout();
             // 
             // ButtonCancel
             // 
             this.ButtonCancel.Location = new System.Drawing.Point(62, 39);
             this.ButtonCancel.Name = "ButtonCancel";
             this.ButtonCancel.Size = new System.Drawing.Size(158, 23);
             this.ButtonCancel.TabIndex = 0;
             this.ButtonCancel.Text = "Cancel";
             this.ButtonCancel.UseVisualStyleBackColor = true;
             this.ButtonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
             // 
             // label1
             // 
             this.label1.AutoSize = true;
             this.label1.Location = new System.Drawing.Point(13, 13);
             this.label1.Name = "label1";
             this.label1.Size = new System.Drawing.Size(108, 13);
             this.label1.TabIndex = 1;
             this.label1.Text = "Test in progress...";
             // 
             // CancelForm
             // 
             this.AcceptButton = this.ButtonCancel;
             this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
             this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
             this.ClientSize = new System.Drawing.Size(284, 84);
             this.ControlBox = false;
             this.Controls.Add(this.label1);
             this.Controls.Add(this.ButtonCancel);
             this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
             this.Name = "CancelForm";
             this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
             this.Text = "Please wait";
             this.ResumeLayout(false);
             this.PerformLayout();

         }

     #endregion
     }
