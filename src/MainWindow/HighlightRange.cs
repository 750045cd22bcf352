/*
 * Pairs a start-to-end value range with the color that highlights it.
 */
using System.Drawing;

internal class HighlightRange
{
  public double RangeStart;
  public double RangeEnd;
  public Color HighlightColor;
}
