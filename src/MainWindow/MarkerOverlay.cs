using System.Collections.Generic;

internal static class MarkerOverlay
{
    public static void ClearMarkers()
    {
       titleItems.Clear();
    }

    public static void AddMarker(double rangeStart, double rangeEnd, System.Drawing.Color? color = null)
    {
        titleItems.Add(new HighlightRange() { RangeStart = rangeStart, RangeEnd = rangeEnd, HighlightColor = color ?? GraphView.HighlightColors[0] });
    }

    /// <summary>
    /// Draw the current highlight ranges on the graph
    /// </summary>
    public static void DrawMarkers(GraphView graph)
    {
        for(int i = 0; i < titleItems.Count; i++)
        {
            System.Drawing.Color color = System.Drawing.Color.FromArgb(64, titleItems[i].HighlightColor);

            graph.AddHighlightBox(titleItems[i].RangeStart, titleItems[i].RangeEnd, color);
        }
    }

    static List<HighlightRange> titleItems = new List<HighlightRange>();
}
