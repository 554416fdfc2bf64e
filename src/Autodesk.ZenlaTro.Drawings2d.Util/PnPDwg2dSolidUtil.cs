/*
 * The other half of PnPDwg2dSolidUtil. A solid's mass properties give the box it would be: its
 * principal axes and centroid place it, and its principal moments give its edge lengths; the solid
 * is that box when their product is its volume. Lines and arcs are split where they cross the box's
 * faces, and each piece is inside or outside the box.
 */
using System;
using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.ZenlaTro.Drawings2d
{
    public partial class PnPDwg2dSolidUtil
    {
        private const double s_Tol = 1e-9;

        #region Query
        public static bool IsBox(Solid3d solid)
        {
            Vector3d size;
            Matrix3d placement;
            return GetBox(solid, out size, out placement);
        }

        /// <summary>
        /// The box's placement: its centre as origin and its edge directions as axes.
        /// </summary>
        public static bool GetTransformation(Solid3d solid, ref Matrix3d trans)
        {
            Vector3d size;
            Matrix3d placement;
            if(!GetBox(solid, out size, out placement))
                return false;
            trans = placement;
            return true;
        }

        /// <summary>
        /// A box gives its centre in box coordinates (the origin), its edge lengths and its
        /// placement; any other solid its extents' centre and sizes in world coordinates and the
        /// identity.
        /// </summary>
        public static void GetProperties(Solid3d solid, ref Point3d center, ref double length, ref double width, ref double height, ref Matrix3d xform)
        {
            Vector3d size;
            Matrix3d placement;
            if(GetBox(solid, out size, out placement))
            {
                center = Point3d.Origin;
                xform = placement;
            }
            else
            {
                Extents3d ext = solid.GeometricExtents;
                size = ext.MaxPoint - ext.MinPoint;
                center = ext.MinPoint + size * 0.5;
                xform = Matrix3d.Identity;
            }
            length = size.X;
            width = size.Y;
            height = size.Z;
        }

        /// <summary>
        /// The normal, away from the box, of the face that holds the point; on an edge or corner,
        /// the face whose normal lies closest to the direction. False when no face holds it.
        /// </summary>
        public static bool FindFaceNormal(Solid3d solid, Point3d point, Vector3d dir, ref Vector3d normal)
        {
            Vector3d size;
            Matrix3d placement;
            if(!GetBox(solid, out size, out placement))
                return false;
            double[] p = point.TransformBy(placement.Inverse()).ToArray();
            double[] half = Xyz(size * 0.5);
            bool bFound = false;
            double best = -1.0;
            for(int k = 0; k < 3; k++)
            {
                if(Math.Abs(Math.Abs(p[k]) - half[k]) > 1e-6 || Math.Abs(p[(k + 1) % 3]) > half[(k + 1) % 3] + 1e-6 || Math.Abs(p[(k + 2) % 3]) > half[(k + 2) % 3] + 1e-6)
                    continue;
                double[] axis = new double[3];
                axis[k] = Math.Sign(p[k]);
                Vector3d faceNormal = new Vector3d(axis[0], axis[1], axis[2]).TransformBy(placement);
                double align = dir.IsZeroLength() ? 0.0 : Math.Abs(faceNormal.DotProduct(dir.GetNormal()));
                if(align > best)
                {
                    best = align;
                    normal = faceNormal;
                    bFound = true;
                }
            }
            return bFound;
        }
        #endregion Query

        #region Modifiers
        /// <summary>
        /// Moves the box so that its placement becomes the given matrix; nothing moves when it is
        /// already placed so, as after CreateBox.
        /// </summary>
        public static void SetTransformation(Solid3d solid, Matrix3d trans)
        {
            Vector3d size;
            Matrix3d placement;
            if(GetBox(solid, out size, out placement))
                solid.TransformBy(trans * placement.Inverse());
        }

        public static Solid3d MakeSolidCopy(Solid3d solid, bool bWithHistory)
        {
            Solid3d copy = (Solid3d)solid.Clone();
            if(bWithHistory)
                copy.RecordHistory = true;
            return copy;
        }
        #endregion Modifiers

        #region Clipping
        /// <summary>
        /// The line's pieces; those inside the solid are made invisible.
        /// </summary>
        public static List<Entity> ClipConvertLine(Solid3d solid, Line line)
        {
            return ClipConvert(solid, line);
        }

        /// <summary>
        /// The arc's pieces; those inside the solid are made invisible.
        /// </summary>
        public static List<Entity> ClipConvertArc(Solid3d solid, Arc arc)
        {
            return ClipConvert(solid, arc);
        }

        /// <summary>
        /// The pieces of a line or arc outside the solid (inside it when bKeepOutside is false).
        /// bCut tells whether the solid reaches the entity at all: with no pieces, true means the
        /// entity is removed entirely and false that it is left as it is.
        /// </summary>
        public static List<Entity> ClipEntity(Solid3d solid, Entity ent, ref bool bCut, bool bKeepOutside)
        {
            List<Entity> result = new List<Entity>();
            List<KeyValuePair<Curve, bool>> pieces = Split(solid, ent as Curve);
            bCut = pieces.Exists(piece => piece.Value);
            foreach(KeyValuePair<Curve, bool> piece in pieces)
            {
                if(bCut && piece.Value != bKeepOutside)
                    result.Add(piece.Key);
                else
                    piece.Key.Dispose();
            }
            return result;
        }
        #endregion Clipping

        #region Helpers
        private static bool GetBox(Solid3d solid, out Vector3d size, out Matrix3d placement)
        {
            size = new Vector3d();
            placement = Matrix3d.Identity;
            Solid3dMassProperties props;
            try
            {
                props = solid.MassProperties;
            }
            catch(Autodesk.AutoCAD.Runtime.Exception)
            {
                return false;
            }
            // A box of edges a, b, c and volume V has the moment V (b*b + c*c) / 12 about its
            // first axis, and likewise about the others.
            Vector3d m = props.PrincipalMoments * (6.0 / props.Volume);
            size = new Vector3d(Math.Sqrt(Math.Max(0.0, m.Y + m.Z - m.X)),
                                Math.Sqrt(Math.Max(0.0, m.X + m.Z - m.Y)),
                                Math.Sqrt(Math.Max(0.0, m.X + m.Y - m.Z)));
            Vector3d[] axes = props.PrincipalAxes;
            placement = Matrix3d.AlignCoordinateSystem(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis,
                                                       props.Centroid, axes[0], axes[1], axes[2]);
            return Math.Abs(size.X * size.Y * size.Z - props.Volume) <= s_Tol * props.Volume;
        }

        private static double[] Xyz(Vector3d v)
        {
            return new double[] { v.X, v.Y, v.Z };
        }

        private static List<Entity> ClipConvert(Solid3d solid, Curve curve)
        {
            List<Entity> result = new List<Entity>();
            foreach(KeyValuePair<Curve, bool> piece in Split(solid, curve))
            {
                piece.Key.Visible = !piece.Value;
                result.Add(piece.Key);
            }
            return result;
        }

        /// <summary>
        /// Copies of the pieces of a line or an arc between the points where it crosses the planes
        /// of the box's faces, each with whether it lies inside the box; next pieces on the same
        /// side are joined. A solid that is not a box, or another entity, gives nothing.
        /// </summary>
        private static List<KeyValuePair<Curve, bool>> Split(Solid3d solid, Curve curve)
        {
            List<KeyValuePair<Curve, bool>> pieces = new List<KeyValuePair<Curve, bool>>();
            Vector3d size;
            Matrix3d placement;
            Line line = curve as Line;
            Arc arc = curve as Arc;
            if((null == line && null == arc) || !GetBox(solid, out size, out placement))
                return pieces;

            // In box coordinates a point of the curve is c + u * f(t) + v * g(t): for a line
            // f = t, g = 0 over [0, 1]; for an arc f = cos t, g = sin t over its angles.
            Matrix3d toBox = placement.Inverse();
            Vector3d c, u, v;
            double t0, t1;
            if(null != line)
            {
                c = line.StartPoint.TransformBy(toBox).GetAsVector();
                u = line.EndPoint.TransformBy(toBox).GetAsVector() - c;
                v = new Vector3d();
                t0 = 0.0;
                t1 = 1.0;
            }
            else
            {
                Matrix3d plane = Matrix3d.PlaneToWorld(arc.Normal);
                c = arc.Center.TransformBy(toBox).GetAsVector();
                u = Vector3d.XAxis.TransformBy(plane).TransformBy(toBox) * arc.Radius;
                v = Vector3d.YAxis.TransformBy(plane).TransformBy(toBox) * arc.Radius;
                t0 = arc.StartAngle;
                t1 = t0 + arc.TotalAngle;
            }
            double[] ca = Xyz(c), ua = Xyz(u), va = Xyz(v), half = Xyz(size * 0.5);
            Func<double, double[]> at = t => (null != line) ? Xyz(c + u * t) : Xyz(c + u * Math.Cos(t) + v * Math.Sin(t));

            List<double> cuts = new List<double> { t0, t1 };
            for(int k = 0; k < 3; k++)
            {
                foreach(double bound in new double[] { -half[k], half[k] })
                {
                    if(null != line)
                    {
                        if(ua[k] != 0.0)
                            cuts.Add((bound - ca[k]) / ua[k]);
                        continue;
                    }
                    // u cos t + v sin t = r cos(t - phi) = bound - c
                    double r = Math.Sqrt(ua[k] * ua[k] + va[k] * va[k]);
                    if(r == 0.0 || Math.Abs(bound - ca[k]) > r)
                        continue;
                    double phi = Math.Atan2(va[k], ua[k]), delta = Math.Acos((bound - ca[k]) / r);
                    foreach(double t in new double[] { phi + delta, phi - delta })
                        cuts.Add(t0 + ((t - t0) % (2 * Math.PI) + 2 * Math.PI) % (2 * Math.PI));
                }
            }
            cuts.RemoveAll(t => t < t0 || t > t1);
            cuts.Sort();
            List<double> ts = new List<double>();
            foreach(double t in cuts)
                if(ts.Count == 0 || t - ts[ts.Count - 1] > s_Tol)
                    ts.Add(t);
            if(ts.Count < 2)
                ts = new List<double> { t0, t1 };
            ts[ts.Count - 1] = t1;

            List<double> ends = new List<double> { t0 };
            List<bool> sides = new List<bool>();
            for(int i = 1; i < ts.Count; i++)
            {
                double[] mid = at((ts[i - 1] + ts[i]) / 2);
                bool bInside = Math.Abs(mid[0]) < half[0] - s_Tol && Math.Abs(mid[1]) < half[1] - s_Tol && Math.Abs(mid[2]) < half[2] - s_Tol;
                if(sides.Count > 0 && sides[sides.Count - 1] == bInside)
                {
                    ends[ends.Count - 1] = ts[i];
                    continue;
                }
                sides.Add(bInside);
                ends.Add(ts[i]);
            }
            for(int i = 0; i < sides.Count; i++)
                pieces.Add(new KeyValuePair<Curve, bool>(Piece(curve, ends[i], ends[i + 1], at, placement), sides[i]));
            return pieces;
        }

        /// <summary>
        /// A copy of the curve, with its properties, over the parameters from t0 to t1.
        /// </summary>
        private static Curve Piece(Curve curve, double t0, double t1, Func<double, double[]> at, Matrix3d placement)
        {
            Curve piece = (Curve)curve.Clone();
            Line line = piece as Line;
            if(null != line)
            {
                double[] p0 = at(t0), p1 = at(t1);
                line.StartPoint = new Point3d(p0[0], p0[1], p0[2]).TransformBy(placement);
                line.EndPoint = new Point3d(p1[0], p1[1], p1[2]).TransformBy(placement);
            }
            else
            {
                Arc arc = (Arc)piece;
                arc.StartAngle = t0;
                arc.EndAngle = t1;
            }
            return piece;
        }
        #endregion Helpers
    }
}
