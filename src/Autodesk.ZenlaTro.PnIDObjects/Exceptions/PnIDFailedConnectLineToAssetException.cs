/*
 * Base for errors raised when a line cannot connect to an asset. It stores the line as ItemId and
 * the asset as AssetId.
 */
using System;

namespace Autodesk.ZenlaTro.Exceptions;

public class PnIDFailedConnectLineToAssetException : PnIDItemException
{

    private int mAssetId;

    public int AssetId => mAssetId;

    /// <summary>
    /// A null base message is passed because the text comes from the Message override instead.
    /// </summary>
    public PnIDFailedConnectLineToAssetException(int lineId, int assetId)
        : base(lineId, null)
    {
        mAssetId = assetId;
    }

    public override string Message => GetExceptionMessage(ItemId, mAssetId);

    public virtual string GetExceptionMessage(int lineId, int assetId)
    {
        string result = string.Format("Failed to connect the line '{0}' to the asset '{1}'.", lineId, assetId);
        GC.KeepAlive(this);
        return result;
    }
}
