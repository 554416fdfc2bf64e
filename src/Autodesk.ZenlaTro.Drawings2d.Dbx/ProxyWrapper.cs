/*
 * Managed wrapper registered for the native PnPDwg2dProxyEntity class. GetImpObj returns the raw
 * native pointer behind the entity, and the internal constructor wraps an existing native object,
 * passing autoDelete on to the base Entity.
 */
using System;
using Autodesk.AutoCAD.Runtime;

using Autodesk.AutoCAD.DatabaseServices ;
using Autodesk.AutoCAD.Geometry ;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.GraphicsInterface;

[Wrapper("PnPDwg2dProxyEntity")]
[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design","CA1044")]
public class ProxyWrapper: Entity
{
    unsafe internal PnPDwg2dProxyEntity* GetImpObj()
    {
        unsafe
        {
            PnPDwg2dProxyEntity* ptr = (PnPDwg2dProxyEntity *)UnmanagedObject.ToPointer();
            System.GC.KeepAlive(this);
            return ptr;
        }
    }
    #region Constructor for internal use
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability","CA2000:DisposeObjectsBeforeLosingScope")]
    internal ProxyWrapper(IntPtr unmanagedPointer, bool autoDelete) : base(unmanagedPointer, autoDelete)
    {
    }
    #endregion

    public ProxyWrapper(Entity original)
    {
        m_Original = original;
    }

    internal Entity m_Original;
}
