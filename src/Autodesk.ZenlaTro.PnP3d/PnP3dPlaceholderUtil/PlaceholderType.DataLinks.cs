/*
 * The other half of PlaceholderType: the native data links manager of the project's piping part,
 * and whether a part row comes from a placeholder or custom parts spec (its Spec names it); a
 * row the project doesn't hold does not.
 */
using System;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.PnP3dPlaceholderUtil
{
    public partial class PlaceholderType
    {
        protected static unsafe AcPpDataLinksManager* getDataLinkManager()
        {
            return Module1.AcPp3dGetDataLinksManager();
        }

        protected static bool RowContains(PnPRow row, string marker)
        {
            return row != null && Convert.ToString(row["Spec"]).IndexOf(marker, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
