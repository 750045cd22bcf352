using System.Collections.Generic;
using System.Linq;
using System;

internal class CurveBuilder
{
    private double tailLength;
    private double sampleRate;
    private System.Collections.Generic.List<LevelTriple> segments = new System.Collections.Generic.List<LevelTriple>();
    public CurveBuilder(int rate)
    {
        sampleRate = rate;
    }
    public void AddSegment(double rampTime, double holdTime, double levelDb)
    {
        segments.Add(new LevelTriple() {
            FirstValue = rampTime,
            SecondValue = holdTime,
            ThirdValue = levelDb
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
            position += segments[i].FirstValue + segments[i].SecondValue;
        position += tailLength;
        var curve = new double[length];
        double maxLevel = -1000;
        for (int i = 0; i < segments.Count; i++)
        {
            if (segments[i].ThirdValue > maxLevel)
            {
                maxLevel = segments[i].ThirdValue;
            }
        }
        position = 0;
        for (int i = 0; i < segments.Count; i++)
        {
            double fromLevel;
            if (i == 0)
                fromLevel = -1000;
            else
                fromLevel = segments[i - 1].ThirdValue - maxLevel;
            double toLevel = segments[i].ThirdValue - maxLevel;
            double rampStart = position;
            double rampEnd = position + segments[i].FirstValue;
            FillSlope(rampStart, rampEnd, fromLevel, toLevel, curve);
            position += segments[i].FirstValue;
            FillFlat(segments[i].ThirdValue - maxLevel, position, position + segments[i].SecondValue, curve);
            position += segments[i].SecondValue;
        }
        double tailStart = position;
        double tailEnd = position + tailLength;
        FillSlope(tailStart, tailEnd, segments.Last().ThirdValue - maxLevel, -1000, curve);
        return curve;
    }
    private void FillFlat(double levelDb, double start, double end, double[] curve)
    {
        int startIndex = (int)Math.Ceiling(start * sampleRate);
        int endIndex = (int)Math.Ceiling(end * sampleRate);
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
            double value = fromGain + delta * 1 / (1 - Math.Exp(-3)) * (1 - Math.Exp(-3 * fraction));
            curve[i] = value;
        }
    }
    public double[] MultiplyElements(double[] first, double[] second)
    {
        double[] result = new double[first.Length];
        for (int i = 0; i < first.Length; i++)
        {
            result[i] = first[i] * second[i];
        }
        return result;
    }
}
