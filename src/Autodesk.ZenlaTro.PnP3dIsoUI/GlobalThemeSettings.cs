/*
 * Holds global theme switches for reporting, annotation, dimensioning and elbow-tee makeup, plus a
 * symbol scale, and the constructor turns every switch off.
 */
namespace Autodesk.ZenlaTro.PnP3dIsoUI
{
    public class GlobalThemeSettings
    {
        // Whether theme is on or not
        public bool IsThemeOn { get; set; }

        // Whether reporting is turned on or not
        public bool IsReportingOn { get; set; }

        public double SymbolScale { get; set; }

        // Whether annotation is turned on or not
        public bool IsAnnotationOn { get; set; }

        // Whether dimension is turned on or not
        public bool IsDimensionOn { get; set; }

        // Whether Elbow Tee Makeup is turned on or not
        public bool IsElbowTeeMakeupOn { get; set; }

        public GlobalThemeSettings()
        {
            IsThemeOn = false;
            IsReportingOn = false;
            IsAnnotationOn = false;
            IsDimensionOn = false;
            // The scale starts as NaN rather than zero, so a real scale can be told apart from no
            // scale. NaN never equals itself, so test it with double.IsNaN.
            SymbolScale = double.NaN;
            IsElbowTeeMakeupOn = false;
        }
    }
}
