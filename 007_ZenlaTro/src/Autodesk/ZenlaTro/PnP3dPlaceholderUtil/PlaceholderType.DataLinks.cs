/*
 * The other half of PlaceholderType: the native data links manager of the project's piping part,
 * and whether a part row comes from a placeholder or custom parts spec (its Spec names it).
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
            return Convert.ToString(row["Spec"]).IndexOf(marker, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
