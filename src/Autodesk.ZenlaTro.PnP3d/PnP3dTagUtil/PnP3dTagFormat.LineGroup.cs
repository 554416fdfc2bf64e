/*
 * The other half of PnP3dTagFormat: the line group of a drawing object, from the Piping data links:
 * the object's row, and the LineGroupPart relationship row that puts that part in a line group.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.PnP3dTagUtil
{
    public partial class PnP3dTagFormat
    {
        /// <summary>The line group id of the object's part, or -1 when it is in none.</summary>
        protected static int lineGroupIdFromObjId(ObjectId objId)
        {
            DataLinksManager dlm = DataLinksManager.GetManager("Piping");
            int rowId = dlm.FindAcPpRowId(new PpObjectId(dlm.GetDrawingId(objId.Database), objId.Handle.Value, 0));
            PnPTable relationship = dlm.GetPnPDatabase().Tables["LineGroupPart"];
            if (rowId == -1 || relationship == null)
                return -1;
            foreach (PnPRow row in relationship.Select())
            {
                if (Convert.ToInt32(row["Part"]) == rowId)
                    return Convert.ToInt32(row["LineGroup"]);
            }
            return -1;
        }
    }
}
