// Stand-in for the CAD host's 3D vector: real math, value semantics; transforms ignore translation.
namespace Autodesk.AutoCAD.Geometry
{
    public struct Vector3d : System.IEquatable<Vector3d>
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static Vector3d XAxis => new Vector3d(1.0, 0.0, 0.0);
        public static Vector3d YAxis => new Vector3d(0.0, 1.0, 0.0);
        public static Vector3d ZAxis => new Vector3d(0.0, 0.0, 1.0);

        public double Length => System.Math.Sqrt(DotProduct(this));
        /// <summary>
        /// A zero-length vector gives NaN components here (0 divided by 0), unlike AutoCAD, which
        /// leaves a vector shorter than the equal-vector tolerance unnormalized.
        /// </summary>
        public Vector3d GetNormal() => this / Length;
        public double DotProduct(Vector3d v) => X * v.X + Y * v.Y + Z * v.Z;
        public Vector3d CrossProduct(Vector3d v) => new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
        public Vector3d TransformBy(Matrix3d matrix) => matrix * this;

        public bool IsZeroLength() => Length <= Tolerance.Global.EqualVector;
        public bool IsParallelTo(Vector3d v) => GetNormal().CrossProduct(v.GetNormal()).Length <= Tolerance.Global.EqualVector;
        public bool IsPerpendicularTo(Vector3d v) => IsPerpendicularTo(v, Tolerance.Global);
        public bool IsPerpendicularTo(Vector3d v, Tolerance tolerance) => System.Math.Abs(GetNormal().DotProduct(v.GetNormal())) <= tolerance.EqualVector;
        public bool IsCodirectionalTo(Vector3d v) => IsParallelTo(v) && DotProduct(v) > 0.0;

        public static Vector3d operator -(Vector3d v) => new Vector3d(-v.X, -v.Y, -v.Z);
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator *(Vector3d v, double d) => new Vector3d(v.X * d, v.Y * d, v.Z * d);
        public static Vector3d operator *(double d, Vector3d v) => v * d;
        public static Vector3d operator /(Vector3d v, double d) => new Vector3d(v.X / d, v.Y / d, v.Z / d);
        /// <summary>
        /// Here == is exact, as Equals is; AutoCAD compares within the global tolerance.
        /// </summary>
        public static bool operator ==(Vector3d a, Vector3d b) => a.Equals(b);
        public static bool operator !=(Vector3d a, Vector3d b) => !a.Equals(b);

        public bool Equals(Vector3d v) => X == v.X && Y == v.Y && Z == v.Z;
        public override bool Equals(object obj) => obj is Vector3d v && Equals(v);
        // + 0.0 turns -0.0 into 0.0, which Equals counts as the same value.
        public override int GetHashCode() => (X + 0.0, Y + 0.0, Z + 0.0).GetHashCode();
    }
}
