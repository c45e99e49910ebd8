/*
 * Picks a scale palette: Grey, Color64 or Color256.
 */
namespace Lornevia.PerformancePrediction.TdElementInfo
{
    public enum ScaleColorType { Grey, Color64, Color256 }
}
