/*
 * Selects whether the scale mode is Automatic or Manual.
 */
namespace Lornevia.PerformancePrediction.TdElementInfo
{
    public enum ScaleModeType { Automatic, Manual }
}
