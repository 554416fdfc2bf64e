/*
 * Connection error for a segment breaking or segment group breaking asset that cannot be placed
 * inline on a line.
 */
using System;

namespace Autodesk.ZenlaTro.Exceptions;

public class PnIDFailedConnectLineToInlineSegmentBreakerException : PnIDFailedConnectLineToSegmentBreakerException
{

    public PnIDFailedConnectLineToInlineSegmentBreakerException(int lineId, int assetId)
        : base(lineId, assetId)
    {
    }

    public override string GetExceptionMessage(int lineId, int assetId)
    {
        string result = string.Format(string.Format("Cannot connect segment breaking or segment group breaking asset '{0}' as inline asset to line '{1}'", assetId, lineId), new object[0]);
        GC.KeepAlive(this);
        return result;
    }
}
