/*
 * A P&ID asset: an insert of its style's symbol block that carries its data-cache id. The managed
 * object is its own native object, which GetImpObj hands to the native functions.
 */
using System;

namespace Autodesk.ZenlaTro.PnIDObjects;

public class Asset : PnIdAsset
{

    internal unsafe AcDbObject* GetImpObj()
    {
        void* value = (void*)this.UnmanagedObject;
        GC.KeepAlive(this);
        return (AcDbObject*)value;
    }
}
