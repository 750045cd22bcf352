using System.Numerics;
using MathNet.Numerics.IntegralTransforms;

// FFT on interleaved arrays (re0, im0, re1, im1, ...).
// Both directions use the unitary scaling 1/sqrt(N), so that HalfSpectrumScaled followed by
// ToNormalizedMagnitudes gives Vrms per bin.
internal static class FftHelpers
{
    public static double[] Fft(double[] interleaved)
    {
        Complex[] data = ToComplexArray(interleaved);
        Fourier.Forward(data, FourierOptions.Default);
        return ToInterleaved(data);
    }

    public static double[] InverseFft(double[] interleaved)
    {
        Complex[] data = ToComplexArray(interleaved);
        Fourier.Inverse(data, FourierOptions.Default);
        return ToInterleaved(data);
    }

    private static Complex[] ToComplexArray(double[] interleaved)
    {
        Complex[] data = new Complex[interleaved.Length / 2];
        for (int i = 0; i < data.Length; i++)
        {
            data[i] = new Complex(interleaved[2 * i], interleaved[2 * i + 1]);
        }
        return data;
    }

    private static double[] ToInterleaved(Complex[] data)
    {
        double[] interleaved = new double[data.Length * 2];
        for (int i = 0; i < data.Length; i++)
        {
            interleaved[2 * i] = data[i].Real;
            interleaved[2 * i + 1] = data[i].Imaginary;
        }
        return interleaved;
    }
}
