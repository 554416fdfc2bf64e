/*
 * Split error for a split point at the start or end of a line. Only the line id appears in the
 * message.
 */
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.ZenlaTro.Exceptions;

public class PnIDFailedSplitLineAtStartOrEndPointException : PnIDSplitLineException
{

    public PnIDFailedSplitLineAtStartOrEndPointException(int lineId, Point3d splitPoint)
        : base(lineId, splitPoint, string.Format("Cannot split the line '{0}' at the start- or endpoint.", lineId))
    {
    }
}
