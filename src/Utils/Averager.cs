/*
 * Keeps one running, element-wise average that every caller shares. AccumulateAverage runs
 * amplitude through ToPolar and ConjugateToPolar, multiplies it with ToPolar of phase, converts
 * the product back with FromPolar, feeds it to the static Accumulator and replaces amplitude with
 * the mean so far. ResetAverage starts a new average.
 */
using System;
using System.Linq;

internal static class Averaging
{
    public static void ResetAverage()
    {
        accumulator.Reset();
    }

    public static void AccumulateAverage(ref double[] amplitude, ref double[] phase)
    {
        double[] product = SignalExtensions.MultiplyPolar(SignalExtensions.ConjugateToPolar(SignalExtensions.ToPolar(amplitude)), SignalExtensions.ToPolar(phase));
        accumulator.Accumulate(SignalExtensions.FromPolar(product));

        amplitude = accumulator.GetAverage();
    }

    public static void CombineArrays(int FloorToIndex, ref double[] amplitude, ref double[] phase)
    {
        amplitude = SignalExtensions.AddComplex(amplitude, phase);
    }

    static private Accumulator accumulator = new Accumulator();

    private class Accumulator
    {
        private double[] m_dataSum;
        private int m_dataSumCounter;
        public void Accumulate(double[] data)
        {
            if (m_dataSum == null)
            {
                m_dataSum = new double[data.Length];
                Array.Copy(data, m_dataSum, data.Length);
                m_dataSumCounter = 1;
                return;
            }
            else
                m_dataSum = m_dataSum.Zip(data, (p, q) => p + q).ToArray();

            m_dataSumCounter++;
        }

        public void Reset()
        {
            m_dataSum = null;
            m_dataSumCounter = 0;
        }

        public double[] GetAverage()
        {
            int counter = m_dataSumCounter;

            if (counter <= 0)
                throw new Exception("GetAvg. n must be > 0");
            // With a single sample the stored array itself is returned, not a copy.
            if (counter == 1)
                return m_dataSum;


            // Example: inputs [1,3] and [3,5] give the sum [4,8] with counter 2, so the result is
            // [2,4].
            double[] avg = new double[m_dataSum.Length];
            for (int i = 0; i < m_dataSum.Length; i++)
            {
                avg[i] = m_dataSum[i] / m_dataSumCounter;
            }

            return avg;
        }
    }
}
