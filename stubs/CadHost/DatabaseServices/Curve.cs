// Stand-in for the CAD host's curves: lines, arcs (angles counterclockwise about the normal in
// its plane's coordinates), elliptical arcs and lightweight polylines (2D vertices with bulges at an
// elevation in the plane of their normal). They carry their geometry through TransformBy and
// extents; lines, arcs and facing ellipses are laid onto a plane along its normal by
// GetOrthoProjectedCurve.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// Each curve keeps its geometry in private fields and changes it through SetField, so a
    /// resident curve must be open for write before a setter works. Extents, transforms and
    /// projection are worked out from those fields, with SweptBounds and Arc.Normalized shared by
    /// arcs, ellipses and bulged polyline segments. Lines, arcs, ellipses and polylines carry their
    /// own geometry, but the base Curve's StartPoint, EndPoint and GetOrthoProjectedCurve throw
    /// NotApplicable.
    /// </summary>
    public abstract class Curve : Entity
    {
        protected Curve() { }

        protected internal Curve(IntPtr unmanagedPointer, bool autoDelete) : base(unmanagedPointer, autoDelete) { }

        public virtual Point3d StartPoint
        {
            get => throw new AcException(ErrorStatus.NotApplicable);
            set => throw new AcException(ErrorStatus.NotApplicable);
        }

        public virtual Point3d EndPoint
        {
            get => throw new AcException(ErrorStatus.NotApplicable);
            set => throw new AcException(ErrorStatus.NotApplicable);
        }

        /// <summary>A copy moved onto the plane along its normal; a line that becomes a point is degenerate.</summary>
        public virtual Curve GetOrthoProjectedCurve(Plane plane) => throw new AcException(ErrorStatus.NotApplicable);

        protected static Point3d Onto(Plane plane, Point3d point) => point - plane.Normal * (point - plane.PointOnPlane).DotProduct(plane.Normal);

        /// <summary>The ends and the points where a world coordinate peaks on center + x cos t + y sin t, t from start over the sweep.</summary>
        internal static Extents3d SweptBounds(Point3d center, Vector3d x, Vector3d y, double start, double sweep)
        {
            Func<double, Point3d> at = t => center + x * Math.Cos(t) + y * Math.Sin(t);
            List<Point3d> points = new List<Point3d> { at(start), at(start + sweep) };
            double[][] axes = { new[] { x.X, y.X }, new[] { x.Y, y.Y }, new[] { x.Z, y.Z } };
            foreach (double[] axis in axes)
                for (int k = 0; k < 2; k++)
                {
                    double angle = Math.Atan2(axis[1], axis[0]) + k * Math.PI;
                    if (Arc.Normalized(angle - start) <= sweep)
                        points.Add(at(angle));
                }
            return (Extents3d)Extents3d.Around(points);
        }
    }

    public class Line : Curve
    {
        private Point3d m_start, m_end;

        public Line() { }

        public Line(Point3d pointer1, Point3d pointer2)
        {
            m_start = pointer1;
            m_end = pointer2;
        }

        public override Point3d StartPoint
        {
            get => m_start;
            set => SetField(ref m_start, value);
        }

        public override Point3d EndPoint
        {
            get => m_end;
            set => SetField(ref m_end, value);
        }

        internal override Extents3d? Bounds() => Extents3d.Around(new[] { m_start, m_end });

        public override void TransformBy(Matrix3d transform)
        {
            base.TransformBy(transform);
            m_start = m_start.TransformBy(transform);
            m_end = m_end.TransformBy(transform);
        }

        public override Curve GetOrthoProjectedCurve(Plane plane)
        {
            Line line = (Line)Clone();
            line.m_start = Onto(plane, m_start);
            line.m_end = Onto(plane, m_end);
            if (line.m_start.IsEqualTo(line.m_end))
                throw new AcException(ErrorStatus.DegenerateGeometry);
            return line;
        }
    }

    public class Arc : Curve
    {
        private Point3d m_center;
        private Vector3d m_normal = Vector3d.ZAxis;
        private double m_radius, m_startAngle, m_endAngle;

        public Arc() { }

        public Arc(Point3d center, double radius, double startAngle, double endAngle) : this(center, Vector3d.ZAxis, radius, startAngle, endAngle) { }

        public Arc(Point3d center, Vector3d normal, double radius, double startAngle, double endAngle)
        {
            m_center = center;
            m_normal = normal.GetNormal();
            m_radius = radius;
            m_startAngle = Normalized(startAngle);
            m_endAngle = Normalized(endAngle);
        }

        public Point3d Center
        {
            get => m_center;
            set => SetField(ref m_center, value);
        }

        public Vector3d Normal
        {
            get => m_normal;
            set => SetField(ref m_normal, value.GetNormal());
        }

        public double Radius
        {
            get => m_radius;
            set => SetField(ref m_radius, value);
        }

        public double StartAngle
        {
            get => m_startAngle;
            set => SetField(ref m_startAngle, Normalized(value));
        }

        public double EndAngle
        {
            get => m_endAngle;
            set => SetField(ref m_endAngle, Normalized(value));
        }

        /// <summary>The sweep from the start to the end angle, in (0, 2pi].</summary>
        public double TotalAngle
        {
            get
            {
                double sweep = Normalized(m_endAngle - m_startAngle);
                return sweep > 0 ? sweep : 2 * Math.PI;
            }
        }

        public override Point3d StartPoint => At(m_startAngle);
        public override Point3d EndPoint => At(m_endAngle);

        internal static double Normalized(double angle)
        {
            angle %= 2 * Math.PI;
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }

        private Matrix3d Plane => Matrix3d.PlaneToWorld(m_normal);

        private Point3d At(double angle) => m_center + new Vector3d(Math.Cos(angle), Math.Sin(angle), 0).TransformBy(Plane) * m_radius;

        internal override Extents3d? Bounds() =>
            SweptBounds(m_center, Vector3d.XAxis.TransformBy(Plane) * m_radius, Vector3d.YAxis.TransformBy(Plane) * m_radius, m_startAngle, TotalAngle);

        public override void TransformBy(Matrix3d transform)
        {
            base.TransformBy(transform);
            Point3d start = StartPoint.TransformBy(transform), end = EndPoint.TransformBy(transform);
            Vector3d x = Vector3d.XAxis.TransformBy(Plane).TransformBy(transform);
            Vector3d y = Vector3d.YAxis.TransformBy(Plane).TransformBy(transform);
            m_center = m_center.TransformBy(transform);
            // The radius is scaled by the length of the transformed plane X axis alone, so a
            // non-uniform scale quietly gives a circular arc here, whereas the host refuses to
            // scale an arc non-uniformly and throws.
            m_radius *= x.Length;
            m_normal = x.CrossProduct(y).GetNormal();
            m_startAngle = AngleOf(start);
            m_endAngle = AngleOf(end);
        }

        private double AngleOf(Point3d point)
        {
            Vector3d local = (point - m_center).TransformBy(Plane.Inverse());
            return Normalized(Math.Atan2(local.Y, local.X));
        }

        /// <summary>
        /// Facing the plane the arc stays an arc; seen edge-on it is the segment that it covers;
        /// otherwise the elliptical arc whose major axis is its diameter along the plane, the other
        /// axis shortened by the tilt. Ellipse angles count from that major axis.
        /// </summary>
        public override Curve GetOrthoProjectedCurve(Plane plane)
        {
            Point3d center = Onto(plane, m_center);
            Vector3d major = plane.Normal.CrossProduct(m_normal);
            if (major.IsZeroLength())
            {
                Arc arc = (Arc)Clone();
                arc.m_center = center;
                return arc;
            }
            major = major.GetNormal();
            Vector3d minor = m_normal.CrossProduct(major);
            Vector3d across = minor - plane.Normal * minor.DotProduct(plane.Normal);
            double start = Normalized(m_startAngle - AngleOf(m_center + major)), sweep = TotalAngle;
            Curve curve;
            if (across.IsZeroLength())
            {
                Func<double, bool> within = t => Normalized(t - start) <= sweep;
                double high = within(0) ? 1 : Math.Max(Math.Cos(start), Math.Cos(start + sweep));
                double low = within(Math.PI) ? -1 : Math.Min(Math.Cos(start), Math.Cos(start + sweep));
                curve = new Line(center + major * (m_radius * low), center + major * (m_radius * high));
            }
            else
                curve = new Ellipse(center, major.CrossProduct(across).GetNormal(), major * m_radius, across.Length, start, start + sweep);
            curve.SetPropertiesFrom(this);
            return curve;
        }
    }

    /// <summary>Points at center + major cos t + (normal x major) ratio sin t, t from the start to the end angle.</summary>
    public class Ellipse : Curve
    {
        private Point3d m_center;
        private Vector3d m_normal, m_majorAxis;
        private double m_radiusRatio, m_startAngle, m_sweep;

        public Ellipse(Point3d center, Vector3d unitNormal, Vector3d majorAxis, double radiusRatio, double startAngle, double endAngle)
        {
            m_center = center;
            m_normal = unitNormal;
            m_majorAxis = majorAxis;
            m_radiusRatio = radiusRatio;
            m_startAngle = Arc.Normalized(startAngle);
            m_sweep = Arc.Normalized(endAngle - startAngle);
            if (m_sweep == 0)
                m_sweep = 2 * Math.PI;
        }

        public Point3d Center => m_center;

        private Vector3d MinorAxis => m_normal.CrossProduct(m_majorAxis) * m_radiusRatio;

        private Point3d At(double t) => m_center + m_majorAxis * Math.Cos(t) + MinorAxis * Math.Sin(t);

        public override Point3d StartPoint => At(m_startAngle);
        public override Point3d EndPoint => At(m_startAngle + m_sweep);

        internal override Extents3d? Bounds() => SweptBounds(m_center, m_majorAxis, MinorAxis, m_startAngle, m_sweep);

        /// <summary>An ellipse facing the plane moves onto it; the stand-in lays no other one onto a plane.</summary>
        public override Curve GetOrthoProjectedCurve(Plane plane)
        {
            if (!m_normal.IsParallelTo(plane.Normal))
                return base.GetOrthoProjectedCurve(plane);
            Ellipse ellipse = (Ellipse)Clone();
            ellipse.m_center = Onto(plane, m_center);
            return ellipse;
        }

        /// <summary>Exact for moves, turns, mirrors and uniform scaling.</summary>
        public override void TransformBy(Matrix3d transform)
        {
            base.TransformBy(transform);
            Vector3d minor = MinorAxis.TransformBy(transform);
            m_center = m_center.TransformBy(transform);
            m_majorAxis = m_majorAxis.TransformBy(transform);
            m_normal = m_majorAxis.CrossProduct(minor).GetNormal();
        }
    }

    public class Polyline : Curve
    {
        private List<double[]> m_vertices = new List<double[]>();
        private bool m_closed;
        private double m_elevation;
        private Vector3d m_normal = Vector3d.ZAxis;

        public Polyline() { }

        public Polyline(int vertices)
        {
            m_vertices.Capacity = vertices;
        }

        public int NumberOfVertices => m_vertices.Count;

        public bool Closed
        {
            get => m_closed;
            set => SetField(ref m_closed, value);
        }

        public double Elevation
        {
            get => m_elevation;
            set => SetField(ref m_elevation, value);
        }

        public Vector3d Normal
        {
            get => m_normal;
            set => SetField(ref m_normal, value.GetNormal());
        }

        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
        {
            AssertWriteEnabled();
            m_vertices.Insert(index, new[] { pt.X, pt.Y, bulge, startWidth, endWidth });
        }

        private Point3d GetPoint3dAt(int index) => new Point3d(m_vertices[index][0], m_vertices[index][1], m_elevation).TransformBy(Matrix3d.PlaneToWorld(m_normal));

        public override Point3d StartPoint => GetPoint3dAt(0);
        public override Point3d EndPoint => GetPoint3dAt(m_closed ? 0 : m_vertices.Count - 1);

        /// <summary>The vertices and, for bulged segments, the extents of their arcs.</summary>
        internal override Extents3d? Bounds()
        {
            List<Point3d> points = new List<Point3d>();
            Matrix3d plane = Matrix3d.PlaneToWorld(m_normal);
            for (int i = 0; i < m_vertices.Count; i++)
            {
                points.Add(GetPoint3dAt(i));
                double[] p = m_vertices[i], q = m_vertices[(i + 1) % m_vertices.Count];
                double bulge = p[2], dx = q[0] - p[0], dy = q[1] - p[1];
                if (bulge == 0 || (i == m_vertices.Count - 1 && !m_closed))
                    continue;
                double offset = (1 - bulge * bulge) / (4 * bulge), cx = (p[0] + q[0]) / 2 - dy * offset, cy = (p[1] + q[1]) / 2 + dx * offset;
                double a1 = Math.Atan2(p[1] - cy, p[0] - cx), a2 = Math.Atan2(q[1] - cy, q[0] - cx);
                Arc arc = new Arc(new Point3d(cx, cy, m_elevation).TransformBy(plane), m_normal, Math.Sqrt((p[0] - cx) * (p[0] - cx) + (p[1] - cy) * (p[1] - cy)), bulge > 0 ? a1 : a2, bulge > 0 ? a2 : a1);
                points.Add(arc.Bounds().Value.MinPoint);
                points.Add(arc.Bounds().Value.MaxPoint);
            }
            return Extents3d.Around(points);
        }

        public override void TransformBy(Matrix3d transform)
        {
            base.TransformBy(transform);
            Matrix3d plane = Matrix3d.PlaneToWorld(m_normal);
            double scale = Vector3d.XAxis.TransformBy(plane).TransformBy(transform).Length;
            Vector3d normal = Vector3d.XAxis.TransformBy(plane).TransformBy(transform).CrossProduct(Vector3d.YAxis.TransformBy(plane).TransformBy(transform));
            List<Point3d> points = new List<Point3d>();
            for (int i = 0; i < m_vertices.Count; i++)
                points.Add(GetPoint3dAt(i).TransformBy(transform));
            m_normal = normal.GetNormal();
            Matrix3d toPlane = Matrix3d.PlaneToWorld(m_normal).Inverse();
            for (int i = 0; i < points.Count; i++)
            {
                Point3d local = points[i].TransformBy(toPlane);
                double[] v = m_vertices[i];
                m_vertices[i] = new[] { local.X, local.Y, v[2], v[3] * scale, v[4] * scale };
                m_elevation = local.Z;
            }
        }

        internal override void CopyState(Func<ObjectId, ObjectId> map)
        {
            base.CopyState(map);
            m_vertices = m_vertices.ConvertAll(v => (double[])v.Clone());
        }
    }
}
