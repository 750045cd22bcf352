internal class SweepResult
{
    public double Magnitude, Phase;
    public Analyzer.MeasurementResult Impedance;
}
