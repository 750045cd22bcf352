/*
 * Discovers test classes by reflection and runs one of them end to end: IsReady, Configure, Run
 * with a cancel window, then Graph. Acquisition controls are disabled for the run and re-enabled
 * in the finally block whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using RalleTra;

internal static class TestRunner
{
    public static CancelForm ActiveWindow;
    private static CancellationTokenSource cts = new CancellationTokenSource();

    private static string lastProtocol = "";
    public static void Reset()
    {
    }

    /// <summary>
    /// Scans every loaded assembly for concrete ITestClass implementations and returns their simple
    /// names, sorted.
    /// </summary>
    public static List<string> GetTestClassNames()
    {
        var names = AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(t => t.GetTypes())
            .Where(t => typeof(ITestClass).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract)
            .Select(t => t.Name).ToList();
        names.Sort();
        return names;
    }

    static Action<string> UpdateProgressFunction = null;

    public static async Task RunTestsAsync(string className, Form parentForm, Action<string> updateProgress)
    {
        UpdateProgressFunction = updateProgress;

        try
        {
            // The type is looked up only in the executing assembly, as
            // RalleTra.TestPlugins.<name>.<name>. If no type matches, CreateInstance yields null,
            // the IsReady call then throws, and the general catch reports it.
            var QATestClass = (ITestClass)Assembly.GetExecutingAssembly().CreateInstance("RalleTra.TestPlugins." + className + "." + className);

            var ready = await QATestClass.IsReady();
            if (ready.Successful == true)
            {
                AcquisitionController.DisableControls();
                // A fresh token source for each run keeps an earlier cancellation from cancelling
                // this one.
                cts.Dispose();
                cts = new CancellationTokenSource();

                var configured = QATestClass.Configure();
                if (configured.Successful == true)
                {
                    ActiveWindow = new CancelForm(cts);
                    ActiveWindow.TopMost = true;
                    ActiveWindow.Show(parentForm);

                    await QATestClass.Run(StatusBarUi.SetTestStats, cts.Token);

                    ActiveWindow.Close();
                    QATestClass.Graph();
                }
            }
            else
            {
                MessageBox.Show("QATestInterface.IsReady failed: " + ready.ErrorMessage);
            }

            QATestClass = null;
        }
        catch (OperationCanceledException)
        {
            Log2.LogLine("Test operation cancelled by user");
        }
        catch (Exception ex)
        {
            MessageBox.Show("Run failed:" + ex.Message);
            Log2.LogLine("Run:" + ex.Message);
        }
        finally
        {
            // Runs after success, cancel or error, so the cancel window is closed and controls
            // come back. EnableControls also runs when IsReady failed.
            ActiveWindow?.Close();
            AcquisitionController.EnableControls();
        }
    }
}
