/*
 * Tracks the indicator kinds currently in effect in a static set and turns them into a sorted,
 * newline-separated text report. The file also defines a settings attribute holding display and
 * validation options, and a small amplitude-unit setting class. Callers Add and Remove kinds as
 * conditions change and call BuildReport whenever text is needed. BuildReport maps each kind to a
 * localized string through Utilities.txtGetString, filling in gain, averaging or file-name values
 * read at the moment of the call.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using RalleTra;

internal static class ReportLog
{
    /// <summary>
    /// Shared static state. Each kind is stored at most once, and a HashSet has no defined
    /// enumeration order, which is why BuildReport sorts its output.
    /// </summary>
    private static HashSet<IndicatorKind> systemMessages = new HashSet<IndicatorKind>();

    public static void Clear()
    {
        systemMessages.Clear();
    }

    /// <summary>
    /// Adding a kind that is already present leaves the set unchanged, so a condition reported many
    /// times still produces one report line.
    /// </summary>
    public static void Add(IndicatorKind newMessage)
    {
        if (!systemMessages.Contains(newMessage))
            systemMessages.Add(newMessage);
    }

    /// <summary>
    /// Removing a kind that is not present does nothing.
    /// </summary>
    public static void Remove(IndicatorKind oldMessage)
    {
        if (systemMessages.Contains(oldMessage))
            systemMessages.Remove(oldMessage);
    }

    /// <summary>
    /// Builds one line per stored kind, and an empty set gives an empty string. Values are read
    /// here, not in Add, so a line shows the settings at build time: if InputGainDB changes from 0
    /// to 6 after Add, the report shows 6.
    /// </summary>
    public static string BuildReport()
    {
        var s = new StringBuilder();

        foreach (var message in systemMessages)
            switch (message)
            {
                case IndicatorKind.QA403:
                    s.AppendLine(Utilities.txtGetString(StringMessages.QA403));
                    break;

                case IndicatorKind.QA402:
                    s.AppendLine(Utilities.txtGetString(StringMessages.QA402));
                    break;

                // The localized text is used as a composite format whose {0} placeholder receives
                // the current InputGainDB. The output gain case below works the same way with
                // OutputGainDB.
                case IndicatorKind.RALLETRA_INPUT_GAIN_DB_EQUAL:
                    s.AppendLine(string.Format(Utilities.txtGetString(StringMessages.RALLETRA_INPUT_GAIN_DB_1), AppState.AppSettings.AcqSettings.InputGainDB));
                    break;

                case IndicatorKind.RALLETRA_OUTPUT_GAIN_DB_EQUAL:
                    s.AppendLine(string.Format(Utilities.txtGetString(StringMessages.RALLETRA_OUTPUT_GAIN_DB_1), AppState.AppSettings.AcqSettings.OutputGainDB));
                    break;

                case IndicatorKind.LEVEL_SETTING_TOO_LOW:
                    s.AppendLine(Utilities.txtGetString(StringMessages.LEVEL_SETTING_TOO_LOW));
                    break;

                case IndicatorKind.LEVEL_SETTING_TOO_HIGH:
                    s.AppendLine(Utilities.txtGetString(StringMessages.LEVEL_SETTING_TOO_HIGH));
                    break;

                case IndicatorKind.RALLETRA_STANDBY_CHANGED:
                    s.AppendLine(Utilities.txtGetString(StringMessages.RALLETRA_STANDBY_CHANGED));
                    break;

                case IndicatorKind.RALLETRA_FREQ_SPAN_CHANGED:
                    s.AppendLine(Utilities.txtGetString(StringMessages.RALLETRA_FREQ_SPAN_CHANGED));
                    break;

                case IndicatorKind.RALLETRA_LEVEL_MIN:
                    s.AppendLine(Utilities.txtGetString(StringMessages.RALLETRA_LEVEL_MIN));
                    break;

                case IndicatorKind.SETTINGS_SAVED:
                    s.AppendLine(Utilities.txtGetString(StringMessages.SETTINGS_SAVED));
                    break;

                case IndicatorKind.BAD_SAMPLE_RATE:
                    s.AppendLine(Utilities.txtGetString(StringMessages.BAD_SAMPLE_RATE));
                    break;

                case IndicatorKind.IMPEDANCE_TOO_HIGH:
                    s.AppendLine(Utilities.txtGetString(StringMessages.IMPEDANCE_TOO_HIGH));
                    break;

                case IndicatorKind.CHECK_CONNECTION:
                    s.AppendLine(Utilities.txtGetString(StringMessages.CHECK_CONNECTION));
                    break;

                // Only the file-name part of ResponseTable.SourcePath is appended, directly after
                // the text, so for a path ending in dir/sweep.wav the line ends in sweep.wav.
                case IndicatorKind.WAV_FILE_LOADED:
                    s.AppendLine(Utilities.txtGetString(StringMessages.WAV_FILE_LOADED) + Path.GetFileName(ResponseTable.SourcePath));
                    break;

                case IndicatorKind.ATTENUATED:
                    s.AppendLine(Utilities.txtGetString(StringMessages.ATTENUATED));
                    break;

                case IndicatorKind.DUT_IS_CONNECTED:
                    s.AppendLine(Utilities.txtGetString(StringMessages.DUT_IS_CONNECTED));
                    break;

                case IndicatorKind.DeviceFault:
                    s.AppendLine(Utilities.txtGetString(StringMessages.DEVICE_FAULT));
                    break;

                case IndicatorKind.LeftMuted:
                    s.AppendLine(Utilities.txtGetString(StringMessages.LEFT_MUTED));
                    break;

                case IndicatorKind.RightMuted:
                    s.AppendLine(Utilities.txtGetString(StringMessages.RIGHT_MUTED));
                    break;

                case IndicatorKind.Cancelled:
                    s.AppendLine(Utilities.txtGetString(StringMessages.CANCELLED));
                    break;

                case IndicatorKind.NoUnits:
                    s.AppendLine(Utilities.txtGetString(StringMessages.NO_UNITS));
                    break;

                // The placeholder receives the averaging setting as it stands when the report is
                // built.
                case IndicatorKind.Averaging:
                    s.AppendLine(string.Format(Utilities.txtGetString(StringMessages.AVERAGING), AppState.AppSettings.Averaging));
                    break;

                case IndicatorKind.AWeighting:
                    s.AppendLine(Utilities.txtGetString(StringMessages.A_WEIGHTING));
                    break;

                case IndicatorKind.RightReference:
                    s.AppendLine(Utilities.txtGetString(StringMessages.RIGHT_REFERENCE));
                    break;

                case IndicatorKind.ExpoChirp:
                    s.AppendLine(Utilities.txtGetString(StringMessages.EXPO_CHIRP));
                    break;

                // A stored kind with no case above makes the whole report fail with a
                // CalibrationException rather than being skipped, so every kind passed to Add
                // needs a case here.
                default:
                    throw new CalibrationException(Utilities.txtGetString(StringMessages.SWITCH_EXCEPTION));
            }
        // Splitting on all three line-break styles breaks a message that contains line breaks into
        // separate lines, which are then sorted independently. The break after the last AppendLine
        // leaves an empty element, which sorts first, so a non-empty report begins with a line
        // break.
        var lines = s.ToString().Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
        var lineList = lines.ToList();
        // The default string comparer gives a culture-aware alphabetical order that does not
        // depend on the set's enumeration order.
        lineList.Sort();
        return String.Join(Environment.NewLine, lineList);
    }
}

namespace RalleTra
{
    /// <summary>
    /// Every option has a default, so each use of the attribute only sets what differs.
    /// </summary>
    public class AutobuildAttribute : Attribute
    {
        string displayText = "Value input";
        string formatString = "N1";
        /// <summary>
        /// With no MinValue or MaxValue set, the bounds are the int range held as doubles:
        /// -2147483648 to 2147483647.
        /// </summary>
        double minValue = int.MinValue;
        double maxValue = int.MaxValue;
        bool mustBePowerOfTwo = false;
        int[] validInts = null;
        int maxLength = 64;
        bool hide = false;
        bool enabled = true;
        bool isFileName = false;
        public bool FileNameCanBeEmpty = true;
        int mustbeGreaterThanIndex = -1;
        int mustbeGreaterThanOrEqualIndex = -1;
        public int Index { get; set; } = int.MaxValue;
        public string DisplayText { get => displayText; set => displayText = value; }
        public string FormatString { get => formatString; set => formatString = value; }
        public double MinValue { get => minValue; set => minValue = value; }
        public double MaxValue { get => maxValue; set => maxValue = value; }
        public bool MustBePowerOfTwo { get => mustBePowerOfTwo; set => mustBePowerOfTwo = value; }
        public int[] ValidInts { get => validInts; set => validInts = value; }
        public int MaxLength { get => maxLength; set => maxLength = value; }
        public bool Hide { get => hide; set => hide = value; }
        public bool Enabled { get => enabled; set => enabled = value; }
        public bool IsFileName { get => isFileName; set => isFileName = value; }
        public int MustBeGreaterThanIndex { get => mustbeGreaterThanIndex; set => mustbeGreaterThanIndex = value; }
        public int MustBeGreaterThanOrEqualIndex { get => mustbeGreaterThanOrEqualIndex; set => mustbeGreaterThanOrEqualIndex = value; }

    }

    public class AutoBuildSpacer
    {
        // Nothing here - it just serves as a spacer in the build user guis
    }

    public class ConversionSetting
    {
        AmplitudeUnits _AmplitudeUnits = AmplitudeUnits.Dbv;

        public AmplitudeUnits Amplitude { get => _AmplitudeUnits; set => _AmplitudeUnits = value; }

        string _displayMember;
        public string DisplayMember { get => _displayMember; set => _displayMember = value; }

        /// <summary>
        /// Starts in Dbv with the matching unit symbol in DisplayMember. Setting Amplitude
        /// afterwards does not update DisplayMember.
        /// </summary>
        public ConversionSetting()
        {
            Amplitude = AmplitudeUnits.Dbv;
            DisplayMember = UnitConversion.GetUnitSymbol(Amplitude);
        }
    }
}
