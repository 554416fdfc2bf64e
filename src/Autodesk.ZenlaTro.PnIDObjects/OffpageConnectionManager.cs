/*
 * Wraps a native off page connection manager as a managed RXObject. Internal code reads the native
 * pointer through GetImpObj.
 */
using System;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.ZenlaTro.PnIDObjects;

[Wrapper("AcPpOffpageConnectionManager")]
public class OffpageConnectionManager : RXObject
{

    internal unsafe AcPpOffpageConnectionManager* GetImpObj()
    {
        void* value = (void*)this.UnmanagedObject;
        GC.KeepAlive(this);
        return (AcPpOffpageConnectionManager*)value;
    }

    /// <summary>
    /// autoDelete is passed on to RXObject, which uses it to decide whether disposing the wrapper
    /// also frees the native object.
    /// </summary>
    internal OffpageConnectionManager(nint unmanagedPointer, [MarshalAs(UnmanagedType.U1)] bool autoDelete)
        : base(unmanagedPointer, autoDelete)
    {
    }
}
