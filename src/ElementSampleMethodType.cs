/*
 * Sets whether elements are sampled as Amplitude or Complex values.
 */
namespace Lornevia.PerformancePrediction.TdElementInfo
{
    public enum ElementSampleMethodType { Amplitude, Complex }
}
