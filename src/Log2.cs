/*
 * Static logger that writes messages to an optional file, filtered by a minimum level. Initialize
 * should run first, because it sets the threshold and opens the file. With an empty file name,
 * messages are still filtered but nothing is written. If a write or flush throws, the logger
 * reports the error to the console and stops file output for the rest of the run. A TextWriter
 * subclass that appends text to a Windows Forms control sits alongside it.
 */
using System;
using System.IO;
using System.Windows.Forms;

static class Log2
{
    static StreamWriter writer = null;
    static RalleTra.TextBoxWriter textBoxWriter;

    public static void Initialize(string fn, LogLevel level)
    {
        // The level is set before the empty-name check, so filtering applies even when no file is
        // opened.
        currentLogLevel = level;

        if (fn == "")
            return;

        writer = new StreamWriter(fn);
    }

    public static void LogLine(string msg)
    {
        // LogLine, LogLineFormat and LogText all log at Debug, so they are dropped whenever the
        // threshold is above Debug in LogLevel's ordering.
        WriteLineAt(LogLevel.Debug, msg, ConsoleColor.White);
    }

    public static void LogLineFormat(string msg, params 
        object[] args)
    {
        WriteLineAt(LogLevel.Debug, String.Format(msg, args), ConsoleColor.White);
    }


    static LogLevel currentLogLevel;

    public static void WriteLineAt(LogLevel level, string msg, ConsoleColor color = ConsoleColor.White)
    {
        // Relies on LogLevel's numeric order: anything ranked below the configured threshold is
        // discarded.
        if (level < currentLogLevel)
            return;

        try
        {
            // The null-conditional calls make this a no-op when no file is open. Flushing after
            // each line means the file already holds every message written so far.
            writer?.WriteLine(msg);
            writer?.Flush();
        }
        catch (Exception e)
        {
            Console.WriteLine("Error writing to log file: " + e.Message);
            Console.WriteLine("Disabling log writing");
            // Clearing the writer turns later calls into no-ops, so one failing file does not
            // raise and report an error on every message.
            writer = null;
        }
    }

    public static void LogText(string msg)
    {
        WriteAt(LogLevel.Debug, msg, ConsoleColor.White);
    }

    /// <summary>
    /// Same filtering and error handling as WriteLineAt, but without a trailing newline.
    /// </summary>
    public static void WriteAt(LogLevel level, string msg, ConsoleColor color = ConsoleColor.White)
    {
        if (level < currentLogLevel)
            return;

        try
        {
            writer?.Write(msg);
            writer?.Flush();
        }
        catch (Exception e)
        {
            Console.WriteLine("Error writing to log file: " + e.Message);
            Console.WriteLine("Disabling log writing");
            writer = null;
        }
    }
}

namespace RalleTra
{
    public class TextBoxWriter : TextWriter
    {
        private Control _control;

        public TextBoxWriter(Control control)
        {
            _control = control;
        }

        public override void Write(char value)
        {
            // Each append reassigns the control's whole Text string.
            _control.Text += value;
        }

        public override void Write(string value)
        {
            _control.Text += value;
        }

        public override System.Text.Encoding Encoding
        {
            get { return System.Text.Encoding.Unicode; }
        }
    }
}
