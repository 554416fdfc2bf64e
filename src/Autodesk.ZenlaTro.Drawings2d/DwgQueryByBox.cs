/*
 * Stores a box-shaped query in the PnPDwg2d_QueryByBox table: an origin, two perpendicular axis
 * vectors whose lengths are the box's X and Y sizes, a Z depth and a selection mask. The creating
 * constructor checks the geometry through SetGeometry and removes its new row if the check fails.
 * Execute rebuilds a unit coordinate system and the three lengths from the stored columns. It
 * passes them, with the linked model files and the frozen and off layer names, to ModelQueryByBox
 * and returns the DwgSet that query fills.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Specialized;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PnPSchema;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ZenlaTro.Drawings2d;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ZenlaTro.Drawings2d
{
   /// <summary>
   /// Autodesk.ZenlaTro.Drawings2d.DwgQueryByBox - implements IDwgQueryByBox.
   /// </summary>
   /// <Guid>3CCE8083-2EC1-4c37-9594-D10B51A350C6</Guid>
   internal class DwgQueryByBox : DwgQuery, IDwgQueryByBox
   {
      #region constructors, methods and data members

      // constructors:
      public DwgQueryByBox(DwgSheetDefs sheetDefs, PnPRow row)
      {
         // completed guards disposal: any throw before the assignment disposes the object and then
         // propagates.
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

      public DwgQueryByBox(DwgSheetDefs sheetDefs, ref Point3d origin, ref Vector3d xAxis, ref Vector3d yAxis, double zLength, uint selectionMask)
      {
         bool completed = false;
         try
         {
            // create new DwgQueryByBox row (and initialize it)
            this.NewRow(sheetDefs, this.GetOrCreateTable(sheetDefs.ProjectDatabase));

            // initialize members
            if (!this.SetGeometry(ref origin, ref xAxis, ref yAxis, zLength))
            {  // we have a problem
               // If the geometry is invalid, the new row is deleted before throwing so that no
               // half-filled query stays in the table. completed stays false, so the finally block
               // also disposes the object.
               this.Delete();
               throw new System.ArgumentException();
            }
            else
            {  // continue
               // The setter keeps only the low three bits of the mask.
               this.SelectionMask = selectionMask;
            }
            completed = true;
         }
         finally
         {
            if (!completed)
               this.Dispose(true);
         }
      }

      // methods and data members:

      // overridables:

      protected override string GetTableName()
      {
         string result = (string)m_DwgQueryByBoxTBLNAME.Clone();

         GC.KeepAlive(this);

         return (result);
      }

      protected override PnPTable CreateSchema(PnPDatabase db)
      {
         // Creates the table in the given PnPDatabase and returns a reference to
         // the table which is created.
         // Should be overridden by each derived class, to call all appropriate
         // schema creation functions.

         // create table:
         PnPTable table = NewTable(db, m_DwgQueryByBoxTBLNAME);

         // create the columns for the table:
         BusinessObject.CreatePoint3dSchema(table, m_OriginCOLNAME);
         // Axes are stored without normalizing, because their lengths carry the box's X and Y
         // sizes.
         BusinessObject.CreatePoint3dSchema(table, m_XAxisCOLNAME);
         BusinessObject.CreatePoint3dSchema(table, m_YAxisCOLNAME);
         BusinessObject.CreateDoubleSchema(table, m_ZLengthCOLNAME);
         BusinessObject.CreateInt32Schema(table, m_SelectionMaskCOLNAME);

         // create relationship schema
         this.CreateQueryTo3dDrawingRelationshipSchema(db);

         return (table); // return table reference
      }

      public override IDwgSet Execute(StringCollection frozenLayers, StringCollection offLayers)
      {
         // The set is created here and passed to ModelQueryByBox, which adds matches to it; the
         // same object is returned.
         DwgSet dwgSet = new DwgSet(this);

         CoordinateSystem3d coordinateSystem = this.CoordinateSystem;
         // ModelFiles reads the linked monikers from the database each time it is called. The
         // using block disposes the query's box solid when QueryModel returns or throws.
         using (ModelQueryByBox modelQueryByBox = new ModelQueryByBox(ref coordinateSystem, this.XLength, this.YLength, this.ZLength, this.SelectionMask, this.ModelFiles, dwgSet))
         {
            // The layer names are assigned before QueryModel so they are in place while it runs.
            modelQueryByBox.FrozenLayers = frozenLayers;
            modelQueryByBox.OffLayers = offLayers;
            modelQueryByBox.QueryModel();

            GC.KeepAlive(this);
         }

         return (dwgSet);
      }

      #region overridables:

      public virtual CoordinateSystem3d CoordinateSystem
      {
         get
         {
            Point3d origin = new Point3d();
            Vector3d xAxis = new Vector3d();
            Vector3d yAxis = new Vector3d();
            this.GetPoint3dProperty(m_OriginCOLNAME, ref origin);
            this.GetVector3dProperty(m_XAxisCOLNAME, ref xAxis);
            this.GetVector3dProperty(m_YAxisCOLNAME, ref yAxis);

            // Each axis is divided by its own length to give the unit vectors CoordinateSystem3d
            // takes. For example, a stored X axis of (3,0,0) yields (1,0,0), while XLength still
            // reports 3.
            double xLength = xAxis.Length;
            xAxis = xAxis / xLength;
            double yLength = yAxis.Length;
            yAxis = yAxis / yLength;
            CoordinateSystem3d result = new CoordinateSystem3d(origin, xAxis, yAxis);

            GC.KeepAlive(this);

            return (result);
         }
         set
         {  // set coordinate system
            Point3d origin = value.Origin;
            this.SetPoint3dProperty(m_OriginCOLNAME, ref origin);

            // get/set xAxis
            double xLength = this.XLength;
            // The current lengths are read before the axes are overwritten and are reapplied to
            // the new directions, so the box keeps its size. For example, XLength 3 with a new
            // unit Xaxis (0,1,0) stores (0,3,0).
            Vector3d xAxis = value.Xaxis * xLength;
            this.SetVector3dProperty(m_XAxisCOLNAME, ref xAxis);

            // get/set yAxis
            double yLength = this.YLength;
            Vector3d yAxis = value.Yaxis * yLength;
            this.SetVector3dProperty(m_YAxisCOLNAME, ref yAxis);

            GC.KeepAlive(this);
         }  // set coordinate system
      }

      public virtual double XLength
      {
         get
         {
            Vector3d xAxis = new Vector3d();
            this.GetVector3dProperty(m_XAxisCOLNAME, ref xAxis);
            double result = xAxis.Length;

            GC.KeepAlive(this);

            return (result);
         }
         set
         {
            if (0 > value)
               throw new System.ArgumentOutOfRangeException();

            Vector3d xAxis = new Vector3d();
            this.GetVector3dProperty(m_XAxisCOLNAME, ref xAxis);
            // Rescales the stored axis to the new length. For example, a stored (2,0,0) set to 5
            // gives a scale of 2.5 and stores (5,0,0).
            double scale = value / xAxis.Length;
            xAxis = xAxis * scale;
            this.SetVector3dProperty(m_XAxisCOLNAME, ref xAxis);
         }
      }

      public virtual double YLength
      {
         get
         {
            Vector3d yAxis = new Vector3d();
            this.GetVector3dProperty(m_YAxisCOLNAME, ref yAxis);
            double result = yAxis.Length;

            GC.KeepAlive(this);

            return (result);
         }
         set
         {
            if (0 > value)
               throw new System.ArgumentOutOfRangeException();

            Vector3d yAxis = new Vector3d();
            this.GetVector3dProperty(m_YAxisCOLNAME, ref yAxis);
            // Same rescaling as XLength, applied to the Y axis.
            double scale = value / yAxis.Length;
            yAxis = yAxis * scale;
            this.SetVector3dProperty(m_YAxisCOLNAME, ref yAxis);
         }
      }

      public virtual double ZLength
      {
         get
         {
            return this.GetDoubleProperty(m_ZLengthCOLNAME);
         }
         set
         {
            // A negative depth throws; unlike SetGeometry, this setter accepts zero.
            if (0 > value)
               throw new System.ArgumentOutOfRangeException();
            this.SetDoubleProperty(m_ZLengthCOLNAME, value);
         }
      }

      public virtual uint SelectionMask
      {
         get
         {
            return (uint)this.GetInt32Property(m_SelectionMaskCOLNAME);
         }
         set
         {
            // Only the low three bits survive, so 13 (binary 1101) is stored as 5 (binary 101).
            value = value & 7u;
            this.SetInt32Property(m_SelectionMaskCOLNAME, (int)value);
         }
      }
      #endregion overridables

      // local member methods, and data:

      internal bool SetGeometry(ref Point3d origin, ref Vector3d xAxis, ref Vector3d yAxis, double zLength)
      {
         bool result = false;

         // Nothing is written and false is returned unless all four checks hold: both axes
         // non-zero, the axes perpendicular, and a positive Z depth. The axes need not be unit
         // length, because their lengths become XLength and YLength.
         if (!xAxis.IsZeroLength() && !yAxis.IsZeroLength() && xAxis.IsPerpendicularTo(yAxis) && 0 < zLength)
         {
            this.SetPoint3dProperty(m_OriginCOLNAME, ref origin);
            this.SetVector3dProperty(m_XAxisCOLNAME, ref xAxis);
            this.SetVector3dProperty(m_YAxisCOLNAME, ref yAxis);
            this.SetDoubleProperty(m_ZLengthCOLNAME, zLength);

            result = true;
         }

         return (result);
      }


      /// <summary>
      /// Column names shared by CreateSchema and the property accessors.
      /// </summary>
      protected static string m_DwgQueryByBoxTBLNAME = "PnPDwg2d_QueryByBox";
      protected static string m_OriginCOLNAME = "Origin";
      protected static string m_XAxisCOLNAME = "XAxis";
      protected static string m_YAxisCOLNAME = "YAxis";
      protected static string m_ZLengthCOLNAME = "ZLength";
      protected static string m_SelectionMaskCOLNAME = "SelectionMask";
      #endregion
   }

}
