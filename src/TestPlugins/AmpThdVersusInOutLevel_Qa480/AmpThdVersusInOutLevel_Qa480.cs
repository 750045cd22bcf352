using NAudio.Wave;
using RalleTra;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Text.Json;
using ZedGraph;

namespace RalleTra.TestPlugins.AmpThdVersusInOutLevel_Qa480
{
    /// <summary>
    /// The same level sweep, except the output level is set through Qa480Client and there is no
    /// pre-measurement to find an offset.
    /// </summary>
    public class AmpThdVersusInOutLevel_Qa480 : ITestClass
    {
        private Settings m_TestSettings;

        List<TestPoint> m_ListOfTestPoints = null;

        public AmpThdVersusInOutLevel_Qa480()
        {
            m_TestSettings = new Settings();
        }

        public object GetSettings()
        {
            return m_TestSettings;
        }

        public string GetMenuName()
        {
            return Strings.Get(StringIds.Amp_Thd_vs_amplitude_qa480);
        }

        public bool IsQAProvided()
        {
            return true;
        }

        public string GetDescription()
        {
            return Strings.Get(StringIds.THD_versus_amplitude_including_determination_of_THDN_verusu_frequency_also_shows_amplitude_versus_frequency);
        }

        public async Task<TestResult> IsReady()
        {
            TestResult result = new TestResult();
            try
            {
                if (!await Qa480Client.IsConnected())
                {
                    result.Successful = false;
                    result.ErrorMessage = Strings.Get(StringIds.unable_to_connect_to_qa480_or_license_invalid_please_check);
                    return result;
                }

                // Firmware older than 1.05 is reported as not ready.
                if ((await Qa480Client.GetVersion()) < 1.05)
                {
                    result.Successful = false;
                    result.ErrorMessage = Strings.Get(StringIds.this_test_requires_firmware_version_1_05_or_higher);
                    return result;
                }

                result.Successful = true;
            }
            catch (Exception ex)
            {
                // Any failure while checking also counts as not ready, with the exception text as
                // the message.
                result.Successful = false;
                result.ErrorMessage = ex.Message;
            }
            return result;
        }

        public TestResult Configure()
        {
            // The file sits in a folder named after the class inside the temp directory. That
            // folder is created before saving.
            string defaultSettingsFilePath = Path.GetTempPath() + this.GetType().Name + "\\" + "RalleTra.ini";

            // Every branch returns, so this loop body runs once.
            while (true)
            {
                string settingsFile = defaultSettingsFilePath;
                if (File.Exists(settingsFile))
                {
                    try
                    {
                        m_TestSettings = Utils.LoadXml<Settings>(settingsFile);
                    }
                    catch (Exception ex)
                    {
                        // After the failed file is deleted, m_TestSettings keeps its previous
                        // value.
                        MessageBox.Show(string.Format(Strings.Get(436), settingsFile, ex.Message));
                        File.Delete(settingsFile);
                    }
                }
                else
                {
                    // Load the default settings
                    m_TestSettings = new Settings();
                }

                AutobuildUi.DlgObjectEdit settingsDialog = new AutobuildUi.DlgObjectEdit(this.GetType().Name + " " + Strings.Get(StringIds.Settings), m_TestSettings, "");

                if (settingsDialog.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(settingsFile));
                        Utils.SaveXml<Settings>(m_TestSettings, settingsFile);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(string.Format(Strings.Get(427), settingsFile, ex.Message));
                    }

                    m_ListOfTestPoints = new List<TestPoint>();

                    // The step is rounded to whole units, with halves going to even: 2.5 becomes
                    // 2.
                    m_TestSettings.IncLevel = Math.Round(m_TestSettings.IncLevel);

                    // Put the list of QA480 levels in the measured points list
                    for (double level = m_TestSettings.StartLeveDbv; level <= m_TestSettings.StopLevelDbv; level = level + m_TestSettings.IncLevel)
                    {
                        m_ListOfTestPoints.Add(new TestPoint() { OutputLevelDbv = UnitConversion.LinearToDb(level, m_TestSettings.Units.Amplitude) });
                    }

                    return new TestResult { Successful = true };

                } // if ok

