/*
 * DwgSet is an in-memory list of model object ids that is filled during a query and read back by
 * index. ModelQuery chooses which drawings to search: the query's model files if there are any,
 * otherwise the project parts. It opens each drawing's database, searches it with that file's
 * placement matrix, and disposes it only if this code loaded it. ModelQueryByBox adds the box
 * geometry: it builds a Solid3d aligned to the query's coordinate system, computes its extents,
 * and holds the set to populate.
 */
using System;
using Autodesk.AutoCAD.Runtime;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ZenlaTro.Drawings2d;

namespace Autodesk.ZenlaTro.Drawings2d
{
   /// <summary>
   /// Autodesk.ZenlaTro.Drawings2d.DwgSet - Implements IDwgSet
   /// </summary>
   /// <Guid>E372CA8E-8D82-4e17-AA6F-B005F01E2ED0</Guid>
   internal class DwgSet : IDwgSet
   {
      // constructor:
      internal DwgSet(DwgQuery query)
      {
         // m_query is the query this set came from, and m_items holds DwgSetElement entries in
         // insertion order.
         m_query = query;
         m_items = new System.Collections.ArrayList();
      }

      #region IDwgSet members

      [return: MarshalAs(UnmanagedType.I1)]
      public virtual bool Add(ref MdObjectId mdObjectId)
      {
         bool result = false;
         // A null id is refused with false. Duplicates are not checked, so adding the same id
         // twice raises Count by two.
         if (!mdObjectId.IsNull)
         {  // valid Modelobject id
            DwgSetElement dwgElement = new DwgSetElement(ref mdObjectId);
            m_items.Add(dwgElement);

            result = true;
         }  // valid Modelobject id

         GC.KeepAlive(this);

         return (result);
      }

      [return: MarshalAs(UnmanagedType.I1)]
      public virtual bool Contains(ref MdObjectId mdObjectId)
      {
         // Contains does a linear scan through LookUpObjectId, so its cost grows with the size of
         // the set.
         return (null != LookUpObjectId(ref mdObjectId));
      }
      public virtual void Clear()
      {
         m_items.Clear();
         GC.KeepAlive(this);
      }
      public virtual uint Count
      {
         get
         {
            // The ArrayList count is never negative, so the cast to uint keeps its value.
            int count = m_items.Count;
            GC.KeepAlive(this);
            return ((uint)count);
         }
      }

      [return: MarshalAs(UnmanagedType.I1)]
      public virtual bool GetItem(int nItem, ref MdObjectId mdObjectId)
      {
         // nItem indexes the ArrayList directly, so an index outside 0 to Count-1 throws
         // ArgumentOutOfRangeException rather than returning false. False comes back only when the
         // entry is not a DwgSetElement.
         DwgSetElement dwgElement = m_items[nItem] as DwgSetElement;
         if (null != dwgElement)
         {  // we have a valid DwgSetElement, so return its MdObjectId
            dwgElement.GetMdObjectId(ref mdObjectId);

            GC.KeepAlive(this);

            return (true);
         }  // we have a valid DwgSetElement, so return its MdObjectId
         return (false);
      }

      #endregion

      protected DwgSetElement LookUpObjectId(ref MdObjectId mdObjectId)
      {
         DwgSetElement result = null;
         // Returns the first element whose id compares equal, or null when none does; CompareTo
         // returning 0 counts as a match.
         foreach (DwgSetElement dwgElement in m_items)
         {  // each dwgElement
            MdObjectId eltMdObjectId = new MdObjectId();
            dwgElement.GetMdObjectId(ref eltMdObjectId);
            if (0 == mdObjectId.CompareTo(eltMdObjectId))
            {  // we have a match
               result = dwgElement;
               break;
            }  // we have a match
         }  // each dwgElement

         GC.KeepAlive(this);

         return (result);
      }

      // data:
      protected DwgQuery m_query;
      protected System.Collections.ArrayList m_items;
   }
}

internal abstract partial class ModelQuery : System.IDisposable
{
   /// <summary>
   /// AcceptOrReject returns one of these for each entity it is given.
   /// </summary>
   protected enum Action
   {
      Continue,
      Stop,
   };

