/// <summary>
/// Passed to AcquisitionController. Playback.SetGain writes Volume on the same instance after
/// playback has started.
/// </summary>
class PlaybackData
{
    public double[] Left;
    public double[] Right;
    public double Volume;
    public int OutputRangeDbv;
    public bool Repeat;
}
