/*
 * Lists the BITE modes: None, ElementAmplitude or ElementPhase.
 */
namespace Lornevia.PerformancePrediction.TdElementInfo
{
    public enum BITEModeType { None, ElementAmplitude, ElementPhase }
}
