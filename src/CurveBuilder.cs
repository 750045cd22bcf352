/*
 * Builds a gain envelope sampled at a fixed rate from segments added in order, each a ramp from
 * the previous level followed by a hold. RenderCurve shifts all levels so the loudest segment sits
 * at 0 dB and writes each ramp and hold into the array in sequence. A tail then fades to -1000 dB;
 * samples past the tail stay 0. MultiplyElements applies such a curve to another signal.
 */
using System.Collections.Generic;
using System.Linq;
using System;

internal class CurveBuilder
{
    private double tailLength;
    private double sampleRate;
    private System.Collections.Generic.List<LevelSegment> segments = new System.Collections.Generic.List<LevelSegment>();
    public CurveBuilder(int rate)
    {
        sampleRate = rate;
    }
    public void AddSegment(double rampTime, double holdTime, double levelDb)
    {
        segments.Add(new LevelSegment() {
            RampTime = rampTime,
            HoldTime = holdTime,
            LevelDb = levelDb
        });
    }
    public void SetTail(double length)
    {
        tailLength = length;
    }
    public double[] RenderCurve(int length)
    {
        double position = 0;
        for (int i = 0; i < segments.Count; i++)
            position += segments[i].RampTime + segments[i].HoldTime;
        position += tailLength;
        var curve = new double[length];
        // Peak level used for normalization, e.g. levels -6 and -12 become 0 and -6 dB.
        double maxLevel = -1000;
        for (int i = 0; i < segments.Count; i++)
        {
            if (segments[i].LevelDb > maxLevel)
            {
                maxLevel = segments[i].LevelDb;
            }
        }
        position = 0;
        for (int i = 0; i < segments.Count; i++)
        {
            double fromLevel;
            // The first ramp starts from -1000 dB, a gain of 1e-50, so it effectively rises from
            // silence.
            if (i == 0)
                fromLevel = -1000;
            else
                fromLevel = segments[i - 1].LevelDb - maxLevel;
            double toLevel = segments[i].LevelDb - maxLevel;
            double rampStart = position;
            double rampEnd = position + segments[i].RampTime;
            FillSlope(rampStart, rampEnd, fromLevel, toLevel, curve);
            position += segments[i].RampTime;
            FillFlat(segments[i].LevelDb - maxLevel, position, position + segments[i].HoldTime, curve);
            position += segments[i].HoldTime;
        }
        double tailStart = position;
        double tailEnd = position + tailLength;
        // Last() throws if no segment was added; the array must also hold every sample up to the
        // tail's end.
        FillSlope(tailStart, tailEnd, segments.Last().LevelDb - maxLevel, -1000, curve);
        return curve;
    }
    private void FillFlat(double levelDb, double start, double end, double[] curve)
    {
        // Ceiling on both ends makes each range begin exactly where the previous one ended, so
        // adjacent ranges neither overlap nor leave gaps.
        int startIndex = (int)Math.Ceiling(start * sampleRate);
        int endIndex = (int)Math.Ceiling(end * sampleRate);
        // Converts dB to amplitude, e.g. -6 dB gives about 0.501.
        double gain = Math.Pow(10, levelDb / 20);
        for (int i = startIndex; i < endIndex; i++)
            curve[i] = gain;
    }
    public void FillSlope(double start, double end, double fromDb, double toDb, double[] curve)
    {
        double fromGain = Math.Pow(10, fromDb / 20);
        double toGain = Math.Pow(10, toDb / 20);
        int startIndex = (int)Math.Ceiling(start * sampleRate);
        int endIndex = (int)Math.Ceiling(end * sampleRate);
        double delta = toGain - fromGain;
        for (int i = startIndex; i < endIndex; i++)
        {
            double fraction = ((double)i - (double)startIndex) / (endIndex - startIndex);
            // Normalized exponential ease: fromGain at fraction 0, about 82% of the way at 0.5,
            // nearing toGain as fraction approaches 1.
            double value = fromGain + delta * 1 / (1 - Math.Exp(-3)) * (1 - Math.Exp(-3 * fraction));
            curve[i] = value;
        }
    }
    public double[] MultiplyElements(double[] first, double[] second)
    {
        // Length follows first; second must be at least as long.
        double[] result = new double[first.Length];
        for (int i = 0; i < first.Length; i++)
        {
            result[i] = first[i] * second[i];
        }
        return result;
    }
}