   /// <summary>
   /// The layer filters stay null until the caller assigns FrozenLayers and OffLayers.
   /// </summary>
   public ModelQuery(ModelFile[] modelFiles)
   {
      m_modelFiles = modelFiles;
      m_FrozenLayers = null;
      m_OffLayers = null;
   }

   private void dr()
   {
   }

   #region IDisposable Members

   public System.Collections.Specialized.StringCollection FrozenLayers
   {
      set { m_FrozenLayers = value; }
      get { return m_FrozenLayers; }
   }

   public System.Collections.Specialized.StringCollection OffLayers
   {
      set { m_OffLayers = value; }
      get { return m_OffLayers; }
   }

   public void QueryModel()
   {
      // there are cases where the interface will be temporarily flaky in
      // its valid model files. Display color on the dwg monikers, for example
      // requries Erase, Query, then redraw. If there is no valid model
      // file present, then we will query loaded model files.
      ModelFile[] modelFiles = m_modelFiles;
      // A non-empty model file list limits the search to those drawings; a null or empty list
      // falls back to QueryProjectParts.
      if (null != modelFiles && 0 != modelFiles.Length)
         QueryModelFiles(modelFiles);
      else
         QueryProjectParts();
   }

   [return: MarshalAs(UnmanagedType.I1)]
   public abstract bool FilterEntity(Entity entity, OpenCloseTransaction trans);

   #endregion

   protected abstract Action AcceptOrReject(Autodesk.ZenlaTro.ProjectManager.Project project, Entity entity, Matrix3d xform, OpenCloseTransaction trans, string dwgGuid);

   protected void QueryProjectPart(Autodesk.ZenlaTro.ProjectManager.Project projectPart)
   {
      // get all the drawings in the current project part
      System.Collections.Generic.List<Autodesk.ZenlaTro.ProjectManager.PnPProjectDrawing> projDrawings =  projectPart.GetPnPDrawingFiles();
      foreach (Autodesk.ZenlaTro.ProjectManager.PnPProjectDrawing projectDrawing in projDrawings)
      {  // iterate each project drawing file in the project project part
         // Drawings found through a project part carry no placement of their own, so each is
         // searched with the identity matrix.
         Matrix3d xform = Matrix3d.Identity;
         QueryProjectDrawing(projectDrawing, xform);
      }  // iterate each project drawing file in the project project part
      GC.KeepAlive(this);
   }

   protected void QueryModelFiles(ModelFile[] modelFiles)
   {
      if (null != modelFiles)
      {  // valid model files defined
         // A name relative to the project folder is resolved against it, as in IsEntityInModelFiles.
         string prjDir = (null == Autodesk.ZenlaTro.PlantInstance.PlantApplication.CurrentProject) ? null : System.IO.Path.GetDirectoryName(Autodesk.ZenlaTro.PlantInstance.PlantApplication.CurrentProject.FileName);
         for (int i = 0; i < modelFiles.Length; ++i)
         {  // for each model file
            ModelFile modelFile = modelFiles[i];
            if (null != prjDir)
               modelFile = new ModelFile(System.IO.Path.Combine(prjDir, modelFile.ModelFileName), modelFile.Xform, modelFile.IsReferencedDwg, modelFile.ModelFileGuid);

            // Files missing from disk are skipped without a warning. Only files that exist but
            // cannot be opened produce the warning dialog further down.
            if (System.IO.File.Exists(modelFile.ModelFileName))
            {  // we can access the dwg
               // First see if the dwg is even a project drawing
               string dwgGuid = modelFile.ModelFileGuid;
               // The name and Guid decide whether the file is a project drawing. Project drawings
               // are opened through the project and other files straight from disk; both are
               // searched with the moniker's Xform.
               Autodesk.ZenlaTro.ProjectManager.PnPProjectDrawing projectDrawing = PnPDwg2dUtil.GetProjectDrawing(modelFile.ModelFileName, dwgGuid);
               if (null != projectDrawing)
               {  // this is a project drawing
                  Matrix3d xform = modelFile.Xform;
                  QueryProjectDrawing(projectDrawing, xform);
               }  // this is a project drawing
               else
               {  // not a project drawing
                  QueryNonProjectDrawing(modelFile);
               } // not a project drawing
            }  // we can access the dwg
         }  // for each model file
      }  // valid model files defined
   }

