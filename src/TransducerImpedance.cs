using Lornevia.ComponentManagement;
using Lornevia.ParameterInterfaces2;
using Lornevia.StructuredParameterStorageInterfaces;
using Lornevia.Debug;
using Lornevia.NotyfCommunication;

namespace Lornevia.PerformancePrediction.TdElementInfo
{
    /// <summary>
    /// Holds no state or members yet, so any instance carries no impedance values.
    /// </summary>
    public class TransducerImpedance
    {
        public TransducerImpedance()
        {
        }
    }
}
