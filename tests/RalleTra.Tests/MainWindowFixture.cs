using System;
using System.Net.Http;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace RalleTra.Tests
{
    /// <summary>
    /// Starts the main window as Program.Main does, on its own UI thread, once for all tests of the
    /// "MainWindow" collection, and waits until the device is brought up and the REST server answers
    /// </summary>
    public sealed class MainWindowFixture : IDisposable
    {
        public const string Server = "http://localhost:9401/";
        public static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        internal MainForm Form;
        private readonly Thread uiThread;

        public MainWindowFixture()
        {
            ManualResetEventSlim shown = new ManualResetEventSlim();
            uiThread = new Thread(() =>
            {
                Form = new MainForm();
                Form.Shown += (s, e) => shown.Set();
                Application.Run(Form);
            });
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.IsBackground = true;
            uiThread.Start();
            Assert.True(shown.Wait(TimeSpan.FromSeconds(60)), "the main window was not shown");
            for (int i = 0; i < 120; i++)
            {
                try
                {
                    if (Http.GetAsync(Server).Result.IsSuccessStatusCode)
                        return;
                }
                catch (AggregateException)
                {
                }
                Thread.Sleep(250);
            }
            throw new TimeoutException("the REST server did not answer");
        }

        /// <summary>
        /// Runs on the window's UI thread, as a click does
        /// </summary>
        public T Ui<T>(Func<T> f)
        {
            return (T)Form.Invoke(f);
        }

        public void Ui(Action a)
        {
            Form.Invoke(a);
        }

        public void Dispose()
        {
            Ui(() => Form.Close());
            uiThread.Join(TimeSpan.FromSeconds(20));
        }
    }

    [CollectionDefinition("MainWindow")]
    public class MainWindowCollection : ICollectionFixture<MainWindowFixture>
    {
    }
}
