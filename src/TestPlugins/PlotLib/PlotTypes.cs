/*
 * Declares the plot type choices: linear against linear, or linear against log.
 */
namespace RalleTra.TestPlugins.PlotLib;
public enum PlotTypes { LinearVersusLinear, LinearVersusLog }
