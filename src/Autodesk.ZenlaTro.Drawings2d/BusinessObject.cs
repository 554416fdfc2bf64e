/*
 * Base of the objects kept in the project database: each wraps one row of its own table. It makes
 * the table on first use, reads and writes the row's columns by type, and links its row to rows of
 * other tables through relationship tables whose two columns hold the row ids of each role. Every
 * row it adds, changes or deletes goes into the sheet collection's save set, so AcceptChanges and
 * RejectChanges of the collection commit or revert it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.Drawings2d
{
   internal abstract class BusinessObject
   {
      protected BusinessObject()
      {
      }

      // overridables:

      protected abstract string GetTableName();

      protected abstract PnPTable CreateSchema(PnPDatabase db);

      protected virtual void Dispose(bool disposing)
      {
         m_row = null;
      }

      public virtual void CollectRelatedRowIds(PnPRowIdArray rowids)
      {
      }

      // the row:

      public void InitializeFromRow(DwgSheetDefs sheetDefs, PnPRow row)
      {
         m_sheetDefs = sheetDefs;
         m_row = row;
      }

      public void NewRow(DwgSheetDefs sheetDefs, PnPTable table)
      {
         m_sheetDefs = sheetDefs;
         m_row = table.NewRow();
         table.Rows.Add(m_row);
         Changed(m_row);
      }

      public PnPTable GetOrCreateTable(PnPDatabase db)
      {
         return db.Tables[GetTableName()] ?? CreateSchema(db);
      }

      protected static PnPTable NewTable(PnPDatabase db, string name)
      {
         PnPTable table = new PnPTable(name, null);
         db.Tables.Add(table);
         return table;
      }

      public PnPRow GetRow()
      {
         return m_row;
      }

      public int RowId
      {
         get { return m_row.RowId; }
      }

      /// <summary>
      /// Deletes the row and the relationship rows that name it in either role.
      /// </summary>
      public void Delete()
      {
         foreach (PnPTable table in ProjectDatabase.Tables)
         {
            if ("true" != table.GetTableAttributeValue("SystemTable"))
               continue;
            foreach (PnPColumn role in table.Columns)
               foreach (PnPRow link in Links(table, role.Name, m_row.RowId))
                  DeleteRow(link);
         }
         DeleteRow(m_row);
      }

      public DwgSheetDefs SheetDefs
      {
         get { return m_sheetDefs; }
      }

      public PnPDatabase ProjectDatabase
      {
         get { return m_sheetDefs.ProjectDatabase; }
      }

      // schema:

      public static void CreateStringSchema(PnPTable table, string col, int length)
      {
         table.Columns.Add(new PnPColumn(col, string.Empty));
      }

      public static void CreateMatrix3dSchema(PnPTable table, string col)
      {
         table.Columns.Add(new PnPColumn(col, Matrix3d.Identity));
      }

      public static void CreateBooleanSchema(PnPTable table, string col)
      {
         table.Columns.Add(new PnPColumn(col, false));
      }

      /// <summary>
      /// A point column; it also holds a vector as the point that the vector reaches from the origin.
      /// </summary>
      public static void CreatePoint3dSchema(PnPTable table, string col)
      {
         table.Columns.Add(new PnPColumn(col, Point3d.Origin));
      }

      public static void CreateDoubleSchema(PnPTable table, string col)
      {
         table.Columns.Add(new PnPColumn(col, 0.0));
      }

      public static void CreateInt32Schema(PnPTable table, string col)
      {
         table.Columns.Add(new PnPColumn(col, 0));
      }

      public static void CreateRelationshipSchema(PnPDatabase db, string rel, string roleA, RoleCardinality cardinalityA, string roleB, RoleCardinality cardinalityB)
      {
         if (null == db.Tables[rel])
            db.CreateRelationship(rel, roleA, cardinalityA, roleB, cardinalityB);
      }

      // columns:

      public string GetStringProperty(string col)
      {
         return Convert.ToString(m_row[col], CultureInfo.InvariantCulture);
      }

      public void SetStringProperty(string col, string value)
      {
         Set(col, value);
      }

      public void GetPoint3dProperty(string col, ref Point3d value)
      {
         value = Point(col);
      }

      protected Point3d Point(string col)
      {
         return (Point3d)m_row[col];
      }

      public void SetPoint3dProperty(string col, ref Point3d value)
      {
         Set(col, value);
      }

      public void GetVector3dProperty(string col, ref Vector3d value)
      {
         value = Point(col).GetAsVector();
      }

      public void SetVector3dProperty(string col, ref Vector3d value)
      {
         Set(col, Point3d.Origin + value);
      }

      public double GetDoubleProperty(string col)
      {
         return Convert.ToDouble(m_row[col], CultureInfo.InvariantCulture);
      }

      public void SetDoubleProperty(string col, double value)
      {
         Set(col, value);
      }

      public int GetInt32Property(string col)
      {
         return Convert.ToInt32(m_row[col], CultureInfo.InvariantCulture);
      }

      public void SetInt32Property(string col, int value)
      {
         Set(col, value);
      }

      public bool GetBooleanProperty(string col)
      {
         return Convert.ToBoolean(m_row[col], CultureInfo.InvariantCulture);
      }

      public void SetBooleanProperty(string col, bool value)
      {
         Set(col, value);
      }

      public Matrix3d GetMatrix3dProperty(string col)
      {
         return (Matrix3d)m_row[col];
      }

      public void SetMatrix3dProperty(string col, Matrix3d value)
      {
         Set(col, value);
      }

      // relationships:

      public void Connect(string rel, string roleA, string roleB, PnPRow row)
      {
         PnPTable table = ProjectDatabase.Tables[rel];
         PnPRow link = table.NewRow();
         link[roleA] = m_row.RowId;
         link[roleB] = row.RowId;
         table.Rows.Add(link);
         Changed(link);
      }

      /// <summary>
      /// The row ids linked to this row in role B, in link order; empty when there are none.
      /// </summary>
      public int[] GetAllConnected(string rel, string roleA, string roleB)
      {
         PnPTable table = ProjectDatabase.Tables[rel];
         List<int> ids = new List<int>();
         if (null != table)
            foreach (PnPRow link in Links(table, roleA, m_row.RowId))
               ids.Add(Convert.ToInt32(link[roleB]));
         return ids.ToArray();
      }

      /// <summary>
      /// Removes the links to the row (to every linked row when it is null); the linked rows stay.
      /// </summary>
      public void Disconnect(string rel, string roleA, string roleB, PnPRow row)
      {
         PnPTable table = ProjectDatabase.Tables[rel];
         if (null != table)
            foreach (PnPRow link in Links(table, roleA, m_row.RowId))
               if (null == row || row.RowId == Convert.ToInt32(link[roleB]))
                  DeleteRow(link);
      }

      /// <summary>
      /// Deletes the rows linked to this row in role B, with their links.
      /// </summary>
      public void DeleteAllConnected(string rel, string roleA, string roleB)
      {
         foreach (int rowid in GetAllConnected(rel, roleA, roleB))
         {
            PnPRow row = ProjectDatabase.GetRow(rowid);
            if (null != row)
               DeleteRow(row);
         }
         Disconnect(rel, roleA, roleB, null);
      }

      // local:

      private static List<PnPRow> Links(PnPTable table, string role, int rowid)
      {
         return new List<PnPRow>(table.Rows).FindAll(link => null != link[role] && rowid == Convert.ToInt32(link[role]));
      }

      private void Set(string col, object value)
      {
         m_row[col] = value;
         Changed(m_row);
      }

      private void DeleteRow(PnPRow row)
      {
         Changed(row);
         row.Delete();
      }

      private void Changed(PnPRow row)
      {
         m_sheetDefs.AddToSaveSet(row.RowId);
      }

      private DwgSheetDefs m_sheetDefs;
      private PnPRow m_row;
   }
}
