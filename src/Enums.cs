// Enums of the program that the global-namespace code reads unqualified.

// Log levels in ascending order: Log2 drops every message below the current level.
internal enum LogLevel { Debug, Info, Error }

// Acquisition engine state (AcquisitionController.State)
internal enum ConnectionState { Idle, Acquiring, Generating }

// Device status; the default is a harmless state
internal enum DeviceState { Active, Inactive, Fault, BusyPostMeasure }

// Device configuration command (AnalyzerDeviceBase.Configure)
internal enum Command { }

// Application mode; the default is not the factory mode
internal enum AppMode { Normal, Factory }

// Indicators collected by ReportLog and shown as info text on the graph
internal enum IndicatorKind
{
    /// <summary>
    /// Members have no explicit values, so each value is its position. Inserting or reordering
    /// members renumbers every member after them.
    /// </summary>
    QA403,
    QA402,
    RALLETRA_INPUT_GAIN_DB_EQUAL,
    RALLETRA_OUTPUT_GAIN_DB_EQUAL,
    LEVEL_SETTING_TOO_LOW,
    LEVEL_SETTING_TOO_HIGH,
    RALLETRA_STANDBY_CHANGED,
    RALLETRA_FREQ_SPAN_CHANGED,
    RALLETRA_LEVEL_MIN,
    SETTINGS_SAVED,
    BAD_SAMPLE_RATE,
    IMPEDANCE_TOO_HIGH,
    CHECK_CONNECTION,
    WAV_FILE_LOADED,
    ATTENUATED,
    DUT_IS_CONNECTED,
    DeviceFault,
    LeftMuted,
    RightMuted,
    Cancelled,
    NoUnits,
    Averaging,
    AWeighting,
    RightReference,
    ExpoChirp
}

// Buttons of the left control panel (ControlPanelBuilder)
internal enum ButtonId
{
    /// <summary>
    /// Values follow declaration order, as in IndicatorKind, so inserting a member renumbers the
    /// ones after it.
    /// </summary>
    WindowScrollWide,
    WindowScrollMedium,
    WindowScrollNarrow,
    WindowScrollVeryNarrow,
    WindowYAxisDbr,
    WindowYAxisV_pm_1,
    AxisAuto,
    Axis_dB,
    AxisLinear,
    AxisLog,
    AxisNone,
    MakeActive,
    LiveMode,
    WindowingMode,
    AdcModeLinear,
    AdcModeA,
    AdcModeUserEq,
    WindowFunctionRectangle,
    WindowFunctionHann,
    WindowFunctionBartlett,
    WindowFunctionHamming,
    WindowFunctionFlatTop,
    GainDb,
    RmsDbv,
    ThdDb,
    ThdnDb,
    SnrDb,
    Generator1Enable,
    Generator2Enable,
    GeneratorMultitoneEnable,
    GeneratorWhiteNoiseEnable,
    GeneratorExpoChirpEnable,
    SetAcquisitionMode,
    OctaveResolutionWhole,
    OctaveResolutionThird,
    OctaveResolutionSixth,
    OctaveResolutionProgress,
    GenerateAuxillaryWire
}

// Rollers of the left control panel (ControlPanelBuilder)
internal enum RollerId
{
    /// <summary>
    /// Values follow declaration order, so inserting a member renumbers the ones after it.
    /// </summary>
    Lower,
    Upper,
    InputLevel,
    Averaging,
    Output1Levell,
    Output1Freq,
    Output2Level,
    Output2Freq
}
