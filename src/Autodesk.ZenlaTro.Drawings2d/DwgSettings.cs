/*
 * Business object for the PnPDwg2d_Settings table. CreateSchema creates the table without adding
 * any columns, GetTableName returns its name, and Erase deletes this object's row.
 */
using System;
using System.Runtime.InteropServices;
using Autodesk.ZenlaTro.PnPSchema;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.Drawings2d
{
   /// <summary>
   /// Dwg settings business object
   /// </summary>
   /// <Guid>3F676B9E-E69E-48da-B9E2-F457502CBE76</Guid>
   internal class DwgSettings : BusinessObject, IDwgSettings
   {
      // overridables:
      protected override string GetTableName()
      {
         string result = (string)m_DwgSettingsTBLNAME.Clone();

         GC.KeepAlive(this);

         return (result);
      }

      protected override PnPTable CreateSchema(PnPDatabase db)
      {
         // create table:
         PnPTable table = NewTable(db, m_DwgSettingsTBLNAME);

         GC.KeepAlive(this);

         return (table); // return table reference
      }

      public virtual void Erase()
      {
         this.Delete();
      }

      /// <summary>
      /// The table name shared by GetTableName and CreateSchema.
      /// </summary>
      protected static string m_DwgSettingsTBLNAME = "PnPDwg2d_Settings";
   }


}
