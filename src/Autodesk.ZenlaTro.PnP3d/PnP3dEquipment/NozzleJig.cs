/*
 * Runs the native nozzle move jig on a piece of equipment and reports how the drag ended as an
 * AutoCAD PromptStatus. The native command is held as an IntPtr, which GetImp and Jig cast back to
 * the native command type. Both call GC.KeepAlive afterwards, so the wrapper stays reachable until
 * the native call has returned. Dispose releases the native side only on the explicit path.
 */
using System;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.ZenlaTro.PnP3dObjects;
using System.Runtime.InteropServices;
using Autodesk.ZenlaTro.PnP3dPipeRouting;
using Autodesk.ZenlaTro.PnP3dSpecUI;
using Autodesk.AutoCAD.Internal;

namespace Autodesk.ZenlaTro.PnP3dEquipment
{
    public partial class NozzleJig :IDisposable
    {
        /// <summary>
        /// Raw pointer to the native nozzle move command; GetImp and Jig cast it back to its native
        /// type for every call.
        /// </summary>
        private IntPtr m_cmd;

        public unsafe AcPp3dEquipmentNozzleMoveCmd* GetImp()
        {
            AcPp3dEquipmentNozzleMoveCmd* pRet = (AcPp3dEquipmentNozzleMoveCmd*)m_cmd.ToPointer();
            GC.KeepAlive(this);
            return pRet;
        }


        /// <summary>
        /// Moves a particular nozzle on equipment.
        /// </summary>
        /// <param name="portindex">Index of nozzle to move.</param>
        /// <param name="focusedParameter">Dimension to focus on.</param>
        /// <returns></returns>
        public unsafe Autodesk.AutoCAD.EditorInput.PromptStatus Jig(int portindex, string focusedParameter)
        {
            AcPp3dEquipmentNozzleMoveCmd* nativePtr = (AcPp3dEquipmentNozzleMoveCmd*)(this.m_cmd.ToPointer());

            Autodesk.AutoCAD.EditorInput.PromptStatus result = Autodesk.AutoCAD.EditorInput.PromptStatus.OK;

            // The mapping is kModeless to Modeless, kCancel to Cancel, and kNull or kNormal to OK;
            // any other drag status keeps the OK default set above.
            AcEdJig.DragStatus dragStatus = Module1.AcPp3dMoveNozzleJig(nativePtr, portindex, focusedParameter);
            if (dragStatus == AcEdJig.DragStatus.kModeless)
            {
                result = Autodesk.AutoCAD.EditorInput.PromptStatus.Modeless;
            }
            else if (dragStatus == AcEdJig.DragStatus.kCancel)
            {
                result = Autodesk.AutoCAD.EditorInput.PromptStatus.Cancel;
            }
            else if (dragStatus == AcEdJig.DragStatus.kNull ||
                     dragStatus == AcEdJig.DragStatus.kNormal)
            {
                result = Autodesk.AutoCAD.EditorInput.PromptStatus.OK;
            }

            GC.KeepAlive(this);
            return result;
        }

        /// <param name="disposing"></param>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // ReleaseNative runs only on the explicit Dispose() path; a call with false releases
            // nothing.
            if (disposing)
                ReleaseNative();
        }

        /// <summary>
        /// Releases unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
