/*
 * Defines the contract a test plugin implements, plus an enumeration of measurement identifiers,
 * most of them paired left and right channel quantities followed by system settings.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RalleTra;
public interface ITestClass {
    string GetMenuName();
    string GetDescription();
    bool IsQAProvided();
    Task<TestResult> IsReady();
    TestResult Configure();
    /// <summary>
    /// Runs asynchronously, reporting progress text through the callback and taking a token through
    /// which the caller can request cancellation.
    /// </summary>
    Task Run(Action<string> statusUpdateCallback, CancellationToken ct);
    void Graph();
    object GetSettings();
}
public enum Measurements { LThdDb, RThdDb, LThdPct, RThdPct, LThdnDb, RThdnDb, LThdnPct, RThdnPct, LPeakVrms, RPeakVrms, LPeakDbv, RPeakDbv, LRmsDbv, RRmsDbv, LRmsDbu, RRmsDbu, LRmsDbr, RRmsDbr, LSnrDb, RSnrDb, LNoiseMDist, RNoiseMDist, LGainDb, RGainDb, LPwrWatts, RPwrWatts, SysFft, SysGen1, SysGen2, SysGenExpoChirp, SysGenMultitone, SysGenWhiteNoise, SysResolution, Averages
}
