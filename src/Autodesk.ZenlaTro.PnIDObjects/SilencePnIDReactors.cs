/*
 * Editor-hidden disposable type that releases its reactors when disposed. Dispose() runs
 * ReleaseReactors and suppresses finalization, while Dispose(false) does nothing, so scope it with
 * a using block.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Autodesk.ZenlaTro.PnIDObjects;

[EditorBrowsable(EditorBrowsableState.Never)]
[Browsable(false)]
public partial class SilencePnIDReactors : IDisposable
{

    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            ReleaseReactors();
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
