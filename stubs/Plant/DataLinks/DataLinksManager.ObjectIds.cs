// Stand-in for the plant data links' ids of drawing objects: the project id of an object in one of
// the part's drawings (the drawing's id, the object's handle and a sub-index such as a nozzle's
// number), and the row linked to an object.
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ZenlaTro.DataLinks
{
    public partial class DataLinksManager
    {
        /// <summary>The project id; an object outside the part's drawings throws DLException.</summary>
        public PpObjectId MakeAcPpObjectId(ObjectId objectId, int subIndex)
        {
            int dwgId = objectId.Database == null ? -1 : GetDrawingId(objectId.Database);
            if (dwgId == -1)
                throw new DLException("The object is not in a drawing of the project.");
            return new PpObjectId(dwgId, objectId.Handle.Value, subIndex);
        }

        /// <summary>The id of the row linked to the object, or -1.</summary>
        public int FindAcPpRowId(ObjectId objectId)
        {
            return FindAcPpRowId(MakeAcPpObjectId(objectId, 0));
        }
    }
}
