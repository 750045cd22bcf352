using System.Drawing;
using System.Windows.Forms;

namespace RalleTra
{
    partial class DlgAcquisition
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
            grpBoxSam = new GroupBox();
            lblNote = new Label();
            lblStatus = new Label();
            btnMeasure = new Button();
            lblChannel = new Label();
            lblGenerator = new Label();
            lblSampleRate = new Label();
            numGen1Level = new NumericUpDown();
            progBar = new ProgressBar();
            tabControl = new TabControl();
            tabPageSam = new TabPage();
            tabPagePlay = new TabPage();
            groupBox1 = new GroupBox();
            btnStopPlay = new Button();
            btnStartPlay = new Button();
            lblPlayDesc = new Label();
            tabPage1 = new TabPage();
            groupBox4 = new GroupBox();
            lblWsePlayback = new Label();
            btnStopPlayWSE = new Button();
            ComboOutputRange = new ComboBox();
            lblLevel = new Label();
            tbarGenLevel = new NumericUpDown();
            lblGenLevel = new Label();
            prgPlayBar = new ProgressBar();
            btnStartPlayback = new Button();
            btnOpenWSE = new Button();
            lblPlaybackDescr = new Label();
            grpBoxSam.SuspendLayout();
            numGen1Level.BeginInit();
            tabControl.SuspendLayout();
            tabPageSam.SuspendLayout();
            tabPagePlay.SuspendLayout();
            groupBox1.SuspendLayout();
            tabPage1.SuspendLayout();
            groupBox4.SuspendLayout();
            tbarGenLevel.BeginInit();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(DlgAcquisition));
            SuspendLayout();
            //
            // grpBoxSam
            //
            grpBoxSam.Controls.Add(lblNote);
            grpBoxSam.Controls.Add(lblStatus);
            grpBoxSam.Controls.Add(btnMeasure);
            grpBoxSam.Controls.Add(lblChannel);
            grpBoxSam.Controls.Add(lblGenerator);
            grpBoxSam.Controls.Add(lblSampleRate);
            grpBoxSam.Controls.Add(numGen1Level);
            grpBoxSam.Controls.Add(progBar);
            grpBoxSam.Location = new Point(6, 6);
            grpBoxSam.Name = "grpBoxSam";
            grpBoxSam.Size = new Size(410, 224);
            grpBoxSam.TabIndex = 0;
            grpBoxSam.TabStop = false;
            grpBoxSam.Text = "Acquisition";
            //
            // lblNote
            //
            lblNote.AutoSize = true;
            lblNote.Location = new Point(180, 131);
            lblNote.Name = "lblNote";
            lblNote.Size = new Size(41, 13);
            lblNote.TabIndex = 7;
            lblNote.Text = "lblNote";
            //
            // lblStatus
            //
            lblStatus.AutoSize = true;
            lblStatus.Location = new Point(148, 165);
            lblStatus.Name = "lblStatus";
            lblStatus.Size = new Size(113, 13);
            lblStatus.TabIndex = 6;
            lblStatus.Text = "QA403 Device Status";
            //
            // btnMeasure
            //
            btnMeasure.Location = new Point(9, 185);
            btnMeasure.Name = "btnMeasure";
            btnMeasure.Size = new Size(133, 23);
            btnMeasure.TabIndex = 5;
            btnMeasure.Text = "Start Measurement";
            btnMeasure.UseVisualStyleBackColor = true;
            btnMeasure.Click += btnMeasure_Click;
            //
            // lblChannel
            //
            lblChannel.Location = new Point(6, 16);
            lblChannel.Name = "lblChannel";
            lblChannel.Size = new Size(398, 88);
            lblChannel.TabIndex = 4;
            lblChannel.Text = resources.GetString("lblChannel.Text");
            //
            // lblGenerator
            //
            lblGenerator.AutoSize = true;
            lblGenerator.Location = new Point(6, 111);
            lblGenerator.Name = "lblGenerator";
            lblGenerator.Size = new Size(96, 13);
            lblGenerator.TabIndex = 3;
            lblGenerator.Text = "Generator 1 Level";
            //
            // lblSampleRate
            //
            lblSampleRate.AutoSize = true;
            lblSampleRate.Location = new Point(165, 190);
            lblSampleRate.Name = "lblSampleRate";
            lblSampleRate.Size = new Size(161, 13);
            lblSampleRate.TabIndex = 2;
            lblSampleRate.Text = "Sample Rate (2/4*10^X) (8~19)";
            //
            // numGen1Level
            //
            numGen1Level.Location = new Point(332, 183);
            numGen1Level.Maximum = new decimal(new int[] { 32, 0, 0, 0 });
            numGen1Level.Minimum = new decimal(new int[] { 100, 0, 0, int.MinValue });
            numGen1Level.Name = "numGen1Level";
            numGen1Level.Size = new Size(61, 20);
            numGen1Level.TabIndex = 1;
            numGen1Level.Value = new decimal(new int[] { 25, 0, 0, int.MinValue });
            //
            // progBar
            //
            progBar.Location = new Point(9, 127);
            progBar.MarqueeAnimationSpeed = 0;
            progBar.Name = "progBar";
            progBar.Size = new Size(384, 23);
            progBar.TabIndex = 0;
            //
            // tabControl
            //
            tabControl.Controls.Add(tabPageSam);
            tabControl.Controls.Add(tabPagePlay);
            tabControl.Controls.Add(tabPage1);
            tabControl.Dock = DockStyle.Fill;
            tabControl.Location = new Point(0, 0);
            tabControl.Name = "tabControl";
            tabControl.SelectedIndex = 0;
            tabControl.Size = new Size(429, 265);
            tabControl.TabIndex = 1;
            //
            // tabPageSam
            //
            tabPageSam.Controls.Add(grpBoxSam);
            tabPageSam.Location = new Point(4, 22);
            tabPageSam.Name = "tabPageSam";
            tabPageSam.Padding = new Padding(3);
            tabPageSam.Size = new Size(421, 239);
            tabPageSam.TabIndex = 0;
            tabPageSam.Text = "Acquisition";
            tabPageSam.UseVisualStyleBackColor = true;
            //
            // tabPagePlay
            //
            tabPagePlay.Controls.Add(groupBox1);
            tabPagePlay.Location = new Point(4, 22);
            tabPagePlay.Name = "tabPagePlay";
            tabPagePlay.Padding = new Padding(3);
            tabPagePlay.Size = new Size(421, 239);
            tabPagePlay.TabIndex = 1;
            tabPagePlay.Text = "Playback";
            tabPagePlay.UseVisualStyleBackColor = true;
            //
            // groupBox1
            //
            groupBox1.Controls.Add(btnStopPlay);
            groupBox1.Controls.Add(btnStartPlay);
            groupBox1.Controls.Add(lblPlayDesc);
            groupBox1.Location = new Point(9, 7);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(404, 225);
            groupBox1.TabIndex = 0;
            groupBox1.TabStop = false;
            groupBox1.Text = "Playback";
            //
            // btnStopPlay
            //
            btnStopPlay.Location = new Point(194, 137);
            btnStopPlay.Name = "btnStopPlay";
            btnStopPlay.Size = new Size(75, 23);
            btnStopPlay.TabIndex = 2;
            btnStopPlay.Text = "Stop Playing";
            btnStopPlay.UseVisualStyleBackColor = true;
            btnStopPlay.Click += btnStopPlay_Click;
            //
            // btnStartPlay
            //
            btnStartPlay.Location = new Point(101, 137);
            btnStartPlay.Name = "btnStartPlay";
            btnStartPlay.Size = new Size(75, 23);
            btnStartPlay.TabIndex = 1;
            btnStartPlay.Text = "Start Measurement";
            btnStartPlay.UseVisualStyleBackColor = true;
            btnStartPlay.Click += btnStartPlay_Click;
            //
            // lblPlayDesc
            //
            lblPlayDesc.Location = new Point(7, 20);
            lblPlayDesc.Name = "lblPlayDesc";
            lblPlayDesc.Size = new Size(391, 70);
            lblPlayDesc.TabIndex = 0;
            lblPlayDesc.Text = resources.GetString("lblPlayDesc.Text");
            //
            // tabPage1
            //
            tabPage1.Controls.Add(groupBox4);
            tabPage1.Location = new Point(4, 22);
            tabPage1.Name = "tabPage1";
            tabPage1.Size = new Size(421, 239);
            tabPage1.TabIndex = 3;
            tabPage1.Text = "Playback WSE";
            tabPage1.UseVisualStyleBackColor = true;
            //
            // groupBox4
            //
            groupBox4.Controls.Add(lblWsePlayback);
            groupBox4.Controls.Add(btnStopPlayWSE);
            groupBox4.Controls.Add(ComboOutputRange);
            groupBox4.Controls.Add(lblLevel);
            groupBox4.Controls.Add(tbarGenLevel);
            groupBox4.Controls.Add(lblGenLevel);
            groupBox4.Controls.Add(prgPlayBar);
            groupBox4.Controls.Add(btnStartPlayback);
            groupBox4.Controls.Add(btnOpenWSE);
            groupBox4.Controls.Add(lblPlaybackDescr);
            groupBox4.Location = new Point(8, 3);
            groupBox4.Name = "groupBox4";
            groupBox4.Size = new Size(405, 229);
            groupBox4.TabIndex = 0;
            groupBox4.TabStop = false;
            groupBox4.Text = "Playback WSE";
            //
            // lblWsePlayback
            //
            lblWsePlayback.AutoSize = true;
            lblWsePlayback.Location = new Point(166, 71);
            lblWsePlayback.Name = "lblWsePlayback";
            lblWsePlayback.Size = new Size(71, 13);
            lblWsePlayback.TabIndex = 4;
            lblWsePlayback.Text = "Playbacktrack";
            //
            // btnStopPlayWSE
            //
            btnStopPlayWSE.Location = new Point(6, 173);
            btnStopPlayWSE.Name = "btnStopPlayWSE";
            btnStopPlayWSE.Size = new Size(106, 23);
            btnStopPlayWSE.TabIndex = 9;
            btnStopPlayWSE.Text = "Stop Playing";
            btnStopPlayWSE.UseVisualStyleBackColor = true;
            btnStopPlayWSE.Click += btnStopPlayWSE_Click;
            //
            // ComboOutputRange
            //
            ComboOutputRange.DropDownStyle = ComboBoxStyle.DropDownList;
            ComboOutputRange.FormattingEnabled = true;
            ComboOutputRange.Location = new Point(272, 186);
            ComboOutputRange.Name = "ComboOutputRange";
            ComboOutputRange.Size = new Size(76, 21);
            ComboOutputRange.TabIndex = 8;
            //
            // lblLevel
            //
            lblLevel.AutoSize = true;
            lblLevel.Location = new Point(188, 194);
            lblLevel.Name = "lblLevel";
            lblLevel.Size = new Size(78, 13);
            lblLevel.TabIndex = 7;
            lblLevel.Text = "Gen 1 Level dB";
            //
            // tbarGenLevel
            //
            tbarGenLevel.Location = new Point(272, 144);
            tbarGenLevel.Maximum = new decimal(new int[] { 0, 0, 0, 0 });
            tbarGenLevel.Minimum = new decimal(new int[] { 100, 0, 0, int.MinValue });
            tbarGenLevel.Name = "tbarGenLevel";
            tbarGenLevel.Size = new Size(76, 20);
            tbarGenLevel.TabIndex = 6;
            tbarGenLevel.Value = new decimal(new int[] { 20, 0, 0, int.MinValue });
            tbarGenLevel.ValueChanged += tbarGenLevel_ValueChanged;
            //
            // lblGenLevel
            //
            lblGenLevel.AutoSize = true;
            lblGenLevel.Location = new Point(189, 149);
            lblGenLevel.Name = "lblGenLevel";
            lblGenLevel.Size = new Size(77, 13);
            lblGenLevel.TabIndex = 5;
            lblGenLevel.Text = "Level dB";
            //
            // prgPlayBar
            //
            prgPlayBar.Location = new Point(169, 87);
            prgPlayBar.Name = "prgPlayBar";
            prgPlayBar.Size = new Size(215, 23);
            prgPlayBar.TabIndex = 3;
            //
            // btnStartPlayback
            //
            btnStartPlayback.Location = new Point(6, 144);
            btnStartPlayback.Name = "btnStartPlayback";
            btnStartPlayback.Size = new Size(106, 23);
            btnStartPlayback.TabIndex = 2;
            btnStartPlayback.Text = "Start Playing";
            btnStartPlayback.UseVisualStyleBackColor = true;
            btnStartPlayback.Click += btnStartPlayback_Click;
            //
            // btnOpenWSE
            //
            btnOpenWSE.Location = new Point(10, 88);
            btnOpenWSE.Name = "btnOpenWSE";
            btnOpenWSE.Size = new Size(102, 23);
            btnOpenWSE.TabIndex = 1;
            btnOpenWSE.Text = "Open WSE File";
            btnOpenWSE.UseVisualStyleBackColor = true;
            btnOpenWSE.Click += btnOpenWSE_Click;
            //
            // lblPlaybackDescr
            //
            lblPlaybackDescr.Location = new Point(7, 20);
            lblPlaybackDescr.Name = "lblPlaybackDescr";
            lblPlaybackDescr.Size = new Size(392, 64);
            lblPlaybackDescr.TabIndex = 0;
            lblPlaybackDescr.Text = resources.GetString("lblPlaybackDescr.Text");
            //
            // DlgAcquisition
            //
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(429, 265);
            Controls.Add(tabControl);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "DlgAcquisition";
            Text = "QA403 Acquisition";
            grpBoxSam.ResumeLayout(false);
            grpBoxSam.PerformLayout();
            numGen1Level.EndInit();
            tabControl.ResumeLayout(false);
            tabPageSam.ResumeLayout(false);
            tabPagePlay.ResumeLayout(false);
            groupBox1.ResumeLayout(false);
            tabPage1.ResumeLayout(false);
            groupBox4.ResumeLayout(false);
            groupBox4.PerformLayout();
            tbarGenLevel.EndInit();
            ResumeLayout(false);
        }

        #endregion

        private GroupBox grpBoxSam;
        private Label lblChannel;
        private Label lblGenerator;
        private Label lblSampleRate;
        private NumericUpDown numGen1Level;
        private ProgressBar progBar;
        private TabControl tabControl;
        private TabPage tabPageSam;
        private TabPage tabPagePlay;
        private Button btnMeasure;
        private GroupBox groupBox1;
        private Button btnStopPlay;
        private Button btnStartPlay;
        private Label lblPlayDesc;
        private Label lblStatus;
        private TabPage tabPage1;
        private GroupBox groupBox4;
        private Button btnStartPlayback;
        private ProgressBar prgPlayBar;
        private Label lblLevel;
        private NumericUpDown tbarGenLevel;
        private Label lblGenLevel;
        private Button btnStopPlayWSE;
        private ComboBox ComboOutputRange;
        private Button btnOpenWSE;
        private Label lblWsePlayback;
        private Label lblPlaybackDescr;
        private Label lblNote;
    }
}
