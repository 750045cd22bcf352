/*
 * Reads a WAV file through NAudio as float samples and copies them into left and right arrays of
 * doubles, reporting progress. Any exception is logged and the method returns false.
 */
using System;
using NAudio.Wave;

internal static class WavFileReader
{
    /// <summary>
    /// Loads a WAV file into left and right sample arrays, full scale = +/-1.
    /// A mono file gives the same samples on both channels. Progress is reported in percent.
    /// </summary>
    public static bool LoadWavFile(string fileName, out double[] left, out double[] right, IProgress<int> progress)
    {
        // The out parameters are set before the try so that every path, including failure, assigns
        // them.
        left = null;
        right = null;
        try
        {
            using (WaveFileReader reader = new WaveFileReader(fileName))
            {
                ISampleProvider provider = reader.ToSampleProvider();
                int channels = reader.WaveFormat.Channels;
                // The arrays are sized from reader.SampleCount, counted here as frames.
                long frames = reader.SampleCount;
                left = new double[frames];
                right = new double[frames];

                // Holds 4096 frames; Read returns a count of floats, not frames.
                float[] buffer = new float[4096 * channels];
                long frame = 0;
                int read;
                while (frame < frames && (read = provider.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // Only whole frames are copied: with 2 channels, floats i and i + 1 form frame
                    // n.
                    for (int i = 0; i + channels <= read && frame < frames; i += channels, frame++)
                    {
                        left[frame] = buffer[i];
                        // Channel 0 goes left and channel 1 goes right; a mono file copies its one
                        // sample to both, and any further channels are dropped.
                        right[frame] = buffer[channels > 1 ? i + 1 : i];
                    }
                    // For example, 10000 frames give 40 after the first 4096 frames; with zero
                    // frames the loop never runs, so there is no division by zero.
                    progress?.Report((int)(100 * frame / frames));
                }
                // Trims the arrays to the frames actually read if the data ended early.
                Array.Resize(ref left, (int)frame);
                Array.Resize(ref right, (int)frame);
            }
            return true;
        }
        catch (Exception ex)
        {
            Log2.WriteLineAt(LogLevel.Error, "Unable to load wave file: " + fileName + " Reason: " + ex.Message, ConsoleColor.White);
            return false;
        }
    }
}
