/// <summary>
/// One sweep point: index, label, level, frequency and its measured result.
/// </summary>
internal class SweepRecord
{
    public int Index;
    public string Label;
    public double LevelDbv;
    public double FrequencyHz;
    public Analyzer.MeasurementResult Result;
}
