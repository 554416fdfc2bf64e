/*
 * Wraps a native slope helper as a managed disposable object whose native pointer lives in
 * UnmanagedObject. doSlope passes the angle, mode and elevation to the native helper and reports
 * success as a bool. When the wrapper is deleted, the native object is destroyed and freed through
 * DeleteUnmanagedObject.
 */
using System;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Internal;



namespace Autodesk.ZenlaTro.PnP3dPipeSlopeMgd
{
    [Autodesk.AutoCAD.Runtime.Wrapper("PnP3dPipeSlopeHelper")]
    public partial class PnP3dPipeSlopeHelperMgd : DisposableWrapper
    {
        unsafe internal AcPp3dPipingUIUtils.PnP3dPipeSlopeHelper* GetImpObj() { return ((AcPp3dPipingUIUtils.PnP3dPipeSlopeHelper*)UnmanagedObject.ToPointer()); }

        unsafe internal PnP3dPipeSlopeHelperMgd(System.IntPtr unmanagedPointer, bool autoDelete) : base(unmanagedPointer, autoDelete)
        {}

        /// <summary>
        /// A null native pointer skips cleanup; otherwise the object is destroyed first and its
        /// memory freed second, in that order.
        /// </summary>
        protected override unsafe void DeleteUnmanagedObject()
        {
            AcPp3dPipingUIUtils.PnP3dPipeSlopeHelper* pUmObj = GetImpObj();

            if (pUmObj != null)
            {
                DestroyImpObj(pUmObj);
                DeleteImpObj(pUmObj, 272);
            }
        }

        /// <summary>
        /// Returns true only when the native call reports ErrorStatus.OK; the mode is cast
        /// directly, so the managed SlopeMode values must line up with the native enum.
        /// </summary>
        public unsafe bool doSlope(double dSlopeAngle, SlopeMode mode, double dElevation)
        {
            AcPp3dPipingUIUtils.PnP3dPipeSlopeHelper* pUmObj = GetImpObj();
            return (Acad.ErrorStatus.OK == pUmObj->doSlope(dSlopeAngle, (AcPp3dPipingUIUtils.PnP3dPipeSlopeHelper.SlopeMode)mode, dElevation));
        }
    }
}
