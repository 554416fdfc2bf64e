/*
 * Sorts a pipe support part into a SupportType and builds a support entity from a SupportInfo.
 * GetSupportType checks the part's support-type catalog property first. If that value is missing,
 * empty or not one it knows, it falls back to the part name and domain. Anything still unmatched
 * becomes eSupport. CreateSupportEntity skips custom supports, builds the part from the info and
 * hands it to the overload that takes the part and database.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.ZenlaTro.PnP3dCatalogController;
using Autodesk.ZenlaTro.PnP3dObjects;
using Autodesk.ZenlaTro.PnP3dPipe;
using Autodesk.ZenlaTro.PnP3dPipeSupportsUtil;
using Autodesk.ZenlaTro.PnP3dSymbolUtilities;

namespace Autodesk.ZenlaTro.PnP3dPipeSupport
{
    public partial class SupportHelper
    {
        /// <summary>
        /// All property comparisons ignore case, so "dummyleg" yields eDummyLeg, while an unknown
        /// value such as "Hanger" drops through to the name checks instead of returning.
        /// </summary>
        public static SupportType GetSupportType(PartSizeProperties supportPart)
        {
            // check for the property that contains the support type. 
            // if we can't get support type from the property then to name based checks.
            object oVal = supportPart.PropValue(Constants.SupportType);
            if (oVal != null)
            {
                string valType = oVal.ToString();
                if (!string.IsNullOrEmpty(valType))
                {
                    if (string.Compare(valType, "Custom", true) == 0)
                        return SupportType.eCustom;
                    if (string.Compare(valType, "DummyLeg", true) == 0)
                        return SupportType.eDummyLeg;
                    if (string.Compare(valType, "TrapezeBar", true) == 0)
                        return SupportType.eTrapezeBar;
                    if (string.Compare(valType, "Support", true) == 0)
                        return SupportType.eSupport;
                    if (string.Compare(valType, "VerticalSupport", true) == 0)
                        return SupportType.eVerticalSupport;
                    if (string.Compare(valType, "BaseSupport", true) == 0)
                        return SupportType.eBaseSupport;
                }
            }
            // A part named "Custom" (any case) is custom in every domain, before the domain is
            // looked at.
            string partName = supportPart.Name;
            if (string.Compare(partName, "Custom", true) == 0)
            {
                return SupportType.eCustom;
            }
            if (supportPart.Domain != null)
            {
                string domain = "P3D";
                int retVal = string.Compare(supportPart.Domain, domain, true);
                // The prefix rules apply only when Domain equals "P3D" ignoring case; each
                // compares at most four characters, so "csgd-150" gives eDummyLeg but a
                // three-letter name like "CSG" matches no prefix.
                if (retVal == 0)
                {
                    // CSGD* is dummy leg house
                    if (string.Compare(partName, 0, "CSGD", 0, 4, true) == 0)
                        return SupportType.eDummyLeg;

                    // CSGT* is trapeze bar house
                    if (string.Compare(partName, 0, "CSGT", 0, 4, true) == 0)
                        return SupportType.eTrapezeBar;

                    // CSGF* is base support
                    if (string.Compare(partName, 0, "CSGF", 0, 4, true) == 0)
                        return SupportType.eBaseSupport;

                    // Vertical Support
                    if (string.Compare(partName, "CSGE002", true) == 0 ||
                        string.Compare(partName, "CSGB010", true) == 0 ||
                        string.Compare(partName, "CSGB011", true) == 0)
                        return SupportType.eVerticalSupport;
                }
            }
            // Reached for any part matching no property value, name or prefix, including parts
            // with a null Domain.
            return SupportType.eSupport;
        }

        /// <summary>
        /// Returns null in two cases: a custom type, where supportPart is also null and no part is
        /// made, and MakePart returning null; callers must check the result before using the out
        /// part.
        /// </summary>
        public static Support CreateSupportEntity(SupportInfo info, Database db, out PartSizeProperties supportPart)
        {
            if (info.Type == SupportType.eCustom)
            {
                supportPart = null;
                return null;
            }
            supportPart = info.MakePart();
            if (supportPart == null)
            {
                return null;
            }
            return CreateSupportEntity(supportPart, db);
        }
    }
}
