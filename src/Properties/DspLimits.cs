/// <summary>
/// Holds assembly-internal compile-time numeric limits for signal processing code.
/// </summary>
internal static class DspLimits {
    public const double Unity = 1d;
    public const double MaxGeneratorFrequency = 95000d;
    public const double NyquistFactor = 0.499;
}
