/*
 * Builds a fixed key-to-text table once in the static constructor and serves it through Lookup,
 * which returns an empty string for unknown keys. Keys are grouped by prefix: info_ for
 * explanatory step text, txt_ and win_ for labels, and # for alerts.
 */
using System.Collections.Generic;

internal static class StringTable
{
    /// <summary>
    /// Assigned once when the type initializes and never changed afterwards.
    /// </summary>
    private static Dictionary<string, string> entries;

    static StringTable()
    {
        // Dictionary.Add throws on a repeated key, which would make the type initializer fail and
        // every later use of StringTable throw TypeInitializationException, so each key added here
        // must be unique.
        Dictionary<string, string> map = new Dictionary<string, string>();
        // Embedded \n sequences are real line breaks, so the text spans several lines wherever it
        // is displayed.
        map.Add("app_info", "RalleTra Bare Bones App: QA402 Driver Example for .NET\nVersion 0.9.9.6\n\nThis application demonstrates how to connect to and communicate with a QA402 Audio Analyzer using the RalleTra Driver.");
        map.Add("info_step1", "Step 1: Checks if a QA402 Audio Analyzer is connected and establishes USB communications.");
        map.Add("info_step1_1", "You can only connect to one QA402 at a time. If you have multiple QA402's\nconnected to your computer, you will need to provide the serial number\nof the QA402 you want to connect to.");
        // The leading \n puts a blank line before this step when the texts are shown in sequence.
        map.Add("info_step2", "\nStep 2: Loads compensation info if needed, and prepares some test signal variables.");
        map.Add("info_step2_1", "Load a .csv format compensation (calibration) file to correct for amplitude differences at different test frequencies.\nLoad the external loopback compensation file for accurate distortion measurements.");
        map.Add("info_step2_2", "The frequency offset is a correction value for frequency so the FFT bins are sampled in the correct frequency.\n(FFTBinWidth x BinCenter), 0.1465. Calc and Set the FrequenceOffset using the CalcFreqOffset() and SetFreqOffset().");
        map.Add("info_step2_3", "Frequency.  The frequency to do the measurements on. Will be adjusted to accommodate the frequency offset.");
        map.Add("info_step2_4", "When calibrating with the internal or external loopback, use a test signal amplitude that is\nhigher than you intend to calibrate so that the calibrated peak value is above 0.\ntypically -5 dBV is used, since the Generator max is usually around +18 dBV.\nWe then can use normal Generator amplitudes (eg 8 dBV or +10 dBu) for our tests.");
        map.Add("info_step3", "Step 3: Configures the QA402 Analyzer for a specific frequency and generator test signal amplitude.");
        map.Add("info_step3_1", "The QA402 will automatically calibrate its hardware for best accuracy.\nYou can watch the front panel OVERLOAD LED to see when calibration is happening.\nThis calibration sequence may take considerable time if you connected many instruments directly bypassing relays.");
        map.Add("info_step3_2", "Each time the analyzer hardware is calibrated, the following informative information is displayed:\nclb1: |R1-V|, vip1: R1 - V, clb2: |R2 - V|, vip2: R2 - V\nV is the calibration reference voltage you chose earlier - typically 1V.");
        map.Add("info_step3_3", "R1 is the hardware measured value of the voltage sent to the analyzer's input RangedChannel, and\nV is the calibration reference voltage you chose earlier - typically 1V.");
        map.Add("info_step3_4", "Alert if the calib1 or calib2 values are out of range. Voltage readings should be very close to 0.");
        map.Add("info_step4", "Step 4: Generates and outputs a test signal at the specified frequency and amplitude for 1 second.\nThe test signal is a known quantity created by the QA402 generator to confirm the\nfrequency and amplitude of the analyzer.\nThe test signal will be what you measure in step 5.");
        map.Add("info_step5", "Step 5: Measures the test signal on the analyzer input.");
        map.Add("info_step5_1", "Samples the analyzer input. Computes a times series and an FFT.");
        map.Add("info_step5_2", "Calculates the rms value of the time series.\nDoes the appropriate dbVolts Calculation.\nConverts the values to string using consistent format3 rounding.");
        map.Add("info_step5_3", "Updates the Analyzer Result string builder with maximum significance and calls the Invoke Method.\nThis method puts the formattedRms variable as text in the Text box on the windows gui form.");
        map.Add("info_step5_4", "returns the corresponding volts measured by the QA402 for the specified dbVolts value.");
        map.Add("info_step5_5", "Calculates vpeak from vrms, apply amplitude compensation, then calculates dbVPeak.");
        map.Add("info_step5_6", "Calculates the specified order HD and returns the appropriate dBr value after applying compensation.");
        map.Add("info_step5_7", "Calculates HD using THD method.  Applies external loopback compensation for accurate amplitude measurements.");
        map.Add("info_step5_8", "Creates a logo for the plot. puts it in the right top corner. Colors the plot background.\nPuts the frequency in the bottom center. Adds a user message to the bottom right.\nDisplays the vertical measurement value of interest in the bottom left.\nAdds grid and sets the axis series colors.\nPutting all pixels in the picteurBox will recreate the zed graph plot.");
        map.Add("info_step6", "Step 6: Disconnect from RalleTra device.");
        // Labels ending in a colon and a space expect the caller to append a value directly, e.g.
        // a millisecond count.
        map.Add("info_elapsed_sample", "Sample Elapsed Time (milliseconds): ");
        map.Add("info_elapsed_total", "Total Elapsed Time (milliseconds): ");
        map.Add("info_d_rms_results", "Analyzer Result: dBv rms: ");
        map.Add("info_v_rms_results", "Measured Input = \nVrms: ");
        map.Add("info_v_peak_cal", "Generator Amplitude = \nVpeak (Cal): ");
        map.Add("info_v_peak_mea", "Vpeak (Mea): ");
        // The padding spaces after the colon line up values appended to neighbouring labels;
        // changing them shifts the display.
        map.Add("info_thdn_mea", "THD+N mea dBr:  ");
        map.Add("info_thd_mea", "THD   mea dBr:  ");
        map.Add("info_mea_freq", "Measured Fundamental =\nFreq:   ");
        map.Add("info_h2_label", "HD2  mea dBr: ");
        map.Add("info_h3_label", "HD3  mea dBr: ");
        map.Add("info_h4_label", "HD4  mea dBr: ");
        map.Add("info_snr", "SNR   mea dBr:  ");
        // The win_ values are delimiter-style fragments rather than sentences, so callers likely
        // split or concatenate them.
        map.Add("win_input", "InputAmplE::");
        map.Add("win_output", "OutputAmplE::");
        map.Add("win_frequency", "::Hz::");
        map.Add("txt_mea_freq", "Measured Frequency =\nFreq:      ");
        map.Add("txt_dbv_peak", "InputAmplE:       ");
        map.Add("txt_dbv_rms", "dbV rms:  ");
        // These txt_ values repeat several info_ texts under other keys, so changing one wording
        // does not change its twin.
        map.Add("txt_vrms_input", "Measured Input = \nVrms: ");
        map.Add("txt_vpeak_cal", "Generator Amplitude = \nVpeak (Cal): ");
        map.Add("txt_vpeak_mea", "Vpeak (Mea): ");
        map.Add("txt_thdn_mea", "THD+N mea dBr:  ");
        map.Add("txt_thd_mea", "THD mea dBr:  ");
        map.Add("txt_TIME_DOMAIN", "Start time domain");
        map.Add("txt_FREQUENCY_DOMAIN", "Start frequency domain");
        // The # is part of the key, so Lookup must be called with the exact string including it.
        map.Add("#alert_connect", "Connect USB and Run Driver Before Activating This GUI Interface!");
        map.Add("#alert_bins", "Something Wrong With The FFT Bins");
        map.Add("txt_COMPENSATION", "Start Verification");
        map.Add("info_compensation", "QA402 Compensation (Cal) File");
        // The map is published only after every Add succeeds, so entries is never left partly
        // filled.
        entries = map;
    }

    public static string Lookup(string key)
    {
        // Comparison uses the default ordinal, case-sensitive string comparer; a null key makes
        // TryGetValue throw ArgumentNullException rather than return the empty string.
        return entries.TryGetValue(key, out var value) ? value : ""; // Return an empty string if the key is not found
    }
}
