/*
 * Declares enumerations for amplitude units, display choices, fundamental selection, signal
 * sources, windowing, weighting, scaling, muting, graph and trace kinds, and status bar fields.
 */
namespace RalleTra;
/// <summary>
/// Members take implicit sequential values from zero, so inserting one shifts every later value.
/// </summary>
public enum AmplitudeUnits {
    Dbv,
    Dbr,
    Dbu,
    DbvRtHz,
    Vpp,
    Vrms,
    Vp,
    Volts
}
public enum DisplayOptionsInputOutput { Input, Output }
public enum DisplayOptionsTimeFreq { Time, Freq }
public enum EFundSelection { UseSG1, TrackPeak, UserDefined }
public enum FreqResponseType { ExpoChirp, SELF_DEFINED_LENGTH }
public enum GraphColorType { LightOnDark, DarkOnLight }
public enum GraphType { SpectrumAbsolute, SpectrumRelative, Time }
public enum MutingType { MuteLeft, MuteRight, MuteNone }
public enum OutputSources { Off, User, Sine, Multitone, WhiteNoise, ExpoChirp }
public enum ScaleType { Linear, Log }
/// <summary>
/// This is the only internal enumeration here, so only code in the same assembly can use it.
/// </summary>
internal enum StatusStripEnum { USBState, AcqEngineStatus, AcqStats, Remote, TestStats, FwVersion, Freq, Amp, UsbVolts, UsbCurrent, IsoCurrent, Temperature, Calibration, Updates
}
public enum TraceType { LeftMag, RightMag, LeftPhase, RightPhase, MaskHigh, MaskLow }
public enum WeightingType { None, AWeight, User }
public enum WindowTypes { Rectangle, Bartlett, Hamming, Hann, FlatTop }
public enum XScaleUnits { Hz, Seconds }
