/*
 * Base for failed line splits. The line id is stored as ItemId and the requested split point is
 * exposed as Point.
 */
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.ZenlaTro.Exceptions;

public class PnIDSplitLineException : PnIDItemException
{

    private Point3d mSplitPoint;

    public Point3d Point => mSplitPoint;

    public PnIDSplitLineException(int lineId, Point3d splitPoint, string message)
        : base(lineId, message)
    {
        mSplitPoint = splitPoint;
    }
}
