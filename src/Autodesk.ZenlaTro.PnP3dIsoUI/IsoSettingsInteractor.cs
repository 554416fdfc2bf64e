/*
 * Works on the drafting settings of one iso style, the counterpart of ClientIsoSettingsInteractor.
 * Annotation scheme names are named after what they annotate, optionally ending in "Annotation"
 * ("EquipmentAnnotation"), and convert to the ShowCoordinatesUI member of that name.
 */
using System;

namespace Autodesk.ZenlaTro.PnP3dIsoUI
{
    public class IsoSettingsInteractor
    {
        public enum ShowCoordinatesUI
        {
            None,
            Continuation,
            Equipment,
            Nozzle,
            PipeEnd
        }

        public enum DimensionOptionsUI
        {
            EndPoint,
            CenterPoint,
            Face
        }

        private const string ANNOTATION = "Annotation";

        public IsoSettingsInteractor(PnPIsoTypeSettings isoTypeSettings)
        {
        }

        /// <summary>
        /// Matches ignoring case; a name of no member gives None.
        /// </summary>
        public static ShowCoordinatesUI ConvertAnnotationSchemeNameToShowCoordinatesUI(string schemeName)
        {
            string name = schemeName ?? string.Empty;
            if (name.EndsWith(ANNOTATION, StringComparison.OrdinalIgnoreCase))
            {
                name = name.Substring(0, name.Length - ANNOTATION.Length);
            }

            ShowCoordinatesUI showCoords;
            if (Enum.TryParse(name, true, out showCoords) && Enum.IsDefined(typeof(ShowCoordinatesUI), showCoords))
            {
                return showCoords;
            }

            return ShowCoordinatesUI.None;
        }
    }
}
