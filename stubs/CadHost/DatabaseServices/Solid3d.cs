// Stand-in for the CAD host's 3D solids and regions. A solid here is a box: the size given to
// CreateBox, centred on the origin, and the transform built up by TransformBy. Its section by a
// plane is a region bounded by lines, which Explode hands out.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// Carries only volume, centroid, principal axes and principal moments; the host's struct also
    /// has moments and products of inertia, radii of gyration and extents.
    /// </summary>
    public struct Solid3dMassProperties
    {
        internal Solid3dMassProperties(double volume, Point3d centroid, Vector3d[] axes, Vector3d moments)
        {
            Volume = volume;
            Centroid = centroid;
            PrincipalAxes = axes;
            PrincipalMoments = moments;
        }

        public double Volume { get; }
        public Point3d Centroid { get; }
        public Vector3d[] PrincipalAxes { get; }
        public Vector3d PrincipalMoments { get; }
    }

    public class Solid3d : Entity
    {
        private double m_length, m_width, m_height;
        private Matrix3d m_transform = Matrix3d.Identity;
        private bool m_recordHistory;

        public Solid3d() { }

        public bool RecordHistory
        {
            get => m_recordHistory;
            set => SetField(ref m_recordHistory, value);
        }

        public void CreateBox(double xLength, double yLength, double zLength)
        {
            if (xLength <= 0 || yLength <= 0 || zLength <= 0)
                throw new AcException(ErrorStatus.InvalidInput);
            AssertWriteEnabled();
            m_length = xLength;
            m_width = yLength;
            m_height = zLength;
            m_transform = Matrix3d.Identity;
        }

        /// <summary>
        /// For the box of density 1: its volume, centre, edge directions (the box's X, Y and Z) and
        /// the moments of inertia about them.
        /// </summary>
        public Solid3dMassProperties MassProperties
        {
            get
            {
                if (m_length == 0)
                    throw new AcException(ErrorStatus.DegenerateGeometry);
                Vector3d x = new Vector3d(m_length, 0, 0).TransformBy(m_transform);
                Vector3d y = new Vector3d(0, m_width, 0).TransformBy(m_transform);
                Vector3d z = new Vector3d(0, 0, m_height).TransformBy(m_transform);
                double a = x.Length, b = y.Length, c = z.Length, volume = Math.Abs(x.CrossProduct(y).DotProduct(z));
                Vector3d moments = new Vector3d(b * b + c * c, a * a + c * c, a * a + b * b) * (volume / 12);
                return new Solid3dMassProperties(volume, Point3d.Origin.TransformBy(m_transform), new[] { x / a, y / b, z / c }, moments);
            }
        }

        private IEnumerable<Point3d> Corners()
        {
            Point3d max = new Point3d(m_length / 2, m_width / 2, m_height / 2);
            return Extents3d.Corners(Point3d.Origin - max.GetAsVector(), max, m_transform);
        }

        internal override Extents3d? Bounds() => m_length == 0 ? (Extents3d?)null : Extents3d.Around(Corners());

        public override void TransformBy(Matrix3d transform)
        {
            base.TransformBy(transform);
            m_transform = transform * m_transform;
        }

        /// <summary>
        /// The region where the plane cuts the box: the points where it crosses the box's edges,
        /// in order around their centre. Null when the plane misses the box.
        /// </summary>
        public Region GetSection(Plane plane)
        {
            if (m_length == 0)
                return null;
            Point3d[] corners = new List<Point3d>(Corners()).ToArray();
            Vector3d normal = plane.Normal;
            List<Point3d> points = new List<Point3d>();
            for (int i = 0; i < 8; i++)
                for (int bit = 1; bit < 8; bit <<= 1)
                {
                    if ((i & bit) != 0)
                        continue;
                    Point3d p = corners[i], q = corners[i | bit];
                    double dp = (p - plane.PointOnPlane).DotProduct(normal), dq = (q - plane.PointOnPlane).DotProduct(normal);
                    if ((dp <= 0 && dq >= 0) || (dp >= 0 && dq <= 0))
                    {
                        Point3d cut = dp == dq ? p : p + (q - p) * (dp / (dp - dq));
                        if (!points.Exists(o => o.IsEqualTo(cut)))
                            points.Add(cut);
                    }
                }
            if (points.Count < 3)
                return null;
            Vector3d sum = new Vector3d();
            foreach (Point3d point in points)
                sum += point.GetAsVector();
            Point3d centre = Point3d.Origin + sum / points.Count;
            Vector3d u = (points[0] - centre).GetNormal(), v = normal.CrossProduct(u);
            points.Sort((p, q) => Math.Atan2((p - centre).DotProduct(v), (p - centre).DotProduct(u)).CompareTo(Math.Atan2((q - centre).DotProduct(v), (q - centre).DotProduct(u))));
            Region region = new Region();
            for (int i = 0; i < points.Count; i++)
                region.m_curves.Add(new Line(points[i], points[(i + 1) % points.Count]));
            return region;
        }
    }

    public class Region : Entity
    {
        internal List<Entity> m_curves = new List<Entity>();

        public Region() { }

        /// <summary>Adds a copy of each boundary curve to the set.</summary>
        public override void Explode(DBObjectCollection entitySet)
        {
            foreach (Entity curve in m_curves)
                entitySet.Add((Entity)curve.Clone());
        }

        internal override Extents3d? Bounds()
        {
            List<Point3d> points = new List<Point3d>();
            foreach (Entity curve in m_curves)
                if (curve.Bounds() is Extents3d e)
                    points.AddRange(new[] { e.MinPoint, e.MaxPoint });
            return Extents3d.Around(points);
        }

        public override void TransformBy(Matrix3d transform)
        {
            base.TransformBy(transform);
            foreach (Entity curve in m_curves)
                curve.TransformBy(transform);
        }

        internal override void CopyState(Func<ObjectId, ObjectId> map)
        {
            base.CopyState(map);
            m_curves = m_curves.ConvertAll(c => (Entity)c.Clone());
        }
    }
}
