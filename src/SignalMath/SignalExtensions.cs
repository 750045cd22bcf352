/*
 * Provides array extension methods for signal generation and spectral processing, most of them
 * returning a new array and leaving the input untouched. Real signals are plain double arrays,
 * while complex spectra use an interleaved layout with real and imaginary (or magnitude and phase)
 * values in alternating slots, so complex methods step by two. ToComplexInterleaved enters this
 * layout, and GetRealParts, ToMagnitudes or ToPhases leave it; AlignPeak chains them with
 * CircularShift. ZeroBand and ApplyHalfWindow write into the caller's array.
 */
using System;
using System.Linq;
using System.Numerics;
using RalleTra;

internal static class SignalExtensions {

    // Add a cosine to an array
    public static double[] AddCosineComponent(this double[] a, int sampleRate, double amplitude, double frequency, double phase) {
        // Sample i sits at time i / sampleRate, so with sampleRate 48000 and frequency 1000 one
        // cycle spans 48 samples; phase is in radians.
        double[] tempArray = (double[])a.Clone();
        for (int i = 0; i < a.Length; i++) {
            tempArray[i] += amplitude * Math.Cos((2.0 * Math.PI * frequency * i / sampleRate) + phase);
        }
        return tempArray;
    }

    // Add random noise to an array
    public static double[] AddRandomNoise(this double[] a, double noiseLevel) {
        // Seeding from a fresh Guid hash gives a different sequence on each call; each offset is
        // uniform over [-noiseLevel/2, noiseLevel/2).
        Guid guid = Guid.NewGuid();
        Random random = new Random(guid.GetHashCode());
        double[] temp = a.Copy();

        for (int i = 0; i < temp.Length; i++) {
            temp[i] = temp[i] + ((random.NextDouble() * noiseLevel) - (noiseLevel / 2.0));
        }
        return temp;
    }

    public static double[] Quantize(this double[] a, double bits) {
        double[] temp = a.Copy();
        // Input is first clipped to the range -1 to 1.
        temp = temp.ClampMagnitude(1.0);

        // For bits = 16, every sample is lowered by 1/65536, half a step, then rounded to a
        // multiple of 1/32768.
        double dither = 1 / Math.Pow(2, bits);
        double bitLevels = Math.Pow(2, bits - 1);
        for (int i = 0; i < temp.Length; i++) {
            temp[i] -= dither;
        }
        for (int i = 0; i < temp.Length; i++) {
            temp[i] = Math.Round(temp[i] * bitLevels) / bitLevels;
        }
        return temp;
    }

    // Create a copy of an array
    public static double[] Copy(this double[] a) { return (double[])a.Clone(); }

    // Rotate an array
    public static double[] CircularShift(this double[] a, int k) {
        // Negative k rotates left: k = -1 on length 4 becomes 3.
        if (k < 0) {
            k = a.Length + k;
        }

        // A zero shift returns the caller's array itself, not a copy, so writes to the result also
        // change the input.
        if (k == 0) {
            return a;
        }

        if (k >= a.Length) {
            k = k % a.Length;
        }

        // The last k elements move to the front, e.g. [1,2,3,4] with k = 1 gives [4,1,2,3].
        double[] blockToRotate = new double[a.Length];

        // Get the Copy length of the last pos list
        Array.Copy(a, (a.Length - k), blockToRotate, 0, k);

        // move stuff forward
        Array.Copy(a, 0, blockToRotate, k, a.Length - k);
        return blockToRotate;
    }

    // Shift right
    public static double[] DelayBy(this double[] a, int shiftValue) {
        // Elements move right by shiftValue, the front fills with zeros and the last shiftValue
        // elements drop off; shiftValue must lie between 0 and Length or Array.Copy throws.
        double[] shiftedArray = new double[a.Length];
        Array.Copy(a, 0, shiftedArray, shiftValue, a.Length - shiftValue);
        return shiftedArray;
    }

    // Find the index of the maximum value in an array
    public static int IndexOfMax(this double[] a) {
        // Returns the first index holding the maximum; Linq Max throws on an empty array.
        double maxValue = a.Max();
        for (int i = 0; i < a.Length; i++) {
            var t = a[i];
            if (t == maxValue) {
                return i;
            }
        }

        return -1;
    }

    // Set values outside a range to zero
    public static double[] ZeroRange(this double[] a, int start, int end) {
        double[] temp = a.Copy();
        for (int i = 0; i < a.Length; i++) {
            // Both bounds are inclusive: indices start through end keep their values.
            if (i < start || i > end) {
                temp[i] = 0.0;
            }
        }
        return temp;
    }

