/*
 * Names three decimation choices: Single, Average or Peak.
 */
using System;

namespace Lornevia.PerformancePrediction.TdElementInfo
{
    public enum DecimationMethodType { Single, Average, Peak }
}
