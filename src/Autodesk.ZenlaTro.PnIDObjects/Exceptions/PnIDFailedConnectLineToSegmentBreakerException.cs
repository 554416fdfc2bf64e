/*
 * Connection error for a segment breaker that already has two lines connected. It is also the base
 * of the reducer and inline segment breaker errors, so catching it catches those as well.
 */
using System;

namespace Autodesk.ZenlaTro.Exceptions;

public class PnIDFailedConnectLineToSegmentBreakerException : PnIDFailedConnectLineToAssetException
{

    public PnIDFailedConnectLineToSegmentBreakerException(int lineId, int assetId)
        : base(lineId, assetId)
    {
    }

    public override string GetExceptionMessage(int lineId, int assetId)
    {
        string result = string.Format("Failed to connect the line '{0}' to the segment breaker '{1}'. There are already two lines connected to it.", lineId, assetId);
        GC.KeepAlive(this);
        return result;
    }
}
