using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Keeps the last SampleCapacity arrays for each channel and averages them element by element. The
/// state is static, so all callers share it.
/// </summary>
internal static class SampleHistory
{
    /// <summary>
    /// class SampleBuffer used to buffer and average results
    /// </summary>
    private class SampleBuffer
    {
        /// <summary>
        /// Constructor to create a generic averager.
        /// </summary>
        public SampleBuffer()
        {
        }

        /// <summary>
        /// Value to preload and average
        /// </summary>
        /// <param name="values"></param>
        public void Push(double[] values)
        {
            // The array is stored by reference, so changing it after the push changes the history.
            m_accumulators.Add(values);
            // The oldest array goes first. With capacity 3, a fourth push drops the first. With
            // capacity 0, nothing stays and ComputeAverage throws.
            while (m_accumulators.Count > m_bufferSize)
                m_accumulators.RemoveAt(0);
        }

        /// <summary>
        /// Reset the accumlulation and counting over.
        /// </summary>
        public void Reset()
        {
            m_accumulators = new List<double[]>();
        }

        public int MaxCount
        {
            get { return m_bufferSize; }
            set
            {
                // Shrinking the capacity drops the oldest arrays at once.
                m_bufferSize = value;
                while (m_accumulators.Count > m_bufferSize)
                    m_accumulators.RemoveAt(0);
            }
        }

        /// <summary>
        /// Number of arrays being acumulated and averaged
        /// </summary>
        public int Count
        {
            get { return m_accumulators.Count; }
        }

        /// <summary>
        /// Get the averaged bin values
        /// </summary>
        /// <returns>double of bin values averaged together</returns>
        public double[] ComputeAverage()
        {
            Validate();

            // If there is only 1 value in the averager,
            // the there's nothing to average
            //
            if (m_accumulators.Count == 1)
                return m_accumulators[0];

            // A single stored array is returned as the stored instance itself, not a copy. For
            // example, averaging [1, 2] and [3, 6] gives [2, 4].
            double[] av = new double[m_accumulators[0].Length];
            for (int i = 0; i < m_accumulators[0].Length; i++)
            {
                double sum = 0;
                for (int j = 0; j < m_accumulators.Count; j++)
                    sum += m_accumulators[j][i];
                av[i] = sum / m_accumulators.Count;
            }

            return av;
        }

        /// <summary>
        /// Private method to see if the averaged values ae valid or not.
        /// </summary>
        private void Validate()
        {
            const string ERROR_MESSAGE = "Averaged data values don't appear to have the same length";

            // No values loaded. Throw an exception
            if (m_accumulators.Count == 0)
                throw new CalibrationException("No averaged values loaded to average");

            // Find distrinct lengths of loaded arrays
            try
            {
                // Single throws when more than one distinct length exists. The empty case was
                // already rejected above, so only mixed lengths reach the catch.
                var distinct = m_accumulators.Select(x => x.Length).Distinct().Single();
            }

            // There were multiple values in the distinct list so there are
            // arrays of of different length. Throw an exception
            catch (System.Exception)
            {
                throw new CalibrationException(ERROR_MESSAGE);
            }
        }
        private int m_bufferSize = 0;
        private List<double[]> m_accumulators = new List<double[]>();
    };

    /// <summary>
    /// Until changed, only the newest pass is kept, so the "average" is that pass.
    /// </summary>
    static SampleHistory()
    {
        // Reset averaging count to 1 (no averaging)
        SampleCapacity = 1;
    }

    /// <summary>
    /// Reset both averagers
    /// </summary>
    public static void ResetBuffers()
    {
        // Reset averagers
        m_leftAvgr.Reset();
        m_rightAvgr.Reset();
    }

    /// <summary>
    /// Load new arrays into the averagers
    /// </summary>
    /// <param name="newLeft">New values for the first averager</param>
    /// <param name="newRight">New values for the second averager</param>
    public static void PushSamples(double[] newLeft, double[] newRight)
    {
        // Check for no data and return
        if (newLeft == null) return;
        // If either array is null, neither is pushed, which keeps both buffers at the same count.
        if (newRight == null) return;

        m_leftAvgr.Push(newLeft);

        m_rightAvgr.Push(newRight);
    }

    /// <summary>
    /// Get/Set number of arrays kept for averaging
    /// </summary>
    public static int SampleCapacity
    {
        get { return m_avgCount; }
        set
        {
            // Remember new average count
            var newCount = value;
            // Both buffers always get the same capacity.
            m_avgCount = newCount;
            m_leftAvgr.MaxCount = m_avgCount;
            m_rightAvgr.MaxCount = m_avgCount;
        }
    }

    /// <summary>
    /// Number of passes saved in the averager
    /// </summary>
    public static int SampleCount
    {
        // Reads left only. Pushes, resets and capacity changes always apply to both buffers, so
        // the counts match.
        get { return m_leftAvgr.Count; }
    }

    /// <summary>
    /// Get the first averaged result
    /// </summary>
    /// <returns>double[] with averaged data</returns>
    public static double[] GetFirstAverage()
    {
        return m_leftAvgr.ComputeAverage();
    }

    /// <summary>
    /// Get the second averaged result
    /// </summary>
    /// <returns>double[] with averaged data</returns>
    public static double[] GetSecondAverage()
    {
        return m_rightAvgr.ComputeAverage();
    }

    /// <summary>
    /// Private variables to hold currently set data
    /// </summary>
    static private SampleBuffer m_leftAvgr = new SampleBuffer();
    static private SampleBuffer m_rightAvgr = new SampleBuffer();
    static private int m_avgCount;
}
