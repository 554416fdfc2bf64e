/*
 * The other half of DwgHLC: the view it projects for, the hidden-line run over a loaded scene, and
 * the projection of one curve into the view. The hidden-line matrix takes world points to the eye
 * coordinates (eye at the origin, up along Y, looking along -Z), whose XY plane is the view's
 * display plane; the scene goes to the engine in those coordinates unless the matrix is the
 * identity, and what comes back is taken to world coordinates again before it is projected.
 */
using System;
using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.ZenlaTro.Drawings2d
{
	internal partial class DwgHLC
	{
		/// <summary>
		/// The target lies one direction-length from the eye.
		/// </summary>
		public unsafe DwgHLC(ref Point3d eyePoint, ref Vector3d viewDir, ref Matrix3d hlrTrans, ref Matrix3d dcs2wcs, ref Matrix3d wcs2dcs, DwgSetContents dwgSetContents)
		{
			m_viewDir = viewDir.GetNormal();
			m_viewTarget = eyePoint + viewDir;
			m_HlrTrans = hlrTrans;
			m_HlrInverse = hlrTrans.Inverse();
			m_bNeedHlrTrans = !hlrTrans.Equals(Matrix3d.Identity);
			m_DCS2WCS = dcs2wcs;
			m_WCS2DCS = wcs2dcs;
			m_dwgSetContents = dwgSetContents;
			m_ptrToGeometry = new Dictionary<IntPtr, Entity>();
			m_geometryToEntity = new Dictionary<Entity, Dwg2dEntity>();
			m_geometryToInfo = new Dictionary<Entity, object>();
			m_Subentities = new Dictionary<Entity, DwgHlcOutput>();
			m_collector = Module1.NewHlrCollector();
		}

		/// <summary>
		/// Loads the scene, runs the hidden-line engine on it and files each curve that it gives
		/// under the entity its source geometry was loaded for, with that replacing geometry's
		/// info; null when the replacing geometry loads nothing.
		/// </summary>
		public unsafe Dictionary<Dwg2dEntity, DwgHlcOutput> ProjectHL(Dwg2dEntity modelEntity, List<GeomCompDesc> replacingGeometry, List<Entity> entitiesForHLC)
		{
			if (!PopulateScene(modelEntity, replacingGeometry, entitiesForHLC))
				return null;

			Point3d target = m_viewTarget;
			Vector3d viewDir = m_viewDir;
			if (m_bNeedHlrTrans)
			{
				target = target.TransformBy(m_HlrTrans);
				viewDir = viewDir.TransformBy(m_HlrTrans);
			}

			Dictionary<Dwg2dEntity, DwgHlcOutput> results = new Dictionary<Dwg2dEntity, DwgHlcOutput>();
			foreach (HlrData data in Module1.RunHlrEngine(m_collector, target, viewDir))
			{
				Entity geometry = m_ptrToGeometry[data.Root.UnmanagedObject];
				DwgHlcCurve crv = new DwgHlcCurve();
				crv.Curve2d = data.Result;
				if (m_bNeedHlrTrans)
					crv.Curve2d.TransformBy(m_HlrInverse);
				crv.m_visibility = (CurveVisibility)data.HlrVisibility;
				crv.m_info = replacingGeometry.Find(info => info.m_geomElement == geometry).m_info;
				AddProjectResult(results, m_geometryToEntity[geometry], geometry, crv, true);
			}
			return results;
		}

		/// <summary>
		/// A curve in world coordinates laid along the view direction onto the plane through the
		/// eye, then placed in the view by the display plane; an arc seen at a slant becomes an
		/// elliptical arc, one seen edge-on a line. Null for a line seen end-on and for what the
		/// host cannot lay onto a plane.
		/// </summary>
		protected Entity Project(Entity entity)
		{
			Curve curve = entity as Curve;
			if (null == curve)
				return null;

			Curve curve2d;
			try
			{
				curve2d = curve.GetOrthoProjectedCurve(new Plane(Point3d.Origin.TransformBy(m_HlrInverse), m_viewDir));
			}
			catch (Autodesk.AutoCAD.Runtime.Exception)
			{
				return null;
			}
			curve2d.TransformBy(m_DCS2WCS * m_HlrTrans);
			return curve2d;
		}

		public unsafe void Close()
		{
			if (null != m_collector)
			{
				Module1.delete((void*)m_collector, (ulong)sizeof(AsdkHlrCollector));
				m_collector = null;
			}
		}
	}
}