                else
                    // Cancelled
                    return new TestResult() { Successful = false };

            } // while       
        }

        /// <summary>
        /// The wizard will call this asynchronous method when the test should start
        /// </summary>
        public async Task Run(Action<string> statusUpdateCallback, CancellationToken ct)
        {
            // Load settings if a settings file is specified in the settings
            if (m_TestSettings.SettingsFileName != "")
            {
                // Parse the settings file an load the setup
                await Analyzer.LoadSetup(m_TestSettings.SettingsFileName);
            }

            // Measure each test point
            for (int i = 0; i < m_ListOfTestPoints.Count; i++)
            {
                // Cancellation is checked only between points.
                ct.ThrowIfCancellationRequested();

                statusUpdateCallback?.Invoke(string.Format(Strings.Get(428), i + 1, m_ListOfTestPoints.Count));

                // Set the QA480 Input Range
                int targetInputLevelDbv = (int)Math.Round(m_ListOfTestPoints[i].OutputLevelDbv + m_TestSettings.InputLevelAdder);
                // The input level is not measured. It records the target: output plus adder,
                // rounded. For example, -10.4 + 6 gives -4.
                m_ListOfTestPoints[i].InputLevelDbv = targetInputLevelDbv;
                
                // Autoset range?
                if (m_TestSettings.AutosetInputRange)
                    await Analyzer.SetInputRange(targetInputLevelDbv, true);

                // Set the QA480 Output level
                await Qa480Client.SetOutputLevel((int)m_ListOfTestPoints[i].OutputLevelDbv);

                // Acquire data
                await Analyzer.Acquire();

                // Find the fundamental
                Analyzer.MeasurementResult peakResult = await Analyzer.MeasurePeakFrequency(900d, 1100d);

                // Calculate THD or THD+N
                if (m_TestSettings.IsTHDpN)
                {
                    // The left-channel peak is used as the fundamental for the measurement.
                    m_ListOfTestPoints[i].Measurement = await Analyzer.ThdnDb(peakResult.Left, 20d, m_TestSettings.MeasurementStop);
                }
                else
                {
                    m_ListOfTestPoints[i].Measurement = await Analyzer.ThdDb(peakResult.Left, m_TestSettings.MeasurementStop);
                }
            }

            // Execution done, erase the progress message from wizards user interface
            statusUpdateCallback?.Invoke("");

            return;
        }

        /// <summary>
        /// This function is called when the user clicks on the Graph Menu of the Test Class
        /// In this plugins, the data is sent to a Plot Library and also the option to open an existing curve in PlotLib is provided
        /// </summary>
        public void Graph()
        {
            // This is null when the user cancels.
            PlotLib.DlgGraph dlgGraph = PlotLib.DlgGraph.PromptOpenExisting(PlotLib.PlotTypes.LinearVersusLinear);

            // Check if User Cancelled
            if (dlgGraph is null)
                return;

            // Create two new graphs; one for each channel
            PointPairList point_pair_list_L = new PointPairList();
            PointPairList point_pair_list_R = new PointPairList();

            for(int i = 0; i < m_ListOfTestPoints.Count; i++)
            {
                var testPoint = m_ListOfTestPoints[i];
                // Plot versus input or output level
                if (m_TestSettings.PlotVsInput == true)
                {
                    // Fill up both channel data
                    point_pair_list_L.Add(new PointPair(testPoint.InputLevelDbv, testPoint.Measurement.Left));
                    point_pair_list_R.Add(new PointPair(testPoint.InputLevelDbv, testPoint.Measurement.Right));
                }
                else
                {
                    // Fill up both channel data
                    point_pair_list_L.Add(new PointPair(testPoint.OutputLevelDbv, testPoint.Measurement.Left));
                    point_pair_list_R.Add(new PointPair(testPoint.OutputLevelDbv, testPoint.Measurement.Right));
                }
            } // for

            // Plot L
            dlgGraph.AddY1Trace(m_TestSettings.SeriesName + " " +  Strings.Get(StringIds.left_channel), point_pair_list_L, System.Drawing.Color.Blue, 2, false);

            // Plot R
            if (m_TestSettings.PlotRight)
               dlgGraph.AddY1Trace(m_TestSettings.SeriesName + " " + Strings.Get(StringIds.Right_channel), point_pair_list_R, System.Drawing.Color.Red, 2, false);

            // Set graph Axis scales
            dlgGraph.Y1Max = 0;
            // The Y1 scale is fixed at 0 to -130 dB.
            dlgGraph.Y1Min = -130;

            // Graph titles
            dlgGraph.XTitle = m_TestSettings.PlotVsInput ? Strings.Get(StringIds.Input_level_dbv) : Strings.Get(StringIds.Output_level_dbv);
            dlgGraph.Y1Title = m_TestSettings.IsTHDpN ? Strings.Get(StringIds.THDN_dB) : Strings.Get(StringIds.THD_dB);
            dlgGraph.ActivateY2PercentTrackingAxis(m_TestSettings.IsTHDpN ? Strings.Get(StringIds.THDpN_Percent) : Strings.Get(StringIds.THD_Percent));

            // Redraw
            dlgGraph.Redraw();

            // Open dialog
            dlgGraph.Show();

        } // Graph
    }
}
