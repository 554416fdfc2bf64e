// Stand-in for the CAD host's 3D point: real math, value semantics.
namespace Autodesk.AutoCAD.Geometry
{
    public struct Point3d : System.IEquatable<Point3d>
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static Point3d Origin => new Point3d(0.0, 0.0, 0.0);

        public double[] ToArray() => new[] { X, Y, Z };
        public Vector3d GetAsVector() => new Vector3d(X, Y, Z);
        public Point3d TransformBy(Matrix3d matrix) => matrix * this;
        public double DistanceTo(Point3d point) => (this - point).Length;
        public bool IsEqualTo(Point3d point) => DistanceTo(point) <= Tolerance.Global.EqualPoint;

        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        /// <summary>
        /// Here == is exact, as Equals is; AutoCAD compares within the global tolerance, as
        /// IsEqualTo does.
        /// </summary>
        public static bool operator ==(Point3d a, Point3d b) => a.Equals(b);
        public static bool operator !=(Point3d a, Point3d b) => !a.Equals(b);

        public bool Equals(Point3d p) => X == p.X && Y == p.Y && Z == p.Z;
        public override bool Equals(object obj) => obj is Point3d p && Equals(p);
        public override int GetHashCode() => GetAsVector().GetHashCode();
    }
}
