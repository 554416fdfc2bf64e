/*
 * Split error for a split point at a gap. The point is kept, but only the line id appears in the
 * message.
 */
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.ZenlaTro.Exceptions;

public class PnIDFailedSplitLineAtGapException : PnIDSplitLineException
{

    public PnIDFailedSplitLineAtGapException(int lineId, Point3d splitPoint)
        : base(lineId, splitPoint, string.Format("Cannot split the line '{0}' at a gap.", lineId))
    {
    }
}
