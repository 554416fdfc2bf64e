/*
 * Gives projection code access to one drawing view: its database, settings, view direction, eye
 * point, target and boundary. It also provides entry points that project one model entity's
 * geometry into that view. Each GetHlcOutput call builds a short-lived DwgHLC from the view's
 * DCS/WCS matrices and the view definition's HlrTrans, eye point and direction, runs one
 * projection and keeps only the entry for the requested entity. The replacing-geometry overload
 * does nothing until HlcResults holds a non-null dictionary. A native index is walked with
 * DoneIndex and StepIndex and released by DestroyIndex, which nulls the pointers the other two
 * test.
 */
using System;
using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.ZenlaTro.DataLinks;

namespace Autodesk.ZenlaTro.Drawings2d
{
	internal class DwgContext : IDwgContext
    {
		protected Database m_dwgDatabase;
        protected IDwgSettings m_dwgSettings;
        protected DwgSetContents m_dwgSetContents;
        protected IDwgViewDef m_dwgViewDef;

        protected IDwgView m_dwgView;
        /// <summary>
        /// Gates the replacing-geometry overload of GetHlcOutput, which returns null while this is
        /// null; the dictionary's contents are not read in this class.
        /// </summary>
        protected Dictionary<Dwg2dEntity, DwgHlcOutput> m_hlcResults;
        protected Dictionary<Entity, DwgHlcOutput> m_Subentities;
        /// <summary>
        /// Both start at zero, so GetViewBoundary reports false until they are given positive
        /// values.
        /// </summary>
        protected double m_viewWidth;
        protected double m_viewHeight;

        /// <summary>
        /// Index state: m_pIndex is a 16-byte record and m_pCurrentPos and m_pLastMaxPos are 8-byte
        /// records, matching the sizes DestroyIndex passes to Module1.delete; a null m_pCurrentPos
        /// means there is no index to walk.
        /// </summary>
        protected Dwg2dEntity[] m_IndexEnt;
        protected DwgHlcOutput[] m_IndexOutput;
        protected unsafe NativeRecord16G* m_pIndex;
        protected unsafe NativeRecord8A* m_pCurrentPos;
        protected unsafe NativeRecord8A* m_pLastMaxPos;

        /// <summary>
        /// Stores the view objects as given and starts with no results, a zero boundary and no
        /// index.
        /// </summary>
        public unsafe DwgContext(Database dwgDatabase, IDwgSettings dwgSettings, DwgSetContents dwgSetContents, IDwgViewDef dwgViewDef, IDwgView dwgView)
        {
            m_dwgDatabase = dwgDatabase;
            m_dwgSettings = dwgSettings;
            m_dwgSetContents = dwgSetContents;
            m_dwgViewDef = dwgViewDef;
            m_dwgView = dwgView;
            m_hlcResults = null;
            m_Subentities = null;
            m_viewWidth = 0.0;
            m_viewHeight = 0.0;
            m_IndexEnt = null;
            m_IndexOutput = null;
            m_pIndex = null;
            m_pCurrentPos = null;
            m_pLastMaxPos = null;
        }

        #region IDwgContext Members

        public virtual Autodesk.AutoCAD.DatabaseServices.Database DwgDatabase
        {
			get {
				return m_dwgDatabase;
			}
		}
        
        public virtual IDwgSettings DwgSettings
        {
            get
            {
                return m_dwgSettings;
            }
        }

        public virtual IDwgView DwgView
        {
            get
            {
                return m_dwgView;
            }
        }

        public virtual Vector3d ViewDirection
        {
            get 
            {
                // Scales the direction to unit length, for example (0,0,-5) has length 5 and
                // becomes (0,0,-1).
                Vector3d vecDir = m_dwgViewDef.ViewDirection;
                double vecLen = vecDir.Length;
                vecDir /= vecLen;
                // Keeps this object reachable until the value has been read from the view
                // definition.
                GC.KeepAlive(this);
                return vecDir;
            }
        }

        public virtual Point3d ViewEyePoint
        {
            get
            {
                Point3d eyePt = m_dwgViewDef.EyePoint;
                GC.KeepAlive(this);
                return eyePt;
            }
        }

        public virtual Point3d ViewTarget
        {
            get
            {
                // The raw, unnormalized direction is added, so the target lies one
                // direction-length from the eye: eye (0,0,10) with direction (0,0,-5) gives
                // (0,0,5).
                Vector3d vecDir = m_dwgViewDef.ViewDirection;
                Point3d target = m_dwgViewDef.EyePoint + vecDir;
                GC.KeepAlive(this);
                return target;
            }
        }

        /// <summary>
        /// Both outputs are always written, even when the result is false; true only when width and
        /// height are both greater than zero.
        /// </summary>
        public virtual unsafe bool GetViewBoundary(double* width, double* height)
        {
            *width = m_viewWidth;
            *height = m_viewHeight;
            bool bRet = (*width > 0.0) && (*height > 0.0);
            GC.KeepAlive(this);
            return bRet;
        }