    //Convert an array of real numbers into its complex form
    public static double[] ToComplexInterleaved(this double[] a) {
        // Sample i lands at slot 2i as the real part, and slot 2i+1 gets imaginary zero.
        double[] temp = new double[a.Length * 2];
        for (int i = 0; i < a.Length; i++) {
            temp[i * 2] = a[i];
            temp[(i * 2) + 1] = 0.0;
        }
        return temp;
    }

    // Clip an array
    public static double[] ClampMagnitude(this double[] a, double clipPos) {
        double[] temp = a.Copy();

        // Apply clipping
        for (int i = 0; i < temp.Length; i++) {
            if (temp[i] > clipPos) {
                temp[i] = clipPos;
            }

            if (temp[i] < -clipPos) {
                temp[i] = -clipPos;
            }
        }

        return temp;
    }

    // Normalize an array
    public static double[] NormalizeToPeak(this double[] a) {
        double[] temp = a.Copy();

        // The test uses the largest value, not the largest magnitude; at 0.999 or more the gain
        // brings it to 0.999, e.g. 2.0 gives gain 0.4995.
        double maxValue = Math.Abs(a.Max());
        if (maxValue < 0.999) {
            return temp;
        } else {
            temp = temp.Scale(1.0 / maxValue * 0.999);
            return temp;
        }
    }

    // Take the first half of a spectrum, scaling all but the first two values
    public static double[] HalfSpectrumScaled(this double[] a) {
        // For length 8 the result holds 4 values, only indices 2 and 3 scaled by √2.
        double[] result = new double[a.Length / 2];

        for (int i = 2; i < a.Length / 2; i++) {
            result[i] = a[i] * Math.Sqrt(2);
        }

        result[0] = a[0];
        result[1] = a[1];

        return result;
    }

    // This section holds all the FFT/Window stuff

    public static double[] ApplyWindow(this double[] a, WindowTypes windowType) {
        // A window type matched by no branch below leaves this all-zero array as the result.
        double[] tempArray = new double[a.Length];


        if (windowType == WindowTypes.Bartlett) {

            // Triangle over k = Length - 1, zero at both ends and 1 at the centre, e.g. Length 5
            // gives 0, 0.5, 1, 0.5, 0.
            double k = a.Length - 1;


            // Bartlett
            for (int i = 0; i < a.Length; i++) {
                tempArray[i] = a[i] * (2.0 / k * ((k / 2.0) - Math.Abs(i - (k / 2.0))));
            }
        } else if (windowType == WindowTypes.Hamming) {
            // Hamming
            double angleStep = 2.0 * Math.PI / (a.Length - 1);
            for (int i = 0; i < a.Length; i++) {
                tempArray[i] = (0.54 - 0.46 * Math.Cos(angleStep * i)) * a[i];
            }
        } else if (windowType == WindowTypes.Hann) {
            // Hann
            double angleStep = 2.0 * Math.PI / (a.Length - 1);
            for (int i = 0; i < a.Length; i++) {
                tempArray[i] = (0.5 - 0.5 * Math.Cos(angleStep * i)) * a[i];
            }
        } else if (windowType == WindowTypes.FlatTop) {
            // Flat top

            double angleStep = 2.0 * Math.PI / (a.Length - 1);
            for (int i = 0; i < a.Length; i++) {
                // Five-term flat-top sum; at i = 0 the weight is 1 - 1.93 + 1.29 - 0.388 + 0.032 =
                // 0.004.
                tempArray[i] = a[i] * (1.0 - 1.93 * Math.Cos(1 * angleStep * i)
                + 1.29 * Math.Cos(2 * angleStep * i)
                 - 0.388 * Math.Cos(3 * angleStep * i)
                 + 0.032 * Math.Cos(4 * angleStep * i));
            }           
        } else if (windowType == WindowTypes.Rectangle) { 
                tempArray = a.Copy();
        }
        return tempArray;
    }

    public static double[] ToNormalizedMagnitudes(this double[] a) {
        double[] temp = new double[a.Length / 2];
        for (int i = 0; i < a.Length / 2; i++) {
            // Divides by the square root of the interleaved length, so 512 complex values (1024
            // slots) are scaled by 1/32.
            Complex cplx = new Complex(a[i * 2], a[i * 2 + 1]);
            temp[i] = cplx.Magnitude / Math.Sqrt(a.Length);
        }
        return temp;
    }

    public static double[] ApplyUnitaryScale(this double[] a) {
        double[] temp = new double[a.Length];
        // Same 1/√(interleaved length) factor as ToNormalizedMagnitudes but keeps the complex
        // pairs; a zero-phase polar factor is a plain real multiplier.
        Complex rms = Complex.FromPolarCoordinates(1.0 / Math.Sqrt((a.Length)), 0.0);

        for (int i = 0; i < a.Length; i += 2) {
            
            double real = a[i];
            double imag = a[i + 1];

            Complex cAmp = new Complex(real, imag);

            cAmp *= rms;

            temp[i] = cAmp.Real;
            temp[i + 1] = cAmp.Imaginary;
        }
        return temp;
    }

