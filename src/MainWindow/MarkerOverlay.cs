/*
 * Keeps one shared static list of highlight ranges; callers add to it with AddMarker and empty it
 * with ClearMarkers, and DrawMarkers hands every stored range to a GraphView as a translucent box.
 */
using System.Collections.Generic;

internal static class MarkerOverlay
{
    public static void ClearMarkers()
    {
       highlightRanges.Clear();
    }

    public static void AddMarker(double rangeStart, double rangeEnd, System.Drawing.Color? color = null)
    {
        // With no color given, the first entry of GraphView.HighlightColors is used.
        highlightRanges.Add(new HighlightRange() { RangeStart = rangeStart, RangeEnd = rangeEnd, HighlightColor = color ?? GraphView.HighlightColors[0] });
    }

    /// <summary>
    /// Draw the current highlight ranges on the graph
    /// </summary>
    public static void DrawMarkers(GraphView graph)
    {
        for(int i = 0; i < highlightRanges.Count; i++)
        {
            // Alpha 64 of 255 keeps each box about a quarter opaque.
            System.Drawing.Color color = System.Drawing.Color.FromArgb(64, highlightRanges[i].HighlightColor);

            graph.AddHighlightBox(highlightRanges[i].RangeStart, highlightRanges[i].RangeEnd, color);
        }
    }

    static List<HighlightRange> highlightRanges = new List<HighlightRange>();
}
