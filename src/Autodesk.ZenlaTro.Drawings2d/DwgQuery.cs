/*
 * Abstract base for stored queries. It links the query's row to DwgMoniker rows through the
 * PnPDwg2d_QueryTo3dDrawing relationship, one link per model drawing. Assigning ModelFiles
 * replaces all links with new moniker rows, and reading it rebuilds ModelFile values from the
 * linked rows. Subclasses supply Execute and call CreateQueryTo3dDrawingRelationshipSchema from
 * their own schema setup so that links can be stored.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Specialized;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ZenlaTro.PnPSchema;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.Drawings2d
{
   /// <summary>
   /// Implements IDwgQuery interface
   /// </summary>
   /// <Guid>4CFF9906-B7E7-4b79-AD80-03571F9F0204</Guid>
   internal abstract class DwgQuery : BusinessObject, IDwgQuery
   {
      #region constructors, methods and data members

      // constructors:
      protected DwgQuery()
      {
      }

      // methods and data members:
      private void dq()
      {
      }      // data demarc point

      public virtual ModelFile[] ModelFiles
      {
         set
         {
            // remove all relationship pairings
            this.DeleteAllConnected(m_QueryTo3dDrawingRELNAME, m_QTD_o_QueryROLENAME, m_QTD_d_3dDrawingROLENAME);

            // create new relationship pairings
            ModelFile[] modelFiles = value;
            // A null array only clears the links. Files whose name is null or empty are skipped,
            // so three files with one blank name give two moniker rows.
            if (null != modelFiles)
            {
               for (int i = 0; i < modelFiles.Length; ++i)
               {
                  ModelFile modelFile = modelFiles[i];
                  if ((null != modelFile.ModelFileName) && (0 < modelFile.ModelFileName.Length))
                  {  // valid model file
                     PnPRow moniker = new DwgMoniker(this.SheetDefs, modelFile).GetRow();

                     this.Connect(m_QueryTo3dDrawingRELNAME, m_QTD_o_QueryROLENAME, m_QTD_d_3dDrawingROLENAME, moniker);
                  }  // valid model file
               }
            }

            GC.KeepAlive(this);
         }
         get
         {  // retrieve the dwg moniker row
            // These are the row ids of the linked moniker rows, and the results keep the order in
            // which GetAllConnected returns them.
            int[] monikers = this.GetAllConnected(m_QueryTo3dDrawingRELNAME, m_QTD_o_QueryROLENAME, m_QTD_d_3dDrawingROLENAME);

            //  resize the ModelFile[] to accommodate all dwg monikers
            int count = (null != monikers) ? monikers.Length : 0;
            ModelFile[] results = new ModelFile[count];

            for (uint i = 0; i < count; ++i)
            {  // for each dwg moniker
               int rowid = monikers[(int)i];
               PnPDatabase prjDb = this.ProjectDatabase;

               // grab a ModelFile
               DwgMoniker dwgMoniker = new DwgMoniker(this.SheetDefs, prjDb.GetRow(rowid));
               Matrix3d xform = dwgMoniker.Xform;
               // Each ModelFile is rebuilt from the same four fields that the moniker constructor
               // copied in: name, matrix, flag and Guid.
               ModelFile modelFile = new ModelFile(dwgMoniker.Value, xform, dwgMoniker.IsReferencedDwg, dwgMoniker.Guid);

               // add it to the the results[] array
               results[i] = modelFile;
            }  // for each dwg moniker

            GC.KeepAlive(this);

            return (results);
         }
      }

      public abstract IDwgSet Execute(StringCollection frozenLayers, StringCollection offLayers);

      public virtual void Erase()
      {
         // The links are removed before the query row itself is deleted.
         this.DeleteAllConnected(m_QueryTo3dDrawingRELNAME, m_QTD_o_QueryROLENAME, m_QTD_d_3dDrawingROLENAME);

         this.Delete();
      }

      public override void CollectRelatedRowIds(PnPRowIdArray rowids)
      {
         // build a list of related rows
         int[] qtdArray = this.GetAllConnected(m_QueryTo3dDrawingRELNAME, m_QTD_o_QueryROLENAME, m_QTD_d_3dDrawingROLENAME);
         // Appends each linked moniker row id, so callers that gather related rows also get the
         // drawing monikers.
         for (int i = 0; i < qtdArray.Length; ++i)
         {  // for each entry in the query to 3d drawing relationship
            rowids.AddLast(qtdArray[i]);
         }  // for each entry in the query to 3d drawing relationship
         GC.KeepAlive(this);
      }

      protected void CreateQueryTo3dDrawingRelationshipSchema(PnPDatabase db)
      {
         // The query role is declared ManyOrZero and the drawing role One.
         BusinessObject.CreateRelationshipSchema(db, m_QueryTo3dDrawingRELNAME, m_QTD_o_QueryROLENAME, RoleCardinality.ManyOrZero, m_QTD_d_3dDrawingROLENAME, RoleCardinality.One);
         GC.KeepAlive(this);
      }

      protected override void Dispose([MarshalAs(UnmanagedType.I1)] bool disposing)
      {
         if (disposing)
         {
            // call base class cleanup
            base.Dispose(true);
         }
         else
         {
            base.Dispose(false);
         }
      }

      /// <summary>
      /// Every Connect, GetAllConnected and DeleteAllConnected call in this class uses these names,
      /// and they must match the schema created above.
      /// </summary>
      protected static string m_QueryTo3dDrawingRELNAME = "PnPDwg2d_QueryTo3dDrawing";
      protected static string m_QTD_o_QueryROLENAME = "QTD_o_Query";
      protected static string m_QTD_d_3dDrawingROLENAME = "QTD_d_3dDrawing";
      #endregion
   }

}
