/*
 * Starts the Windows Forms application and handles its failures. Main first requires a
 * single-instance lock. It then installs a resolver for DLLs embedded as resources, routes
 * UI-thread and unhandled exceptions to handlers, and runs MainForm. Both handlers show a message,
 * choose a Coredump file name through GetFilename and write the exception details there with
 * WriteText.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

static class Program {
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main() {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        string HowToFix;
        // If the lock is not acquired, the returned text is shown and Main returns before any
        // handler is installed.
        if (CheckFullNeedsMetBeforeRun(out HowToFix) == false)
		{
			System.Windows.Forms.MessageBox.Show(HowToFix); // Tell user how to fix and exit
			return;
		}

		try
		{
            // The resolver is registered before MainForm is created, so embedded assemblies can be
            // located when the form's code first needs them.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

            // Handle exceptions on the UI thread
            Application.ThreadException += Application_ThreadException;
            // CatchException sends UI-thread exceptions to Application_ThreadException instead of
            // the AppDomain handler.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

            // Handle any unhandled exception
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // An exception escaping Application.Run is passed to the unhandled-exception handler,
            // which logs it and exits.
            Application.Run(new MainForm());
		}
        catch (Exception ex)
        { CurrentDomain_UnhandledException(null, new UnhandledExceptionEventArgs(ex, true)); }

    }

	private static bool CheckFullNeedsMetBeforeRun(out string HowToFix)
	{
		string Suggestion = "";
		HowToFix = Suggestion;

        // Retry 10 times with a 250 ms sleep between each retry
        int NRetriesToAcquireInstance = 10;
		// There are up to 10 attempts with a 250 ms sleep after each failure, so the code waits
		// about 2.5 seconds before giving up.
		for (int i = 0; i < NRetriesToAcquireInstance; i++)
		{
			if (Utils.TryAcquireSingleInstance())
				return true;
			System.Threading.Thread.Sleep(250);
		}
		HowToFix = "USBCouldNotBeFound";
		return false;
	}

    private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        string file = "";
        DialogResult result = MessageBox.Show("UnhandledApplicationError");
        file = GetFilename();

        WriteText((Exception)e.ExceptionObject, "UnhandledTrowedException", file);

        // Exit in any case
        System.Windows.Forms.Application.Exit();
    }

    private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
    {
        bool Fatal = false;

        string file = "";
        DialogResult resConfirm = MessageBox.Show("NonFatalApplicationErrorSave", "NonFatalApplicationError", MessageBoxButtons.YesNo);
        // Any answer but Yes marks the error fatal; the dump is written either way, and only the
        // fatal case exits.
        if (resConfirm != DialogResult.Yes)
        {
            Fatal = true;
        }
        file = GetFilename();

        WriteText(e.Exception, "ApplicationError", file);

        if (Fatal)
        {
            System.Windows.Forms.Application.Exit();
        }
    }

    private static string GetFilename()
    {
        string file = "";
        int i;
        // Picks the first Coredump.NNN.txt name, from 000 to 099, that does not exist yet.
        for (i = 0; i < 100; i++)
        {
            file = Path.Combine(AppDefaults.LogFolder, "Coredump." + i.ToString().PadLeft(3, '0') + ".txt");
            if (File.Exists(file) == false)
            {
                break;
            }
        }
        // Once the index reaches 40, files 000 through that index are deleted and the search
        // restarts; e.g. if 000–044 exist, i = 45, those are deleted and Coredump.000.txt is
        // returned.
        if (i >= 40)
        {
            for (int j = 0; j <= i; j++)
            {
                file = Path.Combine(AppDefaults.LogFolder, "Coredump." + j.ToString().PadLeft(3, '0') + ".txt");
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
            file = GetFilename();
        }
        return file;
    }

    private static void WriteText(Exception err, string header, string outputfn)
    {
        TextWriter textWriter = null;
        // A null exception writes nothing, and errors while writing are swallowed so the handler
        // carries on.
        if (err == null) { return; }
        try
        {
            textWriter = new StreamWriter(outputfn);
            textWriter.WriteLine(DateTime.Now.ToString());
            textWriter.WriteLine(header);
            textWriter.WriteLine(err.Message);
            textWriter.WriteLine(err.Data);
            textWriter.WriteLine(err.InnerException);
            textWriter.WriteLine(err.Source);
            textWriter.WriteLine(err.TargetSite);
            textWriter.WriteLine(err.StackTrace);
        }
        catch { }
        finally
        {
            if ((textWriter != null)) { textWriter.Close(); }
        }
    }

    /// <summary>
    /// look through the embedded assembly resources to see if the requested dll(s) are there.
    /// if so, return the content as an array of bytes.
    /// </summary>
    private static System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
    {
        // The requested assembly's simple name plus .dll is matched against the end of each
        // manifest resource name. The first match is loaded from its bytes, and no match returns
        // null.
        string EmbeddedResourceFilename = new System.Reflection.AssemblyName(args.Name).Name + ".dll";
        System.Reflection.Assembly Assm = System.Reflection.Assembly.GetExecutingAssembly();
        string resource = Assm.GetManifestResourceNames().FirstOrDefault(x => x.EndsWith(EmbeddedResourceFilename));
        if (resource == null) { return null; }
        Stream Stream = Assm.GetManifestResourceStream(resource);
        try
        {
            byte[] bytes = new byte[Stream.Length];
            Stream.Read(bytes, 0, bytes.Length);
            return System.Reflection.Assembly.Load(bytes);
        }
        finally
        {
            if ((Stream != null)) { Stream.Dispose(); }
        }
    }
}
