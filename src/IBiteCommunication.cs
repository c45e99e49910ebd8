/*
 * Contract for receiving data; implementers get the source as an untyped object.
 */
namespace Lornevia.PerformancePrediction.TdElementInfo
{
    public interface IBiteCommunication
    {
        void DataReceived(object DataSource);
    }
}