        public virtual DwgHlcOutput GetHlcOutput(Dwg2dEntity modelEntity, List<GeomCompDesc> replacingGeometry, List<Entity> entitiesForHLC, bool bKeepHidden)
        {
            DwgHlcOutput outp = null;
            // The results dictionary acts only as an enable flag here; a null replacingGeometry
            // also yields null.
            if ((null != m_hlcResults) && (null != replacingGeometry))
            {
                IDwgView view = this.DwgView;
                Matrix3d DCSToWCS = view.DCSToWCS;
                Matrix3d WCSToDCS = view.WCSToDCS;
                IDwgViewDef viewDef = this.m_dwgViewDef;
                Matrix3d HlrTrans = viewDef.HlrTrans;
                Vector3d viewDir = viewDef.ViewDirection;
                Point3d EyePoint = viewDef.EyePoint;
                // A new DwgHLC is built for each call and disposed when the block ends, so no
                // projection state carries over between calls.
                using(DwgHLC hlc = new DwgHLC(ref EyePoint, ref viewDir, ref HlrTrans, ref DCSToWCS, ref WCSToDCS, m_dwgSetContents))
                {
                    // bKeepHidden sets DwgHLC's visible-all flag, which decides whether curves are
                    // also filed per source geometry.
                    hlc.SetAllVisible(bKeepHidden);
                    Dictionary<Dwg2dEntity, DwgHlcOutput> hlcResultsTmp = hlc.ProjectHL(modelEntity, replacingGeometry, entitiesForHLC);
                    if (null != hlcResultsTmp)
                    {
                        // Only the requested entity's output is returned; entries for any other
                        // entities in the temporary results are dropped.
                        if (!hlcResultsTmp.TryGetValue(modelEntity, out outp))
                        {
                            outp = null;
                        }
                    }
                }
            }

            GC.KeepAlive(this);
            return outp;
        }

        /// <summary>
        /// Unlike the other overload this runs regardless of HlcResults; the two-argument ProjectHL
        /// takes ownership of each surviving entity by clearing m_geomElement in the caller's list
        /// entries.
        /// </summary>
        public virtual DwgHlcOutput GetHlcOutput(Dwg2dEntity modelEntity,List<GeomCompDesc> geometry)
        {
            DwgHlcOutput outp = null;

            {
                IDwgView view = this.DwgView;
                Matrix3d DCSToWCS = view.DCSToWCS;
                Matrix3d WCSToDCS = view.WCSToDCS;
                IDwgViewDef viewDef = this.m_dwgViewDef;
                Matrix3d HlrTrans = viewDef.HlrTrans;
                Vector3d viewDir = viewDef.ViewDirection;
                Point3d EyePoint = viewDef.EyePoint;
                using(DwgHLC hlc = new DwgHLC(ref EyePoint, ref viewDir, ref HlrTrans, ref DCSToWCS, ref WCSToDCS, m_dwgSetContents))
                {
                    Dictionary<Dwg2dEntity, DwgHlcOutput> hlcResultsTmp = hlc.ProjectHL(modelEntity, geometry);
                    if (null != hlcResultsTmp)
                    {
                        if (!hlcResultsTmp.TryGetValue(modelEntity, out outp))
                        {
                            outp = null;
                        }
                    }
                }
            }

            GC.KeepAlive(this);
            return outp;
        }

        public virtual unsafe bool DoneIndex()
        {
            // Done when there is no current position, or when the first 8 bytes at the current
            // position equal the first 8 bytes of the index record.
            bool bRet = null == m_pCurrentPos || *(long*)m_pCurrentPos == *(long*)m_pIndex;
            GC.KeepAlive(this);
            return bRet;
        }

        public virtual unsafe void StepIndex()
        {
            // With no index this does nothing, so stepping after DestroyIndex is harmless.
            if (null != m_pCurrentPos)
            {
                Module1.StepIndexPosition((NativeRecord8B*)m_pCurrentPos);
            }
            GC.KeepAlive(this);
        }

        public virtual unsafe void DestroyIndex()
        {
            // Pointers are nulled after release so that DoneIndex then reports true and StepIndex
            // does nothing; m_pIndex is passed to Module1.FreeIndexLinks before its own 16 bytes are
            // freed.
            m_IndexEnt = null;
            m_IndexOutput = null;
            Module1.delete((void*)m_pCurrentPos, 8ul);
            m_pCurrentPos = null;
            Module1.delete((void*)m_pLastMaxPos, 8ul);
            m_pLastMaxPos = null;
            if (null != m_pIndex)
            {
                Module1.FreeIndexLinks((NativeRecord16F*)m_pIndex, (IndexLink*)m_pIndex);
                Module1.delete((void*)m_pIndex, 16ul);
            }
            m_pIndex = null;
        }

        #endregion
        #region Internals

        /// <summary>
        /// Assigning a non-null dictionary here is what enables the replacing-geometry overload of
        /// GetHlcOutput.
        /// </summary>
        public Dictionary<Dwg2dEntity, DwgHlcOutput> HlcResults
        {
            get
            {
                return m_hlcResults;
            }
            set
            {
                m_hlcResults = value;
            }
        }
        public Dictionary<Entity, DwgHlcOutput> HlcSubEntityResults
        {
            get
            {
                return m_Subentities;
            }
            set
            {
                m_Subentities = value;
            }
        }

#endregion
    }
}
