// Stand-in for the CAD host's 4x4 affine matrix: real math, row-major, points as columns
// (translation in the last column). The default value is all zeros.
using System.Linq;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Matrix3d : System.IEquatable<Matrix3d>
    {
        private readonly double[] m;

        public Matrix3d(double[] data)
        {
            if (data == null || data.Length != 16)
                throw new System.ArgumentException("A matrix needs 16 values.", nameof(data));
            m = (double[])data.Clone();
        }

        private double this[int row, int column] => m == null ? 0.0 : m[row * 4 + column];

        private Vector3d Column(int column) => new Vector3d(this[0, column], this[1, column], this[2, column]);

        // The affine matrix whose columns are x, y, z and whose translation is t.
        private static Matrix3d Affine(Vector3d x, Vector3d y, Vector3d z, Vector3d t) => new Matrix3d(new[]
        {
            x.X, y.X, z.X, t.X,
            x.Y, y.Y, z.Y, t.Y,
            x.Z, y.Z, z.Z, t.Z,
            0.0, 0.0, 0.0, 1.0,
        });

        public static Matrix3d Identity => Displacement(new Vector3d());

        public static Matrix3d Displacement(Vector3d vector) => Affine(Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis, vector);

        public static Matrix3d Scaling(double scale, Point3d center) =>
            Affine(Vector3d.XAxis * scale, Vector3d.YAxis * scale, Vector3d.ZAxis * scale, center.GetAsVector() * (1.0 - scale));

        // Right-handed rotation by angle (radians) about the axis through center.
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            Vector3d k = axis.GetNormal();
            double cos = System.Math.Cos(angle), sin = System.Math.Sin(angle);
            Vector3d Turn(Vector3d v) => v * cos + k.CrossProduct(v) * sin + k * (k.DotProduct(v) * (1.0 - cos));
            Vector3d c = center.GetAsVector();
            return Affine(Turn(Vector3d.XAxis), Turn(Vector3d.YAxis), Turn(Vector3d.ZAxis), c - Turn(c));
        }

        // The plane's axes by the arbitrary-axis rule: X = WY x N when N lies within 1/64 of the
        // world Z axis in both X and Y, else WZ x N; Y = N x X.
        public static Matrix3d PlaneToWorld(Vector3d normal)
        {
            Vector3d n = normal.GetNormal();
            Vector3d x = (System.Math.Abs(n.X) < 1.0 / 64 && System.Math.Abs(n.Y) < 1.0 / 64
                ? Vector3d.YAxis : Vector3d.ZAxis).CrossProduct(n).GetNormal();
            return Affine(x, n.CrossProduct(x).GetNormal(), n, new Vector3d());
        }

        // Maps the "from" system (origin and axes) onto the "to" system.
        public static Matrix3d AlignCoordinateSystem(Point3d fromOrigin, Vector3d fromXAxis, Vector3d fromYAxis, Vector3d fromZAxis,
            Point3d toOrigin, Vector3d toXAxis, Vector3d toYAxis, Vector3d toZAxis) =>
            Affine(toXAxis, toYAxis, toZAxis, toOrigin.GetAsVector()) *
            Affine(fromXAxis, fromYAxis, fromZAxis, fromOrigin.GetAsVector()).Inverse();

        public CoordinateSystem3d CoordinateSystem3d => new CoordinateSystem3d(Point3d.Origin + Column(3), Column(0), Column(1));

        public double[] ToArray() => m == null ? new double[16] : (double[])m.Clone();

        public Matrix3d PreMultiplyBy(Matrix3d left) => left * this;
        public Matrix3d PostMultiplyBy(Matrix3d right) => this * right;

        // Gauss-Jordan elimination with partial pivoting.
        public Matrix3d Inverse()
        {
            double[] a = ToArray(), b = Identity.ToArray();
            for (int c = 0; c < 4; c++)
            {
                int p = Enumerable.Range(c, 4 - c).OrderByDescending(r => System.Math.Abs(a[r * 4 + c])).First();
                if (System.Math.Abs(a[p * 4 + c]) < 1e-300)
                    throw new Runtime.Exception(Runtime.ErrorStatus.DegenerateGeometry, "The matrix is singular.");
                for (int j = 0; j < 4; j++)
                {
                    (a[c * 4 + j], a[p * 4 + j]) = (a[p * 4 + j], a[c * 4 + j]);
                    (b[c * 4 + j], b[p * 4 + j]) = (b[p * 4 + j], b[c * 4 + j]);
                }
                double d = a[c * 4 + c];
                for (int j = 0; j < 4; j++)
                {
                    a[c * 4 + j] /= d;
                    b[c * 4 + j] /= d;
                }
                for (int r = 0; r < 4; r++)
                {
                    double f = a[r * 4 + c];
                    if (r == c || f == 0.0)
                        continue;
                    for (int j = 0; j < 4; j++)
                    {
                        a[r * 4 + j] -= f * a[c * 4 + j];
                        b[r * 4 + j] -= f * b[c * 4 + j];
                    }
                }
            }
            return new Matrix3d(b);
        }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            double[] r = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i * 4 + j] += a[i, k] * b[k, j];
            return new Matrix3d(r);
        }

        public static Point3d operator *(Matrix3d a, Point3d p) => Point3d.Origin + (a * p.GetAsVector() + a.Column(3));

        public static Vector3d operator *(Matrix3d a, Vector3d v) => a.Column(0) * v.X + a.Column(1) * v.Y + a.Column(2) * v.Z;

        public static bool operator ==(Matrix3d a, Matrix3d b) => a.Equals(b);
        public static bool operator !=(Matrix3d a, Matrix3d b) => !a.Equals(b);

        // Equal when every value is within the global tolerance, as the host compares matrices.
        public bool Equals(Matrix3d other) => ToArray().Zip(other.ToArray(), (a, b) => System.Math.Abs(a - b)).All(d => d <= Tolerance.Global.EqualPoint);
        public override bool Equals(object obj) => obj is Matrix3d other && Equals(other);
        // Matrices equal within the tolerance can differ in every value, so they share one hash.
        public override int GetHashCode() => 0;
    }
}
