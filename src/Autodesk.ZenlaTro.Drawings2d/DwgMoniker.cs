/*
 * Wraps one row of the PnPDwg2d_Moniker table, which records one model drawing that a query points
 * at: its file name, a placement matrix, a referenced-drawing flag and a drawing Guid. One
 * constructor attaches to an existing row; the other creates a new row and fills it from a
 * ModelFile. CreateSchema defines the four columns that the properties read and write, keyed by
 * the static names at the bottom.
 */
using System;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PnPSchema;

namespace Autodesk.ZenlaTro.Drawings2d
{
   internal partial class DwgMoniker : BusinessObject
   {

      #region constructors, methods and data members

      // constructors:

      public DwgMoniker(DwgSheetDefs sheetDefs, PnPRow row)
      {
         // completed becomes true only after the last setup step. The finally block therefore
         // disposes the half-built object exactly when an exception is leaving the constructor,
         // and the exception still reaches the caller.
         bool completed = false;
         try
         {
            this.InitializeFromRow(sheetDefs, row);

            completed = true;
         }
         finally
         {
            if (!completed)
               this.Dispose(true);
         }
      }

      /// <summary>
      /// Creates the table on first use, adds a fresh row, then copies the four ModelFile fields
      /// into it. DwgQuery's ModelFiles setter calls this once for each valid file.
      /// </summary>
      public DwgMoniker(DwgSheetDefs sheetDefs, ModelFile modelfile)
      {
         bool completed = false;
         try
         {
            // create new DwgMoniker row (and initialize it)
            this.NewRow(sheetDefs, this.GetOrCreateTable(sheetDefs.ProjectDatabase));

            this.Value = modelfile.ModelFileName;
            this.Xform = modelfile.Xform;
            this.IsReferencedDwg = modelfile.IsReferencedDwg;
            this.Guid = modelfile.ModelFileGuid;

            // Keeps this object reachable until the row writes above have finished.
            GC.KeepAlive(this);

            completed = true;
         }
         finally
         {
            if (!completed)
               this.Dispose(true);
         }
      }

      // methods and data members:

      private void dp()
      {
      }      // data demarc point

      // overridables:

      protected override string GetTableName()
      {
         return m_DwgMonikerTBLNAME;
      }

      protected override PnPTable CreateSchema(PnPDatabase db)
      {
         // Creates the table in the given PnPDatabase and returns a reference to
         // the table which is created.
         // Should be overridden by each derived class, to call all appropriate
         // schema creation functions.

         // create table:
         PnPTable table = NewTable(db, m_DwgMonikerTBLNAME);

         // create the columns for the table:
         BusinessObject.CreateStringSchema(table, m_ValueCOLNAME, 255);
         // This matrix is handed back through ModelFile.Xform and is the transform the model query
         // applies to that drawing.
         BusinessObject.CreateMatrix3dSchema(table, m_XformCOLNAME);
         BusinessObject.CreateBooleanSchema(table, m_DwgReferenceCOLNAME);
         BusinessObject.CreateStringSchema(table, m_GuidCOLNAME, 255);

         GC.KeepAlive(this);

         return (table); // return table reference
      }

      public virtual string Value
      {
         get
         {
            return this.GetStringProperty(m_ValueCOLNAME);
         }
         set
         {
            // A null assignment is stored as String.Empty, so the column always holds a string.
            if (null == value)
               value = String.Empty;
            this.SetStringProperty(m_ValueCOLNAME, value);
         }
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
      /// These names are shared by GetTableName, CreateSchema and the property accessors; renaming
      /// one points the code at a different table or column in existing project databases.
      /// </summary>
      protected static string m_DwgMonikerTBLNAME = "PnPDwg2d_Moniker";
      protected static string m_ValueCOLNAME = "Value";
      protected static string m_XformCOLNAME = "Xform";
      protected static string m_DwgReferenceCOLNAME = "ReferencedDwg";
      protected static string m_GuidCOLNAME = "Guid";
      #endregion
   }

}
