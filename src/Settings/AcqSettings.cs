using System;
using System.Linq;

namespace RalleTra
{
    /// <summary>
    /// Master class that holds important device settings
    /// </summary>
    public class AcqSettings
    {
        /// <summary>
        /// Capture buffer size in samples.
        /// Buffer size must be a power of 2.
        /// The buffer size has a significant impact on FFT results. Larger buffers can allow for finer frequency resolution.
        /// The downside is they take longer to process, so use the smallest size that will give you the results you need.
        /// </summary>
        public int BufferSize
        {
            get { return _bufferSize; }
            set
            {
                // Out-of-range values are pulled to the nearest bound before the power-of-two
                // check, so only in-range values that are not powers of two throw.
                value = (int)Utils.Clamp(value, AppDefaults.MaxBufferSize, AppDefaults.MinBufferSize);

                // A rejected value throws before the assignment below, so the previous buffer size
                // stays in effect.
                if (Utils.IsValidBufferSize((uint)value) == false)
                {
                    throw new CalibrationException("Buffer size must be a power of two");
                }
                // The bin width in RateToBufferRatio follows from this value. For example, at
                // 48000 Hz a 4096-sample buffer gives 48000 / 4096 ≈ 11.72 Hz per bin, and 2048
                // samples gives 23.4375 Hz.
                _bufferSize = value;
            }
        }

        /// <summary>
        /// Resolution, or width of one FFT bin, in Hz.
        /// </summary>
        internal double RateToBufferRatio => (double)SampleRate / (double)_bufferSize;

        /// <summary>
        /// Sample rate to use for acquiring and replaying samples.
        /// </summary>
        public int SampleRate
        {
            get { return _sampleRate; }
            set 
            { 
                // Only rates listed by the engine are accepted. Unlike the buffer size, the value
                // is not clamped, so any unlisted rate throws and the old rate is kept.
                if(AppState.Engine.SampleRates.Contains(value) == false)
                {
                    throw new CalibrationException(string.Format(Strings.ProvideValidSampling, value));
                }
                // Changing the rate also changes the bin width in RateToBufferRatio, even with the
                // same buffer size.
                _sampleRate = value;
            }
        }

        /// <summary>
        /// Maximum input value. All values are in dBV.
        /// </summary>
        public int MaxInput = AppState.Engine.AllBins.Max();

        /// <summary>
        /// Window type to use for FFT operations.
        /// </summary>
        public WindowTypes WindowType = WindowTypes.FlatTop;

        /// <summary>
        /// Number of pre-trigger samples
        /// </summary>
        public int PreBuf = 2048;

        /// <summary>
        /// Number of post-trigger samples
        /// </summary>
        public int PostBuf = 2048;

        /// <summary>
        /// Number of averages.
        /// </summary>
        public int Averaging;

        /// <summary>
        /// Generator 1 switch
        /// </summary>
        public bool SigGen1Enabled = false;

        /// <summary>
        /// X-axis frequeincy for generator 1.
        /// If 'SigGen1FreqIncUseHz' is true this value represents a constant value in Hz.
        /// If 'SigGen1FreqIncUseHz' is false, this value represents a starting frequency
        /// from which frewuencies will be incremented by 'SigGen1FreqInc'.
        /// </summary>
        public double SigGen1FreqHz = 1000;

        /// <summary>
        /// Value to increment Generator 1 for sweeps.
        /// If 'SigGen1FreqIncUseHz' is true, this value represents absolute Hz to
        /// increment for frequency sweeps.
        /// If 'SigGen1FreqIncUseHz' is false, this value represents an increment in units
        /// of "frequency-per-octave" - 1/1 being a full octave, 1/3 being 1/3 of an octave, etc.
        /// '1' results in an exact octave, '3' results in third of an octave, etc.
        /// </summary>
        public double SigGen1FreqInc = 1000;

        /// <summary>
        /// True if the Generator 1 increment is specified in Hz
        /// </summary>
        public bool SigGen1FreqIncUseHz = false;

        /// <summary>
        /// True if the Generator 2 increment is specified in Hz
        /// </summary>
        public bool SigGen2FreqIncUseHz;

        public double InputGainDB;

        public double OutputGainDB;

        public FreqResponseType FrType;

        public double FrWindowSec;

        /// <summary>
        /// Generator 1 value. Use for single-frequency response.
        /// </summary>
        private double _sigGen1AmpDbv = -10;

        /// <summary>
        /// Generator 1 amplitude. Use for single-frequency response.
        /// Value is always specified in dBV.
        /// </summary>
        public double SigGen1AmpDbv
        {
            get { return _sigGen1AmpDbv; }
            set
            {
                // Values outside the range are silently limited rather than rejected. The upper
                // bound is the engine's largest gain step, read on every set, and the lower bound
                // is -130 dBV.
                value = Utils.Clamp(value, AppState.Engine.GainSteps.Max(), -130);
                _sigGen1AmpDbv = value;
            }
        }

        /// <summary>
        /// Increment amount, for sweep operations, in dB, for Gen 1
        /// </summary>
        public double SigGen1AmpInc = 1;

        /// <summary>
        /// Frequency increment for Gen 1, in fractions of an octave
        /// </summary>
        public int SigGen1FreqIncOneOverOctaves = 2;


        /// <summary>
        /// Generator 2 switch
        /// </summary>
        public bool SigGen2Enabled = false;

        /// <summary>
        /// Generator 2 value. Use for single-frequency response.
        /// Value is always specified in Hz.
        /// </summary>
        public double SigGen2FreqHz = 2000;

        /// <summary>
        /// Generator 2 value. Use for single-frequency response.
        /// </summary>
        public double SigGen2AmpDbv = -20;

        /// <summary>
        /// Increment amount, for sweep operations, in dB, for Gen 2
        /// </summary>
        public double SigGen2AmpIncDb = 1;

        /// <summary>
        /// Increment amount, for sweep operations, in Hz, for Gen 2
        /// </summary>
        public double SigGen2FreqInc = 1000;

        /// <summary>
        /// Frequency increment for Gen 2, in fractions of an octave
        /// </summary>
        public double SigGen2FreqIncOneOverOctaves = 2;

        /// <summary>
        /// True if freq should be rounded to non resonant freqs
        /// </summary>
        public bool RoundFreqs = true;

        /// <summary>
        /// Amplitude for chirp generator
        /// </summary>
        public double SigGenExpoChirpAmpDbv = -12;

        /// <summary>
        /// Amplitude for White noise generator
        /// </summary>
        public double SigGenWhiteNoiseAmpDbv = -12;

        /// <summary>
        /// How loud are the tones
        /// </summary>
        public double SigGenMultitoneAmpDbv = -50;

        /// <summary>
        /// How many tones in a frequency sweep
        /// </summary>
        public int SigGenMultitoneTonesPerOctave = 5;

        /// <summary>
        /// Mute left or right source
        /// </summary>
        public MutingType Muting = MutingType.MuteNone;

        public OutputSources OutputSource = OutputSources.Sine;

        /// <summary>
        /// Capture buffer size in samples.
        /// </summary>
        private int _bufferSize = AppDefaults.FftLength;

        /// <summary>
        /// Sample rate to use for acquiring and replaying samples.
        /// </summary>
        private int _sampleRate = AppDefaults.SampleRate;

        public AcqSettings CloneIt()
        {
            // This is a shallow copy that does not go through the property setters, so the copy
            // keeps the current values as they are, with no clamping or validation. Any
            // reference-type field would be shared between the original and the copy.
            return (AcqSettings)this.MemberwiseClone();
        }


    }
}
