/*
 * Holds only an element-count constant of 800 and has no other members.
 */
namespace Lornevia.PerformancePrediction.TdElementInfo
{
    public class ComplexElementData
    {
        public const int NumberOfElements = 800;
    }
}
