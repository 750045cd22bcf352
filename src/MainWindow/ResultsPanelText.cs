// Texts of the results tiles (ResultsPanel)
internal static class ResultsPanelText
{
    public const string NoAveraging = "Off";
    public const string Times = "{0}/{1}";
    /// <summary>
    /// One decimal place, so 3.14159 shows as "3.1 ". The unit text is a separate constant appended
    /// after it.
    /// </summary>
    public const string Db = "{0:0.0} ";
    public const string Db_Unit = " dB";
    public const string Dbv_Unit = " dBV";
    public const string Dbu_Unit = " ";
    public const string Dbr_Unit = " ";
    public const string Percent_Unit = " %";
    public const string Vp_Unit = "Vp";
    public const string Watts = "{0}W @ {1}Ω";
    public const string WhiteNoise = "White noise";
    public const string Multitone = "Multitone";
    public const string Exception = "Results panel error: ";
    public const string TestJpg = "test.jpg";
}

internal static class UiDefines
{
    // Font family of the logo drawn behind the results tiles
    public const string BackgroundFont = "Arial";
}