   protected void QueryProjectDrawing(Autodesk.ZenlaTro.ProjectManager.PnPProjectDrawing projectDrawing3d, Matrix3d xform)
   {
      if (null != projectDrawing3d)
      {  // valid PnPProjectDrawing
         bool bAlreadyInMemory = false;
         // bAlreadyInMemory reports whether the database was already loaded, for example open in
         // the editor. Only a database that this call loaded is disposed afterwards, so an open
         // drawing is left alone.
         Database dwgDatabase = PnPDwg2dUtil.GetProjectDwgDatabase(projectDrawing3d, false, ref bAlreadyInMemory);
         if (null != dwgDatabase)
         {  // valid project dwg
            QueryDwgDatabase(dwgDatabase, xform);
            if (!bAlreadyInMemory && (dwgDatabase != null))
            { // we can dispose on our own instead of waiting for the finalizer
               dwgDatabase.Dispose();
            }
         }  // valid project dwg
         else
         {  // cannot access project dwg
            // A null database means the drawing could not be opened. The user is warned with its
            // absolute file name, and the caller moves on to the next file.
            PnPDwg2dUtil.DisplayOrthoDwgAccessWarningDialog(projectDrawing3d.AbsoluteFileName);
         }  // cannot access project dwg
      }  // valid project drawing
      GC.KeepAlive(this);
   }

   protected void QueryNonProjectDrawing(ModelFile modelfile)
   {
      bool bAlreadyInMemory = false;
      // Same open, search and dispose sequence as QueryProjectDrawing, but the file is found by
      // name rather than through the project.
      Database dwgDatabase = PnPDwg2dUtil.GetDwgDatabase(modelfile.ModelFileName, false, ref bAlreadyInMemory);
      if (null != dwgDatabase)
      {  // valid dwg
         Matrix3d xform = modelfile.Xform;
         QueryDwgDatabase(dwgDatabase, xform);
         if (!bAlreadyInMemory && (dwgDatabase != null))
         {// we can dispose on our own instead of waiting for the finalizer
            dwgDatabase.Dispose();
         }
      }  // valid dwg
      else
      {  // cannot access dwg
         PnPDwg2dUtil.DisplayOrthoDwgAccessWarningDialog(modelfile.ModelFileName);
      }  // cannot access dwg
      GC.KeepAlive(this);
   }

   [return: MarshalAs(UnmanagedType.I1)]
   protected bool IsEntityInModelFiles(Entity entity)
   {
      bool result = false;

      if (null != entity)
      {  // valid entity
         ModelFile[] workingModelFiles = m_modelFiles;
         // With no model files specified, the result is false for every entity.
         if (null != workingModelFiles && 0 != workingModelFiles.Length)
         {  // valid model files was specified
            // Model file names are resolved against the current project's folder; Path.Combine
            // returns the second path unchanged when it is already rooted. For example, project
            // folder P and model file Sub\A.dwg give P\Sub\A.dwg.
            string prjDir = System.IO.Path.GetDirectoryName(Autodesk.ZenlaTro.PlantInstance.PlantApplication.CurrentProject.FileName);

            string dwgFile = entity.Database.Filename;

            foreach (ModelFile modelFile in m_modelFiles)
            {  // compare valid model files
               string modelFileName = System.IO.Path.Combine(prjDir, modelFile.ModelFileName);
               // The comparison ignores case, so paths that differ only in letter case still
               // match.
               if (0 == String.Compare(dwgFile, modelFileName, true))
               {  // we have a match, so accept the entity
                  result = true;
                  break;
               }  // we have a match, so accept the entity
            }  // compare valid model files
         }  // valid model files was specified
      }  // valid entity

      GC.KeepAlive(this);

      return (result);
   }

   protected virtual void Dispose([MarshalAs(UnmanagedType.I1)] bool disposing)
   {
   }

