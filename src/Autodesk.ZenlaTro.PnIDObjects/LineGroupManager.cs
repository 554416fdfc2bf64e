/*
 * Wraps a native line group manager as a managed RXObject, and internal code gets the native
 * pointer through GetImpObj.
 */
using System;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.ZenlaTro.PnIDObjects;

[Wrapper("AcPpLineGroupManager")]
public class LineGroupManager : RXObject
{

    internal unsafe AcPpLineGroupManager* GetImpObj()
    {
        // GC.KeepAlive keeps the wrapper reachable until its native pointer has been read, so it
        // cannot be collected in the middle of the call.
        void* value = (void*)this.UnmanagedObject;
        GC.KeepAlive(this);
        return (AcPpLineGroupManager*)value;
    }

    internal LineGroupManager(nint unmanagedPointer, [MarshalAs(UnmanagedType.U1)] bool autoDelete)
        : base(unmanagedPointer, autoDelete)
    {
    }
}
