/*
 * Names each B-Scan setting by a string constant whose value spells the constant's own name. The
 * page that sends a setting and the view that reads it then match on the same literal, and a key
 * only stays matched while both sides use these constants.
 */
namespace Lornevia.PerformancePrediction.TdElementInfo
{
    /// <summary>
    /// Keys that BScanTabPage passes to BScanElementView.SetInfo, and the key of the B-Scan mode
    /// that ElementViewManager.SetInfo reads.
    /// </summary>
    public class BITECommunicationInfoTypes
    {
        public const string BiteMode = "BiteMode";
        public const string StartSample = "StartSample";
        public const string SampleRange = "SampleRange";
        public const string DecimationMethod = "DecimationMethod";
        public const string ScaleMode = "ScaleMode";
        public const string ManualScaleMin = "ManualScaleMin";
        public const string ManualScaleMax = "ManualScaleMax";
        public const string ScaleMethod = "ScaleMethod";
        public const string ScaleColor = "ScaleColor";
        public const string DuplicateElementPixels = "DuplicateElementPixels";
        public const string DuplicateSamplePixels = "DuplicateSamplePixels";
        public const string BScanActive = "BScanActive";
    }
}
