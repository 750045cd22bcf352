/// <summary>
/// Holds one marker's frequencies, level and label text.
/// </summary>
internal class Marker
{
  public double Frequency;
  public double PeakFrequency;
  public double Level;
  public string Text = "";
}
