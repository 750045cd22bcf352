/*
 * Runs a QA403 sweep measurement, averaged acquisition and file playback from one three-tab
 * dialog. Measure starts AcquisitionController.RunSweep on a worker task and turns its power
 * reports into a dBFS bar and label. Stop cancels the sweep through the shared token source. The
 * WSE tab loads a file into Playback on a background task, then plays it at a gain converted from
 * the dB box and the chosen output range. Closing the dialog stops averaging and cancels any
 * running sweep.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace RalleTra
{
    public partial class DlgAcquisition : Form
    {
        /// <summary>
        /// Replaced at the start of every Measure call; Stop cancels whichever source is current.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        
        /// <summary>
        /// Static, so it is shared by every instance of this dialog; btnMeasure_Click reads it to
        /// decide between starting and stopping.
        /// </summary>
        private static volatile bool isMeasuring = false;

        public DlgAcquisition()
        {
            InitializeComponent();

            FormClosing += DlgAcquisition_FormClosing;

            // Playback stays disabled until btnOpenWSE_Click reports a successful load.
            prgPlayBar.Visible = false;
            lblWsePlayback.Visible = false;
            btnStartPlayback.Enabled = false;
            btnStopPlayWSE.Enabled = false;

            // Each Value is passed to Playback.Play as the output range; index 0 selects 18.
            var outputRanges = new List<ComboItem>
            {
                new ComboItem { Text = Strings.ssRange18Dbv, Value = 18 },
                new ComboItem { Text = Strings.ssRange8Dbv, Value = 8 },
                new ComboItem { Text = Strings.ssRangeMinus2Dbv, Value = -2 },
                new ComboItem { Text = Strings.ssRangeMinus12Dbv, Value = -12 }
            };

            ComboOutputRange.DataSource = outputRanges;
            ComboOutputRange.DisplayMember = "Text";
            ComboOutputRange.ValueMember = "Value";
            ComboOutputRange.SelectedIndex = 0;

            lblStatus.Text = "";
            lblNote.Text = "";
        }

        /// <summary>
        /// Stop does nothing unless a sweep is running, so closing an idle dialog only stops
        /// averaging.
        /// </summary>
        private void DlgAcquisition_FormClosing(object sender, FormClosingEventArgs e)
        {
            AcquisitionController.StopAveraging();
            Stop();
        }

        private void btnStartPlay_Click(object sender, EventArgs e)
        {
            lblStatus.Text = Strings.ssAcquiringAveraged;
            numGen1Level.Enabled = false;
            AcquisitionController.StartAveragingAsync();
        }

        private void btnStopPlay_Click(object sender, EventArgs e)
        {
            lblStatus.Text = "";
            lblNote.Text = "";
            AcquisitionController.StopAveraging();
        }

        private async void btnOpenWSE_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.InitialDirectory = AppState.AppSettings.AuditionPath;
                dlg.Filter = "WSE-Files (*.*) |*.*";
                dlg.CheckFileExists = true;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    AppState.AppSettings.AuditionPath = Path.GetDirectoryName(dlg.FileName);
                    AppState.AppSettings.AuditionFileName = Path.GetFileName(dlg.FileName);

                    lblWsePlayback.Visible = true;
                    lblWsePlayback.Text = "Playbacktrack";
                    prgPlayBar.Visible = true;
                    lblWsePlayback.Visible = true;

                    // The Progress is created on the UI thread, so its callback runs there even
                    // though LoadFile reports from the worker task.
                    Progress<int> progress = new Progress<int>(percentage => prgPlayBar.Value = percentage);
                    bool loaded = false;

                    await Task.Run(() =>
                    {
                        try
                        {
                            loaded = Playback.LoadFile(dlg.FileName, progress);
                        }
                        catch (Exception ex)
                        {
                            // When loading throws, loaded stays false, so the start button remains
                            // disabled.
                            MessageBox.Show(Strings.ssFileLoadError + ex.Message);
                        }
                    });

                    // This runs whether or not the load succeeded; only the button's enabled state
                    // reflects the result.
                    prgPlayBar.Value = 100;
                    lblWsePlayback.Text = Strings.ssFileLoaded;
                    btnStartPlayback.Enabled = loaded;
                }
            }
        }

        private void btnStartPlayback_Click(object sender, EventArgs e)
        {
            // Converts dB to a linear amplitude ratio: -20 dB gives 10^-1 = 0.1, and the 0 dB
            // maximum gives 1.0.
            double dblLevel = Math.Pow(10, Convert.ToDouble(tbarGenLevel.Value) / 20);
            Playback.Play(((ComboItem)ComboOutputRange.SelectedItem).Value, dblLevel, false);
            btnStartPlayback.Enabled = false;
            btnStopPlayWSE.Enabled = true;
        }

        private void tbarGenLevel_ValueChanged(object sender, EventArgs e)
        {
            // Uses the same dB-to-linear conversion, so the gain follows the box while a file is
            // playing.
            Playback.SetGain(Math.Pow(10, Convert.ToDouble(tbarGenLevel.Value) / 20));
        }

        private void btnStopPlayWSE_Click(object sender, EventArgs e)
        {
            Playback.Stop();
            btnStartPlayback.Enabled = true;
            btnStopPlayWSE.Enabled = false;
        }

        private void btnMeasure_Click(object sender, EventArgs e)
        {
            if (!isMeasuring)
                Measure();
            else
                Stop();
        }

        private async void Measure()
        {
            bool cancelled = false;

            // A fresh source is needed because a cancelled CancellationTokenSource cannot be
            // reset.
            cancellationTokenSource?.Dispose();
            cancellationTokenSource = new CancellationTokenSource();

            // Converts reported power to dBFS. Zero is replaced by 1e-6, which gives -120 dBFS, to
            // avoid Log10(0). The bar shows dBFS + 68 passed through Utils.Clamp with bounds 100
            // and 0. For example, power 0.01 gives -40 dBFS and a bar value of 28.
            Progress<double> progress = new Progress<double>(value =>
            {
                double power = value;
                if (power == 0)
                    power = .000001d;

                double dBFS = 20 * Math.Log10(power);

                progBar.Value = (int)Math.Round(Utils.Clamp(dBFS + 68, 100, 0));
                lblNote.Text = dBFS.ToString(Strings.ssF1) + Strings.ssdBFS;
            });

            btnMeasure.Text = Strings.ssStop;
            progBar.Value = 0;
            lblNote.Text = "";

            isMeasuring = true;
            numGen1Level.Enabled = false;
            // The level is read here on the UI thread, before the worker task starts.
            double level = Convert.ToDouble(numGen1Level.Value);

            await Task.Run(() =>
            {
                try
                {
                    // Cancellation comes back as OperationCanceledException. Any other exception
                    // escapes the await into this async void method.
                    AcquisitionController.RunSweep(progress, level, OnSweepTrigger, OnSweepComplete, cancellationTokenSource);
                }
                catch (OperationCanceledException)
                {
                    cancelled = true;
                }
            });

            // Only a sweep that was not cancelled goes on to ProcessCapture. Both branches reset
            // the controls.
            if (!cancelled)
            {
                SynchronizeInvokeExtensions.InvokeIfRequired(AppState.MainWindow, f =>
                {
                    btnMeasure.Text = "Start Measurement";
                    progBar.Value = 0;
                    lblStatus.Text = "";
                    lblNote.Text = "";
                    numGen1Level.Enabled = true;
                });
                AcquisitionController.ProcessCapture(null);
            }
            else
            {
                SynchronizeInvokeExtensions.InvokeIfRequired(AppState.MainWindow, f =>
                {
                    btnMeasure.Text = "Start Measurement";
                    lblStatus.Text = "";
                    progBar.Value = 0;
                    lblNote.Text = "";
                    numGen1Level.Enabled = true;
                });
            }

            // The flag is cleared only after the reset, so the next click starts a new sweep.
            isMeasuring = false;
        }

        /// <summary>
        /// Only requests cancellation; the sweep ends when RunSweep observes the token.
        /// </summary>
        private void Stop()
        {
            if (isMeasuring)
                cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// RunSweep calls this from the worker task, so the label update is marshalled through the
        /// main window.
        /// </summary>
        private void OnSweepTrigger()
        {
            SynchronizeInvokeExtensions.InvokeIfRequired(AppState.MainWindow, f => lblStatus.Text = Strings.ssPlaying);
        }

        private void OnSweepComplete()
        {
        }

        /// <summary>
        /// Items bound to ComboOutputRange through its DisplayMember and ValueMember.
        /// </summary>
        private class ComboItem
        {
            public string Text { get; set; }

            public int Value { get; set; }
        }
    }
}
