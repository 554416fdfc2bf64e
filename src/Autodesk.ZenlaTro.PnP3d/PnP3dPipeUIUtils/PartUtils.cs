/*
 * Declares a public PartUtils class with no fields or methods in the PnP3dPipeUIUtils namespace.
 */
using System.Windows.Media.Media3D;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.ZenlaTro.PnP3dObjects;
using Autodesk.ZenlaTro.PnP3dPipe;
using Autodesk.ZenlaTro.DataLinks;



namespace Autodesk.ZenlaTro.PnP3dPipeUIUtils
{
    public class PartUtils
    {

    }
}
