/*
 * Contract that sets and gets an object keyed by string, reading through an out parameter.
 */
using System;

namespace Lornevia.PerformancePrediction.TdElementInfo
{
    public interface IInformation
    {
        void SetInfo(String s, object o);
        void GetInfo(String s, out object o);
    }
}