   /// <summary>
   /// After explicit disposal no finalizer work remains, so finalization is suppressed.
   /// </summary>
   public void Dispose()
   {
      this.Dispose(true);
      GC.SuppressFinalize(this);
      GC.KeepAlive(this);
   }
   protected ModelFile[] m_modelFiles;
   protected System.Collections.Specialized.StringCollection m_FrozenLayers;
   protected System.Collections.Specialized.StringCollection m_OffLayers;
   protected System.Collections.Generic.HashSet<ObjectId> m_FrozenLayerIds;
   protected System.Collections.Generic.HashSet<ObjectId> m_OffLayerIds;
}

internal partial class ModelQueryByBox : ModelQuery
{
   /// <summary>
   /// The arguments are stored before validation, so the fields are set even if the constructor
   /// throws.
   /// </summary>
   public ModelQueryByBox(ref CoordinateSystem3d coordinateSystem, double xLength, double yLength, double zLength, uint selectionMask, ModelFile[] modelFiles, IDwgSet setToPopulate)
      : base(modelFiles)
   {
      // pack members
      m_coordSys = coordinateSystem;
      m_xLength = xLength;
      m_yLength = yLength;
      m_zLength = zLength;
      m_selectionMask = selectionMask;
      m_setToPopulate = setToPopulate;

      // setup for exception safe disposal
      bool completed = false;
      try
      {
         // validate data
         if (0 > xLength || 0 > yLength || 0 > zLength)
         {  // we have a problem
            completed = true;
            throw new System.ArgumentException();
         }
         else if (null == setToPopulate)
         {  // we have a problem
            // A null set throws; completed stays false, so the finally block disposes this object.
            throw new System.ArgumentNullException();
         }
         else
         {  // continue
            // build coordinate transformation xform
            m_queryBox = new Solid3d();
            // CreateBox builds the box centred on the world origin with edges along the world
            // axes. The alignment below moves and turns it so its centre sits on the query origin
            // and its edges follow the query axes. For example, lengths 4, 2 and 1 give a box from
            // (-2,-1,-0.5) to (2,1,0.5) before alignment.
            m_queryBox.CreateBox(xLength, yLength, zLength);
            Vector3d fromXAxis = Vector3d.XAxis;
            Vector3d fromYAxis = Vector3d.YAxis;
            Vector3d fromZAxis = Vector3d.ZAxis;
            Point3d fromOrigin = Point3d.Origin;
            Matrix3d alignXform = Matrix3d.AlignCoordinateSystem(fromOrigin, fromXAxis, fromYAxis, fromZAxis, coordinateSystem.Origin, coordinateSystem.Xaxis, coordinateSystem.Yaxis, coordinateSystem.Zaxis);
            m_queryBox.TransformBy(alignXform);
            // These are the axis-aligned world bounds of the turned box: an enclosing range that
            // is cheaper to test than the solid itself.
            m_boxExtents = m_queryBox.GeometricExtents;

            GC.KeepAlive(this); // we'll need m_queryBox and m_boxExtents for selecting
            completed = true;
         }  // continue
      }
      finally
      {
         if (!completed)
            this.Dispose(true);
      }
   }


   protected override void Dispose([MarshalAs(UnmanagedType.I1)] bool disposing)
   {
      if (disposing)
      {
         // m_queryBox is still null if validation threw before it was created, so it is checked
         // before disposing.
         if (null != m_queryBox)
            m_queryBox.Dispose();
         GC.KeepAlive(this);

         // call base class cleanup
         base.Dispose(true);
      }
      else
      {
         base.Dispose(false);
      }
   }
   // data:
   internal CoordinateSystem3d m_coordSys;
   internal double m_xLength;
   internal double m_yLength;
   internal double m_zLength;
   /// <summary>
   /// The box solid is owned here and disposed together with this object.
   /// </summary>
   internal Solid3d m_queryBox;
   internal Extents3d m_boxExtents;
   internal uint m_selectionMask;
   /// <summary>
   /// The set that matches are added to. It is not owned here, so Dispose leaves it alone.
   /// </summary>
   internal IDwgSet m_setToPopulate;

}
