/// <summary>
/// Holds two strings, exposed as First and Second through backing fields.
/// </summary>
class StringPair {
    private string _x;
    private string _y;
    public string First { get => _x; set => _x = value; }
    public string Second { get => _y; set => _y = value; }
}
