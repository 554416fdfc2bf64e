/*
 * Turns model geometry into view curves grouped by the model entity that owns them. PopulateScene
 * loads either a given entity list or every entity in the drawing set into the native collector.
 * Along the way it can transform geometry by the hidden-line matrix and drop lines that would
 * collapse to a point, while AddGeometryToHLC links each native pointer, managed entity and owner.
 * ProjectHL instead bypasses the collector and marks every surviving curve visible.
 * AddProjectResult is the one place where a curve is projected and filed into per-entity results
 * and, when everything is kept visible, into per-geometry subentity results.
 */
using System;
using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.ZenlaTro.DataLinks;

namespace Autodesk.ZenlaTro.Drawings2d
{
	internal partial class DwgHLC : IDisposable
    {
        protected Vector3d m_viewDir;
        protected Point3d m_viewTarget;
        /// <summary>
        /// When true, geometry is transformed in place by m_HlrTrans as it is loaded into the
        /// scene.
        /// </summary>
        protected bool m_bNeedHlrTrans;
        protected Matrix3d m_HlrTrans;
        protected Matrix3d m_HlrInverse;
        protected Matrix3d m_DCS2WCS;
        protected Matrix3d m_WCS2DCS;
        protected DwgSetContents m_dwgSetContents;
        /// <summary>
        /// Keyed by the pointer taken from the entity's UnmanagedObject, mapping it back to the
        /// managed Entity.
        /// </summary>
        protected Dictionary<IntPtr, Entity> m_ptrToGeometry;
        protected unsafe AsdkHlrCollector* m_collector;
        /// <summary>
        /// Maps each piece of drawn geometry to the model entity it was loaded for; cleared at the
        /// start of every PopulateScene.
        /// </summary>
        protected Dictionary<Entity, Dwg2dEntity> m_geometryToEntity;
        /// <summary>
        /// Filled only by the drawing-set overload of PopulateScene.
        /// </summary>
        protected Dictionary<Entity, object> m_geometryToInfo;
        /// <summary>
        /// Receives per-geometry curves only when m_bVisibleAll is set and AddProjectResult is
        /// called with bMainHLR true.
        /// </summary>
        protected Dictionary<Entity, DwgHlcOutput> m_Subentities;
        protected bool m_bVisibleAll;

        /// <summary>
        /// Returns null when geometry is null, empty, or every element is skipped, because the
        /// dictionary is created only on the first curve that is kept.
        /// </summary>
        public Dictionary<Dwg2dEntity, DwgHlcOutput> ProjectHL(Dwg2dEntity modelEntity, List<GeomCompDesc> geometry)
        {
            Dictionary<Dwg2dEntity, DwgHlcOutput> results = null;

            if(null!=geometry)
            {
                for(int n=0;n<geometry.Count;n++)
                {
                    GeomCompDesc info=geometry[n];
                    Entity e=info.m_geomElement;
                    // Skip lines that are degenerate or parallel to the view direction
					Line l=e as Line;
					if(l != null)
					{
						// A line whose direction is zero or parallel to the view direction
						// projects to a single point: from (0,0,0) to (0,0,3) gives (0,0,-3),
						// which is parallel to (0,0,-1) and is skipped.
						Point3d sp=l.EndPoint;
						Vector3d lvector=l.StartPoint-sp;
						if(lvector.IsZeroLength() || lvector.IsParallelTo(m_viewDir))
							continue;
					}

					if(results==null)
	                    results=new Dictionary<Dwg2dEntity, DwgHlcOutput>();

                    DwgHlcCurve crv = new DwgHlcCurve();
                    crv.Curve2d = e;
                    // The curve now owns the entity; the modified element is written back so the
                    // list entry itself no longer refers to it.
                    info.m_geomElement = null;
                    geometry[n] = info;
                    crv.m_visibility=CurveVisibility.Visible;
                    crv.m_info=info.m_info;
                    // Passes no source geometry and bMainHLR false, so neither extents nor
                    // subentity results are produced on this path.
                    AddProjectResult(results,modelEntity, null, crv, false);
                }
            }
            return results;
        }
        public void SetAllVisible(bool value)
        {
            m_bVisibleAll = value;
        }

        public Dictionary<Entity, DwgHlcOutput> SubEntityOutput
        {
            get
            {
                return m_Subentities;
            }
        }
#region Internals

        protected unsafe bool PopulateScene(Dwg2dEntity originalEntity, List<GeomCompDesc> replacingGeometry, List<Entity> entitiesForHLC)
        {
            // The collector is passed to Module1.ClearHlrCollector and all three maps are cleared
            // before anything is added.
            Module1.ClearHlrCollector(m_collector);
            m_ptrToGeometry.Clear();
            m_geometryToEntity.Clear();
            m_geometryToInfo.Clear();
            foreach (Entity entity in entitiesForHLC)
            {
                // Each extra entity gets its own parent with no base entity and an identity
                // transform.
                Dwg2dEntity parent = new Dwg2dEntity(null, Matrix3d.Identity);
                AddGeometryToHLC(parent, entity);
            }

            bool bRet = false;
            if( (null != originalEntity.BaseEntity) && (null != replacingGeometry) )
            {
                foreach(GeomCompDesc info in replacingGeometry)
                {
                    // The transform is applied before the degenerate-line test, so that test sees
                    // the transformed coordinates.
                    if(m_bNeedHlrTrans)
                    {
                        info.m_geomElement.TransformBy(m_HlrTrans);
                    }

                    Entity geometryToDraw = info.m_geomElement;
					Line l=geometryToDraw as Line;
					if(l != null)
					{
						Point3d sp=l.EndPoint;
						Vector3d lvector=l.StartPoint-sp;
						if(lvector.IsZeroLength() || lvector.IsParallelTo(m_viewDir))
							continue;
					}
					AddGeometryToHLC(originalEntity, geometryToDraw);
                    // The result counts only replacing geometry, never the entitiesForHLC added
                    // above, and stays false when originalEntity has no base entity.
                    bRet = true;
                }
            }
            return bRet;
        }

