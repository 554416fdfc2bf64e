/*
 * Connection error for an off page connector whose direction or angle differs from the line's.
 * Only the wording changes, so it still matches a catch for the asset connection error.
 */
using System;

namespace Autodesk.ZenlaTro.Exceptions;

public class PnIDFailedConnectLineToOffPageConnectorWithDifferentDirectionException : PnIDFailedConnectLineToAssetException
{

    public PnIDFailedConnectLineToOffPageConnectorWithDifferentDirectionException(int lineId, int assetId)
        : base(lineId, assetId)
    {
    }

    public override string GetExceptionMessage(int lineId, int assetId)
    {
        string result = string.Format("Failed to connect the line '{0}' to the off page connector '{1}'. They have not the same direction/angle.", lineId, assetId);
        GC.KeepAlive(this);
        return result;
    }
}
