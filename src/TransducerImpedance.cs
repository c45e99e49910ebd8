
/*
 * Declares a class with no state whose only member is an empty parameterless constructor.
 */
namespace Lornevia.PerformancePrediction.TdElementInfo
{
    public class TransducerImpedance
    {
        public TransducerImpedance()
        {
        }
    }
}
