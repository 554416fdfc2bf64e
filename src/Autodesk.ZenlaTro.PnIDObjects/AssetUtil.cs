/*
 * Tests whether the object behind a native object id is an asset by comparing its runtime class
 * with the asset class through isKindOf, so derived classes also match.
 */
using System.Runtime.InteropServices;

namespace Autodesk.ZenlaTro.PnIDObjects;

public class AssetUtil
{

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool IsAsset(AcDbObjectId* assetId)
    {
        AcRxClass* classInstance = PInvoke.getClass(assetId);
        AcRxClass* assetClass = PInvoke.getAssetClass();
        return PInvoke.isKindOf(classInstance, assetClass);
    }
}
