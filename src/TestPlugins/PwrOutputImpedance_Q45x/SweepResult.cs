/// <summary>
/// Pairs a generator level and frequency with one analyzer measurement.
/// </summary>
internal class SweepResult
{
    public double LevelDbv, FrequencyHz;
    public Analyzer.MeasurementResult Measurement;
}
