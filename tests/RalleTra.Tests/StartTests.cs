/*
 * Checks that the shared main-window fixture has brought the application fully up, and that the
 * single-instance guard lets one start through and turns a second away. The tests share the
 * "MainWindow" collection, so they use the one fixture instance and must not leave the window
 * changed. The second test reaches a private static method of Program by reflection. It holds the
 * instance mutex on one thread while another thread tries to take it.
 */
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace RalleTra.Tests
{
    [Collection("MainWindow")]
    public class StartTests
    {
        private readonly MainWindowFixture window;

        public StartTests(MainWindowFixture window)
        {
            this.window = window;
        }

        [Fact]
        public void MainWindowOpensWithItsPartsTheDeviceAndTheRestServer()
        {
            Assert.True(window.Ui(() => window.Form.Visible));
            Assert.True(AppState.Engine.IsOpen);
            Assert.Same(window.Form, AppState.MainWindow);
            Assert.Equal(new[] { "File", "Edit", "Visualizers", "Tests", "Help" },
                window.Ui(() => window.Form.MainMenuStrip.Items.Cast<ToolStripItem>().Where(i => i.Visible).Select(i => i.Text).ToArray()));
            // The status bar is expected to hold exactly 14 items, hidden ones included, since
            // Items.Count does not filter on Visible.
            Assert.Equal(14, window.Ui(() => window.Form.StatusBar.Items.Count));

            // The text at the REST server's base address must mention the Status/Version route;
            // .Result blocks until the request completes.
            string help = MainWindowFixture.Http.GetStringAsync(MainWindowFixture.Server).Result;
            Assert.Contains("Status/Version", help);
        }

        [Fact]
        public void TheSingleInstanceCheckLetsTheFirstStartAndRefusesASecondWhileTheFirstRuns()
        {
            // Reflection writes ref or out parameters back into this array, which is how the
            // assertion at the end reads the value the method produced.
            object[] args = { null };
            bool first = false, second = true;
            ManualResetEventSlim held = new ManualResetEventSlim(), done = new ManualResetEventSlim();
            Thread start = new Thread(() =>
            {
                // This runs on its own thread because a Mutex belongs to the thread that acquired
                // it and only that thread may release it.
                first = (bool)typeof(MainForm).Assembly.GetType("Program").GetMethod("CheckFullNeedsMetBeforeRun", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
                Mutex mutex = (Mutex)typeof(Utils).GetField("instanceMutex", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                held.Set();
                // Blocks so the mutex stays owned while the other thread tries to acquire it.
                done.Wait();
                // Releases only when this thread acquired the mutex; ReleaseMutex on a mutex the
                // thread does not own throws.
                if (first)
                    mutex.ReleaseMutex();
            });
            start.Start();
            held.Wait();
            // A separate thread that does not own the mutex, so its attempt is refused rather than
            // re-entering a mutex its own thread already holds.
            Thread other = new Thread(() => second = Utils.TryAcquireSingleInstance());
            other.Start();
            other.Join();
            // Lets the holder release only after the second attempt has finished.
            done.Set();
            start.Join();
            Assert.True(first);
            Assert.Equal("", args[0]);
            Assert.False(second);
        }
    }
}
