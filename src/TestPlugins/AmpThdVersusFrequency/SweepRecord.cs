internal class SweepRecord
{
    public int Index;
    public string Label;
    public double Frequency;
    public double Gain;
    public Analyzer.MeasurementResult Result;
}
