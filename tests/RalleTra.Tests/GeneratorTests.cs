/*
 * Drives the generator section, the acquisition dialog, the monitor and the measurement-option
 * dialogs of the main window. Results are checked in the spectrum of AppState.CurrentResult, on
 * the device's frequency counter and registers, or in the settings. Buttons and rollers are taken
 * from ControlPanelBuilder's private dictionaries by reflection and clicked by invoking their
 * mouse handlers. Modal dialogs are filled from a WinForms timer started just before the click
 * that opens them. The constructor copies the settings, acquisition settings, measurement list and
 * preset, and Dispose switches off the idle tone and monitor, waits for an idle, non-acquiring
 * analyzer, then restores the copies and reloads the UI.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LibUsbDotNet.Main;
using NAudio.Wave;
using QAControls;
using Xunit;

namespace RalleTra.Tests
{
    /// <summary>
    /// The generator section, the idle tone, the Run button's acquisition dialog (averaging, WAV audition,
    /// triggered capture), the monitor stream and the measurement option dialogs, run from the main window
    /// </summary>
    [Collection("MainWindow")]
    public class GeneratorTests : IDisposable
    {
        private readonly MainWindowFixture window;
        private readonly Settings saved;
        private readonly AcqSettings savedAcq;
        private readonly List<Measurements> savedList;
        private readonly GraphType savedPreset;

        public GeneratorTests(MainWindowFixture window)
        {
            this.window = window;
            // Clones are taken so that tests can change the live settings freely.
            saved = AppState.AppSettings.Clone();
            savedAcq = AppState.AppSettings.AcqSettings.CloneIt();
            // ToList copies the list, so removals and additions during a test do not reach it.
            savedList = AppState.AppSettings.MeasurementList.ToList();
            savedPreset = AppState.AppSettings.UiSettings.PresetIndex;
        }

        public void Dispose()
        {
            window.Ui(() =>
            {
                // Stops the idle tone before anything is restored.
                AcquisitionController.ToggleIdleTone(false);
            });
            Switch(ButtonId.GenerateAuxillaryWire, false);
            // Waits up to 10 seconds for the controller to be idle and no acquisition to be
            // running, so the restore does not race a running capture.
            Until(() => AcquisitionController.State == ConnectionState.Idle && !Acquisition.IsAcquiring(), 10);
            window.Ui(() =>
            {
                // The separately copied acquisition settings and list go back into the cloned
                // settings before that object becomes current.
                saved.AcqSettings = savedAcq;
                saved.MeasurementList = savedList;
                AppState.AppSettings = saved;
                AppState.AppSettings.UiSettings.SetPreset(savedPreset);
                ControlPanelBuilder.LoadSettingsToUi(AppState.AppSettings);
                // Reloads the controls and the results list from the restored settings, then ends
                // any acquisition left over.
                ResultsPanel.RefreshMeasurementList();
                AcquisitionController.FinishAcquisition();
            });
        }

        [Fact]
        public void Gen1AndGen2FromTheirDialogsShowBothPeaksAtTheirLevels()
        {
            // Gen 1 keeps what its dialog shows (1 kHz, -10 dBV); Gen 2 is set to 3 kHz, -20 dBV
            Assert.True(InDialog<SignalGenDialog>(() => Press(Button(ButtonId.Generator1Enable), true), d => Click(d, "buttonOk")));
            Assert.True(InDialog<SignalGenDialog>(() => Press(Button(ButtonId.Generator2Enable), true), d =>
            {
                // "3k" uses a suffix; the assertion below requires it to be stored as 3000 Hz.
                Field(d, "textBoxFreq").Text = "3k";
                Field(d, "textBoxAmp").Text = "-20";
                Click(d, "buttonOk");
            }));
            Assert.Equal(1000, AppState.AppSettings.AcqSettings.SigGen1FreqHz);
            Assert.Equal(3000, AppState.AppSettings.AcqSettings.SigGen2FreqHz);

            // Opening the dialogs does not enable the generators, so both are switched on before
            // acquiring.
            Switch(ButtonId.Generator1Enable, true);
            Switch(ButtonId.Generator2Enable, true);
            Acquire();

            // With precision 1, both values are rounded to one decimal place before comparing, so
            // the band power must read −10.0 dBV.
            Assert.Equal(-10, Peak(900, 1100), 1);
            Assert.Equal(-20, Peak(2900, 3100), 1);
        }

        [Fact]
        public void Gen2RollersStepByTheirOwnIncrementAndStopAtHalfTheSampleRate()
        {
            AcqSettings acq = AppState.AppSettings.AcqSettings;
            acq.OutputSource = OutputSources.Sine;
            acq.SigGen1AmpInc = 1;
            acq.SigGen2AmpIncDb = 3;
            acq.SigGen2AmpDbv = -20;
            acq.SigGen2FreqIncUseHz = true;
            acq.SigGen2FreqInc = 1000;
            acq.SigGen2FreqHz = 23500;
            // Removed so the frequency roller can be seen to add it back.
            AppState.AppSettings.MeasurementList.Remove(Measurements.SysGen2);

            // Press clicks the upper half of the roller, which steps up: 23500 + 1000 Hz would be
            // 24500, capped at 24000.
            window.Ui(() => Press(Roller(RollerId.Output2Freq)));
            Assert.Contains(Measurements.SysGen2, AppState.AppSettings.MeasurementList);
            window.Ui(() => Press(Roller(RollerId.Output2Level)));
            // The level stepped by Gen 2's own 3 dB increment, −20 + 3 = −17, not Gen 1's 1.
            Assert.Equal(-17, acq.SigGen2AmpDbv);
            Assert.Equal(24000, acq.SigGen2FreqHz);

            // With Hz stepping off, a step up from 24000 still stays at the cap.
            acq.SigGen2FreqIncUseHz = false;
            window.Ui(() => Press(Roller(RollerId.Output2Freq)));
            Assert.Equal(24000, acq.SigGen2FreqHz);
        }

        [Fact]
        public void MultitoneFromItsDialogGivesTheSameTonesEveryAcquisition()
        {
            Assert.True(InDialog<DlgGenMultitone>(() => Press(Button(ButtonId.GeneratorMultitoneEnable), true), d =>
            {
                // Row 0 holds the level and row 1 the tones per octave.
                Cell(d, 0).Text = "-10";
                Cell(d, 1).Text = "1";
                Click(d, "OK");
            }));
            Assert.Equal(1, AppState.AppSettings.AcqSettings.SigGenMultitoneTonesPerOctave);

            Switch(ButtonId.GeneratorMultitoneEnable, true);
            Assert.Equal(OutputSources.Multitone, AppState.AppSettings.AcqSettings.OutputSource);
            Acquire();
            // The same band's power is measured on a second acquisition; with precision 1 both
            // must match to one decimal place.
            double first = Rms(20, 20000);
            Acquire();

            // ten tones, each 10 dB below the level (1280 Hz is one of them)
            Assert.Equal(-20, Peak(1200, 1400), 1);
            Assert.Equal(first, Rms(20, 20000), 1);
        }

        [Fact]
        public void WhiteNoiseFillsTheBandAtItsLevel()
        {
            AppState.AppSettings.AcqSettings.SigGenWhiteNoiseAmpDbv = -20;
            // enough bins in each band that the noise's own spread stays well inside the limits
            AppState.AppSettings.AcqSettings.BufferSize = 32768;
            Switch(ButtonId.GeneratorWhiteNoiseEnable, true);
            Acquire();

            // Precision 0 rounds both to whole decibels, so the full-band power must round to −20.
            Assert.Equal(-20, Rms(20, 20000), 0);
            // ten times the bandwidth, ten times the power
            Assert.InRange(Rms(1000, 10000) - Rms(100, 1000), 7.5, 12.5);
        }

        [Fact]
        public void ExpoChirpFromItsDialogShowsAFlatResponseThroughTheLoopback()
        {
            Assert.True(InDialog<FrequencyResponseDialog>(() => Press(Button(ButtonId.GeneratorExpoChirpEnable), true), d =>
            {
                // Row 0 holds the level and row 2 the smoothing denominator.
                Cell(d, 0).Text = "-30";
                Cell(d, 2).Text = "6";
                Click(d, "OK");
            }));
            Assert.Equal(-30, AppState.AppSettings.AcqSettings.SigGenExpoChirpAmpDbv);
            Assert.Equal(6, AppState.AppSettings.FrSmoothingOctavesDenominator);

            // a low level: where the reference's spectrum is weak, the noise shows
            AppState.AppSettings.AcqSettings.BufferSize = 32768;
            Switch(ButtonId.GeneratorExpoChirpEnable, true);
            Acquire();

            // Forty log-spaced frequencies from 100 Hz upwards: 100·100^(i/40) gives 100 Hz at i =
            // 0 and about 8913 Hz at i = 39; each picks the bin nearest f divided by
            // RateToBufferRatio.
            double[] response = Enumerable.Range(0, 40).Select(i => 100 * Math.Pow(100, i / 40.0))
                .Select(f => SignalExtensions.ToDecibels(AppState.CurrentResult.SpectrumLeft[(int)Math.Round(f / AppState.CurrentResult.Settings.RateToBufferRatio)])).ToArray();
            // The spread of those bins must stay under 0.5 dB; the message lists every value to
            // two decimals.
            Assert.True(response.Max() - response.Min() < 0.5, string.Join(" ", response.Select(r => r.ToString("0.00"))));
        }

        [Fact]
        public void IdleTonePlaysGen1UntilAnAcquisitionAndFollowsTheGeneratorControls()
        {
            AcqSettings acq = AppState.AppSettings.AcqSettings;
            acq.SigGen1FreqHz = 1000;
            acq.SigGen1AmpDbv = -10;
            // Makes a single roller step at 1 kHz land on 2 kHz, as the counter check below
            // expects.
            acq.SigGen1FreqIncOneOverOctaves = 1;
            Switch(ButtonId.Generator2Enable, false);
            Switch(ButtonId.Generator1Enable, true);
            Switch(ButtonId.OctaveResolutionProgress, true);
            // Enabling Gen 1 alone puts the controller into Generating, with the tone on the
            // device output.
            Assert.Equal(ConnectionState.Generating, AcquisitionController.State);
            // The counter must read 1 kHz within 2%.
            Assert.InRange(DeviceFrequency(), 980, 1020);

            window.Ui(() => Press(Roller(RollerId.Output1Freq)));
            // One step from 1000 Hz gives 2000 Hz, again within 2%.
            Assert.InRange(DeviceFrequency(), 1960, 2040);

            // an acquisition takes the output and hands it back
            Acquire();
            Assert.Equal(-10, Peak(1900, 2100), 1);
            // Once the acquisition has ended, the controller returns to Generating within 5
            // seconds.
            Until(() => AcquisitionController.State == ConnectionState.Generating, 5);
            // stopping the finished acquisition (as opening the acquisition dialog does) leaves the tone its state
            window.Ui(() => AcquisitionController.Stop());
            Assert.Equal(ConnectionState.Generating, AcquisitionController.State);

            Switch(ButtonId.Generator1Enable, false);
            Until(() => AcquisitionController.State == ConnectionState.Idle, 5);
            // With Gen 1 off, the counter must round to 0 Hz.
            Assert.Equal(0, DeviceFrequency(), 0);

            Switch(ButtonId.Generator1Enable, true);
            Assert.Equal(ConnectionState.Generating, AcquisitionController.State);
            // Switching this control off also ends the tone.
            Switch(ButtonId.OctaveResolutionProgress, false);
            Until(() => AcquisitionController.State == ConnectionState.Idle, 5);
        }

        [Fact]
        public void AcquisitionDialogStartsAndStopsContinuousAveraging()
        {
            AppState.AppSettings.AcqSettings.SigGen1AmpDbv = -10;
            Switch(ButtonId.Generator1Enable, true);
            AcquisitionResult before = AppState.CurrentResult;
            // Created and shown modelessly on the UI thread so that its buttons can be clicked
            // while the test waits.
            DlgAcquisition dlg = window.Ui(() => { DlgAcquisition d = new DlgAcquisition(); d.Show(); return d; });
            try
            {
                window.Ui(() => { Tab(dlg, "tabPagePlay"); Click(dlg, "btnStartPlay"); });
                // Waits for two new results in turn, so the averaging keeps producing results
                // instead of stopping after one.
                Until(() => AppState.CurrentResult != before, 10);
                AcquisitionResult first = AppState.CurrentResult;
                Until(() => AppState.CurrentResult != first, 10);
                Assert.Equal(ConnectionState.Acquiring, AcquisitionController.State);
                Assert.Equal(-10, Peak(900, 1100), 1);
                // The right channel must carry the same level as the left.
                Assert.Equal(-10, SignalExtensions.ToDecibels(SpectrumMath.ComputeWindowedPower(AppState.CurrentResult.SpectrumRight, AppState.CurrentResult.Settings.RateToBufferRatio, 900, 1100)), 1);

                window.Ui(() => Click(dlg, "btnStopPlay"));
                // After Stop the controller must return to Idle within 10 seconds.
                Until(() => AcquisitionController.State == ConnectionState.Idle, 10);
            }
            finally
            {
                window.Ui(() => dlg.Close());
            }
        }

        [Fact]
        public void WavAuditionPlaysTheFileOnceOrLoopedAtItsLiveVolume()
        {
            // 48000 frames at 48 kHz make a one-second file.
            string file = Wav("audition", 48000);
            // the output range the last acquisition chose
            AppState.AppSettings.AcqSettings.SigGen1AmpDbv = -10;
            Switch(ButtonId.Generator1Enable, true);
            Acquire();

            DlgAcquisition dlg = window.Ui(() => { DlgAcquisition d = new DlgAcquisition(); d.Show(); return d; });
            try
            {
                Assert.True(Playback.LoadFile(file, null));
                // The start button is enabled directly before it is clicked.
                window.Ui(() => { Tab(dlg, "tabPage1"); Field(dlg, "btnStartPlayback").Enabled = true; Click(dlg, "btnStartPlayback"); });
                Assert.InRange(DeviceFrequency(), 1470, 1530);
                // A level of −100 silences the output, so the counter rounds to 0 Hz.
                window.Ui(() => ((NumericUpDown)dlg.Controls.Find("tbarGenLevel", true)[0]).Value = -100);
                Assert.Equal(0, DeviceFrequency(), 0);
                // played once, the file ends by itself
                Until(() => AcquisitionController.State == ConnectionState.Idle, 5);

                Playback.Play(18, 1, true);
                // Waiting 1.5 seconds, longer than the one-second file, shows the looped playback
                // is still running.
                Thread.Sleep(1500);
                Assert.InRange(DeviceFrequency(), 1470, 1530);
                window.Ui(() => Click(dlg, "btnStopPlayWSE"));
                Until(() => AcquisitionController.State == ConnectionState.Idle, 5);
            }
            finally
            {
                window.Ui(() => dlg.Close());
            }

            // the next acquisition plays in its own output range again
            Acquire();
            Assert.Equal(-10, Peak(900, 1100), 1);

            // a file shorter than two blocks plays as well, looped until stopped
            Assert.True(Playback.LoadFile(Wav("short", 5000), null));
            Playback.Play(18, 1, true);
            Assert.InRange(DeviceFrequency(), 1470, 1530);
            Playback.Stop();
            Until(() => AcquisitionController.State == ConnectionState.Idle, 5);
        }

        [Fact]
        public void AnAcquisitionThatCannotHaveTheDeviceSaysSoAndLeavesTheAnalyzerIdle()
        {
            // a triggered capture that waits holds the device
            DlgAcquisition dlg = window.Ui(() => { DlgAcquisition d = new DlgAcquisition(); d.Show(); return d; });
            try
            {
                // Starts a triggered capture that waits for input and keeps the device.
                window.Ui(() => Click(dlg, "btnMeasure"));
                Until(() => Acquisition.IsAcquiring(), 5);

                // The Run path must finish within 10 seconds instead of waiting for the device,
                // and the status bar must then show the busy text.
                Task run = window.Ui(() => AcquisitionController.RunAcquisitionAsync(false));
                Assert.True(run.Wait(TimeSpan.FromSeconds(10)));
                Until(() => window.Ui(() => window.Form.StatusBar.Items[(int)StatusStripEnum.AcqEngineStatus].Text) == Strings.Get(18706), 5);

                // as REST starts it
                Assert.ThrowsAny<Exception>(() => AcquisitionController.StartAsync().Wait());
                // The failed start leaves the controller idle.
                Assert.Equal(ConnectionState.Idle, AcquisitionController.State);
            }
            finally
            {
                // A second click on btnMeasure cancels the waiting capture, which must stop within
                // 5 seconds.
                window.Ui(() => Click(dlg, "btnMeasure"));
                Until(() => !Acquisition.IsAcquiring(), 5);
                window.Ui(() => dlg.Close());
            }
        }

        /// <summary>
        /// A stereo WAV file of a 1.5 kHz sine at half full scale
        /// </summary>
        private static string Wav(string name, int frames)
        {
            // Written to the temp folder; a later call with the same name overwrites it.
            string file = Path.Combine(Path.GetTempPath(), "generator-" + name + ".wav");
            // 48 kHz, 16-bit, two channels; the same sample is written once per channel for each
            // frame.
            using (WaveFileWriter writer = new WaveFileWriter(file, new WaveFormat(48000, 16, 2)))
            {
                for (int i = 0; i < frames; i++)
                {
                    float sample = (float)(0.5 * Math.Sin(2 * Math.PI * 1500 * i / 48000));
                    writer.WriteSample(sample);
                    writer.WriteSample(sample);
                }
            }
            return file;
        }

        [Fact]
        public void TriggeredCaptureWaitsForTheInputUntilCancelled()
        {
            // the idle tone gives way to the capture, which then hears nothing
            Switch(ButtonId.Generator1Enable, true);
            Switch(ButtonId.OctaveResolutionProgress, true);
            DlgAcquisition dlg = window.Ui(() => { DlgAcquisition d = new DlgAcquisition(); d.Show(); return d; });
            try
            {
                window.Ui(() => Click(dlg, "btnMeasure"));
                // The capture has taken the device: the controller is Idle while an acquisition
                // runs.
                Until(() => AcquisitionController.State == ConnectionState.Idle && Acquisition.IsAcquiring(), 5);
                // Still acquiring after one second, since nothing crosses the threshold.
                Thread.Sleep(1000);
                Assert.True(Acquisition.IsAcquiring());

                window.Ui(() => Click(dlg, "btnMeasure"));
                Until(() => !Acquisition.IsAcquiring(), 5);
                // The button text returns to its start label once the capture is cancelled.
                Until(() => window.Ui(() => Field(dlg, "btnMeasure").Text) == "Start Measurement", 5);
            }
            finally
            {
                window.Ui(() => dlg.Close());
            }
        }

        [Fact]
        public void TriggeredCaptureTakesTheSignalThatCrossesTheThreshold()
        {
            AcquisitionResult before = AppState.CurrentResult;
            DlgAcquisition dlg = window.Ui(() => { DlgAcquisition d = new DlgAcquisition(); d.Show(); return d; });
            try
            {
                // The level is set before the capture starts, while the control is still enabled.
                window.Ui(() => { ((NumericUpDown)dlg.Controls.Find("numGen1Level", true)[0]).Value = -20; Click(dlg, "btnMeasure"); });
                Until(() => Acquisition.IsAcquiring(), 5);
                Thread.Sleep(300);
                // Amplitude √2·0.5 is an RMS of 0.5 V, and 20·log10(0.5) ≈ −6.02 dBV, which rounds
                // to −6 with precision 0.
                double[] tone = Enumerable.Range(0, 48000).Select(i => Math.Sqrt(2) * 0.5 * Math.Sin(2 * Math.PI * 1000 * i / 48000)).ToArray();
                // Feeds one second of tone to the left input and silence to the right.
                AnalyzerEmulator.FeedInput(tone, new double[tone.Length]);

                Until(() => AppState.CurrentResult != before && !Acquisition.IsAcquiring(), 10);
                Assert.Equal(-6, Peak(900, 1100), 0);
                // the level can be changed for the next measurement
                Until(() => window.Ui(() => Field(dlg, "numGen1Level").Enabled), 5);
            }
            finally
            {
                window.Ui(() => dlg.Close());
            }
        }

        [Fact]
        public void MonitorStreamsWordsOfTheWidthItsDialogChoseUntilSwitchedOff()
        {
            Assert.True(InDialog<DlgMonitorSettings>(() => Press(Button(ButtonId.GenerateAuxillaryWire), true), d =>
            {
                // Row 0 holds the word width.
                Cell(d, 0).Text = "16";
                Click(d, "OK");
            }));
            Assert.Equal(16, AppState.AppSettings.FpIs2Width);
            // 24 is not accepted: the dialog stays open, so InDialog cancels it and returns false,
            // and the width stays 16.
            Assert.False(InDialog<DlgMonitorSettings>(() => Press(Button(ButtonId.GenerateAuxillaryWire), true), d =>
            {
                Cell(d, 0).Text = "24";
                Click(d, "OK");
            }));

            Switch(ButtonId.GenerateAuxillaryWire, true);
            // Waits for register 10 to read 1, then checks it still does after half a second.
            Until(() => UsbConnection.ReadRegister(10) == 1, 5);
            Thread.Sleep(500);
            Assert.Equal(1u, UsbConnection.ReadRegister(10));
            Assert.Equal(DeviceState.Active, AppState.Engine.GetStatusCode());

            Switch(ButtonId.GenerateAuxillaryWire, false);
            // Switching off must bring register 10 back to 0 within 5 seconds.
            Until(() => UsbConnection.ReadRegister(10) == 0, 5);
        }

        [Fact]
        public void MeasurementOptionDialogsAcceptWhatTheyShowAndApplyWhatIsEntered()
        {
            AppState.AppSettings.MeasureStartFreq = 20;
            AppState.AppSettings.MeasureStopFreq = 20000;
            // First the dialog is accepted unchanged, then a second time with new values.
            Assert.True(InDialog<DlgRms>(() => Press(Button(ButtonId.RmsDbv), true), d => Click(d, "buttonOk")));
            Assert.True(InDialog<DlgRms>(() => Press(Button(ButtonId.RmsDbv), true), d =>
            {
                Field(d, "textBoxRmsStart").Text = "100";
                // "10 k", with a space before the suffix, must be stored as 10000.
                Field(d, "textBoxRmsEnd").Text = "10 k";
                Click(d, "buttonOk");
            }));
            Assert.Equal(100, AppState.AppSettings.MeasureStartFreq);
            Assert.Equal(10000, AppState.AppSettings.MeasureStopFreq);

            Assert.True(InDialog<ThdSettingsDialog>(() => Press(Button(ButtonId.ThdDb), true), d =>
            {
                ((RadioButton)Field(d, "radioButtonUser")).Checked = true;
                Field(d, "textBoxUserFreq").Text = "2000";
                Click(d, "buttonOk");
            }));
            Assert.Equal(EFundSelection.UserDefined, AppState.AppSettings.FundSelection);
            Assert.Equal(2000, AppState.AppSettings.UserFundFreq);

            bool marker = AppState.AppSettings.DisplayFundMarker;
            Assert.True(InDialog<DisplayDialog>(() => Press(Button(ButtonId.ThdnDb), true), d =>
            {
                ((CheckBox)Cell(d, 0)).Checked = !marker;
                Click(d, "OK");
            }));
            Assert.Equal(!marker, AppState.AppSettings.DisplayFundMarker);

            Assert.True(InDialog<FrequencyLevelDialog>(() => Press(Button(ButtonId.Axis_dB), true), d =>
            {
                // An entry of −10 must be stored as an offset of 10.
                Field(d, "textBox2").Text = "-10";
                Click(d, "btnApplyLevel");
            }));
            Assert.Equal(10, AppState.AppSettings.OffsetDbr);
        }

        // ---- helpers: the user's clicks, the dialogs, the device's frequency counter and the spectrum

        private static QAButton Button(ButtonId id)
        {
            // Reads ControlPanelBuilder's private static dictionary; an id that is not present
            // throws.
            return ((Dictionary<ButtonId, QAButton>)typeof(ControlPanelBuilder).GetField("buttons", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[id];
        }

        private static QARoller Roller(RollerId id)
        {
            return ((Dictionary<RollerId, QARoller>)typeof(ControlPanelBuilder).GetField("rollers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[id];
        }

        /// <summary>
        /// A left click: on the button (the upper half of a roller), or on its option indicator
        /// </summary>
        private static void Press(Control control, bool options = false)
        {
            // With options, the click lands 7 px from the right and top edges; otherwise at the
            // horizontal centre and a quarter of the height, the upper half of a roller.
            MouseEventArgs at = new MouseEventArgs(MouseButtons.Left, 1, options ? control.Width - 7 : control.Width / 2, options ? 7 : control.Height / 4, 0);
            // The protected handlers are invoked directly, so the control needs neither focus nor
            // a visible cursor.
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { at });
            typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { at });
        }

        /// <summary>
        /// Clicks the button if it is not already in the given state
        /// </summary>
        private void Switch(ButtonId id, bool on)
        {
            window.Ui(() =>
            {
                // Presses only when the state differs, so asking for the current state does
                // nothing.
                if (Button(id).On != on)
                {
                    Press(Button(id));
                }
            });
        }

        private static void Tab(Form form, string page)
        {
            ((TabControl)Field(form, "tabControl")).SelectedTab = (TabPage)Field(form, page);
        }

        private static Control Field(Form form, string name)
        {
            // Searches recursively; indexing [0] throws if no control has the name.
            return form.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// The input of a row of a dialog built from its settings object (DlgObjectEdit)
        /// </summary>
        private static Control Cell(Form form, int row)
        {
            // Inputs sit in column 1 of the first TableLayoutPanel, one per row.
            return form.Controls.OfType<TableLayoutPanel>().First().GetControlFromPosition(1, row);
        }

        private static void Click(Form form, string nameOrText)
        {
            // Looks for a control with that name first, then for any control whose text matches,
            // keeping only buttons; First throws if neither finds one.
            form.Controls.Find(nameOrText, true).Concat(MainWindowFixture.All(form).Where(c => c.Text == nameOrText)).OfType<System.Windows.Forms.Button>().First().PerformClick();
        }

        /// <summary>
        /// Opens a modal dialog as the user does and fills it in once it shows. True if it closed on what
        /// fill did; if it stays open it is cancelled (false)
        /// </summary>
        private bool InDialog<T>(Action open, Action<T> fill) where T : Form
        {
            // Stays true unless the timer has to cancel the dialog.
            bool closed = true;
            window.Ui(() =>
            {
                // The timer is started before open because open blocks in the dialog's modal loop,
                // and that loop still delivers the timer's ticks every 100 ms.
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
                int ticks = 0;
                int shown = 0;
                T dialog = null;
                timer.Tick += (s, e) =>
                {
                    ticks++;
                    if (dialog == null)
                    {
                        // Until the dialog shows, shown follows ticks, so it ends up holding the
                        // tick on which the dialog was first seen.
                        dialog = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                        shown = ticks;
                    }
                    else if (ticks == shown + 2)
                    {
                        // fill runs two ticks, about 200 ms, after the dialog was found.
                        fill(dialog);
                    }
                    else if (dialog.Visible && ticks > shown + 6)
                    {
                        // Still visible more than six ticks after it showed, four after fill,
                        // means fill did not close it: the dialog is cancelled and disposed if
                        // even that leaves it open.
                        closed = false;
                        dialog.CancelButton.PerformClick();
                        if (dialog.Visible)
                        {
                            dialog.Dispose();
                        }
                    }
                    // && binds tighter than ||: the timer stops once a found dialog is hidden, or
                    // after 100 ticks, about 10 seconds, either way.
                    if (dialog != null && !dialog.Visible || ticks > 100)
                    {
                        timer.Stop();
                    }
                };
                timer.Start();
                open();
            });
            return closed;
        }

        /// <summary>
        /// One acquisition, as the Run button starts it
        /// </summary>
        private void Acquire()
        {
            // The acquisition starts on the UI thread but is waited on from the test thread, so
            // the UI thread stays free to run it.
            Task run = window.Ui(() => AcquisitionController.RunAcquisitionAsync(false));
            Assert.True(run.Wait(TimeSpan.FromSeconds(30)), "the acquisition did not end");
            // A finished acquisition must have produced a left spectrum.
            Assert.NotNull(AppState.CurrentResult.SpectrumLeft);
        }

        /// <summary>
        /// The device's frequency counter on the left input (register 22), over half a second
        /// </summary>
        private static double DeviceFrequency()
        {
            // Lets the output settle for 300 ms and discards the first reading, then reads again
            // after 500 ms.
            Thread.Sleep(300);
            AppState.Engine.GetFrequency();
            Thread.Sleep(500);
            return AppState.Engine.GetFrequency();
        }

        private static double Peak(double startHz, double stopHz)
        {
            AcquisitionResult host = AppState.CurrentResult;
            // Band power from the left spectrum, converted to decibels.
            return SignalExtensions.ToDecibels(SpectrumMath.ComputeWindowedPower(host.SpectrumLeft, host.Settings.RateToBufferRatio, startHz, stopHz));
        }

        private static double Rms(double startHz, double stopHz)
        {
            AcquisitionResult host = AppState.CurrentResult;
            // Only the second factor, scale, is used by SumBandPower below; the first is
            // discarded.
            SpectrumMath.GetWindowFactors(host.Settings.WindowType, out double _, out double scale);
            return SignalExtensions.ToDecibels(SpectrumMath.SumBandPower(host.SpectrumLeft, host.Settings.RateToBufferRatio, scale, startHz, stopHz, 0, 0));
        }

        private static void Until(Func<bool> condition, double seconds)
        {
            // Polls every 50 ms; the condition is tested before the deadline, so a true condition
            // returns at once, and a timeout fails the test.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out waiting");
                Thread.Sleep(50);
            }
        }
    }
}
