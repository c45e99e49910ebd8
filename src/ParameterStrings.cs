/*
 * Holds parameter names as compile-time string constants, so code that refers to a parameter can
 * share one spelling instead of repeating the literal.
 */
namespace Lornevia.PerformancePrediction.TdElementInfo
{
    /// <summary>
    /// Each value equals its field name without the String suffix. Changing a value changes the key
    /// text everywhere it is used, and const values are copied into referencing assemblies, which
    /// must be rebuilt to see the change.
    /// </summary>
    public class ParameterStrings
    {
        public const string StartSampleString = "StartSample";
        public const string SampleRangeString = "SampleRange";
        public const string AutoScaleString = "AutoScale";
        public const string ScaleMethodString = "ScaleMethod";
        public const string ElementWidthPixelsString = "ElementWidthPixels";
        public const string ElementHeightPixelsString = "ElementHeightPixels";
        public const string ManualScaleMinString = "ManualScaleMin";
        public const string ManualScaleMaxString = "ManualScaleMax";
        public const string ScaleColorString = "ScaleColor";
        public const string LastAmplitudeScaleMethodString = "LastAmplitudeScaleMethod";
        public const string MatrixActiveString = "MatrixActive";
        public const string BScanActiveString = "BScanActive";
		public const string SetTimeString = "SetTime";

    }
}
