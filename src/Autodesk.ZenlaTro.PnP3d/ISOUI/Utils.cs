/*
 * Declares a public Utils class in the ISOUI namespace with no members, so it has nothing to call
 * and holds no state.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ZenlaTro.PnP3dObjects;
using Autodesk.ZenlaTro.PnP3dPipe;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.ZenlaTro.PnIDObjects;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.PnIDFormControl;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ZenlaTro.ISOUI
{
    public class Utils
    {
    }
}
