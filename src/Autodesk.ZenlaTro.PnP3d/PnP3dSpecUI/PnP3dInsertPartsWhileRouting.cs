/*
 * Exposes one static check that passes the native routing state through, telling managed code
 * whether pipe routing is active right now.
 */
using System.Runtime.InteropServices;
using Autodesk.ZenlaTro.PlantInstance;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ZenlaTro.PnP3dObjects;
using Autodesk.ZenlaTro.DataLinks;

namespace Autodesk.ZenlaTro.PnP3dSpecUI
{
    public class PnP3dInsertPartsWhileRouting
    {
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsPipeRoutingActive()
        {
            return Module1.AcPp3dIsPipeRoutingActive();
        }
        
    }
}