        protected unsafe bool PopulateScene(IDwgRuleSet rules, bool bSkipInsulation, bool bSkipTransform)
        {
            uint count = 0;

            Module1.ClearHlrCollector(m_collector);
            m_ptrToGeometry.Clear();
            m_geometryToEntity.Clear();
            m_geometryToInfo.Clear();

            using(IEnumerator<Dwg2dEntity> enumer = m_dwgSetContents.GetEnumerator())
            {
                while(enumer.MoveNext())
                {
                    Dwg2dEntity topLevelEntity = enumer.Current;
                    Dwg2dEntity originalEntity = topLevelEntity;
                    {
                        List<GeomCompDesc> geometries = m_dwgSetContents.GetEntityGeometryToDraw(topLevelEntity);
                        if (null != geometries)
                        {
                            foreach (GeomCompDesc info in geometries)
                            {
                                // When bSkipTransform is true the geometry is used as it stands,
                                // even if m_bNeedHlrTrans is set.
                                if (m_bNeedHlrTrans && !bSkipTransform)
                                {
                                    // The transform runs before the insulation check, so
                                    // insulation that is then skipped has still been transformed
                                    // in place.
                                    info.m_geomElement.TransformBy(m_HlrTrans);
                                }

                                // A null rules object means insulation is never skipped.
                                if (bSkipInsulation && null != rules && rules.IsInsulation(info.m_info))
                                {
                                    continue;
                                }
                                
                                Entity geometryToDraw = info.m_geomElement;
                                AddGeometryToHLC(originalEntity, geometryToDraw);
                                ++count;

                                // Dictionary.Add throws if the same geometry appears twice within
                                // one population.
                                m_geometryToInfo.Add(geometryToDraw, info.m_info);
                            }
                        }
                    }
                }
            }

            GC.KeepAlive(this);
            // True only if at least one piece of geometry was loaded.
            return count > 0;
        }

        protected unsafe void AddGeometryToHLC(Dwg2dEntity originalEntity, Entity geometryToDraw)
        {
            // Powerpack deals with transients, and at some point other code
            // may use the unmanaged references to the entity, so just hold
            // onto the latest one.
            //
            IntPtr pHandle = geometryToDraw.UnmanagedObject;
            AcRxObject* pObj = (AcRxObject*)(pHandle.ToPointer());
            // The result of Module1.AsAcDbEntity on the object is what goes to the collector, while
            // the map key below is the original pointer.
            AcDbEntity* pEnt = Module1.AsAcDbEntity(pObj);
            Module1.AddToHlrCollector(m_collector, pEnt);
            // Dictionary.Add rejects a geometry entity already loaded since the last clear.
            m_geometryToEntity.Add(geometryToDraw, originalEntity);
            m_ptrToGeometry.Add(new IntPtr(pObj), geometryToDraw);

            GC.KeepAlive(this);
        }

        protected void AddProjectResult(Dictionary<Dwg2dEntity, DwgHlcOutput> results, Dwg2dEntity entity, Entity geometry, DwgHlcCurve hlcCv, bool bMainHLR)
        {
            try
            {
                if (m_bVisibleAll && bMainHLR)
                {
                    // Extents are taken only for main hidden-line results when everything is kept
                    // visible.
                    Extents3d Ext = hlcCv.GetExtentsInDwgView(ref m_WCS2DCS, ref m_DCS2WCS);
                }
                hlcCv.m_SourceEntity = geometry;
                // A projection that returns a different entity replaces the curve's geometry; a
                // null result drops the curve.
                Entity entity2d = this.Project(hlcCv.Curve2d);

                if (entity2d != null)
                {
                    if (entity2d != hlcCv.Curve2d)
                    {
                        hlcCv.Replace(entity2d);
                    }

                    // The first curve for an entity creates its output; later curves for the same
                    // entity are appended to it.
                    if (results.ContainsKey(entity))
                    {
                        DwgHlcOutput output = results[entity];
                        DwgHlcCurve crv = hlcCv;  // want a copy, because it is a struct
                        output.Add(crv);
                    }
                    else
                    {
                        DwgHlcOutput output = new DwgHlcOutput();
                        output.Add(hlcCv);
                        results.Add(entity, output);
                    }

                    if (m_bVisibleAll && bMainHLR)
                    {
                        //save subentities result too
                        if (m_Subentities.ContainsKey(geometry))
                        {
                            DwgHlcOutput output = m_Subentities[geometry];
                            DwgHlcCurve crv = hlcCv;  // want a copy, because it is a struct
                            output.Add(crv);
                        }
                        else
                        {
                            DwgHlcOutput output = new DwgHlcOutput();
                            output.Add(hlcCv);
                            m_Subentities.Add(geometry, output);
                        }
                    }
                }
                else
                {
                    // A curve with no projection is closed rather than stored.
                    hlcCv.Close();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception)
            {
                // Only AutoCAD runtime exceptions are caught, closing the curve and leaving the
                // results unchanged; other exceptions propagate.
                hlcCv.Close();
            }

            GC.KeepAlive(this);
        }


        protected virtual void Dispose(bool disposing)
        {
            // Close runs only on explicit disposal, not from a finalizer path.
            if (disposing)
                this.Close();
        }
        #endregion
		#region IDisposable Members

		public void Dispose()
		{
			this.Dispose(true);
			// Finalization is suppressed because Close has already run.
			GC.SuppressFinalize(this);
		    GC.KeepAlive(this);
		}

		#endregion
	}
}
