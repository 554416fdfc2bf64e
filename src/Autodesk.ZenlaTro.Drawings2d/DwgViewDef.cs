/*
 * One view definition: a row of the PnPDwg2d_ViewDef table holding the view's orientation, clipping
 * planes, layout, ortho cube, scale, type and creation time, linked to the query that picks its
 * model objects. DwgViewDefs is a sheet's list of view definitions, kept as links from the sheet's
 * row to theirs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.Drawings2d
{
   internal class DwgViewDef : BusinessObject, IDwgViewDef
   {
      public DwgViewDef(DwgSheetDefs sheetDefs, PnPRow row)
      {
         this.InitializeFromRow(sheetDefs, row);
      }

      /// <summary>
      /// Adds a new row for the view.
      /// </summary>
      public DwgViewDef(DwgSheetDefs sheetDefs)
      {
         this.NewRow(sheetDefs, this.GetOrCreateTable(sheetDefs.ProjectDatabase));
      }

      protected override string GetTableName()
      {
         return m_DwgViewDefTBLNAME;
      }

      protected override PnPTable CreateSchema(PnPDatabase db)
      {
         PnPTable table = NewTable(db, m_DwgViewDefTBLNAME);
         BusinessObject.CreateStringSchema(table, m_ViewNameCOLNAME, 255);
         foreach (string col in new string[] { m_EyePointCOLNAME, m_ViewDirectionCOLNAME, m_UpVectorCOLNAME, m_CenterPointCOLNAME, m_OCCenterPointCOLNAME })
            BusinessObject.CreatePoint3dSchema(table, col);
         foreach (string col in new string[] { m_FrontClipCOLNAME, m_BackClipCOLNAME, m_ViewWidthCOLNAME, m_ViewHeightCOLNAME, m_OCHeightCOLNAME, m_OCWidthCOLNAME, m_OCLengthCOLNAME, m_ViewScaleCOLNAME })
            BusinessObject.CreateDoubleSchema(table, col);
         BusinessObject.CreateStringSchema(table, m_ViewTypeCOLNAME, 255);
         BusinessObject.CreateStringSchema(table, m_ViewCreationTimeCOLNAME, 255);
         BusinessObject.CreateRelationshipSchema(db, m_ViewDefToQueryRELNAME, m_VTQ_o_ViewDefROLENAME, RoleCardinality.One, m_VTQ_d_QueryROLENAME, RoleCardinality.One);
         return table;
      }

      /// <summary>
      /// The linked query, or null; setting one replaces the link, and the old query stays.
      /// </summary>
      public virtual IDwgQuery DwgQuery
      {
         get
         {
            int[] ids = this.GetAllConnected(m_ViewDefToQueryRELNAME, m_VTQ_o_ViewDefROLENAME, m_VTQ_d_QueryROLENAME);
            return 0 == ids.Length ? null : new DwgQueryByBox(this.SheetDefs, this.ProjectDatabase.GetRow(ids[0]));
         }
         set
         {
            this.Disconnect(m_ViewDefToQueryRELNAME, m_VTQ_o_ViewDefROLENAME, m_VTQ_d_QueryROLENAME, null);
            DwgQuery query = value as DwgQuery;
            if (null != query)
               this.Connect(m_ViewDefToQueryRELNAME, m_VTQ_o_ViewDefROLENAME, m_VTQ_d_QueryROLENAME, query.GetRow());
         }
      }

      /// <summary>
      /// False, storing nothing, when a vector is zero or the up vector is parallel to the view
      /// direction.
      /// </summary>
      public virtual bool SetOrientation(ref Point3d eyePoint, ref Vector3d viewDirection, ref Vector3d upVector)
      {
         if (viewDirection.IsZeroLength() || upVector.IsZeroLength() || viewDirection.IsParallelTo(upVector))
            return false;
         this.SetPoint3dProperty(m_EyePointCOLNAME, ref eyePoint);
         this.SetVector3dProperty(m_ViewDirectionCOLNAME, ref viewDirection);
         this.SetVector3dProperty(m_UpVectorCOLNAME, ref upVector);
         return true;
      }

      /// <summary>
      /// The planes' distances from the eye point along the view direction; false, storing
      /// nothing, when the front plane lies behind the back plane.
      /// </summary>
      public virtual bool SetClippingPlanes(double frontClip, double backClip)
      {
         if (frontClip > backClip)
            return false;
         this.SetDoubleProperty(m_FrontClipCOLNAME, frontClip);
         this.SetDoubleProperty(m_BackClipCOLNAME, backClip);
         return true;
      }

      /// <summary>
      /// False, storing nothing, when the width or height is not positive.
      /// </summary>
      public virtual bool SetLayout(double width, double height, ref Point3d centerPoint)
      {
         if (0 >= width || 0 >= height)
            return false;
         this.SetDoubleProperty(m_ViewWidthCOLNAME, width);
         this.SetDoubleProperty(m_ViewHeightCOLNAME, height);
         this.SetPoint3dProperty(m_CenterPointCOLNAME, ref centerPoint);
         return true;
      }

      public virtual string ViewName
      {
         get { return this.GetStringProperty(m_ViewNameCOLNAME); }
         set { this.SetStringProperty(m_ViewNameCOLNAME, value); }
      }

      public virtual Point3d EyePoint
      {
         get { return Point(m_EyePointCOLNAME); }
      }

      public virtual Vector3d ViewDirection
      {
         get { return Point(m_ViewDirectionCOLNAME).GetAsVector(); }
      }

      public virtual Vector3d UpVector
      {
         get { return Point(m_UpVectorCOLNAME).GetAsVector(); }
      }

      public virtual double FrontClip
      {
         get { return this.GetDoubleProperty(m_FrontClipCOLNAME); }
      }

      public virtual double BackClip
      {
         get { return this.GetDoubleProperty(m_BackClipCOLNAME); }
      }

      public virtual double ViewWidth
      {
         get { return this.GetDoubleProperty(m_ViewWidthCOLNAME); }
      }

      public virtual double ViewHeight
      {
         get { return this.GetDoubleProperty(m_ViewHeightCOLNAME); }
      }

      public virtual Point3d CenterPoint
      {
         get { return Point(m_CenterPointCOLNAME); }
      }

      public virtual Point3d OCCenterPoint
      {
         get { return Point(m_OCCenterPointCOLNAME); }
         set { this.SetPoint3dProperty(m_OCCenterPointCOLNAME, ref value); }
      }

      public virtual double OCHeight
      {
         get { return this.GetDoubleProperty(m_OCHeightCOLNAME); }
         set { this.SetDoubleProperty(m_OCHeightCOLNAME, value); }
      }

      public virtual double OCWidth
      {
         get { return this.GetDoubleProperty(m_OCWidthCOLNAME); }
         set { this.SetDoubleProperty(m_OCWidthCOLNAME, value); }
      }

      public virtual double OCLength
      {
         get { return this.GetDoubleProperty(m_OCLengthCOLNAME); }
         set { this.SetDoubleProperty(m_OCLengthCOLNAME, value); }
      }

      /// <summary>
      /// World to the view's eye coordinates: the eye point goes to the origin, the up vector (made
      /// perpendicular to the view direction) to +Y, and the view direction to -Z.
      /// </summary>
      public virtual Matrix3d HlrTrans
      {
         get
         {
            Vector3d zAxis = -ViewDirection.GetNormal();
            Vector3d xAxis = UpVector.CrossProduct(zAxis).GetNormal();
            return Matrix3d.AlignCoordinateSystem(EyePoint, xAxis, zAxis.CrossProduct(xAxis), zAxis, Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis);
         }
      }

      public virtual double ViewScale
      {
         get { return this.GetDoubleProperty(m_ViewScaleCOLNAME); }
         set { this.SetDoubleProperty(m_ViewScaleCOLNAME, value); }
      }

      public virtual string ViewType
      {
         get { return this.GetStringProperty(m_ViewTypeCOLNAME); }
         set { this.SetStringProperty(m_ViewTypeCOLNAME, value); }
      }

      public virtual string ViewCreationTime
      {
         get { return this.GetStringProperty(m_ViewCreationTimeCOLNAME); }
         set { this.SetStringProperty(m_ViewCreationTimeCOLNAME, value); }
      }

      /// <summary>
      /// Erases the view's query with its links, then the view's row.
      /// </summary>
      public virtual void Erase()
      {
         IDwgQuery query = DwgQuery;
         if (null != query)
            query.Erase();
         this.Delete();
      }

      public virtual int CompareTo(object obj)
      {
         return string.Compare(ViewName, ((IDwgViewDef)obj).ViewName);
      }

      protected static string m_DwgViewDefTBLNAME = "PnPDwg2d_ViewDef";
      protected static string m_ViewNameCOLNAME = "ViewName";
      protected static string m_EyePointCOLNAME = "EyePoint";
      protected static string m_ViewDirectionCOLNAME = "ViewDirection";
      protected static string m_UpVectorCOLNAME = "UpVector";
      protected static string m_FrontClipCOLNAME = "FrontClip";
      protected static string m_BackClipCOLNAME = "BackClip";
      protected static string m_ViewWidthCOLNAME = "ViewWidth";
      protected static string m_ViewHeightCOLNAME = "ViewHeight";
      protected static string m_CenterPointCOLNAME = "CenterPoint";
      protected static string m_OCCenterPointCOLNAME = "OCCenterPoint";
      protected static string m_OCHeightCOLNAME = "OCHeight";
      protected static string m_OCWidthCOLNAME = "OCWidth";
      protected static string m_OCLengthCOLNAME = "OCLength";
      protected static string m_ViewScaleCOLNAME = "ViewScale";
      protected static string m_ViewTypeCOLNAME = "ViewType";
      protected static string m_ViewCreationTimeCOLNAME = "ViewCreationTime";
      protected static string m_ViewDefToQueryRELNAME = "PnPDwg2d_ViewDefToQuery";
      protected static string m_VTQ_o_ViewDefROLENAME = "VTQ_o_ViewDef";
      protected static string m_VTQ_d_QueryROLENAME = "VTQ_d_Query";
   }

   internal class DwgViewDefs : IDwgViewDefs
   {
      public DwgViewDefs(DwgSheetDef sheetDef)
      {
         m_sheetDef = sheetDef;
      }

      /// <summary>
      /// Links the view to the sheet; false when it is no stored view or is linked already.
      /// </summary>
      public virtual bool Add(IDwgViewDef viewDef)
      {
         if (!(viewDef is DwgViewDef) || Contains(viewDef))
            return false;
         m_sheetDef.Connect(DwgSheetDef.m_SheetDefToViewDefRELNAME, DwgSheetDef.m_STV_o_SheetDefROLENAME, DwgSheetDef.m_STV_d_ViewDefROLENAME, ((DwgViewDef)viewDef).GetRow());
         return true;
      }

      /// <summary>
      /// Unlinks the view from the sheet; the view itself stays.
      /// </summary>
      public virtual bool Remove(IDwgViewDef viewDef)
      {
         if (!Contains(viewDef))
            return false;
         m_sheetDef.Disconnect(DwgSheetDef.m_SheetDefToViewDefRELNAME, DwgSheetDef.m_STV_o_SheetDefROLENAME, DwgSheetDef.m_STV_d_ViewDefROLENAME, ((DwgViewDef)viewDef).GetRow());
         return true;
      }

      public virtual bool Contains(IDwgViewDef viewDef)
      {
         DwgViewDef def = viewDef as DwgViewDef;
         return null != def && 0 <= Array.IndexOf(RowIds(), def.RowId);
      }

      public virtual IDwgViewDef[] AsArray()
      {
         return Array.ConvertAll(RowIds(), rowid => (IDwgViewDef)new DwgViewDef(m_sheetDef.SheetDefs, m_sheetDef.ProjectDatabase.GetRow(rowid)));
      }

      public virtual IEnumerator<IDwgViewDef> GetEnumerator()
      {
         return ((IEnumerable<IDwgViewDef>)AsArray()).GetEnumerator();
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
         return GetEnumerator();
      }

      private int[] RowIds()
      {
         return m_sheetDef.GetAllConnected(DwgSheetDef.m_SheetDefToViewDefRELNAME, DwgSheetDef.m_STV_o_SheetDefROLENAME, DwgSheetDef.m_STV_d_ViewDefROLENAME);
      }

      private DwgSheetDef m_sheetDef;
   }
}
