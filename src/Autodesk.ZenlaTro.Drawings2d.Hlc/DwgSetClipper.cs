/*
 * Clips plant geometry against a region defined either by a solid or by a view definition's box.
 * Each constructor records the region's centre, inflated dimensions, transform and world extents.
 * ExtentsOverlap filters candidates by bounding box and, for an oblique box, tests again in box
 * coordinates. The two ApplyPipeGaps methods subtract the gap and insulation solids that the view
 * attached through View holds for a pipe. CreateSolidCopy builds a solid of the region, Clear
 * releases the inflated solid and the view's gaps, and CreatePipeSymbolAtPoint picks an open-pipe
 * or break symbol for a pipe end.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;

using Autodesk.ZenlaTro.Drawings2d;
using Autodesk.ZenlaTro.ComponentObject;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PnPDataObjects;
using Autodesk.ZenlaTro.PnPObjects;
using Autodesk.ZenlaTro.PnP3dObjects;
using Autodesk.ZenlaTro.PnPBase;

namespace Autodesk.ZenlaTro.Drawings2d
{
	using System;
	using System.Runtime.InteropServices;

	
	using Autodesk.ZenlaTro.Draw3d;
	using Autodesk.ZenlaTro.DataObjects;
	using Autodesk.ZenlaTro.PnPObjects;
	
	using Autodesk.AutoCAD.DatabaseServices;
	using Autodesk.AutoCAD.Geometry;
	using Autodesk.AutoCAD.ApplicationServices;
	using Autodesk.AutoCAD.EditorInput;
	using Autodesk.AutoCAD.Runtime;

	[ComVisible(true), Guid("5B1826DC-BD3D-46a5-9F80-0B81B07F282F")]
	internal class DwgSetClipper : IDwgSetClipper
	{
		/// <summary>
		/// Centre of the clip region; for a box built from a solid the constructor moves it to
		/// world coordinates, while for a non-box solid it stays as GetProperties returned it.
		/// </summary>
		public Point3d m_ocCenter;
		/// <summary>
		/// Box dimensions along the transform's X, Y and Z axes; after construction they already
		/// include the inflation applied by InflateBox.
		/// </summary>
		public double OcLength;
		public double OcWidth;
		public double OcHeight;
		public double m_InflateBy;
		/// <summary>
		/// Maps box coordinates to world coordinates; m_Inverse is computed only in the box branch
		/// of the solid constructor and is read only by the oblique-box path of ExtentsOverlap.
		/// </summary>
		public Matrix3d m_Transform;
		public Matrix3d m_Inverse;
		
		/// <summary>
		/// m_bBox selects box arithmetic over a general clip solid; m_bOrthoBox lets ExtentsOverlap
		/// stop after the world bounding-box test.
		/// </summary>
		public bool m_bBox;
		public bool m_bOrthoBox;
		/// <summary>
		/// World-aligned bounds of the inflated region, used for the first overlap test;
		/// m_BoxEcsExtents holds the same box in its own coordinates and is set only for boxes
		/// built from a solid.
		/// </summary>
		public Extents3d m_Extents;
		public Extents3d m_BoxEcsExtents;
		
		/// <summary>
		/// Set only when the region is not a box; CreateSolidCopy copies it in that case.
		/// </summary>
		public Solid3d m_ClipSolid;
		public Solid3d m_InflatedSolid;
		public IDwgView m_View;

		
		public DwgSetClipper(Solid3d solid, double clipInflateBy)
		{
			m_InflatedSolid = null;
			m_View = null;

			m_bBox = PnPDwg2dSolidUtil.IsBox(solid);
			m_bOrthoBox = PnPDwg2dSolidUtil.IsOrthoBox(solid);
			m_InflateBy = clipInflateBy;
			
			// Fills centre, dimensions and transform through the ref arguments; the box branch
			// treats the centre as lying in box coordinates and moves it to world space
			// afterwards.
			PnPDwg2dSolidUtil.GetProperties(solid, ref m_ocCenter, ref OcLength, ref OcWidth, ref OcHeight, ref m_Transform);
			if (m_bBox)
			{
				m_ClipSolid = null;
				m_Inverse = m_Transform.Inverse();
				
				// Inflation runs before the corners are computed, so both extents describe the
				// inflated box.
				InflateBox(clipInflateBy);
				
				Point3d ecsLL = new Point3d( m_ocCenter.X - OcLength * 0.5,
											m_ocCenter.Y - OcWidth * 0.5,
											m_ocCenter.Z - OcHeight * 0.5);

				Point3d ecsUR = new Point3d( m_ocCenter.X + OcLength * 0.5,
											m_ocCenter.Y + OcWidth * 0.5,
											m_ocCenter.Z + OcHeight * 0.5);

				m_BoxEcsExtents = new Extents3d(ecsLL, ecsUR);

				m_ocCenter = m_ocCenter.TransformBy(m_Transform);
				
				// The world extents start at the centre and take in two opposite corners, which
				// the code treats as enough to bound an ortho box; an oblique box adds the six
				// remaining corners below.
				m_Extents = new Extents3d(m_ocCenter, m_ocCenter);

				Point3d wcsLL = ecsLL.TransformBy(m_Transform);
				m_Extents.AddPoint(wcsLL);
				
				Point3d wcsUR = ecsUR.TransformBy(m_Transform);
				m_Extents.AddPoint(wcsUR);
				
				if (!m_bOrthoBox)
				{
					/// Oblique box, create all 8 cube coordinates for extents
					Point3d ecsPoint;
					
					ecsPoint = new Point3d(ecsUR.X, ecsUR.Y, ecsLL.Z);
					Point3d wcsPoint = ecsPoint.TransformBy(m_Transform);
					m_Extents.AddPoint(wcsPoint);
					
					ecsPoint = new Point3d(ecsLL.X, ecsUR.Y, ecsUR.Z);
					wcsPoint = ecsPoint.TransformBy(m_Transform);
					m_Extents.AddPoint(wcsPoint);
					
					ecsPoint = new Point3d(ecsUR.X, ecsLL.Y, ecsUR.Z);
					wcsPoint = ecsPoint.TransformBy(m_Transform);
					m_Extents.AddPoint(wcsPoint);
					
					ecsPoint = new Point3d(ecsUR.X, ecsLL.Y, ecsLL.Z);
					wcsPoint = ecsPoint.TransformBy(m_Transform);
					m_Extents.AddPoint(wcsPoint);

					ecsPoint = new Point3d(ecsLL.X, ecsUR.Y, ecsLL.Z);
					wcsPoint = ecsPoint.TransformBy(m_Transform);
					m_Extents.AddPoint(wcsPoint);
					
					ecsPoint = new Point3d(ecsLL.X, ecsLL.Y, ecsUR.Z);
					wcsPoint = ecsPoint.TransformBy(m_Transform);
					m_Extents.AddPoint(wcsPoint);
				}
			}
			else
			{
				m_ClipSolid = solid;
				// Starts from the solid's own world extents, then widens them by the inflated box
				// from GetProperties, whose corners are added without applying m_Transform;
				// m_Inverse and m_BoxEcsExtents stay unset because ExtentsOverlap never reads them
				// for a non-box.
				m_Extents = solid.GeometricExtents;
				
				InflateBox(clipInflateBy);
				
				Point3d LL = new Point3d(	m_ocCenter.X - OcLength * 0.5,
										m_ocCenter.Y - OcWidth * 0.5,
										m_ocCenter.Z - OcHeight * 0.5);
				m_Extents.AddPoint(LL);

				Point3d UR 	= new Point3d(	m_ocCenter.X + OcLength * 0.5,
								m_ocCenter.Y + OcWidth * 0.5,
								m_ocCenter.Z + OcHeight * 0.5);
				m_Extents.AddPoint(UR);					
			}			

			// Keeps this instance reachable until this point; the same call ends most methods
			// here.
			GC.KeepAlive(this);
			return;		
		}
		
		public DwgSetClipper(IDwgViewDef viewDef, double clipInflateBy)
		{
			m_InflatedSolid = null;
			m_View = null;

			// A view-definition region is always an ortho box, so ExtentsOverlap returns after its
			// first test and the unset m_Inverse and m_BoxEcsExtents are never read.
			m_bBox = true;
			m_bOrthoBox = true;
			m_InflateBy = clipInflateBy;
			
			m_ocCenter	= viewDef.OCCenterPoint;
			OcLength	= viewDef.OCLength;
			OcWidth		= viewDef.OCWidth;
			OcHeight	= viewDef.OCHeight;
	
			InflateBox(clipInflateBy);
			
			// A pure translation to the centre, taken after inflation, which CreateSolidCopy uses
			// to place the box; the extents below are already in world coordinates.
			m_Transform = Matrix3d.Displacement(m_ocCenter.GetAsVector());	
			
			Point3d ecsUR = new Point3d(	m_ocCenter.X + OcLength * 0.5,
											m_ocCenter.Y + OcWidth * 0.5,
											m_ocCenter.Z + OcHeight * 0.5);

			Point3d ecsLL = new Point3d(	m_ocCenter.X - OcLength * 0.5,
										m_ocCenter.Y - OcWidth * 0.5,
										m_ocCenter.Z - OcHeight * 0.5);

			m_Extents = new Extents3d(ecsLL, ecsUR);

			GC.KeepAlive(this);
			return;		
		}
		
		/// <summary>
		/// Disposes the inflated solid and asks the attached view to drop its pipe gaps; a second
		/// call disposes nothing because the field has been nulled.
		/// </summary>
		public void Clear()
		{
			if (m_InflatedSolid != null)
			{
				((IDisposable)m_InflatedSolid).Dispose();
				m_InflatedSolid = null;
			}
			
			IDwgView view = m_View;
			if (view != null)
			{
				view.ClearPipeGaps();
			}

			GC.KeepAlive(this);
			return;
		}
		
		public IDwgView View
		{
			set { m_View = value; }
			get { return m_View; }
		}
		
		public Solid3d CreateSolidCopy(bool bWithInflation)
		{
			Solid3d clipSolidCopy;
			
			if (m_bBox)
			{
				double length = OcLength, width = OcWidth, height = OcHeight;
				if (!bWithInflation)
				{
					// Removes the inflation from the stored dimensions by inflating by the
					// negative amount before the box is built; they are restored after it.
					InflateBox(-m_InflateBy);
				}
				
				// The last argument is the negation of bWithInflation, in both this call and the
				// solid-copy call.
				clipSolidCopy = PnPDwg2dSolidUtil.CreateBox(OcLength, OcWidth, OcHeight, m_Transform, !bWithInflation);
				OcLength = length;
				OcWidth = width;
				OcHeight = height;
			}
			else
			{
				clipSolidCopy = PnPDwg2dSolidUtil.MakeSolidCopy(m_ClipSolid, !bWithInflation);			
			}

			GC.KeepAlive(this);
			return clipSolidCopy;
		}
		
		/// <summary>
		/// Returns overlap and reports through bInside whether the extents lie wholly inside; a
		/// contained box gives bInside true with a false return, so callers check both. For a
		/// non-box clip solid the return is always true and only bInside reflects the test.
		/// </summary>
		public virtual bool ExtentsOverlap(Extents3d extents, ref bool bInside)
		{
			bool bOverlap = false;
			// The first test uses the world-aligned extents; for an ortho box it is the final
			// answer.
			bInside = (Box1OverlapsOrContainsBox2(m_Extents, extents, ref bOverlap)) ? true : false;
			if (m_bOrthoBox)
			{
				return bOverlap;
			}
			
			if (m_bBox)
			{
				// Failing the world test rules out any contact, since m_Extents bounds the whole
				// oblique box.
				if (!(bOverlap || bInside))
				{
					return false;
				}
				
				/// When this is a Box, the extents overlap, but needs more work...
				
				/// Oblique box, pipe bbox corners are converted to box coordinates
				/// for better comparison...

				Point3d pi3dLL = extents.MinPoint;

				Point3d pi3dUR = extents.MaxPoint;
				// The candidate's centre and all eight corners are mapped into box coordinates,
				// giving a box-aligned bound that can be compared with the exact box extents.
				Vector3d ecs2 = 0.5 * (pi3dUR - pi3dLL);
				Point3d pt = pi3dLL + ecs2;
				pt = pt.TransformBy(m_Inverse);
				Extents3d ecsExtents = new Extents3d(pt, pt);
				
				pt = pi3dLL.TransformBy(m_Inverse);
				ecsExtents.AddPoint(pt);
				
				pt = pi3dUR.TransformBy(m_Inverse);
				ecsExtents.AddPoint(pt);

				pt = new Point3d(pi3dLL.X, pi3dLL.Y, pi3dUR.Z);
				pt = pt.TransformBy(m_Inverse);
				ecsExtents.AddPoint(pt);
				
				pt = new Point3d(pi3dUR.X, pi3dLL.Y, pi3dLL.Z);
				pt = pt.TransformBy(m_Inverse);
				ecsExtents.AddPoint(pt);
				
				pt = new Point3d(pi3dUR.X, pi3dUR.Y, pi3dLL.Z);
				pt = pt.TransformBy(m_Inverse);
				ecsExtents.AddPoint(pt);
				
				pt = new Point3d(pi3dUR.X, pi3dLL.Y, pi3dUR.Z);
				pt = pt.TransformBy(m_Inverse);
				ecsExtents.AddPoint(pt);
				
				pt = new Point3d(pi3dLL.X, pi3dUR.Y, pi3dUR.Z);
				pt = pt.TransformBy(m_Inverse);
				ecsExtents.AddPoint(pt);
				
				pt = new Point3d(pi3dLL.X, pi3dUR.Y, pi3dLL.Z);
				pt = pt.TransformBy(m_Inverse);
				ecsExtents.AddPoint(pt);
				
				// Both results are overwritten by the test in box coordinates; the mapped bound
				// encloses the candidate box, so it can report overlap where the candidate itself
				// misses the clip box.
				bInside = Box1OverlapsOrContainsBox2(m_BoxEcsExtents, ecsExtents, ref bOverlap);
				return bOverlap;
			}
			
			return true;
		}
		/// <summary>
		/// Subtracts the pipe gaps and pipe insulations of the given pipe from an entity.
		/// Returns the remaining part of the entity, or null when it has been cut away completely.
		/// </summary>
		public virtual Entity ApplyPipeGaps(MdObjectId pipeId, Entity ent)
		{
			IDwgView view = m_View;
			if (view == null)
			{
				return ent;
			}
			
			if (!view.HasPipeGaps() && !m_View.HasPipeInsulations())
			{
				GC.KeepAlive(this);
				return ent;
			}
			
			/// Walk through all solids in the list of pipe gaps and subtract
			/// them from the entity if an intersection exists.

			List<Solid3d> swpList;
			swpList = null;

			// Gap and insulation solids are combined; when both exist, insulations are appended to
			// the list that GetPipeGaps returned.
			if (m_View.PipeHasGaps(pipeId))
			{
				swpList = m_View.GetPipeGaps(pipeId);
			}
			
			if (m_View.PipeHasInsulations(pipeId))
			{
				List<Solid3d> insulations = m_View.GetPipeInsulations(pipeId);
				if (insulations != null)
				{
					if (swpList == null)
					{
						swpList = insulations;
					}
					else
					{
						swpList.AddRange(insulations);
					}
				}
			}

			if (swpList != null && swpList.Count != 0)
			{
				foreach (Solid3d swp in swpList)
				{
					bool bCut = false;
					// When ClipEntity returns no pieces, bCut tells an entity that was cut away
					// entirely from one the solid did not touch.
					List<Entity> resultEnts = PnPDwg2dSolidUtil.ClipEntity(swp, ent, ref bCut, true);
					
					if (resultEnts != null && resultEnts.Count != 0)
					{
						if (ent != null) { ent.Dispose(); }
						// The previous entity is disposed, and only the first returned piece is
						// carried on to the next solid; the other pieces are disposed.
						ent = resultEnts[0];
						for (int i = 1; i < resultEnts.Count; i++) { resultEnts[i].Dispose(); }
						continue;
					}
					else
					{
						// A cut with no pieces means the entity is disposed and null is returned;
						// without a cut the next solid is tried.
						if (bCut)
						{
							if (ent != null) { ent.Dispose(); }
							ent = null;
							
							GC.KeepAlive(this);
							return ent;
						}
					}
				}
				
				GC.KeepAlive(this);
				return ent;
 			}				
 			else
 			{
 				GC.KeepAlive(this);
 				return ent;
 			}
		}
		/// <summary>
		/// Subtracts the pipe gaps and pipe insulations from the geometry of every pipe
		/// in the drawing set contents and replaces the clipped geometry with its split parts.
		/// </summary>
		public void ApplyPipeGaps(DwgSetContents dwgSetContents, IDwgRuleSet rules)
		{
			IDwgView view = m_View;
			if (view == null)
			{
				return;
			}
						
			if (!view.HasPipeGaps() && !m_View.HasPipeInsulations())
			{
				GC.KeepAlive(this);
				return;
			}
			
			/// Walk through all solids in the list of pipe gaps and subtract
			/// them from pipes if an intersection exists.
			foreach (Dwg2dEntity entData in dwgSetContents)
			{
				// Only pipe entities are looked up for gaps and insulations; everything else is
				// skipped.
				Pipe pipe = entData.BaseEntity as Pipe;
				if (pipe == null)
				{
					continue;
				}
				
				// The model object id is the key under which the view is queried for gaps and
				// insulations.
				MdObjectId mdObjectId = dwgSetContents.GetMdObjectId(entData);

				/// Collect all gaps and insulations derived from this pipe
				List<Solid3d> swpList;
				swpList = null;

				if (m_View.PipeHasGaps(mdObjectId))
				{
					swpList = m_View.GetPipeGaps(mdObjectId);
				}

				if (m_View.PipeHasInsulations(mdObjectId))
				{
					List<Solid3d> insulations = m_View.GetPipeInsulations(mdObjectId);
					if (insulations != null)
					{
						if (swpList == null)
						{
							swpList = insulations;
						}
						else
						{
							swpList.AddRange(insulations);
						}
					}
				}
				
				if (swpList != null && swpList.Count != 0)
				{
					foreach (Solid3d swp in swpList)
					{
						/// Get the list of geometry descriptors from this pipe entity
						List<GeomCompDesc> geomCompDesc = dwgSetContents.GetEntityGeometryToClip(entData);
						// Geometry is fetched again for each solid so that each solid cuts what
						// the previous one left; once nothing is left, the remaining solids are
						// skipped.
						if (geomCompDesc == null || geomCompDesc.Count == 0)
						{
							break;
						}
						
						List<GeomCompDesc> newGeomCompDesc = new List<GeomCompDesc>();

						foreach (GeomCompDesc geomDesc in geomCompDesc)
						{
							Entity ent = geomDesc.m_geomElement;
							bool inter = false;
							List<Entity> splitEnts = PnPDwg2dSolidUtil.ClipEntity(swp, ent, ref inter, true);
							if (splitEnts != null && splitEnts.Count != 0)
							{
								// SetProperties from the original entity to all clipped split entities...
								foreach (Entity splitEnt in splitEnts)
								{
									splitEnt.SetPropertiesFrom(ent);
								
									/// Create the new component for the split geometry
									object geomInfo = null;
									// Each piece's info is 96, with the rule set's insulation bit
									// OR'ed in when the source descriptor is insulation, so
									// insulation stays recognisable after splitting.
									if (rules != null && rules.IsInsulation(geomDesc.m_info))
									{
										geomInfo = (uint)(rules.InsulationBit() | 96);	
									}
									else
									{
										geomInfo = 96u;
									}
									
									GeomCompDesc compDesc;
									// GeomCompDesc is a value type here, assigned field by field
									// and copied into the list.
									compDesc.m_geomElement = splitEnt;
									compDesc.m_info = geomInfo;
									
									newGeomCompDesc.Add(compDesc);
								}
								
								/// Remove the original geometry that has been split
								dwgSetContents.RemoveEntityGeometry(entData, ent);
							}
							else if (inter)
							{	
								/// Remove the geometry that has been completely removed...
								dwgSetContents.RemoveEntityGeometry(entData, ent);

							}
						}
						
						/// Set the clipped geometry in the entity...
						if (newGeomCompDesc.Count > 0)
						{
							// Only the new split pieces are passed in; when this solid split
							// nothing, the entity's geometry stays as the removals above left it.
							dwgSetContents.SetEntityGeometry(entData, newGeomCompDesc);
						}
					}
				}
 			}	
			
			GC.KeepAlive(this);
			return;			
		}
		
		/// Class internal methods
		internal void InflateBox(double clipInflateBy)
		{
			// Grows the dimensions along the unit vector of their diagonal, in proportion to each
			// one's share: for (3, 4, 12) and 1.3 the delta is 2.6 × (3/13, 4/13, 12/13) = (0.6,
			// 0.8, 2.4), giving (3.6, 4.8, 14.4). A negative amount reverses it exactly, because
			// the diagonal's direction does not change.
			Vector3d inflatedLHW = new Vector3d(OcLength, OcWidth, OcHeight);
			Vector3d normal;
			Vector3d delta;
			normal = inflatedLHW.GetNormal();
			delta = (((2.0 * clipInflateBy) * normal));
			inflatedLHW += delta;
			
			OcLength = inflatedLHW.X;
			OcWidth = inflatedLHW.Y;
			OcHeight = inflatedLHW.Z;

			GC.KeepAlive(this);
			return;
		}

		/// <summary>
		/// Returns true when box2 lies inside box1 within 1e-6; otherwise returns false and sets
		/// bOverlap when they intersect. Touching faces count as outside: with box1 spanning 0–10
		/// on X, a box2 spanning 10–20 gives no overlap, while one spanning 5–15 sets bOverlap.
		/// </summary>
		internal bool Box1OverlapsOrContainsBox2(Extents3d box1, Extents3d box2, ref bool bOverlap)
		{
			bOverlap = false;

			Point3d box1LL = box1.MinPoint;
			Point3d box1UR = box1.MaxPoint;
			Point3d box2LL = box2.MinPoint;
			Point3d box2UR = box2.MaxPoint;

			const double kOverlapTol = 0.000001;

			/// Box2 is contained in box1 if it lies within box1's extents,
			/// allowing a small tolerance.
			if (box2LL.X >= (box1LL.X - kOverlapTol)	&&
				box2LL.Y >= (box1LL.Y - kOverlapTol)	&&
				box2LL.Z >= (box1LL.Z - kOverlapTol)	&&
				box2UR.X <= (box1UR.X + kOverlapTol)	&&
				box2UR.Y <= (box1UR.Y + kOverlapTol)	&&
				box2UR.Z <= (box1UR.Z + kOverlapTol))
			{
				GC.KeepAlive(this);
				return true;
			}

			///	We will consider a box to overlap outside of the box if one of its extents
			///	is at or greater than the box just by a hair.
			if (!(box2LL.X >= (box1UR.X - kOverlapTol) ||
				  box2LL.Y >= (box1UR.Y - kOverlapTol) ||
				  box2LL.Z >= (box1UR.Z - kOverlapTol) ||
				  box2UR.X <= (box1LL.X + kOverlapTol) ||
				  box2UR.Y <= (box1LL.Y + kOverlapTol) ||
				  box2UR.Z <= (box1LL.Z + kOverlapTol)))
			{
				bOverlap = true;
			}
			else
			{
				GC.KeepAlive(this);
				return false;
			}

			GC.KeepAlive(this);
			return false;
		}

		/// <summary>
		/// Builds the symbol for a pipe end at p running along dir and returns null when none is
		/// drawn; normal receives the end normal used, and bIsOpenPipeSymbol tells whether an open
		/// section rather than a break line was chosen.
		/// </summary>
		internal List<Entity> CreatePipeSymbolAtPoint(Point3d p, Vector3d dir, double size, IDwgRuleSet ruleSet,
						   Vector3d viewdir, Solid3d orthoCube, [MarshalAs(UnmanagedType.U1)] bool bIsPipe,
						   [MarshalAs(UnmanagedType.U1)] bool bOpenPipeSysVarOn, [MarshalAs(UnmanagedType.U1)] bool bPipeBreakSysVarOn,
						   ref Vector3d normal, ref bool bIsOpenPipeSymbol)
		{
			bIsOpenPipeSymbol = true;

			IDwgSetClipper.OpenPipeSymbolType pipeSymType = IDwgSetClipper.OpenPipeSymbolType.kSection;
			// The face of orthoCube found at p supplies the normal; a face normal parallel to dir
			// is replaced by dir itself.
			if (PnPDwg2dSolidUtil.FindFaceNormal(orthoCube, p, dir, ref normal))
			{
				if (normal.IsParallelTo(dir))
				{
					normal = dir;
				}
				else
				{
					/// Dot product is near 90 degrees...
					bool bIsNormal = normal.IsPerpendicularTo(dir, new Tolerance(0.03, 0.01));
					// A face normal nearly perpendicular to dir means dir lies in the face plane,
					// and no symbol is made; bIsOpenPipeSymbol is left true.
					if (bIsNormal)
					{
						GC.KeepAlive(this);
						return null;
					}
				}
			}
			else
			{
				/// Take a 50/50 shot...  If the directions are opposite it will fail the test below
				normal = dir;
			}

			// A normal facing across or away from the view gives a break line, and one facing the
			// viewer gives an open section: for viewdir (0,0,1), normal (0,0,1) has dot 1 and
			// gives a section, while (1,0,0) has dot 0 and gives a line.
			if ((viewdir.DotProduct(normal) <= 0.001))
			{
				pipeSymType = IDwgSetClipper.OpenPipeSymbolType.kLine;
				bIsOpenPipeSymbol = false;
			}
			else
			{
				bIsOpenPipeSymbol = true;
			}
		
			// An open section needs the open-pipe switch; a break line needs the break switch and
			// a pipe.
			if (bIsOpenPipeSymbol ? bOpenPipeSysVarOn : (bPipeBreakSysVarOn && bIsPipe))
			{			
				List<Entity> ents = ruleSet.CreateOpenPipeSymbol(p, normal, viewdir, size, pipeSymType);		
				GC.KeepAlive(this);
				return ents;
			}
			
			GC.KeepAlive(this);
			return null;
		}
	}
}
