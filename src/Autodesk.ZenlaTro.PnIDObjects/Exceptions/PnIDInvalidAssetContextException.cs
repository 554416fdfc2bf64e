/*
 * Item error that also records the line id and the AssetContext that was found invalid. Its
 * message is only the base Invalid item text with the item id.
 */
using Autodesk.ZenlaTro.PnIDObjects;

namespace Autodesk.ZenlaTro.Exceptions;

public class PnIDInvalidAssetContextException : PnIDItemException
{

    private int mLineId;

    private AssetContext mInvalidAssetContext;

    public int LineId => mLineId;

    public AssetContext InvalidAssetContext => mInvalidAssetContext;

    public PnIDInvalidAssetContextException(int itemId, int lineId, AssetContext invalidAssetContext)
        : base(itemId)
    {
        mLineId = lineId;
        mInvalidAssetContext = invalidAssetContext;
    }
}
