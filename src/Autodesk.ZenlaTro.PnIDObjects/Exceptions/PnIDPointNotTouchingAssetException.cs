/*
 * Item error that keeps the point found not to touch the asset with the given id.
 */
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.ZenlaTro.Exceptions;

public class PnIDPointNotTouchingAssetException : PnIDItemException
{

    private Point3d mPoint;

    public Point3d Point => mPoint;

    public PnIDPointNotTouchingAssetException(int itemId, Point3d point)
        : base(itemId)
    {
        mPoint = point;
    }
}
