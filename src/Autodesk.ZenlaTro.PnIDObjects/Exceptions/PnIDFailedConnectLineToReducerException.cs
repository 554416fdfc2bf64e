/*
 * Reducer form of the segment breaker error, with the same two-line limit and wording that names a
 * reducer. It still matches a catch for the segment breaker type.
 */
using System;

namespace Autodesk.ZenlaTro.Exceptions;

public class PnIDFailedConnectLineToReducerException : PnIDFailedConnectLineToSegmentBreakerException
{

    public PnIDFailedConnectLineToReducerException(int lineId, int assetId)
        : base(lineId, assetId)
    {
    }

    public override string GetExceptionMessage(int lineId, int assetId)
    {
        string result = string.Format("Failed to connect the line '{0}' to the reducer '{1}'. There are already two lines connected to it.", lineId, assetId);
        GC.KeepAlive(this);
        return result;
    }
}
