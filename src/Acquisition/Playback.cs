/*
 * Loads a WAV file into two static sample arrays trimmed to whole 4096-sample blocks, the block
 * size StreamFromBuffer copies, and starts or stops their playback through AcquisitionController.
 * Play builds a fresh PlaybackData each time, and SetGain changes the volume on whichever instance
 * was built last.
 */
using System;

// Summary:
//     Generate audio using channel one and two of the analog output.
internal static class Playback
{
    private static double[] leftSamples;

    private static double[] rightSamples;

    /// <summary>
    /// Starts as an empty instance so SetGain has a target before the first Play.
    /// </summary>
    private static PlaybackData playbackData = new PlaybackData();

    public static bool LoadFile(string filename, IProgress<int> progress)
    {
        if (!WavFileReader.LoadWavFile(filename, out leftSamples, out rightSamples, progress))
        {
            return false;
        }
        // Cuts to a multiple of 4096, e.g. 10000 samples become 8192; both arrays take the left
        // channel's trimmed length.
        Array.Resize(ref leftSamples, leftSamples.Length / 4096 * 4096);
        Array.Resize(ref rightSamples, leftSamples.Length / 4096 * 4096);

        return true;
    }

    //
    // Summary:
    //     Start generating tx audio from the user's array.
    public static void Play(int outputRangeDbv, double volume, bool repeat)
    {
        if (leftSamples == null || rightSamples == null)
        {
            throw new CalibrationException(Strings.Get(29319));
        }

        playbackData = new PlaybackData
        {
            Left = leftSamples,
            Right = rightSamples,
            OutputRangeDbv = outputRangeDbv,
            Volume = volume,
            Repeat = repeat
        };

        AcquisitionController.StartPlayback(playbackData);
    }

    public static void SetGain(double volume)
    {
        playbackData.Volume = volume;
    }

    public static void Stop()
    {
        AcquisitionController.StopPlaybackAsync();
    }
}
