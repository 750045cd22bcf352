/// <summary>
/// Position used to lay out the controls of the left panel. The move methods change the
/// cursor itself and return it, so that calls can be chained.
/// </summary>
internal class LayoutCursor
{
    private int x;
    private int y;

    public LayoutCursor(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    // Current position
    public System.Drawing.Point Position()
    {
        // Point is a value type, so a position already handed to a control stays where it is when
        // the cursor moves on.
        return new System.Drawing.Point(x, y);
    }

    // Move right by dx
    public LayoutCursor MoveRight(int dx)
    {
        x += dx;
        return this;
    }

    // Move down by dy
    public LayoutCursor MoveDown(int dy)
    {
        y += dy;
        return this;
    }

    // Move by dx, dy
    public LayoutCursor Move(int dx, int dy)
    {
        x += dx;
        y += dy;
        return this;
    }
}
