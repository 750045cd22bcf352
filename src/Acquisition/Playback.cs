using System;

// Summary:
//     Generate audio using channel one and two of the analog output.
internal static class Playback
{
    private static double[] leftSamples;

    private static double[] rightSamples;

    private static AcquisitionResult playbackData = new AcquisitionResult();

    public static bool LoadFile(string filename, IProgress<int> progress)
    {
        if (!WavFileReader.LoadWavFile(filename, out leftSamples, out rightSamples, progress))
        {
            return false;
        }
        Array.Resize(ref leftSamples, leftSamples.Length / 4096 * 4096);
        Array.Resize(ref rightSamples, leftSamples.Length / 4096 * 4096);

        return true;
    }

    //
    // Summary:
    //     Start generating tx audio from the user's array.
    public static void Play(int loopCount, double ampDbrA, bool smoothRamp)
    {
        if (leftSamples == null || rightSamples == null)
        {
            throw new CalibrationException(Strings.Get(29319));
        }

        playbackData = new AcquisitionResult
        {
            Values = leftSamples,
            Frequencies = rightSamples,
            Channel = loopCount,
            SampleRate = ampDbrA,
            IsValid = smoothRamp
        };

        AcquisitionController.StartPlayback(playbackData);
    }

    public static void SetGain(double ampDbrA)
    {
        playbackData.SampleRate = ampDbrA;
    }

    public static void Stop()
    {
        AcquisitionController.StopPlaybackAsync();
    }
}
