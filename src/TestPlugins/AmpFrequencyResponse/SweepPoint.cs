/// <summary>
/// Holds one sweep step's label, frequency, level and measured result.
/// </summary>
internal class SweepPoint
{
    public int Index;
    public string Name;
    public double FrequencyHz;
    public double LevelDbv;
    public Analyzer.MeasurementResult Measurement;
}
