/*
 * The other halves of ModelQuery and ModelQueryByBox. ModelQuery walks the drawings of every part
 * of the current project, and searches one drawing's model space: it skips entities on the frozen
 * and off layers and hands the others, with the project part and drawing Guid the drawing belongs
 * to, to AcceptOrReject. ModelQueryByBox tests each entity's extents, placed by the drawing's
 * transform, against the box and adds the ids of those that meet the selection mask to its set.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.Drawings2d;
using Autodesk.ZenlaTro.PlantInstance;
using Autodesk.ZenlaTro.ProjectManager;

internal abstract partial class ModelQuery
{
   protected void QueryProjectParts()
   {
      PlantProject plantProject = PlantApplication.CurrentProject;
      if (null != plantProject)
         foreach (Project projectPart in plantProject.ProjectParts)
            QueryProjectPart(projectPart);
   }

   protected void QueryDwgDatabase(Database dwgDatabase, Matrix3d xform)
   {
      // the project part and Guid of a project drawing; none for other drawings
      Project project = null;
      string dwgGuid = null;
      if (null != PlantApplication.CurrentProject)
         foreach (Project projectPart in PlantApplication.CurrentProject.ProjectParts)
         {
            PnPProjectDrawing drawing = projectPart.GetPnPDrawingFiles().Find(d => 0 == string.Compare(d.AbsoluteFileName, dwgDatabase.Filename, true));
            if (null != drawing)
            {
               project = projectPart;
               dwgGuid = drawing.Guid;
               break;
            }
         }

      using (OpenCloseTransaction trans = dwgDatabase.TransactionManager.StartOpenCloseTransaction())
      {
         m_FrozenLayerIds = GetLayerIds(dwgDatabase, m_FrozenLayers, trans);
         m_OffLayerIds = GetLayerIds(dwgDatabase, m_OffLayers, trans);
         BlockTable blocks = (BlockTable)trans.GetObject(dwgDatabase.BlockTableId, OpenMode.ForRead);
         BlockTableRecord modelSpace = (BlockTableRecord)trans.GetObject(blocks[BlockTableRecord.ModelSpace], OpenMode.ForRead);
         foreach (ObjectId id in modelSpace)
         {
            Entity entity = trans.GetObject(id, OpenMode.ForRead) as Entity;
            if (null != entity && FilterEntity(entity, trans) && Action.Stop == AcceptOrReject(project, entity, xform, trans, dwgGuid))
               break;
         }
         trans.Commit();
      }
   }

   private static HashSet<ObjectId> GetLayerIds(Database dwgDatabase, StringCollection layerNames, OpenCloseTransaction trans)
   {
      HashSet<ObjectId> ids = new HashSet<ObjectId>();
      if (null != layerNames)
      {
         LayerTable layers = (LayerTable)trans.GetObject(dwgDatabase.LayerTableId, OpenMode.ForRead);
         foreach (string name in layerNames)
            if (layers.Has(name))
               ids.Add(layers[name]);
      }
      return ids;
   }
}

internal partial class ModelQueryByBox
{
   public override bool FilterEntity(Entity entity, OpenCloseTransaction trans)
   {
      return !m_FrozenLayerIds.Contains(entity.LayerId) && !m_OffLayerIds.Contains(entity.LayerId);
   }

   protected override Action AcceptOrReject(Project project, Entity entity, Matrix3d xform, OpenCloseTransaction trans, string dwgGuid)
   {
      Extents3d extents;
      try
      {
         extents = entity.GeometricExtents;
      }
      catch (Autodesk.AutoCAD.Runtime.Exception)
      {  // nothing to place
         return Action.Continue;
      }
      extents.TransformBy(xform);

      if (0 != (m_selectionMask & (uint)Classify(extents)))
      {
         MdObjectId mdObjectId;
         if (null != project)
            mdObjectId = new MdObjectId(project.DataLinksManager.MakeAcPpObjectId(entity.ObjectId, 0), PnPDwg2dUtil.GetProjectType(project), xform, dwgGuid);
         else
         {
            mdObjectId = new MdObjectId(new PpObjectId(0, entity.Handle.Value, 0), null, xform, null);
            mdObjectId.NonPrjDrawing = entity.Database.Filename;
         }
         m_setToPopulate.Add(ref mdObjectId);
      }
      return Action.Continue;
   }

   /// <summary>
   /// Outside when the world extents miss the box's world extents or, taken into the box's own
   /// axes, miss the box; inside when they lie within the box there; else overlapping.
   /// </summary>
   private IDwgQueryByBox.SelectionBits Classify(Extents3d extents)
   {
      if (!Overlap(extents, m_boxExtents))
         return IDwgQueryByBox.SelectionBits.StrictlyOutside;
      Matrix3d toBox = Matrix3d.AlignCoordinateSystem(m_coordSys.Origin, m_coordSys.Xaxis, m_coordSys.Yaxis, m_coordSys.Zaxis, Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis);
      extents.TransformBy(toBox);
      Point3d max = new Point3d(m_xLength / 2, m_yLength / 2, m_zLength / 2);
      Extents3d box = new Extents3d(Point3d.Origin - max.GetAsVector(), max);
      if (!Overlap(extents, box))
         return IDwgQueryByBox.SelectionBits.StrictlyOutside;
      Point3d lo = extents.MinPoint, hi = extents.MaxPoint;
      if (lo.X >= -max.X && lo.Y >= -max.Y && lo.Z >= -max.Z && hi.X <= max.X && hi.Y <= max.Y && hi.Z <= max.Z)
         return IDwgQueryByBox.SelectionBits.StrictlyInside;
      return IDwgQueryByBox.SelectionBits.Overlapping;
   }

   private static bool Overlap(Extents3d a, Extents3d b)
   {
      return a.MinPoint.X <= b.MaxPoint.X && b.MinPoint.X <= a.MaxPoint.X && a.MinPoint.Y <= b.MaxPoint.Y && b.MinPoint.Y <= a.MaxPoint.Y && a.MinPoint.Z <= b.MaxPoint.Z && b.MinPoint.Z <= a.MaxPoint.Z;
   }
}
