/*
 * Named view setups shared by the project's sheets: each is a row of the
 * PnPDwg2d_ViewConfiguration table (ortho view, lower-left corner, length, width, height, scale).
 * The collection finds them by name; asking it for a name it does not hold adds a configuration of
 * that name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.Drawings2d
{
   internal class DwgViewConfiguration : BusinessObject, IDwgViewConfiguration
   {
      /// <summary>
      /// Wraps a row that already exists in the configuration table; no row is added here.
      /// </summary>
      public DwgViewConfiguration(DwgSheetDefs sheetDefs, PnPRow row)
      {
         this.InitializeFromRow(sheetDefs, row);
      }

      /// <summary>
      /// Adds the row at once and writes only the name, leaving the other columns as the table's
      /// defaults. The name is not checked against existing rows, so calling this with a name
      /// already present leaves two rows of that name.
      /// </summary>
      public DwgViewConfiguration(DwgSheetDefs sheetDefs, string name)
      {
         this.NewRow(sheetDefs, this.GetOrCreateTable(sheetDefs.ProjectDatabase));
         this.SetStringProperty(m_NameCOLNAME, name);
      }

      protected override string GetTableName()
      {
         return m_DwgViewConfigurationTBLNAME;
      }

      /// <summary>
      /// Works for a new database and an existing one alike, since CreateDatabaseSchema returns
      /// early when the table is there; the table is then looked up by name.
      /// </summary>
      protected override PnPTable CreateSchema(PnPDatabase db)
      {
         CreateDatabaseSchema(db);
         return db.Tables[m_DwgViewConfigurationTBLNAME];
      }

      /// <summary>
      /// A second call finds the table and returns without touching its columns, so columns added
      /// here later are not added to existing tables.
      /// </summary>
      public static void CreateDatabaseSchema(PnPDatabase db)
      {
         if (null != db.Tables[m_DwgViewConfigurationTBLNAME])
            return;
         PnPTable table = NewTable(db, m_DwgViewConfigurationTBLNAME);
         BusinessObject.CreateStringSchema(table, m_NameCOLNAME, 255);
         BusinessObject.CreateStringSchema(table, m_OrthoViewCOLNAME, 255);
         BusinessObject.CreatePoint3dSchema(table, m_LowerLeftCOLNAME);
         BusinessObject.CreateDoubleSchema(table, m_LengthCOLNAME);
         BusinessObject.CreateDoubleSchema(table, m_WidthCOLNAME);
         BusinessObject.CreateDoubleSchema(table, m_HeightCOLNAME);
         BusinessObject.CreateStringSchema(table, m_ScaleCOLNAME, 255);
      }

      public virtual string ViewConfigurationName
      {
         get { return this.GetStringProperty(m_NameCOLNAME); }
      }

      public virtual string OrthoView
      {
         get { return this.GetStringProperty(m_OrthoViewCOLNAME); }
         set { this.SetStringProperty(m_OrthoViewCOLNAME, value); }
      }

      public virtual Point3d LowerLeft
      {
         get { return this.Point(m_LowerLeftCOLNAME); }
         set { this.SetPoint3dProperty(m_LowerLeftCOLNAME, ref value); }
      }

      public virtual double Length
      {
         get { return this.GetDoubleProperty(m_LengthCOLNAME); }
         set { this.SetDoubleProperty(m_LengthCOLNAME, value); }
      }

      public virtual double Width
      {
         get { return this.GetDoubleProperty(m_WidthCOLNAME); }
         set { this.SetDoubleProperty(m_WidthCOLNAME, value); }
      }

      public virtual double Height
      {
         get { return this.GetDoubleProperty(m_HeightCOLNAME); }
         set { this.SetDoubleProperty(m_HeightCOLNAME, value); }
      }

      public virtual string Scale
      {
         get { return this.GetStringProperty(m_ScaleCOLNAME); }
         set { this.SetStringProperty(m_ScaleCOLNAME, value); }
      }

      public virtual void Erase()
      {
         this.Delete();
      }

      /// <summary>
      /// Culture-sensitive and case-sensitive, unlike the sheet comparison, which ignores case.
      /// Throws InvalidCastException when obj is no IDwgViewConfiguration.
      /// </summary>
      public virtual int CompareTo(object obj)
      {
         return string.Compare(ViewConfigurationName, ((IDwgViewConfiguration)obj).ViewConfigurationName);
      }

      internal static string m_DwgViewConfigurationTBLNAME = "PnPDwg2d_ViewConfiguration";
      /// <summary>
      /// Internal so that DwgViewConfigurations can name it in its filter text; the other column
      /// names stay protected.
      /// </summary>
      internal static string m_NameCOLNAME = "Name";
      protected static string m_OrthoViewCOLNAME = "OrthoView";
      protected static string m_LowerLeftCOLNAME = "LowerLeft";
      protected static string m_LengthCOLNAME = "Length";
      protected static string m_WidthCOLNAME = "Width";
      protected static string m_HeightCOLNAME = "Height";
      protected static string m_ScaleCOLNAME = "Scale";
   }

   internal class DwgViewConfigurations : IDwgViewConfigurations
   {
      public DwgViewConfigurations(IDwgSheetDefs sheetDefs)
      {
         // Cast to the concrete class because Table and the configuration constructors need
         // DwgSheetDefs; any other implementation throws InvalidCastException here.
         m_sheetDefs = (DwgSheetDefs)sheetDefs;
      }

      /// <summary>
      /// Erases only the first row Find returns, so when two rows share the name, one remains.
      /// Returns false when no row matches.
      /// </summary>
      public virtual bool Remove(string name)
      {
         IDwgViewConfiguration viewConf = Find(name);
         if (null != viewConf)
            viewConf.Erase();
         return null != viewConf;
      }

      /// <summary>
      /// Goes by name rather than by row, so it may erase a different row of the same name than the
      /// one passed.
      /// </summary>
      public virtual bool Remove(IDwgViewConfiguration viewConf)
      {
         return Remove(viewConf.ViewConfigurationName);
      }

      public virtual bool Contains(string name)
      {
         return null != Find(name);
      }

      public virtual bool Contains(IDwgViewConfiguration viewConf)
      {
         return Contains(viewConf.ViewConfigurationName);
      }

      public virtual IDwgViewConfiguration this[string name]
      {
         // Never returns null, so reading through the indexer to test for a name stores a row on a
         // miss; Contains tests without adding.
         get { return Find(name) ?? new DwgViewConfiguration(m_sheetDefs, name); }
      }

      public virtual IDwgViewConfiguration[] AsArray()
      {
         // Wraps every row as it is at call time; rows added or erased afterwards do not show in
         // the returned array.
         return Array.ConvertAll(Table.Select(), row => (IDwgViewConfiguration)new DwgViewConfiguration(m_sheetDefs, row));
      }

      public virtual IEnumerator<IDwgViewConfiguration> GetEnumerator()
      {
         // Enumerates that snapshot, so erasing configurations inside the loop does not disturb
         // it.
         return ((IEnumerable<IDwgViewConfiguration>)AsArray()).GetEnumerator();
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
         return GetEnumerator();
      }

      private IDwgViewConfiguration Find(string name)
      {
         PnPSelectFilter filter = Table.PrepareFilter(DwgViewConfiguration.m_NameCOLNAME + "=:Name");
         // A null name is searched as the empty string.
         filter.Parameters["Name"].Value = name ?? string.Empty;
         PnPRow[] rows = filter.Execute(null, false);
         // Only the first matching row is wrapped; any further rows of that name are ignored.
         return 0 == rows.Length ? null : new DwgViewConfiguration(m_sheetDefs, rows[0]);
      }

      private PnPTable Table
      {
         // Looked up on each use, and null until some configuration has created the table, so Find
         // and AsArray need the table to exist.
         get { return m_sheetDefs.ProjectDatabase.Tables[DwgViewConfiguration.m_DwgViewConfigurationTBLNAME]; }
      }

      private DwgSheetDefs m_sheetDefs;
   }
}
