internal class Marker
{
  public double Frequency;
  public double MinLevel;
  public double Level;
  public string Text = "";
}
