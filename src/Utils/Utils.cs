/*
 * Collects static helpers: a directory fallback, buffer-size and range checks, XML save and load
 * through XmlSerializer, a named-mutex single-instance guard, bit helpers, and number formatting
 * and parsing. The double extension methods map NaN to "---" and pass other values to
 * EngineeringFormat. Its engineering formatters all start from FormatSignificant, which rewrites a
 * number as a mantissa and an exponent that is a multiple of three; each formatter swaps known
 * exponents for a suffix. The three TryParse methods share one tokenizing pass that splits the
 * text before its first letter. They differ in which suffixes they accept, how case is treated and
 * what an unknown suffix does.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using System.Xml;
using System.Threading;
using System.IO;

internal static class Utils
{
    private static Mutex instanceMutex;

    /// <summary>
    /// Returns preferred only when it is non-empty and names an existing directory; a null
    /// preferred also falls back, since Directory.Exists returns false for null.
    /// </summary>
    public static string ResolveDirectory(string fallback, string preferred)
    {
        if (preferred != "")
        {
            if (Directory.Exists(preferred))
            {
                return preferred;
            }
        }
        return fallback;
    }

    public static bool IsValidBufferSize(uint value)
    {
        if (value < AppDefaults.MinBufferSize || value > AppDefaults.MaxBufferSize)
        {
            return false;
        }
        // Bounds from AppDefaults are inclusive. A power of two has one set bit, so value & (value
        // - 1) is zero: 1024 & 1023 is 0, while 1000 & 999 is 992.
        return (value & (value - 1)) == 0;
    }

    /// <summary>
    /// Parameter order is value, max, min. NaN comes back unchanged before the bounds are checked,
    /// so it passes even when max &lt; min; equal bounds are allowed.
    /// </summary>
    public static double Clamp(double value, double max, double min)
    {
        if (double.IsNaN(value))
        {
            return value;
        }
        if (max < min)
        {
            throw new CalibrationException("Min must be less than max (or maximum)");
        }
        if (value > max)
        {
            value = max;
        }
        if (value < min)
        {
            value = min;
        }
        return value;
    }

    /// <summary>
    /// Both ends are inclusive. Every comparison with NaN is false, so a NaN value returns true.
    /// </summary>
    public static bool IsInRange(double value, double max, double min)
    {
        if (value < min)
        {
            return false;
        }
        if (value > max)
        {
            return false;
        }
        return true;
    }


    public static void SaveXml<T>(T item, string path)
    {
        // FileMode.Create replaces any existing file. The writer is closed inside the using block
        // so its buffered output is flushed before the stream is disposed.
        using (Stream stream = File.Open(path, FileMode.Create, FileAccess.ReadWrite))
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            XmlTextWriter xmlTextWriter = new XmlTextWriter(stream, Encoding.Default);
            xmlTextWriter.Formatting = Formatting.Indented;
            xmlSerializer.Serialize(xmlTextWriter, item);
            xmlTextWriter.Close();
        }
    }

    /// <summary>
    /// Throws if the file is missing or its content does not deserialize to T; nothing is caught
    /// here.
    /// </summary>
    public static T LoadXml<T>(string path)
    {
        XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
        T result;
        using (Stream stream = File.Open(path, FileMode.Open, FileAccess.Read))
        {
            result = (T)xmlSerializer.Deserialize(stream);
        }
        return result;
    }

    public static bool TryAcquireSingleInstance()
    {
        // Waits only 1 ms for a named mutex shared by processes, so it returns false at once when
        // another process holds it; the static field keeps the mutex referenced while this process
        // runs.
        instanceMutex = new Mutex(initiallyOwned: false, "gs23-ixvefen-abi2qnv3qida09vn");
        if (instanceMutex.WaitOne(1))//timeout 1
        {
            return true;
        }
        return false;
    }

    public static bool IsOdd(uint value)
    {
        if ((value & 1) > 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Clears bit 0, rounding an odd value down to the even one below: 7 becomes 6, and 6 stays 6.
    /// </summary>
    public static uint ClearLowBit(uint value)
    {
        return value & 0xFFFFFFFEu;
    }

    /// <summary>
    /// NaN is caught here before FormatEngineering, which would otherwise print Inf for it.
    /// </summary>
    public static string ToEngineeringString(this double value, int digits = 3)
    {
        if (double.IsNaN(value))
        {
            return "---";
        }
        return EngineeringFormat.FormatEngineering(value, digits);
    }

    public static string ToPrefixedString(this double value, int digits = 3)
    {
        if (double.IsNaN(value))
        {
            return "---";
        }
        return EngineeringFormat.FormatEngineeringLong(value, digits);
    }

    public static string ToCompactString(this double value, int digits = 3)
    {
        if (double.IsNaN(value))
        {
            return "---";
        }
        return EngineeringFormat.FormatCompact(value, digits);
    }

    /// <summary>
    /// No NaN check is needed because an int widens to a double that is always a number.
    /// </summary>
    public static string ToCompactIntString(this int value, int digits = 3)
    {
        return EngineeringFormat.FormatCompact(value, digits);
    }

    public static string ToPlainString(this double value, int digits = 3)
    {
        if (double.IsNaN(value))
        {
            return "---";
        }
        return EngineeringFormat.FormatEngineeringShort(value, digits);
    }
    public static class EngineeringFormat
    {
        public static string FormatBytes(UInt64 bytes)
        {
            string[] units = new string[7]
            {
                "By",
                "KB",
                "MB",
                "GB",
                "TB",
                "PB",
                "HB"
            };
            double size = bytes;
            int i;
            // Divides by 1024 until the size drops below 1024 or the last unit is reached: 1536
            // bytes gives 1.5 KB, and anything past the last unit stays in it with a larger
            // number.
            for (i = 0; i < units.Length - 1 && !(size < 1024.0); size /= 1024.0)
            {
                i++;
            }
            return string.Format("{0} {1}", size.ToString("0.##"), units[i]);
        }

        /// <summary>
        /// Inserts a space before the first letter so a glued suffix splits off ("10k" becomes "10
        /// k"), then collapses runs of whitespace and splits on spaces. Only the first two parts
        /// are used.
        /// </summary>
        public static bool TryParseUnits(string input, out double value)
        {
            double multiplier = 1.0;
            try
            {
                input = input.Trim();
                for (int i = 0; i < input.Length; i++)
                {
                    if (char.IsLetter(input[i]))
                    {
                        input = input.Insert(i, " ");
                        break;
                    }
                }
                input = Regex.Replace(input, "\\s+", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                string[] parts = input.Split(new char[1]
                {
                    ' '
                });
                parts[0] = parts[0].Trim();
                if (parts.Length > 1)
                {
                    parts[1] = parts[1].Trim().ToUpper();
                    string unit = parts[1];
                    if (unit != null)
                    {
                        // The suffix is upper-cased, so "m" and "M" both mean milli here; MEG or
                        // MEGA is needed for 1e6, and an unknown suffix leaves the multiplier at
                        // 1.
                        switch (unit)
                        {
                            case "MEG":
                            case "MEGA":
                                multiplier = 1E+06;
                                break;
                            case "M":
                            case "MILLI":
                                multiplier = 0.001;
                                break;
                            case "K":
                                multiplier = 1000.0;
                                break;
                            case "NANO":
                                multiplier = 1E-09;
                                break;
                            case "PICO":
                                multiplier = 1E-12;
                                break;
                        }
                    }
                }
                // The number is parsed in the current culture. A failed parse leaves value at 0
                // and returns false, and any exception, such as from null input, is caught with
                // the same result.
                if (double.TryParse(parts[0], out value))
                {
                    value *= multiplier;
                    return true;
                }
            }
            catch
            {
                value = 0.0;
            }
            return false;
        }

        public static string ToFiveDigitString(double value)
        {
            return FormatEngineeringShort(value, 5);
        }

        public static string FormatEngineeringShort(double value, int digits)
        {
            // FormatSignificant yields text like "12.3 E3", so splitting on 'E' puts the mantissa
            // in parts[0] and the exponent text in parts[1]. Listed exponents become a suffix; any
            // other, such as 0 or -3, is appended after E.
            string[] parts = FormatSignificant(value, digits).Split(new char[1]
            {
                'E'
            });
            string exponent = parts[1];
            if (exponent != null)
            {
                if (exponent == "12")
                {
                    return parts[0] + " T";
                }
                if (exponent == "9")
                {
                    return parts[0] + " G";
                }
                if (exponent == "-1")
                {
                    return parts[0] + " d";
                }
                if (exponent == "-2")
                {
                    return parts[0] + " c";
                }
                if (exponent == "6")
                {
                    return parts[0] + " MEG";
                }
                if (exponent == "3")
                {
                    return parts[0] + " K";
                }
            }
            return parts[0] + " E" + Convert.ToInt16(parts[1]);
        }

        /// <summary>
        /// Same table as FormatEngineeringShort, but with full prefix words.
        /// </summary>
        public static string FormatEngineeringLong(double value, int digits)
        {
            string[] parts = FormatSignificant(value, digits).Split(new char[1]
            {
                'E'
            });
            string exponent = parts[1];
            if (exponent != null)
            {
                if (exponent == "12")
                {
                    return parts[0] + " Tera";
                }
                if (exponent == "9")
                {
                    return parts[0] + " Giga";
                }
                if (exponent == "-1")
                {
                    return parts[0] + " deci";
                }
                if (exponent == "-2")
                {
                    return parts[0] + " centi";
                }
                if (exponent == "6")
                {
                    return parts[0] + " Mega";
                }
                if (exponent == "3")
                {
                    return parts[0] + " Kilo";
                }
            }
            return parts[0] + " E" + Convert.ToInt16(parts[1]);
        }

        public static string FormatEngineering(double value, int digits = 3)
        {
            // NaN and both infinities all print as Inf.
            if (double.IsNaN(value))
            {
                return "Inf";
            }
            if (double.IsInfinity(value))
            {
                return "Inf";
            }
            if (double.IsNegativeInfinity(value))
            {
                return "Inf";
            }
            if (double.IsPositiveInfinity(value))
            {
                return "Inf";
            }
            string[] parts = FormatSignificant(value, digits).Split(new char[1]
            {
                'E'
            });
            string exponent = parts[1];
            if (exponent != null)
            {
                if (exponent == "12")
                {
                    return parts[0] + " Tt";
                }
                if (exponent == "9")
                {
                    return parts[0] + " Gg";
                }
                if (exponent == "-1")
                {
                    return parts[0] + " dd";
                }
                if (exponent == "-2")
                {
                    return parts[0] + " cc";
                }
                if (exponent == "6")
                {
                    return parts[0] + " Mm";
                }
                if (exponent == "3")
                {
                    return parts[0] + " Kk";
                }
            }
            return parts[0] + " E" + Convert.ToInt16(parts[1]);
        }

        /// <summary>
        /// Shares the tokenizing of TryParseUnits but compares the suffix case-sensitively: "M"
        /// keeps 1, "m" or "Milli" gives 1e-3, a separate "." or "," gives 1e-6, and anything else
        /// leaves 1.
        /// </summary>
        public static bool TryParseShortUnits(string input, out double value)
        {
            double multiplier = 1.0;
            try
            {
                input = input.Trim();
                for (int i = 0; i < input.Length; i++)
                {
                    if (char.IsLetter(input[i]))
                    {
                        input = input.Insert(i, " ");
                        break;
                    }
                }
                input = Regex.Replace(input, "\\s+", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                string[] parts = input.Split(new char[1]
                {
                    ' '
                });
                parts[0] = parts[0].Trim();
                if (parts.Length > 1)
                {
                    parts[1] = parts[1].Trim();
                    string unit = parts[1];
                    if (unit != null)
                    {
                        if (!(unit == "M"))
                        {
                            if (unit == "m" || unit == "Milli")
                            {
                                multiplier = 0.001;
                            }
                            else if (unit == "." || unit == ",")
                            {
                                multiplier = 1E-06;
                            }
                        }
                        else
                        {
                            multiplier = 1.0;
                        }
                    }
                }
                if (double.TryParse(parts[0], out value))
                {
                    value *= multiplier;
                    return true;
                }
            }
            catch
            {
                value = 0.0;
            }
            return false;
        }

        public static string FormatCompactDefault(double value)
        {
            return FormatCompact(value, 3);
        }

        /// <summary>
        /// Same table as FormatEngineeringShort except that exponent 6 prints as M, which
        /// TryParseSiUnits reads back as 1e6.
        /// </summary>
        public static string FormatCompact(double value, int digits)
        {
            string[] parts = FormatSignificant(value, digits).Split(new char[1]
            {
                'E'
            });
            string exponent = parts[1];
            if (exponent != null)
            {
                if (exponent == "12")
                {
                    return parts[0] + " T";
                }
                if (exponent == "9")
                {
                    return parts[0] + " G";
                }
                if (exponent == "-1")
                {
                    return parts[0] + " d";
                }
                if (exponent == "3")
                {
                    return parts[0] + " K";
                }
                if (exponent == "6")
                {
                    return parts[0] + " M";
                }
                if (exponent == "-2")
                {
                    return parts[0] + " c";
                }
            }
            return parts[0] + " E" + Convert.ToInt16(parts[1]);
        }

        /// <summary>
        /// Unlike the other parsers, an unrecognized suffix returns false here, and M means 1e6. A
        /// suffix of E followed by an integer scales by that power of ten, so "1e3" splits into "1"
        /// and "E3" and yields 1000.
        /// </summary>
        public static bool TryParseSiUnits(string input, out double value)
        {
            double multiplier = 1.0;
            // Set first so the early returns inside the switch still leave value defined.
            value = 0.0;
            try
            {
                input = input.Trim();
                for (int i = 0; i < input.Length; i++)
                {
                    if (char.IsLetter(input[i]))
                    {
                        input = input.Insert(i, " ");
                        break;
                    }
                }
                input = Regex.Replace(input, "\\s+", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                string[] parts = input.Split(new char[1]
                {
                    ' '
                });
                parts[0] = parts[0].Trim();
                if (parts.Length > 1)
                {
                    parts[1] = parts[1].Trim().ToUpper();
                    string unit = parts[1];
                    if (unit == null)
                    {
                        return false;
                    }
                    switch (unit)
                    {
                        case "C":
                            multiplier = 0.01;
                            break;
                        case "D":
                            multiplier = 0.1;
                            break;
                        case "K":
                            multiplier = 1000.0;
                            break;
                        case "M":
                            multiplier = 1E+06;
                            break;
                        case "G":
                            multiplier = 1E+09;
                            break;
                        case "T":
                            multiplier = 1E+12;
                            break;
                        default:
                            if (!unit.StartsWith("E") || !int.TryParse(unit.Substring(1), out int exponent))
                            {
                                return false;
                            }
                            multiplier = Math.Pow(10.0, exponent);
                            break;
                    }
                }
                if (double.TryParse(parts[0], out value))
                {
                    value *= multiplier;
                    return true;
                }
            }
            catch
            {
                value = 0.0;
            }
            return false;
        }

        public static string FormatSignificant(double value, int digits)
        {
            // The loop body always returns on its first pass, so the loop only guards against
            // digits of zero or less, which reach the throw below.
            while (digits > 0)
            {
                // Rounds to 15 decimal places, so magnitudes below 5e-16 become 0; NaN, and
                // anything that overflows to infinity in the multiplication, is formatted as 0.
                value = Math.Round(value * 1E+15) / 1E+15;
                if (double.IsInfinity(value))
                {
                    value = 0.0;
                }
                else if (double.IsNaN(value))
                {
                    value = 0.0;
                }
                // Scientific format with digits - 1 decimals gives digits significant figures in
                // the current culture: 12345 with 3 digits gives "1.23E+004".
                string[] array = value.ToString("E" + (digits - 1).ToString()).Split(new char[1]
                {
                    'E'
                });
                int exponent;
                // Moves the exponent to the multiple of three at or below it, keeping the mantissa
                // from 1 up to below 1000: -1 and -2 go to -3, -3 stays, -4 goes to -6, and 4 goes
                // to 3.
                if (array[1][0] == '-')
                {
                    exponent = 3 * (int)Math.Ceiling((Convert.ToInt16(array[1]) + 1) / 3.0) - 3;
                }
                else
                {
                    exponent = 3 * (Convert.ToInt16(array[1]) / 3);
                }
                // The mantissa absorbs the exponent difference: 1.23 × 10^(4 - 3) = 12.3.
                double mantissa = Convert.ToDouble(array[0]) * Math.Pow(10.0, Convert.ToDouble(array[1]) - exponent);
                string text = string.Format("{0:G15}", mantissa);
                int digitCount = 0;
                // Keeps at most digits digit characters, skipping the '.' or ',' the current
                // culture uses. G15 has already dropped trailing zeros, so 4.70 becomes "4.7" and
                // is not padded back.
                for (int i = 0; i < text.Length; i++)
                {
                    if (text[i] == '.' || text[i] == ',')
                    {
                        continue;
                    }
                    digitCount++;
                    if (digitCount >= digits)
                    {
                        text = text.Substring(0, i + 1);
                        break;
                    }
                }
                return text + " E" + exponent;
            }
            throw new InvalidOperationException("Number of digits must be greater than zero");
        }
    }

}
