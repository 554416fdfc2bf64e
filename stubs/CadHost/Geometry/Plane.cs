// Stand-in for the CAD host's plane: a point on it and its unit normal (u x v).
namespace Autodesk.AutoCAD.Geometry
{
    public class Plane
    {
        public Plane(Point3d origin, Vector3d uAxis, Vector3d vAxis)
        {
            PointOnPlane = origin;
            Normal = uAxis.CrossProduct(vAxis).GetNormal();
        }

        public Plane(Point3d origin, Vector3d normal)
        {
            PointOnPlane = origin;
            Normal = normal.GetNormal();
        }

        public Point3d PointOnPlane { get; }
        public Vector3d Normal { get; }
    }
}