    public static double[] ToMagnitudes(this double[] a) {
        double[] temp = new double[a.Length / 2];
        for (int i = 0; i < a.Length / 2; i++) {
            Complex cplx = new Complex(a[i * 2], a[i * 2 + 1]);
            temp[i] = cplx.Magnitude;
        }

        return temp;
    }

    public static double[] ToPhases(this double[] a, bool Skip = false) {
        double[] temp = new double[a.Length / 2];

        for (int i = 0; i < a.Length / 2; i++) {
            // With Skip set, a bin whose real or imaginary part is smaller than 1e-9 in size gets
            // phase 0 instead of its computed phase.
            if (Skip && (Math.Abs(a[i * 2]) < 1e-9 || Math.Abs(a[i * 2 + 1]) < 1e-9)) {
                temp[i] = 0.0;
                continue;
            }

            Complex cplx = new Complex(a[i * 2], a[i * 2 + 1]);
            temp[i] = cplx.Phase;
        }

        return temp;
    }

    public static double[] GetRealParts(this double[] a) {
        double[] temp = new double[a.Length / 2];
        for (int i = 0; i < a.Length / 2; i++) {
            // Even slots hold real parts; the output is half the input length.
            temp[i] = a[i * 2];
        }
        return temp;
    }

    public static double[] GetImaginaryParts(this double[] a) {
        double[] temp = new double[a.Length / 2];
        for (int i = 0; i < a.Length / 2; i++) {
            // Odd slots hold imaginary parts.
            temp[i] = a[i * 2 + 1];
        }
        return temp;
    }

    public static double[] AlignPeak(this double[] a) {
        double[] temp = a.ToComplexInterleaved();
        // The imaginary parts are zero here, so this is the first sample with the largest absolute
        // value.
        int shiftIndex = (temp.Copy().ToNormalizedMagnitudes().IndexOfMax());

        // Shifting by 2 - 2m slots moves sample m to index 1: for m = 3 the shift is -4 slots, two
        // samples left.
        int shiftValue = 2 - 2 * shiftIndex;
        return temp.CircularShift(shiftValue).GetRealParts();
    }

    public static double[] Scale(this double[] a, double gain) {
        // Unity gain still returns a copy, so the result is a new array in both branches.
        if (gain == 1) {
            return a.Copy();
        }

        double[] temp = new double[a.Length];

        for (int i = 0; i < a.Length; i++) {
            temp[i] = a[i] * gain;
        }

        return temp;
    }

    public static double[] MultiplyComplex(this double[] a, double[] b) {
        double[] temp = new double[a.Length];
        // Both arrays are interleaved complex; b must be at least as long as a.
        for (int i = 0; i < a.Length; i += 2) {
            Complex cplx = new Complex(a[i], a[i + 1]);
            Complex cplx2 = new Complex(b[i], b[i + 1]);
            Complex cplx3 = cplx * cplx2;
            temp[i] = cplx3.Real;
            temp[i + 1] = cplx3.Imaginary;
        }
        return temp;
    }

    public static double[] MultiplyPolar(this double[] a, double[] b) {
        double[] temp = new double[a.Length];
        for (int i = 0; i < a.Length; i += 2) {
            // Pairs are read as magnitude and phase; the product's phase comes back wrapped to
            // (-π, π], e.g. phases 3 and 1 give 4 - 2π ≈ -2.28.
            Complex cplx = Complex.FromPolarCoordinates(a[i], a[i + 1]);
            Complex cplx2 = Complex.FromPolarCoordinates(b[i], b[i + 1]);
            Complex cplx3 = cplx * cplx2;
            temp[i] = cplx3.Magnitude;
            temp[i + 1] = cplx3.Phase;
        }
        return temp;
    }

    public static double[] ToPolar(this double[] a) {
        double[] temp = new double[a.Length];
        for (int i = 0; i < a.Length; i += 2) {
            double real = a[i];
            double imag = a[i + 1];

            Complex cplx = new Complex(real, imag);

            // Each pair becomes magnitude and phase in radians, the layout FromPolar and
            // MultiplyPolar read.
            temp[i] = cplx.Magnitude;
            temp[i + 1] = cplx.Phase;
        }
        return temp;
    }

    public static double[] FromPolar(this double[] a) {
        double[] temp = new double[a.Length];
        for (int i = 0; i < a.Length; i += 2) {

            Complex cplx = Complex.FromPolarCoordinates(a[i], a[i + 1]);

            temp[i] = cplx.Real;
            temp[i + 1] = cplx.Imaginary;
        }
        return temp;
    }

