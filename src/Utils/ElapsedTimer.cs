/*
 * Keeps the last time seen for each id; MarkDelta returns the gap since that id's previous mark,
 * or 0 the first time, and stores the new time.
 */
using System.Collections.Generic;

internal static class ElapsedTimer
{
    private static Dictionary<int, double> marks = new Dictionary<int, double>();

    public static double MarkDelta(int id, double time)
    {
        double previous;

        if (marks.TryGetValue(id, out previous))
        {
            marks[id] = time;
            return time - previous;
        }

        marks[id] = time;
        return 0d;
    }

    public static void ResetMarks()
    {
        marks.Clear();
    }
}
