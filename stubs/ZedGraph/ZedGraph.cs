// Stand-in for the ZedGraph charting library (which can't be had), written from this project's callers
// only: the spectrum graph (GraphView in MainWindow/GraphView.cs), the plot window of the
// test plug-ins (DlgGraph) and the plug-ins' Graph(), SeriesStatistics and the Wow & Flutter visualizer.
// It is not the library itself and holds just the types and members the project calls. A GraphPane keeps
// what the code sets, AxisChange() computes the auto scales from the data, and ZedGraphControl paints it
// plainly: the chart rectangle, the axes with their linear or log scale, grids and titles, a legend, each
// curve as a line in its colour and the text, box and image objects. No zoom, printing or fancy styling.

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace ZedGraph
{
    public enum AxisType { Linear, Log }

    public enum AlignH { Left, Center, Right }

    public enum AlignV { Top, Center, Bottom }

    /// <summary>
    /// Frame of a graph object's coordinates: fractions of the chart or pane rectangle (0,0 = top left)
    /// or values on an axis scale, for X and Y in the order of the name.
    /// </summary>
    public enum CoordType { ChartFraction, PaneFraction, AxisXYScale, XScaleYChartFraction, XChartFractionY2Scale }

    public enum SymbolType { None, Circle }

    internal enum AxisKind { X, Y, Y2 }

    #region Points and curves

    public class PointPair
    {
        public PointPair(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public class PointPairList : List<PointPair>
    {
        public PointPairList()
        {
        }

        /// <summary>
        /// Copies the points, so the copy can be changed without touching the source
        /// </summary>
        public PointPairList(PointPairList points) : base(points.Select(p => new PointPair(p.X, p.Y)))
        {
        }

        public void Add(double x, double y)
        {
            Add(new PointPair(x, y));
        }
    }

    public class Line
    {
        public float Width { get; set; } = 1;
        public Color Color { get; set; }
    }

    public abstract class CurveItem
    {
        internal readonly Line _line = new Line();
        readonly SymbolType _symbol;

        internal CurveItem(string label, PointPairList points, Color color, SymbolType symbol)
        {
            Label = new GraphLabel(label, 10);
            Points = points;
            _line.Color = color;
            _symbol = symbol;
        }

        public GraphLabel Label { get; }

        /// <summary>
        /// The very list the curve was made with
        /// </summary>
        public PointPairList Points { get; }

        /// <summary>
        /// The line colour
        /// </summary>
        public Color Color { get => _line.Color; set => _line.Color = value; }

        /// <summary>
        /// Plot against GraphPane.Y2AxisList[YAxisIndex] instead of the Y axis
        /// </summary>
        public bool IsY2Axis { get; set; }
        public int YAxisIndex { get; set; }

        /// <summary>
        /// Drops all points
        /// </summary>
        public void Clear()
        {
            Points.Clear();
        }

        internal void Draw(Graphics g, Scale x, Scale y)
        {
            List<PointF> run = new List<PointF>();

            using (Pen pen = new Pen(_line.Color, _line.Width))
            {
                // A point that can't be shown (NaN, or not above 0 on a log scale) breaks the line
                foreach (PointPair p in Points)
                {
                    PointF pt = new PointF(x.Transform(p.X), y.Transform(p.Y));

                    if (float.IsNaN(pt.X) || float.IsNaN(pt.Y))
                    {
                        DrawRun(g, pen, run);
                        continue;
                    }

                    run.Add(pt);
                    if (_symbol == SymbolType.Circle)
                        g.DrawEllipse(pen, pt.X - 3, pt.Y - 3, 6, 6);
                }

                DrawRun(g, pen, run);
            }
        }

        static void DrawRun(Graphics g, Pen pen, List<PointF> run)
        {
            if (run.Count > 1)
                g.DrawLines(pen, run.ToArray());
            run.Clear();
        }
    }

    public class LineItem : CurveItem
    {
        public LineItem(string label, PointPairList points, Color color, SymbolType symbolType)
            : base(label, points, color, symbolType)
        {
        }

        public Line Line => _line;
    }

    /// <summary>
    /// The curves in the order they were added
    /// </summary>
    public class CurveList : List<CurveItem>
    {
    }

    #endregion

    #region Text, fills and borders

    public class Fill
    {
        public Fill(Color color)
        {
            Color = color;
            IsVisible = true;
        }

        public Color Color { get; set; }
        public bool IsVisible { get; set; }

        internal void Draw(Graphics g, RectangleF rect)
        {
            if (IsVisible)
            {
                using (SolidBrush brush = new SolidBrush(Color))
                    g.FillRectangle(brush, rect);
            }
        }
    }

    public class Border
    {
        internal Border(Color color, bool isVisible)
        {
            Color = color;
            IsVisible = isVisible;
        }

        public Color Color { get; set; }
        public bool IsVisible { get; set; }

        internal void Draw(Graphics g, RectangleF rect)
        {
            if (IsVisible)
            {
                using (Pen pen = new Pen(Color))
                    g.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
            }
        }
    }

    public class FontSpec
    {
        /// <param name="size">Size in points</param>
        /// <param name="isFramed">Whether the text sits in a filled box with a border (graph text objects)</param>
        internal FontSpec(float size, bool isFramed)
        {
            Size = size;
            Border = new Border(Color.Black, isFramed);
            Fill = new Fill(Color.White) { IsVisible = isFramed };
        }

        public string Family { get; set; } = "Arial";
        public float Size { get; set; }
        public Color FontColor { get; set; } = Color.Black;

        /// <summary>
        /// Alignment of the lines of a multi-line text
        /// </summary>
        public StringAlignment StringAlignment { get; set; } = StringAlignment.Center;

        public Border Border { get; }
        public Fill Fill { get; set; }

        internal Font MakeFont()
        {
            return new Font(Family, Size, FontStyle.Regular, GraphicsUnit.Point);
        }

        internal SizeF Measure(Graphics g, string text)
        {
            using (Font font = MakeFont())
                return g.MeasureString(text, font);
        }

        /// <summary>
        /// Draws the text aligned about pt; angle (degrees) turns it about pt
        /// </summary>
        internal void Draw(Graphics g, string text, PointF pt, AlignH alignH, AlignV alignV, float angle = 0)
        {
            if (string.IsNullOrEmpty(text))
                return;

            using (Font font = MakeFont())
            using (SolidBrush brush = new SolidBrush(FontColor))
            using (StringFormat format = new StringFormat { Alignment = StringAlignment })
            {
                SizeF size = g.MeasureString(text, font);
                RectangleF box = new RectangleF(-size.Width * (int)alignH / 2, -size.Height * (int)alignV / 2, size.Width, size.Height);

                GraphicsState state = g.Save();
                g.TranslateTransform(pt.X, pt.Y);
                g.RotateTransform(angle);
                Fill.Draw(g, box);
                g.DrawString(text, font, brush, box, format);
                Border.Draw(g, box);
                g.Restore(state);
            }
        }
    }

    public class GraphLabel
    {
        internal GraphLabel(string text, float size)
        {
            Text = text;
            FontSpec = new FontSpec(size, false);
        }

        public string Text { get; set; }
        public bool IsVisible { get; set; } = true;
        public FontSpec FontSpec { get; }

        internal bool IsShown => IsVisible && !string.IsNullOrEmpty(Text);
    }

    public class AxisLabel : GraphLabel
    {
        internal AxisLabel(string text, float size) : base(text, size)
        {
        }
    }

    public class Legend
    {
        public bool IsVisible { get; set; } = true;

        internal FontSpec FontSpec { get; } = new FontSpec(10, false);
    }

    public class Chart
    {
        public Fill Fill { get; } = new Fill(Color.White);
        public Border Border { get; } = new Border(Color.Black, true);
    }

    #endregion

    #region Axes

    public class Grid
    {
        internal Grid(Color color)
        {
            Color = color;
        }

        public bool IsVisible { get; set; }
        public Color Color { get; set; }
        public float PenWidth { get; set; } = 1;

        /// <summary>
        /// Gap between the dots of the line; 0 draws a solid line
        /// </summary>
        public float DashOff { get; set; } = 5;

        internal Pen MakePen()
        {
            Pen pen = new Pen(Color, PenWidth);
            if (DashOff > 0)
                pen.DashPattern = new float[] { 1, DashOff };
            return pen;
        }
    }

    public class Tic
    {
        /// <summary>
        /// Also draw the tics on the opposite side of the chart
        /// </summary>
        public bool IsOpposite { get; set; } = true;
    }

    public class Scale
    {
        readonly Axis _axis;
        double _min = 0, _max = 1;
        float _minPix, _maxPix;

        internal Scale(Axis axis)
        {
            _axis = axis;
        }

        /// <summary>
        /// Visible range; setting a limit fixes it (AxisChange no longer computes it)
        /// </summary>
        public double Min { get => _min; set { _min = value; MinAuto = false; } }
        public double Max { get => _max; set { _max = value; MaxAuto = false; } }
        public bool MinAuto { get; set; } = true;
        public bool MaxAuto { get; set; } = true;

        /// <summary>
        /// .NET numeric format of the tic labels
        /// </summary>
        public string Format { get; set; } = "g";

        /// <summary>
        /// Label the decades of a log scale as 10^n
        /// </summary>
        public bool IsUseTenPower { get; set; } = true;

        /// <summary>
        /// Linear tic labels show value / 10^Mag
        /// </summary>
        public int Mag { get; set; }

        public FontSpec FontSpec { get; } = new FontSpec(10, false);

        bool IsLog => _axis.Type == AxisType.Log;

        double Linearize(double value)
        {
            return !IsLog ? value : value > 0 ? Math.Log10(value) : double.NaN;
        }

        double Delinearize(double value)
        {
            return IsLog ? Math.Pow(10, value) : value;
        }

        /// <summary>
        /// Pixels of Min and Max, set when the pane is laid out
        /// </summary>
        internal void SetPixels(float minPix, float maxPix)
        {
            _minPix = minPix;
            _maxPix = maxPix;
        }

        /// <summary>
        /// Scale value to pixel; NaN when the value can't be shown
        /// </summary>
        internal float Transform(double value)
        {
            double lmin = Linearize(_min);
            double pix = _minPix + (Linearize(value) - lmin) / (Linearize(_max) - lmin) * (_maxPix - _minPix);

            // far off-chart points are pulled in to what GDI+ can draw
            return (float)Math.Max(-1e5, Math.Min(1e5, pix));
        }

        /// <summary>
        /// Pixel (on the control, e.g. of a mouse click) to scale value
        /// </summary>
        public double ReverseTransform(float pixel)
        {
            double lmin = Linearize(_min);
            return Delinearize(lmin + (pixel - _minPix) / (_maxPix - _minPix) * (Linearize(_max) - lmin));
        }

        static double NiceStep(double range)
        {
            double mag = Math.Pow(10, Math.Floor(Math.Log10(range)));
            double norm = range / mag;
            return (norm < 1.5 ? 1 : norm < 3 ? 2 : norm < 7 ? 5 : 10) * mag;
        }

        /// <summary>
        /// Values of the major and minor tics between Min and Max
        /// </summary>
        internal void GetTics(out List<double> major, out List<double> minor)
        {
            major = new List<double>();
            minor = new List<double>();

            double lmin = Linearize(_min), lmax = Linearize(_max);
            if (!(lmax > lmin) || double.IsInfinity(lmax - lmin))
                return;

            if (IsLog)
            {
                // decades (every few decades on wide ranges), minor tics at 2..9 times a decade
                double step = Math.Max(1, Math.Ceiling((lmax - lmin) / 10));
                for (double e = Math.Floor(lmin / step) * step; e <= lmax; e += step)
                {
                    for (int m = 1; m < (step > 1 ? 2 : 10); m++)
                    {
                        double v = m * Math.Pow(10, e);
                        if (v >= _min && v <= _max)
                            (m == 1 ? major : minor).Add(v);
                    }
                }
                return;
            }

            double minorStep = NiceStep((lmax - lmin) / 6) / 5;
            for (double k = Math.Ceiling(lmin / minorStep - 1e-9); k <= lmax / minorStep + 1e-9; k++)
                (k % 5 == 0 ? major : minor).Add(k * minorStep);
        }

        /// <summary>
        /// Sets the auto limits to nice values around the data
        /// </summary>
        internal void AutoRange(IEnumerable<double> data)
        {
            if (!MinAuto && !MaxAuto)
                return;

            double lo = double.MaxValue, hi = double.MinValue;
            foreach (double d in data)
            {
                double v = Linearize(d);
                if (double.IsNaN(v) || double.IsInfinity(v))
                    continue;
                lo = Math.Min(lo, v);
                hi = Math.Max(hi, v);
            }

            // no data: 0..1 (one decade on a log scale)
            if (lo > hi)
            {
                lo = 0;
                hi = 1;
            }
            if (lo == hi)
            {
                lo -= 1;
                hi += 1;
            }

            double step = IsLog ? 1 : NiceStep((hi - lo) / 6);
            if (MinAuto)
                _min = Delinearize(Math.Floor(lo / step) * step);
            if (MaxAuto)
                _max = Delinearize(Math.Ceiling(hi / step) * step);
        }
    }

    public class Axis
    {
        const float TicLength = 5;
        readonly AxisKind _kind;

        public delegate string ScaleFormatHandler(GraphPane pane, Axis axis, double val, int index);

        internal Axis(AxisKind kind, string title)
        {
            _kind = kind;
            Title = new AxisLabel(title, 12);
            Scale = new Scale(this);
            IsVisible = kind != AxisKind.Y2;
        }

        /// <summary>
        /// Makes the tic labels; val is the value, on a log scale its log10
        /// </summary>
        public event ScaleFormatHandler ScaleFormatEvent;

        public AxisLabel Title { get; }
        public Scale Scale { get; }
        public Grid MajorGrid { get; } = new Grid(Color.Gray);
        public Grid MinorGrid { get; } = new Grid(Color.LightGray);
        public Tic MajorTic { get; } = new Tic();
        public Tic MinorTic { get; } = new Tic();
        public AxisType Type { get; set; }

        /// <summary>
        /// Colour of the axis line and tics
        /// </summary>
        public Color Color { get; set; } = Color.Black;
        public bool IsVisible { get; set; }

        string MakeLabel(GraphPane pane, double value, int index)
        {
            bool isLog = Type == AxisType.Log;

            if (ScaleFormatEvent != null)
                return ScaleFormatEvent(pane, this, isLog ? Math.Log10(value) : value, index);
            if (isLog && Scale.IsUseTenPower)
                return "10^" + Math.Round(Math.Log10(value));

            return (isLog ? value : value / Math.Pow(10, Scale.Mag)).ToString(Scale.Format);
        }

        /// <summary>
        /// Height (X axis) or width (Y axes) of the widest tic label
        /// </summary>
        float LabelExtent(Graphics g, GraphPane pane)
        {
            Scale.GetTics(out List<double> major, out _);

            float extent = 0;
            for (int i = 0; i < major.Count; i++)
            {
                SizeF size = Scale.FontSpec.Measure(g, MakeLabel(pane, major[i], i));
                extent = Math.Max(extent, _kind == AxisKind.X ? size.Height : size.Width);
            }

            return extent;
        }

        /// <summary>
        /// Room the axis takes outside the chart: tics, labels and title
        /// </summary>
        internal float Space(Graphics g, GraphPane pane)
        {
            float title = Title.IsShown ? Title.FontSpec.Measure(g, Title.Text).Height + 3 : 0;
            return TicLength + 3 + LabelExtent(g, pane) + 3 + title + 5;
        }

        /// <summary>
        /// A line across the axis direction: at 'along' on the scale, from 'from' to 'to' the other way
        /// </summary>
        void DrawCross(Graphics g, Pen pen, float along, float from, float to)
        {
            if (_kind == AxisKind.X)
                g.DrawLine(pen, along, from, along, to);
            else
                g.DrawLine(pen, from, along, to, along);
        }

        internal void DrawGrid(Graphics g, RectangleF chart)
        {
            Scale.GetTics(out List<double> major, out List<double> minor);
            float from = _kind == AxisKind.X ? chart.Top : chart.Left;
            float to = _kind == AxisKind.X ? chart.Bottom : chart.Right;

            if (MinorGrid.IsVisible)
            {
                using (Pen pen = MinorGrid.MakePen())
                    foreach (double v in minor)
                        DrawCross(g, pen, Scale.Transform(v), from, to);
            }

            if (MajorGrid.IsVisible)
            {
                using (Pen pen = MajorGrid.MakePen())
                    foreach (double v in major)
                        DrawCross(g, pen, Scale.Transform(v), from, to);
            }
        }

        /// <summary>
        /// Draws the axis line at pos (a y pixel for the X axis, an x pixel for the Y axes), the tics, labels and title
        /// </summary>
        internal void Draw(Graphics g, GraphPane pane, RectangleF chart, float pos)
        {
            bool isX = _kind == AxisKind.X;
            float dir = _kind == AxisKind.Y ? -1 : 1;     // away from the chart: down for X, left for Y, right for Y2
            float opposite = isX ? chart.Top : _kind == AxisKind.Y ? chart.Right : chart.Left;

            Scale.GetTics(out List<double> major, out List<double> minor);

            using (Pen pen = new Pen(Color))
            {
                if (isX)
                    g.DrawLine(pen, chart.Left, pos, chart.Right, pos);
                else
                    g.DrawLine(pen, pos, chart.Top, pos, chart.Bottom);

                void DrawTics(List<double> values, float length, Tic tic)
                {
                    foreach (double v in values)
                    {
                        float along = Scale.Transform(v);

                        DrawCross(g, pen, along, pos, pos + dir * length);
                        if (tic.IsOpposite)
                            DrawCross(g, pen, along, opposite, opposite + dir * length);
                    }
                }

                DrawTics(major, TicLength, MajorTic);
                DrawTics(minor, TicLength / 2, MinorTic);
            }

            float labelPos = pos + dir * (TicLength + 3);
            for (int i = 0; i < major.Count; i++)
            {
                float along = Scale.Transform(major[i]);
                PointF pt = isX ? new PointF(along, labelPos) : new PointF(labelPos, along);

                Scale.FontSpec.Draw(g, MakeLabel(pane, major[i], i), pt,
                    isX ? AlignH.Center : _kind == AxisKind.Y ? AlignH.Right : AlignH.Left, isX ? AlignV.Top : AlignV.Center);
            }

            if (Title.IsShown)
            {
                float titlePos = labelPos + dir * (LabelExtent(g, pane) + 3);

                if (isX)
                    Title.FontSpec.Draw(g, Title.Text, new PointF(chart.Left + chart.Width / 2, titlePos), AlignH.Center, AlignV.Top);
                else
                    Title.FontSpec.Draw(g, Title.Text, new PointF(titlePos, chart.Top + chart.Height / 2), AlignH.Center, AlignV.Bottom, _kind == AxisKind.Y ? -90 : 90);
            }
        }
    }

    #endregion

    #region Graph objects

    public class Location
    {
        internal double _x, _y, _width, _height;
        internal AlignV _alignV;

        public CoordType CoordinateFrame { get; set; }
        public AlignH AlignH { get; set; }
    }

    public abstract class GraphObj
    {
        internal GraphObj(double x, double y, double width, double height, CoordType coordType, AlignH alignH, AlignV alignV)
        {
            Location = new Location { _x = x, _y = y, _width = width, _height = height, CoordinateFrame = coordType, AlignH = alignH, _alignV = alignV };
        }

        public Location Location { get; }
        public bool IsClippedToChartRect { get; set; }

        internal abstract void Draw(Graphics g, GraphPane pane);

        /// <summary>
        /// Pixels of the corner at the location and of the opposite corner (location + size)
        /// </summary>
        internal void GetCorners(GraphPane pane, out PointF a, out PointF b)
        {
            a = pane.ToPixel(Location.CoordinateFrame, Location._x, Location._y);
            b = pane.ToPixel(Location.CoordinateFrame, Location._x + Location._width, Location._y + Location._height);
        }
    }

    public class TextObj : GraphObj
    {
        public TextObj(string text, double x, double y, CoordType coordType)
            : this(text, x, y, coordType, AlignH.Center, AlignV.Center)
        {
        }

        public TextObj(string text, double x, double y, CoordType coordType, AlignH alignH, AlignV alignV)
            : base(x, y, 0, 0, coordType, alignH, alignV)
        {
            Text = text;
        }

        public string Text { get; set; }
        public FontSpec FontSpec { get; } = new FontSpec(12, true);

        internal override void Draw(Graphics g, GraphPane pane)
        {
            FontSpec.Draw(g, Text, pane.ToPixel(Location.CoordinateFrame, Location._x, Location._y), Location.AlignH, Location._alignV);
        }
    }

    public class BoxObj : GraphObj
    {
        readonly Border _border;
        readonly Fill _fill;

        /// <summary>
        /// A filled rectangle from (x, y) to (x + width, y + height), in axis scale values until the frame is changed
        /// </summary>
        public BoxObj(double x, double y, double width, double height, Color borderColor, Color fillColor)
            : base(x, y, width, height, CoordType.AxisXYScale, AlignH.Left, AlignV.Top)
        {
            _border = new Border(borderColor, true);
            _fill = new Fill(fillColor);
        }

        internal override void Draw(Graphics g, GraphPane pane)
        {
            GetCorners(pane, out PointF a, out PointF b);
            RectangleF rect = RectangleF.FromLTRB(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));

            _fill.Draw(g, rect);
            _border.Draw(g, rect);
        }
    }

    public class ImageObj : GraphObj
    {
        readonly Image _image;

        public ImageObj(Image image, RectangleF rect, CoordType coordType, AlignH alignH, AlignV alignV)
            : base(rect.X, rect.Y, rect.Width, rect.Height, coordType, alignH, alignV)
        {
            _image = image;
        }

        /// <summary>
        /// Stretch the image to its rectangle; false draws it at its own pixel size
        /// </summary>
        public bool IsScaled { get; set; } = true;

        internal override void Draw(Graphics g, GraphPane pane)
        {
            GetCorners(pane, out PointF a, out PointF b);
            SizeF size = IsScaled ? new SizeF(Math.Abs(b.X - a.X), Math.Abs(b.Y - a.Y)) : _image.Size;

            g.DrawImage(_image, a.X - size.Width * (int)Location.AlignH / 2, a.Y - size.Height * (int)Location._alignV / 2, size.Width, size.Height);
        }
    }

    #endregion

    public class GraphPane
    {
        internal RectangleF _rect = new RectangleF(0, 0, 640, 480);
        RectangleF _chartRect;

        internal GraphPane()
        {
            XAxis = new Axis(AxisKind.X, "");
            YAxis = new Axis(AxisKind.Y, "");
            Y2AxisList = new List<Axis> { new Axis(AxisKind.Y2, "") };
        }

        public GraphLabel Title { get; } = new GraphLabel("", 14);
        public Axis XAxis { get; }
        public Axis YAxis { get; }
        public Axis Y2Axis => Y2AxisList[0];
        public List<Axis> Y2AxisList { get; }
        public Legend Legend { get; } = new Legend();
        public Chart Chart { get; } = new Chart();
        public Fill Fill { get; } = new Fill(Color.White);

        /// <summary>
        /// Kept only: the fonts are never scaled with the pane size
        /// </summary>
        public bool IsFontsScaled { get; set; } = true;

        public CurveList CurveList { get; } = new CurveList();
        public List<GraphObj> GraphObjList { get; } = new List<GraphObj>();

        /// <summary>
        /// Appends a line curve drawing the given list
        /// </summary>
        public LineItem AddCurve(string label, PointPairList points, Color color, SymbolType symbolType)
        {
            LineItem curve = new LineItem(label, points, color, symbolType);
            CurveList.Add(curve);
            return curve;
        }

        /// <summary>
        /// Appends another (hidden) Y2 axis
        /// </summary>
        public void AddY2Axis(string title)
        {
            Y2AxisList.Add(new Axis(AxisKind.Y2, title));
        }

        /// <summary>
        /// Computes the auto limits of every axis from the curves plotted against it
        /// </summary>
        public void AxisChange()
        {
            XAxis.Scale.AutoRange(CurveList.SelectMany(c => c.Points).Select(p => p.X));
            YAxis.Scale.AutoRange(CurveList.Where(c => !c.IsY2Axis).SelectMany(c => c.Points).Select(p => p.Y));

            for (int i = 0; i < Y2AxisList.Count; i++)
                Y2AxisList[i].Scale.AutoRange(CurveList.Where(c => c.IsY2Axis && c.YAxisIndex == i).SelectMany(c => c.Points).Select(p => p.Y));
        }

        /// <summary>
        /// The pane drawn on a bitmap of its size
        /// </summary>
        public Image GetImage(bool isAntiAlias)
        {
            Bitmap bitmap = new Bitmap(Math.Max(1, (int)_rect.Right), Math.Max(1, (int)_rect.Bottom));

            using (Graphics g = Graphics.FromImage(bitmap))
                Draw(g, isAntiAlias);

            return bitmap;
        }

        internal PointF ToPixel(CoordType frame, double x, double y)
        {
            RectangleF c = _chartRect, p = _rect;

            switch (frame)
            {
                case CoordType.PaneFraction:
                    return new PointF(Pixel(p.Left + x * p.Width), Pixel(p.Top + y * p.Height));
                case CoordType.AxisXYScale:
                    return new PointF(XAxis.Scale.Transform(x), YAxis.Scale.Transform(y));
                case CoordType.XScaleYChartFraction:
                    return new PointF(XAxis.Scale.Transform(x), Pixel(c.Top + y * c.Height));
                case CoordType.XChartFractionY2Scale:
                    return new PointF(Pixel(c.Left + x * c.Width), Y2Axis.Scale.Transform(y));
                default:
                    return new PointF(Pixel(c.Left + x * c.Width), Pixel(c.Top + y * c.Height));
            }
        }

        static float Pixel(double value)
        {
            return (float)Math.Max(-1e5, Math.Min(1e5, value));
        }

        /// <summary>
        /// Draws the legend entries in rows from (left, top); returns the height used
        /// </summary>
        float DrawLegend(Graphics g, float left, float top, float width)
        {
            List<CurveItem> entries = CurveList.Where(c => !string.IsNullOrEmpty(c.Label.Text)).ToList();
            if (!Legend.IsVisible || entries.Count == 0)
                return 0;

            float x = left, y = top, rowHeight = 0;

            using (Font font = Legend.FontSpec.MakeFont())
            using (SolidBrush brush = new SolidBrush(Legend.FontSpec.FontColor))
            {
                foreach (CurveItem curve in entries)
                {
                    SizeF size = g.MeasureString(curve.Label.Text, font);
                    float entryWidth = 25 + size.Width + 10;

                    if (x > left && x + entryWidth > left + width)
                    {
                        x = left;
                        y += rowHeight;
                    }
                    rowHeight = Math.Max(rowHeight, size.Height);

                    using (Pen pen = new Pen(curve.Color, curve._line.Width))
                        g.DrawLine(pen, x, y + size.Height / 2, x + 20, y + size.Height / 2);
                    g.DrawString(curve.Label.Text, font, brush, x + 25, y);

                    x += entryWidth;
                }
            }

            return y + rowHeight - top + 5;
        }

        void DrawObjects(Graphics g, bool boxes)
        {
            foreach (GraphObj obj in GraphObjList.ToArray())
            {
                if (obj is BoxObj != boxes)
                    continue;

                if (obj.IsClippedToChartRect)
                    g.SetClip(_chartRect);
                obj.Draw(g, this);
                g.ResetClip();
            }
        }

        /// <summary>
        /// Lays out and draws the pane: background, title, legend, chart with grids, boxes, curves, axes, then the text and image objects
        /// </summary>
        internal void Draw(Graphics g, bool isAntiAlias)
        {
            g.SmoothingMode = isAntiAlias ? SmoothingMode.AntiAlias : SmoothingMode.None;

            RectangleF pane = _rect;
            Fill.Draw(g, pane);

            float top = pane.Top + 10;
            if (Title.IsShown)
            {
                Title.FontSpec.Draw(g, Title.Text, new PointF(pane.Left + pane.Width / 2, top), AlignH.Center, AlignV.Top);
                top += Title.FontSpec.Measure(g, Title.Text).Height + 5;
            }
            top += DrawLegend(g, pane.Left + 10, top, pane.Width - 20);

            List<Axis> y2Axes = Y2AxisList.Where(a => a.IsVisible).ToList();
            float left = pane.Left + 10 + (YAxis.IsVisible ? YAxis.Space(g, this) : 0);
            float right = pane.Right - 10 - (y2Axes.Count > 0 ? y2Axes.Sum(a => a.Space(g, this)) : 20);   // 20: room for the last X label
            float bottom = pane.Bottom - 10 - (XAxis.IsVisible ? XAxis.Space(g, this) : 0);
            RectangleF chart = _chartRect = RectangleF.FromLTRB(left, top, Math.Max(left + 1, right), Math.Max(top + 1, bottom));

            List<Axis> axes = new List<Axis> { XAxis, YAxis };
            axes.AddRange(Y2AxisList);
            XAxis.Scale.SetPixels(chart.Left, chart.Right);
            foreach (Axis axis in axes.Skip(1))
                axis.Scale.SetPixels(chart.Bottom, chart.Top);

            Chart.Fill.Draw(g, chart);
            g.SetClip(chart);
            foreach (Axis axis in axes.Where(a => a.IsVisible))
                axis.DrawGrid(g, chart);
            g.ResetClip();

            DrawObjects(g, true);

            g.SetClip(chart);
            foreach (CurveItem curve in CurveList)
                curve.Draw(g, XAxis.Scale, (curve.IsY2Axis ? Y2AxisList[curve.YAxisIndex] : YAxis).Scale);
            g.ResetClip();

            Chart.Border.Draw(g, chart);
            if (XAxis.IsVisible)
                XAxis.Draw(g, this, chart, chart.Bottom);
            if (YAxis.IsVisible)
                YAxis.Draw(g, this, chart, chart.Left);

            float pos = chart.Right;
            foreach (Axis axis in y2Axes)
            {
                axis.Draw(g, this, chart, pos);
                pos += axis.Space(g, this);
            }

            DrawObjects(g, false);
        }
    }

    /// <summary>
    /// A control showing one GraphPane
    /// </summary>
    public class ZedGraphControl : UserControl
    {
        ContextMenuStrip _menu;

        public delegate void ContextMenuBuilderEventHandler(ZedGraphControl sender, ContextMenuStrip menuStrip, Point mousePt, ContextMenuObjectState objState);

        public enum ContextMenuObjectState { Background }

        public ZedGraphControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            GraphPane._rect = ClientRectangle;
        }

        /// <summary>
        /// Raised on a right click before the (empty) menu opens; the menu shows if the handlers put items in it
        /// </summary>
        public event ContextMenuBuilderEventHandler ContextMenuBuilder;

        public GraphPane GraphPane { get; } = new GraphPane();

        // Kept only: there is no zoom, scrolling or printing
        public bool IsEnableWheelZoom { get; set; } = true;
        public double ScrollGrace { get; set; }
        public double ScrollMaxX { get; set; }
        public double ScrollMaxY { get; set; }
        public double ScrollMaxY2 { get; set; }
        public double ScrollMinX { get; set; }
        public double ScrollMinY { get; set; }
        public double ScrollMinY2 { get; set; }
        public bool UseExtendedPrintDialog { get; set; }

        public void AxisChange()
        {
            GraphPane.AxisChange();
        }

        /// <summary>
        /// The graph as the control shows it
        /// </summary>
        public Image GetImage()
        {
            return GraphPane.GetImage(true);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            GraphPane._rect = ClientRectangle;
            base.OnSizeChanged(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The Paint handlers run first: they may change the pane (DlgGraph swaps its logo ImageObj) before it is drawn
            base.OnPaint(e);
            GraphPane.Draw(e.Graphics, true);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            if (e.Button != MouseButtons.Right)
                return;

            _menu?.Dispose();
            // The menu starts empty, unlike ZedGraph, which first fills it with its standard items
            // (copy, save image, page setup, print, show point values, un-zoom and the like) and
            // then raises ContextMenuBuilder. So the menu here holds only what the handlers add,
            // and it shows only when they add at least one item.
            _menu = new ContextMenuStrip();
            ContextMenuBuilder?.Invoke(this, _menu, e.Location, ContextMenuObjectState.Background);

            if (_menu.Items.Count > 0)
                _menu.Show(this, e.Location);
        }
    }
}
