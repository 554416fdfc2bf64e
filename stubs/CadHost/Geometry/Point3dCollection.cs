// Stand-in for the CAD host's list of points.
namespace Autodesk.AutoCAD.Geometry
{
    public class Point3dCollection : System.Collections.ObjectModel.Collection<Point3d>
    {
    }
}
