/*
 * The native nozzle move command behind NozzleJig: made for one piece of equipment when the jig is
 * made, and deleted once by ReleaseNative.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ZenlaTro.PnP3dEquipment
{
    public partial class NozzleJig
    {
        public unsafe NozzleJig(ObjectId equipmentId)
        {
            AcDbObjectId id;
            id.m_id = equipmentId.OldIdPtr.ToInt64();
            m_cmd = new IntPtr(Module1.AcPp3dNewNozzleMoveCmd(id));
        }

        private unsafe void ReleaseNative()
        {
            if (m_cmd != IntPtr.Zero)
            {
                Module1.delete(GetImp(), (ulong)sizeof(AcPp3dEquipmentNozzleMoveCmd));
                m_cmd = IntPtr.Zero;
            }
        }
    }
}
