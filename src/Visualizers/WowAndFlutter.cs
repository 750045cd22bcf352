/*
 * Measures and plots wow and flutter from captured stereo input by splitting each channel into
 * fixed-size segments, reducing each segment to one value and plotting those values over time. A
 * host calls Start once to create the form, which UpdateGraphLabels and ShowData then write into.
 * ShowData fills a results grid (sample count, resolution, frequency, segment max/min, spread,
 * relative spread, L/R phase) and redraws both curves. Autorange and SetFixedScale set static
 * one-shot flags that the next ShowData call applies to the Y axis and then clears, so the flags
 * are shared by every instance.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using ZedGraph;

namespace RalleTra.Visualizers
{
    public class WowAndFlutter : IVisualizer
    {
        private Form _parentForm;
        private WowAndFlutterForm _form;
        /// <summary>
        /// One-shot request: when set, the next ShowData sizes the Y axis from the measured data
        /// and then clears this flag.
        /// </summary>
        private static bool _autorange = true;
        private static bool _fixedScale = false;
        /// <summary>
        /// Half-span multiplier for the fixed Y axis: the axis covers the rounded left frequency
        /// plus or minus five times this value.
        /// </summary>
        private static double _requestedScale = 1.0;

        #region IVisualizer Implementation
        public string GetMenuName()
        {
            return "Wow And Flutter (ALPHA)";
        }

        /// <summary>
        /// Must run before UpdateGraphLabels or ShowData, because both dereference _form.
        /// </summary>
        public void Start(Form parent)
        {
            // Keep a reference to our parent form
            _parentForm = parent;

            // Create our child visualizer form
            _form = new WowAndFlutterForm();
            _form.Visualizer = this;
            _form.StartPosition = FormStartPosition.Manual;
            // Copying the parent's location opens the child window over the parent's top-left
            // corner.
            _form.Location = parent.Location;

            _form.Show();
        }
        #endregion

        /// <summary>
        /// Writes the graph titles and the unit column of the results grid; rows follow the order
        /// that ShowData advances its row index through, so the two must change together.
        /// </summary>
        internal void UpdateGraphLabels()
        {
            _form.graphControl.GraphPane.Title.Text = "Left Channel Spectra";
            _form.graphControl.GraphPane.XAxis.Title.Text = "Frequency [Hz]";
            _form.graphControl.GraphPane.YAxis.Title.Text = "Amplitude [dBV]";
            _form.graphControl.GraphPane.YAxis.Title.IsVisible= true;

            int idx = 0;
            // Row 0 column 1 is later overwritten by ShowData with the sample count.
            _form.SetCellText(0, idx, "L/R balance");
            _form.SetCellText(1, idx, "dB");
            _form.SetCellText(0, ++idx, "Channel Level");
            _form.SetCellText(1, idx, "dBV");
            _form.SetCellText(2, idx, "dBV");

            _form.SetCellText(0, ++idx, "");
            _form.SetCellText(1, idx, "");
            _form.SetCellText(2, idx, "");

            _form.SetCellText(0, ++idx, "");
            _form.SetCellText(1, idx, "L");
            _form.SetCellText(2, idx, "R");

            _form.SetCellText(0, ++idx, "Frequency");
            _form.SetCellText(1, idx, "Hz");
            _form.SetCellText(2, idx, "Hz");

            _form.SetCellText(0, ++idx, "Max voltage");
            _form.SetCellText(1, idx, "Volts");
            _form.SetCellText(2, idx, "Volts");

            _form.SetCellText(0, ++idx, "Min voltage");
            _form.SetCellText(1, idx, "Volts");
            _form.SetCellText(2, idx, "Volts");

            _form.SetCellText(0, ++idx, "Absolute Distortion");
            _form.SetCellText(1, idx, "Volts");
            _form.SetCellText(2, idx, "Volts");

            _form.SetCellText(0, ++idx, "Relative Distortion");
            _form.SetCellText(1, idx, "%");
            _form.SetCellText(2, idx, "%");

            _form.SetCellText(0, ++idx, "Phase");
            _form.SetCellText(1, idx, "°");
            _form.SetCellText(2, idx, "°");
        }

        internal void ClearVisualizers()
        {
            // Empties the application-wide visualizer collection, not just this instance's state.
            AppState.Visualizers.Clear();
        }

        /// Show the data
        private void ShowSingleData(double fs, double[] data, string name, Color color)
        {
            // Get the X axis data
            InterpolatedCurve ppairs = new InterpolatedCurve();

            for(int i = 0; i< data.Length; i++)
            {
                Point2D p = new Point2D();
                p.X = 1.0/fs * i;
                p.Y = data[i];
                ppairs.Add(p);
            }

            // Add curves
            _form.graphControl.GraphPane.AddCurve(name,
                ArrayHelpers.ToPointList(ppairs), color, SymbolType.None);
        }

        /// <summary>
        /// Requests that the next ShowData fit the Y axis to the data; this cancels any pending
        /// fixed-scale request.
        /// </summary>
        public static void Autorange()
        {
            _autorange = true;
            _fixedScale = false;
        }

        /// <summary>
        /// Requests that the next ShowData use a fixed span around the left frequency; this cancels
        /// any pending autorange.
        /// </summary>
        public static void SetFixedScale(double scale)
        {
            _autorange = false;
            _fixedScale = true;
            _requestedScale = scale;
        }

        #region ShowData
        /// <summary>
        /// Returns false if any step throws, for example Max or Min on an empty segment array,
        /// leaving the grid partly updated.
        /// </summary>
        public bool ShowData(AcqSettings settings, double[] dataOutL, double[] dataOutR, double[] dataInL, double[] dataInR)
        {
            try
            {
                int nfft = 0;
                // Switch window size depending on sample rate
                switch ((int)settings.SampleRate)
                {
                    case 48000:
                        nfft = 128;
                        break;
                    default:
                        nfft = 512;
                        break;
                }

                _form.SetCellText(1, 0, dataInL.Length.ToString());
                int i = 0;
                // Row 1 shows 2·fs/N; for example, 96000 samples at 48000 Hz gives 1.00.
                _form.SetCellText(1, ++i, (2d*settings.SampleRate/dataInL.Length).ToString("F2") + "");

                // Set frequency values
                i += 3;
                double freqL = WowFlutterMath.EstimateFrequency(ArrayHelpers.ToTimeSeries(dataInL, 1d / settings.SampleRate));
                double freqR = WowFlutterMath.EstimateFrequency(ArrayHelpers.ToTimeSeries(dataInR, 1d / settings.SampleRate));
                _form.SetCellText(1, i, freqL.ToString("F6") + "");
                _form.SetCellText(2, i, freqR.ToString("F6") + "");

                // Break up into chunks
                double[] chunksL = WowFlutterMath.ComputeSegmentValues(ArrayHelpers.ToTimeSeries(dataInL, 1d / settings.SampleRate), nfft);
                double[] chunksR = WowFlutterMath.ComputeSegmentValues(ArrayHelpers.ToTimeSeries(dataInR, 1d / settings.SampleRate), nfft);

                // Get and set max/min
                _form.SetCellText(1, ++i, chunksL.Max().ToString("F6") + "");
                _form.SetCellText(2, i, chunksR.Max().ToString("F6") + "");
                _form.SetCellText(1, ++i, chunksL.Min().ToString("F6") + "");
                _form.SetCellText(2, i, chunksR.Min().ToString("F6") + "");

                // Get the standard deviation of all Max values
                SeriesStatistics.ComputeMeanAndStdDev(chunksL.ToList(), out _, out double rmsDistortionL);
                SeriesStatistics.ComputeMeanAndStdDev(chunksR.ToList(), out _, out double rmsDistortionR);
                var sqrt2 = Math.Sqrt(2);
                // Multiplying by 2/√2 scales the standard deviation by √2; for example, 0.01
                // becomes about 1.414E-002.
                double rmsAbsDistortionL = rmsDistortionL * 2 / sqrt2;
                double rmsAbsDistortionR = rmsDistortionR * 2 / sqrt2;
                _form.SetCellText(1, ++i, rmsAbsDistortionL.ToString("E3") + "");
                _form.SetCellText(2, i, rmsAbsDistortionR.ToString("E3") + "");
                // Dividing by each channel's own estimated frequency and multiplying by 100 gives
                // a percentage; a frequency of 0 yields infinity or NaN rather than an exception.
                _form.SetCellText(1, ++i, (rmsAbsDistortionL/ freqL*100).ToString("F3") + "%");
                _form.SetCellText(2, i, (rmsAbsDistortionR/ freqR*100).ToString("F3") + "%");

                // Set phase

                double zeroCrossingL = WowFlutterMath.FindZeroCrossingX(ArrayHelpers.ToTimeSeries(dataInL, 1d / settings.SampleRate), 0);

                // The lag from the left zero crossing to the next right crossing is divided by the
                // left period and scaled to degrees; for example, a 0.25 ms lag at 1000 Hz gives
                // 90°.
                double phase = ( WowFlutterMath.FindZeroCrossingX(ArrayHelpers.ToTimeSeries(dataInR, 1d / settings.SampleRate), zeroCrossingL) - zeroCrossingL) / (1 / freqL) * 360;

                // Adjust into -180 to 180 range
                while (phase < -180)
                    phase += 360;

                while (phase > 180)
                    phase -= 360;

                // The left channel is the phase reference, so it always shows zero.
                _form.SetCellText(1, ++i, 0.ToString("F12") + "°");
                _form.SetCellText(2, i, phase.ToString("F12") + "°");

                // Clear existing
                _form.graphControl.GraphPane.CurveList.Clear();

                ShowSingleData(settings.SampleRate/nfft, chunksL, "Left Max", Color.Blue);
                ShowSingleData(settings.SampleRate/nfft, chunksR, "Right Max", Color.Red);
                ((LineItem)_form.graphControl.GraphPane.CurveList[0]).Line.Width = 2;
                ((LineItem)_form.graphControl.GraphPane.CurveList[1]).Line.Width = 2;

                if (_autorange)
                {
                    // Math.Ceiling(1.10) is 2, so the half-span is a whole number of at least 2;
                    // for example, a spread of 0.3 gives 2, so at a left frequency of 1000.4 the
                    // axis runs from 998 to 1002.
                    var amp = Math.Max(Math.Ceiling(1.10), Math.Ceiling(rmsAbsDistortionL*1));

                    amp = Math.Round(amp*10)/10;

                    _form.graphControl.GraphPane.YAxis.Scale.Max = Math.Round(freqL) + amp;
                    _form.graphControl.GraphPane.YAxis.Scale.Min = _form.graphControl.GraphPane.YAxis.Scale.Max - 2*amp;
                    _form.graphControl.AxisChange();

                    _autorange = false;
                }

                if (_fixedScale)
                {
                    // With a scale of 0.2 and a left frequency of 3150, the axis runs from 3149 to
                    // 3151.
                    _form.graphControl.GraphPane.YAxis.Scale.Max = Math.Round(freqL) + _requestedScale * 5;
                    _form.graphControl.GraphPane.YAxis.Scale.Min = Math.Round(freqL) - _requestedScale * 5;
                    _form.graphControl.AxisChange();
                    _fixedScale = false;
                }
                _form.graphControl.Invalidate();
            }
            catch
            {
                return false;
            }

            return true;
        }
        #endregion

        #region Filters
        /// <summary>
        /// Second-order notch: the numerator A, C2, A places zeros at ±2π·notchFreq/samplingFreq on
        /// the unit circle, and D1 and D2 place poles at radius R at the same angle. A larger R
        /// narrows the notch.
        /// </summary>
        public double[] IIRNotch(double[] data, double notchFreq, double samplingFreq)
        {
            double[] filtered = new double[data.Length];
            double R = 0.995;
            var cosArg = 2.0 * Math.PI * notchFreq / samplingFreq;
            var cosCalc = Math.Cos(cosArg);
            var A = (1.0 - R) * (1.0 - R)/(2.0*(Math.Abs(cosCalc)+1)) + R;

            var C2 = -2.0 * cosCalc * A;
            var D1 = -2.0 * cosCalc * R;
            var D2 = R * R;

            double yn = 0.0;
            double y_ = 0.0;
            double y__ = 0.0;
            double xn_ = 0;
            double xn__ = 0;
            double xn___ = 0;
            
            for (int n = 0; n < data.Length; n++)
            {

                // The history holds inputs up to n−1 when yn is computed, so each output uses
                // x[n−1], x[n−2] and x[n−3] and lags the input by one sample.
                yn = A * xn__ + C2 * xn___ + A * xn_ - D1 * y__ - D2 * y_;

                y_ = y__;
                y__ = yn;

                xn_ = xn___;
                xn___ = xn__;
                xn__ = data[n];

                // The output is limited to ±1. Clipping happens after yn is saved into the
                // feedback history, so the recursion still sees the unclipped value.
                if (yn > 1)
                    yn = 1;
                else if (yn < -1)
                    yn = -1;

                // The float cast drops precision before the value is stored back as a double.
                filtered[n] = (float)yn;
            }

            return filtered;
        }

        #endregion
    }
}
