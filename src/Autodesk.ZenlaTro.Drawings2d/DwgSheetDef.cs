/*
 * One sheet definition: a row of the PnPDwg2d_SheetDef table naming its drawing (name, path, Guid,
 * template, version), linked to its view definitions and to its settings row. The enumerator walks
 * a snapshot of the sheet collection, and the other half of DwgSheetDefs drops the collection's
 * cached snapshot when the project reports a drawing event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.Drawings2d
{
   internal class DwgSheetDef : BusinessObject, IDwgSheetDef
   {
      public DwgSheetDef(DwgSheetDefs sheetDefs, PnPRow row)
      {
         this.InitializeFromRow(sheetDefs, row);
         m_viewDefs = new DwgViewDefs(this);
      }

      protected override string GetTableName()
      {
         return m_DwgSheetDefTBLNAME;
      }

      protected override PnPTable CreateSchema(PnPDatabase db)
      {
         CreateDatabaseSchema(db);
         return db.Tables[m_DwgSheetDefTBLNAME];
      }

      /// <summary>
      /// Makes the sheet table and its relationships to view definitions and settings, unless the
      /// database has them already.
      /// </summary>
      public static void CreateDatabaseSchema(PnPDatabase db)
      {
         if (null != db.Tables[m_DwgSheetDefTBLNAME])
            return;
         PnPTable table = NewTable(db, m_DwgSheetDefTBLNAME);
         BusinessObject.CreateStringSchema(table, m_DwgNameCOLNAME, 255);
         BusinessObject.CreateStringSchema(table, m_DwgPathCOLNAME, 255);
         BusinessObject.CreateStringSchema(table, m_DwgGuidCOLNAME, 255);
         BusinessObject.CreateStringSchema(table, m_DwgTemplateNameCOLNAME, 255);
         BusinessObject.CreateInt32Schema(table, m_DwgVersionCOLNAME);
         BusinessObject.CreateRelationshipSchema(db, m_SheetDefToViewDefRELNAME, m_STV_o_SheetDefROLENAME, RoleCardinality.ManyOrZero, m_STV_d_ViewDefROLENAME, RoleCardinality.One);
         BusinessObject.CreateRelationshipSchema(db, m_SheetDefToSettingsRELNAME, m_SST_o_SheetDefROLENAME, RoleCardinality.One, m_SST_d_SettingsROLENAME, RoleCardinality.One);
      }

      public virtual string DwgName
      {
         get { return this.GetStringProperty(m_DwgNameCOLNAME); }
         set { this.SetStringProperty(m_DwgNameCOLNAME, value); }
      }

      public virtual string DwgPath
      {
         get { return this.GetStringProperty(m_DwgPathCOLNAME); }
      }

      public virtual string DwgGuid
      {
         get { return this.GetStringProperty(m_DwgGuidCOLNAME); }
      }

      public virtual string DwgTemplateName
      {
         get { return this.GetStringProperty(m_DwgTemplateNameCOLNAME); }
         set { this.SetStringProperty(m_DwgTemplateNameCOLNAME, value); }
      }

      /// <summary>
      /// The linked settings; a sheet without any gets a new settings row on first request.
      /// </summary>
      public virtual IDwgSettings DwgSettings
      {
         get
         {
            DwgSettings settings = new DwgSettings();
            int[] ids = this.GetAllConnected(m_SheetDefToSettingsRELNAME, m_SST_o_SheetDefROLENAME, m_SST_d_SettingsROLENAME);
            if (0 < ids.Length)
               settings.InitializeFromRow(this.SheetDefs, this.ProjectDatabase.GetRow(ids[0]));
            else
            {
               settings.NewRow(this.SheetDefs, settings.GetOrCreateTable(this.ProjectDatabase));
               this.Connect(m_SheetDefToSettingsRELNAME, m_SST_o_SheetDefROLENAME, m_SST_d_SettingsROLENAME, settings.GetRow());
            }
            return settings;
         }
         set
         {
            this.Disconnect(m_SheetDefToSettingsRELNAME, m_SST_o_SheetDefROLENAME, m_SST_d_SettingsROLENAME, null);
            DwgSettings settings = value as DwgSettings;
            if (null != settings)
               this.Connect(m_SheetDefToSettingsRELNAME, m_SST_o_SheetDefROLENAME, m_SST_d_SettingsROLENAME, settings.GetRow());
         }
      }

      public virtual IDwgViewDefs DwgViewDefs
      {
         get { return m_viewDefs; }
      }

      public virtual int DwgVersion
      {
         get { return this.GetInt32Property(m_DwgVersionCOLNAME); }
         set { this.SetInt32Property(m_DwgVersionCOLNAME, value); }
      }

      /// <summary>
      /// Erases the views (with their queries) and the settings, then the sheet's row.
      /// </summary>
      public virtual void Erase()
      {
         foreach (IDwgViewDef viewDef in m_viewDefs.AsArray())
            viewDef.Erase();
         this.DeleteAllConnected(m_SheetDefToSettingsRELNAME, m_SST_o_SheetDefROLENAME, m_SST_d_SettingsROLENAME);
         this.Delete();
      }

      /// <summary>
      /// Adds the rows related to the view's query to this sheet's entry of the sheet cache.
      /// </summary>
      public virtual void CacheDwgQueryRelatedIds(IDwgViewDef viewDef)
      {
         BusinessObject query = viewDef.DwgQuery as BusinessObject;
         if (null != query)
            query.CollectRelatedRowIds(this.SheetDefs.GetSheetCache(this.RowId));
      }

      /// <summary>
      /// Sheets compare by drawing Guid, or by drawing name when this one has no Guid.
      /// </summary>
      public virtual int CompareTo(object obj)
      {
         IDwgSheetDef other = (IDwgSheetDef)obj;
         if (string.IsNullOrEmpty(DwgGuid))
            return string.Compare(DwgName, other.DwgName, true);
         return string.Compare(DwgGuid, other.DwgGuid, true);
      }

      private DwgViewDefs m_viewDefs;

      internal static string m_DwgSheetDefTBLNAME = "PnPDwg2d_SheetDef";
      internal static string m_DwgNameCOLNAME = "DwgName";
      internal static string m_DwgPathCOLNAME = "DwgPath";
      internal static string m_DwgGuidCOLNAME = "DwgGuid";
      internal static string m_DwgTemplateNameCOLNAME = "DwgTemplateName";
      internal static string m_DwgVersionCOLNAME = "DwgVersion";
      internal static string m_SheetDefToViewDefRELNAME = "PnPDwg2d_SheetDefToViewDef";
      internal static string m_STV_o_SheetDefROLENAME = "STV_o_SheetDef";
      internal static string m_STV_d_ViewDefROLENAME = "STV_d_ViewDef";
      internal static string m_SheetDefToSettingsRELNAME = "PnPDwg2d_SheetDefToSettings";
      internal static string m_SST_o_SheetDefROLENAME = "SST_o_SheetDef";
      internal static string m_SST_d_SettingsROLENAME = "SST_d_Settings";
   }

   internal class DwgSheetDefEnumerator : IEnumerator<IDwgSheetDef>
   {
      public DwgSheetDefEnumerator(IDwgSheetDef[] sheetDefs)
      {
         m_sheetDefs = sheetDefs;
         m_index = -1;
      }

      public IDwgSheetDef Current
      {
         get { return m_sheetDefs[m_index]; }
      }

      object IEnumerator.Current
      {
         get { return Current; }
      }

      public bool MoveNext()
      {
         return ++m_index < m_sheetDefs.Length;
      }

      public void Reset()
      {
         m_index = -1;
      }

      public void Dispose()
      {
      }

      private IDwgSheetDef[] m_sheetDefs;
      private int m_index;
   }

   internal partial class DwgSheetDefs
   {
      /// <summary>
      /// A drawing added, removed or renamed in the project changes the sheets, so the snapshot
      /// goes.
      /// </summary>
      private void drawingEventOccurred(object sender, EventArgs e)
      {
         m_sheetCache = null;
      }
   }
}
