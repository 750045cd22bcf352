/// <summary>
/// Plain mutable record pairing a frequency and level with an Analyzer measurement result.
/// </summary>
internal class CalibrationPoint
{
    public double Frequency;
    public double Level;
    public Analyzer.MeasurementResult Result;
}
