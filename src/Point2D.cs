/// <summary>
/// Mutable pair of double coordinates X and Y, zero by default.
/// </summary>
class Point2D {
    public double X;
    public double Y;
    public Point2D() {}
    public Point2D(double x, double y) {
        X = x;
        Y = y;
    }
}
