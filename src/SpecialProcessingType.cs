/*
 * Chooses Normal processing, BITEOnly, or NormalAndBITE.
 */
namespace Lornevia.PerformancePrediction.TdElementInfo
{
    public enum SpecialProcessingType { Normal, BITEOnly, NormalAndBITE }
}
