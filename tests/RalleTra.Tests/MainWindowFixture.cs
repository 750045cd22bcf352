using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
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
            // WinForms needs a single-threaded apartment. As a background thread, a window that
            // never closes does not keep the test process alive.
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.IsBackground = true;
            uiThread.Start();
            Assert.True(shown.Wait(TimeSpan.FromSeconds(60)), "the main window was not shown");
            // 120 tries of 250 ms give the server 30 s. A refused connection comes back through
            // .Result as an AggregateException.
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
            // Invoke blocks until f has run on the UI thread, and rethrows its exceptions on the
            // calling thread.
            return (T)Form.Invoke(f);
        }

        public void Ui(Action a)
        {
            Form.Invoke(a);
        }

        /// <summary>
        /// The controls inside c, at any depth
        /// </summary>
        public static IEnumerable<Control> All(Control c)
        {
            // Depth first, each control before its children.
            return c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(All(k)));
        }

        public void Dispose()
        {
            Ui(() => Form.Close());
            // Bounded, so a window that does not close cannot hang the run.
            uiThread.Join(TimeSpan.FromSeconds(20));
        }
    }

    /// <summary>
    /// Until disposed, each modal dialog that opens is handed to answer on the UI thread (a timer, as the
    /// dialogs block the thread that opened them). Message box texts are collected in Messages.
    /// </summary>
    public sealed class Answering : IDisposable
    {
        public readonly List<string> Messages = new List<string>();
        public Exception Error;
        private readonly MainWindowFixture window;
        private readonly System.Windows.Forms.Timer timer;

        public Answering(MainWindowFixture window, Action<Form> answer)
        {
            this.window = window;
            HashSet<Form> seen = new HashSet<Form>();
            // Created on the UI thread, so its ticks run there and keep running while a modal
            // dialog holds that thread.
            timer = window.Ui(() => new System.Windows.Forms.Timer { Interval = 100 });
            timer.Tick += (s, e) =>
            {
                // seen.Add is false for a dialog already handled, so each dialog is answered once.
                // The list is taken first because answering can close forms while OpenForms is
                // being walked.
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && seen.Add(f)).ToList())
                {
                    try
                    {
                        string message = MessageText(dialog);
                        if (message != null)
                        {
                            Messages.Add(message);
                        }
                        answer(dialog);
                    }
                    catch (Exception ex)
                    {
                        // (closed, so that the test fails instead of hanging)
                        Error = ex;
                        dialog.BeginInvoke(new Action(dialog.Close));
                    }
                }
            };
            window.Ui(() => timer.Start());
        }

        /// <summary>
        /// The text of a message box (Mono's message box draws its text itself); null for other dialogs
        /// </summary>
        public static string MessageText(Form dialog)
        {
            // The message box's form is a type nested in MessageBox, and its text is in the
            // private field msgbox_text.
            return dialog.GetType().DeclaringType == typeof(MessageBox)
                ? (string)dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog) : null;
        }

        public void Dispose()
        {
            window.Ui(() => timer.Dispose());
            // The timer is disposed first so no answer runs after the check.
            Assert.Null(Error);
        }
    }

    /// <summary>
    /// Every test class in this collection shares one MainWindowFixture. xUnit runs them one after
    /// another, never in parallel.
    /// </summary>
    [CollectionDefinition("MainWindow")]
    public class MainWindowCollection : ICollectionFixture<MainWindowFixture>
    {
    }
}
