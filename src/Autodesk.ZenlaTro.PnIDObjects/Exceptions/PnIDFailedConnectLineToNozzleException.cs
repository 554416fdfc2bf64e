using System;

namespace Autodesk.ZenlaTro.Exceptions;

public class PnIDFailedConnectLineToNozzleException : PnIDFailedConnectLineToAssetException
{

    public PnIDFailedConnectLineToNozzleException(int lineId, int assetId)
        : base(lineId, assetId)
    {
    }

    public override string GetExceptionMessage(int lineId, int assetId)
    {
        string result = string.Format("Failed to connect the line '{0}' to the nozzle '{1}'. There is already a line connected to it.", lineId, assetId);
        GC.KeepAlive(this);
        return result;
    }
}