    public static double[] SquareRoot(this double[] a) {
        double[] temp = new double[a.Length];
        for (int i = 0; i < temp.Length; i++) {
            temp[i] = Math.Sqrt(a[i]);
        }
        return temp;
    }


    public static double[] DivideComplex(this double[] a, double[] b) {
        double[] temp = new double[a.Length];

        for (int i = 0; i < a.Length; i += 2) {

            Complex cplx = new Complex(a[i], a[i + 1]);
            Complex cplx2 = new Complex(b[i], b[i + 1]);
            Complex cplx3 = Complex.Divide(cplx, cplx2);

            temp[i] = cplx3.Real;
            temp[i + 1] = cplx3.Imaginary;
        }
        return temp;
    }

    public static double[] ZeroBand(this double[] a, int start, int end) {
        // Unlike ZeroRange, this writes into the caller's array and returns that same instance.
        for (int i = 0; i < a.Length; i++) {
            if (i < start || i > end) {
                a[i] = 0;
            }
        }
        return a;
    }

    public static double[] ApplyHalfWindow(this double[] a, int start, int end) {
        double[] temp = a.ZeroBand(start, end);

        // k = end - Length/2 samples of a falling Hann half-window are applied from the midpoint;
        // end below Length/2 makes k negative and the allocation throws.
        int k = end - (a.Length / 2);

        double[] window = new double[k];

        // With Length 8 and end 6, k = 2, the step is 2π/3, and coefficients 0 and 0.75 are
        // reversed to 0.75 and 0 for indices 4 and 5.
        double angleStep = 2.0 * Math.PI / (window.Length * 2 - 1);

        for (int i = 0; i < k; i++) {
            double wCoeff = 0.5 - 0.5 * Math.Cos(angleStep * i);
            window[i] = wCoeff;
        }

        // Invert the window
        Array.Reverse(window);

        for (int i = 0; i < k; i++) {
            // Writes through a, the same array as temp, so the result carries both the zeroing and
            // the window.
            a[i + (a.Length / 2)] *= window[i];
        }
        return temp;
    }

    public static double[] Conjugate(this double[] a) {
        double[] temp = a.Copy();

        for (int i = 0; i < a.Length; i += 2) {

            // Negates the imaginary part in each odd slot.
            Complex b = new Complex(a[i], a[i + 1]);
            Complex Conjugate = Complex.Conjugate(b);
            temp[i] = Conjugate.Real;
            temp[i + 1] = Conjugate.Imaginary;
        }
        return temp;
    }


    public static double[] AddComplex(this double[] a, double[] b) {
        double[] temp = new double[a.Length];

        for (int i = 0; i < temp.Length; i += 2) {
            // Adds interleaved pairs slot by slot; b must be at least as long as a.
            temp[i] = a[i] + b[i];
            temp[i + 1] = a[i + 1] + b[i + 1];
        }
        return temp;
    }


    public static double[] ConjugateToPolar(this double[] a) {
        double[] temp = a.Copy();

        for (int i = 0; i < a.Length; i += 2) {

            // Magnitude is kept and phase negated, e.g. phase 0.5 becomes -0.5.
            Complex b = Complex.FromPolarCoordinates(a[i], a[i + 1]);
            Complex Conjugate = Complex.Conjugate(b);
            temp[i] = Conjugate.Magnitude;
            temp[i + 1] = Conjugate.Phase;
        }
        return temp;
    }


    public static double ToDecibels(this double a) {
        // 0.5 gives about -6.02 dB, and 0 gives negative infinity.
        return 20.0 * Math.Log10(a);
    }

    public static double[] ToDecibelSpectrum(this double[] a) {
        double[] temp = (double[])a.Clone();
        for (int i = 0; i < a.Length; i++) {
            temp[i] = 20.0 * Math.Log10(a[i]);
        }
        return temp;
    }

    public static double FromDecibels(this double a) {
        // Inverse of ToDecibels: -6.02 dB returns about 0.5.
        return Math.Pow(10.0, (a / 20.0));
    }

    public static double DegreesToRadians(this double a) {
        return (a / 360.0) * 2.0 * Math.PI;
    }

    public static double[] ToRadiansArray(this double[] a) {
        double[] temp = new double[a.Length];
        for (int i = 0; i < a.Length; i++) {
            temp[i] = a[i].DegreesToRadians();
        }
        return temp;
    }

    public static double RadiansToDegrees(this double a) {
        // π radians gives 180 degrees.
        return ((a / (2.0 * Math.PI)) * 360.0);
    }

    public static double RadiansToTurns(this double a) {
        // π radians is half a turn, 0.5.
        return (a / (2.0 * Math.PI));
    }

    public static double[] ToDegreesArray(this double[] a) {
        double[] temp = new double[a.Length];
        for (int i = 0; i < a.Length; i++) {
            temp[i] = a[i].RadiansToDegrees();
        }
        return temp;
    }
}
