/*
 * What projection works on and gives: a model entity placed in the drawing, one piece of its
 * geometry with the rules' information about it, and the projected curves filed for an entity.
 */
using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.ZenlaTro.Drawings2d
{
    public class Dwg2dEntity
    {
        private Entity m_baseEntity;

        public Dwg2dEntity(Entity baseEntity, Matrix3d xform)
        {
            m_baseEntity = baseEntity;
        }

        public Entity BaseEntity
        {
            get { return m_baseEntity; }
        }
    }

    public struct GeomCompDesc
    {
        public Entity m_geomElement;
        public object m_info;
    }

    /// <summary>
    /// Numbered as the hidden-line engine numbers them.
    /// </summary>
    public enum CurveVisibility { Hidden, Visible }

    /// <summary>
    /// One projected curve; it owns Curve2d, which Replace and Close dispose.
    /// </summary>
    public struct DwgHlcCurve
    {
        public CurveVisibility m_visibility;
        public object m_info;
        public Entity m_SourceEntity;

        public Entity Curve2d { get; set; }

        /// <summary>
        /// The curve's extents in the view's display coordinates; the curve is moved there and back.
        /// </summary>
        public Extents3d GetExtentsInDwgView(ref Matrix3d wcsToDcs, ref Matrix3d dcsToWcs)
        {
            Curve2d.TransformBy(wcsToDcs);
            try
            {
                return Curve2d.GeometricExtents;
            }
            finally
            {
                Curve2d.TransformBy(dcsToWcs);
            }
        }

        public void Replace(Entity curve2d)
        {
            Close();
            Curve2d = curve2d;
        }

        public void Close()
        {
            if (null != Curve2d)
            {
                Curve2d.Dispose();
                Curve2d = null;
            }
        }
    }

    public class DwgHlcOutput : List<DwgHlcCurve>
    {
    }
}
