using System.Linq;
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
            Assert.Same(window.Form, AppState.Devices);
            Assert.Equal(new[] { "File", "Edit", "Visualizers", "Tests", "Help" },
                window.Ui(() => window.Form.MainMenuStrip.Items.Cast<ToolStripItem>().Where(i => i.Visible).Select(i => i.Text).ToArray()));
            Assert.Equal(14, window.Ui(() => window.Form.StatusBar.Items.Count));

            string help = MainWindowFixture.Http.GetStringAsync(MainWindowFixture.Server).Result;
            Assert.Contains("Status/Version", help);
        }
    }
}
