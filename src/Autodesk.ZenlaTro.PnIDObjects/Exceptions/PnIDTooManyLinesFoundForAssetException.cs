/*
 * Item error for an asset, stored as ItemId, that matched several lines. The matching line ids are
 * kept in the collection as given.
 */
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ZenlaTro.Exceptions;

public class PnIDTooManyLinesFoundForAssetException : PnIDItemException
{

    private ObjectIdCollection mLineIds;

    public ObjectIdCollection LineIds => mLineIds;

    public PnIDTooManyLinesFoundForAssetException(int assetId, ObjectIdCollection lineIds, string message)
        : base(assetId, message)
    {
        mLineIds = lineIds;
    }
}
