/*
 * The elbow that CutbackElbow and BentPipe append in their place: a new native elbow of their
 * shape, built from their size properties, in a plain ElbowWrapper whose Append is the inline
 * asset's own. Without size properties no elbow is built and the result is null.
 */
using System;
using Autodesk.ZenlaTro.PnP3dObjects;

namespace Autodesk.ZenlaTro.PnP3dPipeRouting
{
    public partial class CutbackElbow
    {
        protected unsafe ElbowWrapper CreateElbow()
        {
            AcPp3dPartSizeProperties* props = (m_Props == null) ? null : (AcPp3dPartSizeProperties*)m_Props.UnmanagedObject.ToPointer();
            AcPp3dElbowWrapper* elbow = Module1.AcPp3dCreateElbow(base.GetImpObj(), props);
            GC.KeepAlive(this);
            if (elbow == null)
                return null;

            ElbowWrapper wrapper = new ElbowWrapper(new IntPtr(elbow), true);
            wrapper.PartSizeProperties = m_Props;
            return wrapper;
        }
    }
}
